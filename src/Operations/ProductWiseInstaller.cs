/*
 * Runs one product's install and reports progress through two events. For a non-MSI product,
 * Install runs a fixed sequence of file, GAC, registry, unzip and shortcut steps, and stops at the
 * first step that returns false. An MSI product goes to MSIOps.Install instead. Every path ends in
 * InstallationCompleted, which records the result on the product, in the XML log and in
 * Global.Transactions, then raises InstallCompleted. Subscribers read CurrentStatus and Success
 * from the sender, because both events carry only EventArgs.Empty.
 */
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System;
using System.IO;
using System.Xml.Linq;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    internal class ProductWiseInstaller
    {
        /// <summary>
        /// Set at the start of Install and read later by InstallationCompleted and
        /// SendInstallInfoToServer, so those must not run before Install has stored it.
        /// </summary>
        private ProductContainer _prd;
        internal event StateChangedEventHandler StateChanged;
        internal event InstallCompletedEventHandler InstallCompleted;

        internal delegate void InstallCompletedEventHandler(object sender, EventArgs e);
        internal delegate void StateChangedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Holds the latest status text, set before each event is raised so that handlers reading
        /// it get the current message.
        /// </summary>
        internal string CurrentStatus { get; set; }
        /// <summary>
        /// Meaningful only once InstallCompleted has been raised; before that it keeps whatever an
        /// earlier run left.
        /// </summary>
        internal bool Success { get; set; }

        /// <summary>
        /// prd is dereferenced at once, so a null product throws before any event is raised or the
        /// result is recorded.
        /// </summary>
        internal void Install(ProductContainer prd)
        {
            XElement productlog = Global.AddProductNodeToLog(prd.PrdName);
            _prd = prd;
            // Only the non-MSI branch writes the start entry to the product's log node; the MSI
            // branch logs only the final result.
            if (!prd.Ismsi)
            {
                Global.AddToXmlLog("Installing", DateTime.Now.ToString(), productlog);
                InstallerStateChanged(Common.GetResourceString("BackupDirDelete"));
                // Each step follows the same pattern: publish a status, run the step, and on false
                // report failure and return. Steps that already ran are not undone here.
                if (!DirectoryOps.DeleteBackUpDirs(prd))
                {
                    InstallationCompleted(false);
                    return;
                }
                InstallerStateChanged(Common.GetResourceString("BackingUpDirs"));
                // The false argument is passed through unchanged; its meaning lies in
                // DirectoryOps.
                if (!DirectoryOps.RenameFolders(prd, false))
                {
                    InstallationCompleted(false);
                    return;
                }
                InstallerStateChanged(Common.GetResourceString("DirRootCreate"));
                if (!DirectoryOps.CreateRootDirectories(prd))
                {
                    InstallationCompleted(false);
                    return;
                }
                InstallerStateChanged(Common.GetResourceString("UnGacing"));
                if (!GacOperations.RemoveFromGac(prd))
                {
                    InstallationCompleted(false);
                    return;
                }
                InstallerStateChanged(Common.GetResourceString("RemoveProductRegistry"));
                if (!RegistryOps.RemoveProductRegistry(prd))
                {
                    InstallationCompleted(false);
                    return;
                }
                InstallerStateChanged(Common.GetResourceString("RemoveUninstallRegistry"));
                if (!RegistryOps.RemoveUninstallRegistry(prd))
                {
                    InstallationCompleted(false);
                    return;
                }
                InstallerStateChanged(Common.GetResourceString("UnZipping"));
                // The archive tool is expected as 7za.exe directly inside Global.DownloadLoc.
                if (!UnZip.UnZipFiles(prd, Path.Combine(Global.DownloadLoc, "7za.exe"), false))
                {
                    InstallationCompleted(false);
                    return;
                }
                InstallerStateChanged(Common.GetResourceString("CreateShortCuts"));
                if (!ShortCutOps.CreateShortCuts(prd))
                {
                    InstallationCompleted(false);
                    return;
                }
                InstallerStateChanged(Common.GetResourceString("GettingFilesForProduct"));
                if (!FileOps.DepositFiles(prd))
                {
                    InstallationCompleted(false);
                    return;
                }
                InstallerStateChanged(Common.GetResourceString("Gacing"));
                if (!GacOperations.AddToGac(prd))
                {
                    InstallationCompleted(false);
                    return;
                }
                InstallerStateChanged(Common.GetResourceString("CreateProductRegistry"));
                if (!RegistryOps.CreateProductRegistry(prd))
                {
                    InstallationCompleted(false);
                    return;
                }
                InstallerStateChanged(Common.GetResourceString("MKToolBoxReg"));
                if (!RegistryOps.CreateToolBoxRegistry(prd))
                {
                    InstallationCompleted(false);
                    return;
                }
                InstallerStateChanged(Common.GetResourceString("CreateUninstallRegistryForProduct"));
                if (!RegistryOps.CreateUninstallRegistry(prd))
                {
                    InstallationCompleted(false);
                    return;
                }
                // These two cleanup steps run only after every earlier step succeeded, and their
                // return values are ignored, so a failure here still ends in a successful install.
                InstallerStateChanged(Common.GetResourceString("RemoveBackedupFiles"));
                FileOps.RemoveBackedUpFiles(prd);
                InstallerStateChanged(Common.GetResourceString("BackupDirDelete"));
                DirectoryOps.DeleteBackUpDirs(prd);
                InstallationCompleted(true);
                return;
            }
            // The MSI branch has a single step, and its return value alone decides the outcome.
            InstallerStateChanged(Common.GetResourceString("Installing"));
            if (MSIOps.Install(prd))
            {
                InstallationCompleted(true);
                return;
            }
            InstallationCompleted(false);
        }

        private void InstallerStateChanged(string message)
        {
            CurrentStatus = message;
            OnStateChanged(EventArgs.Empty);
        }

        private void InstallationCompleted(bool result)
        {
            // ErrorInstalled is the inverse of the result, so a successful run also clears a flag
            // left by an earlier failure.
            _prd.ErrorInstalled = !result;
            CurrentStatus = result ? Common.GetResourceString("InstallationComplete") : Common.GetResourceString("InstallationErrored");
            Success = result;
            // The log value is the boolean's string form, "True" or "False", written under the
            // product's node.
            Global.AddToXmlLog("Installing", result.ToString(), Global.AddProductNodeToLog(_prd.PrdName));
            SendInstallInfoToServer(result);
            OnInstallCompleted(EventArgs.Empty);
        }

        private void SendInstallInfoToServer(bool success)
        {
            // Queues the outcome in Global.Transactions; nothing is sent from this class.
            Global.Transactions.Add(new TransactionInfo()
            {
                Action = "Installation",
                ProductSKU = XmlOps.GetSKU(_prd.PrdName),
                ProductVersion = XmlOps.GetVersion(_prd.PrdName),
                Success = success
            });
        }

        protected virtual void OnStateChanged(EventArgs e)
        {
            // With no subscribers the null-conditional skips the call. Handlers run synchronously,
            // inside Install, before the next step starts.
            StateChanged?.Invoke(this, e);
        }

        protected virtual void OnInstallCompleted(EventArgs e)
        {
            InstallCompleted?.Invoke(this, e);
        }
    }
}
