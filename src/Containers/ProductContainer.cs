/*
 * Tracks one product's state: its name, zip entries, uninstall string, whether it is an MSI, and
 * install and download flags.
 */
using System.Collections.Generic;

namespace GrapeCity.Installers.EvteVexWebInstaller.Containers
{
    //Container for product attributes read from Configuration.xml
    internal class ProductContainer
    {
        internal string PrdName { get; set; }
        internal bool InstallComplete { get; set; }
        /// <summary>
        /// Not initialized here; null until a caller assigns a list.
        /// </summary>
        internal List<ZipContainer> ZipContainers { get; set; }
        internal bool ToBeInstalled { get; set; }
        internal string UninstallString { get; set; }
        internal bool ErrorInstalled { get; set; }
        internal bool Ismsi { get; set; }
        internal bool ErrorDownloaded { get; set; }
    }
}
