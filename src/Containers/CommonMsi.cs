/*
 * Holds one generic MSI entry: source and destination paths, whether to log and the log path, a
 * PID value, and whether it was downloaded.
 */
namespace GrapeCity.Installers.EvteVexWebInstaller.Containers
{
    //Container for generic Msi
    internal class CommonMsi
    {
        internal string Source { get; set; }
        internal string Destination { get; set; }
        internal bool InstallLogger { get; set; }
        internal string Log { get; set; }
        internal string PID { get; set; }
        internal bool Downloaded { get; set; }
    }
}
