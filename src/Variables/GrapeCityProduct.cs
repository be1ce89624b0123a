/*
 * Holds one installed product read from an Uninstall registry subkey: its display name, display
 * version and the subkey name.
 */
namespace GrapeCity.Installers.EvteVexWebInstaller.Variables
{
    internal class GrapeCityProduct
    {
        #region Public Properties

        public string DisplayName { get; set; }

        public string DisplayVersion { get; set; }

        #endregion Public Properties

        #region Registry Properties

        public string RegKey { get; set; }

        #endregion Registry Properties
    }
}
