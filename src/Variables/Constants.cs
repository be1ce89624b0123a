/*
 * Enumerations shared by the installer for activation actions, animation speed, exit codes,
 * install modes, UI modes, tile states and uninstall states. No member has an explicit value, so
 * each one's number is its position counting from zero. Reordering or inserting members changes
 * every later value.
 */
using System;

namespace GrapeCity.Installers.EvteVexWebInstaller.Variables
{
    /// <summary>
    /// Enum ActivationAction
    /// </summary>
    public enum ActivationAction
    {
        /// <summary>
        /// Trial is 0, which is also the value of an unassigned ActivationAction field.
        /// </summary>
        Trial,
        ActivateSilently,
        ActivateByPhone,
        ActivateByEmail,
        ActivateOnWebSite,
        Deactivate,
    }

    /// <summary>
    /// Enum AnimationMode
    /// </summary>
    public enum AnimationMode
    {
        /// <summary>
        /// None is 0, so an unset AnimationMode means no animation.
        /// </summary>
        None,
        Slow,
        Medium,
        Fast,
    }

    /// <summary>
    /// Enum ApplicationExitCode
    /// </summary>
    public enum ApplicationExitCode
    {
        /// <summary>
        /// Unknown is 0; counting on, LicenseActivated is 5 and EvalLicenseFailed is 13.
        /// </summary>
        Unknown,
        Cancel,
        BadOrMissingParameters,
        FailedToActivate,
        FailedToDeactivate,
        LicenseActivated,
        LicenseDeactivated,
        OutOfMemory,
        WininetError,
        ActivationServerError,
        InvalidSerialNumber,
        ActivationDenied,
        EvalLicenseActivated,
        EvalLicenseFailed,
    }

    /// <summary>
    /// Enum InstallMode
    /// </summary>
    public enum InstallMode
    {
        /// <summary>
        /// Install is 0 and is what an unassigned InstallMode field holds.
        /// </summary>
        Install,
        Uninstall,
        Modify,
        Repair
    }

    /// <summary>
    /// Enum InstallUIMode
    /// </summary>
    public enum InstallUiMode
    {
        UserInteractioned,
        Silent
    }

    /// <summary>
    /// Enum TileTypeEnum
    /// </summary>
    public enum TileTypeEnum
    {
        /// <summary>
        /// Default is 0 and is what an unassigned TileTypeEnum field holds.
        /// </summary>
        Default,
        Installed,
        OlderVersion,
        DownloadOnly,
        MissingPrerequisites,
        OlderMSIVersion,
        RepairInstalled,
        UnInstallInstalled,
        ModifyInstalled
    }

    /// <summary>
    /// Manual is 0, Automatic 1 and Completed 2.
    /// </summary>
    public enum UninstallTypeEnum
    {
        Manual,
        Automatic,
        Completed
    }
}
