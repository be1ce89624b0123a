namespace GrapeCity.Installers.EvteVexWebInstaller.Containers
{
    //One single zip entry contained in configuration.xml corresponds to
    //one instance of a ZipContainer. There can be more than one ZipContainers per ProductContainer
    internal class ZipContainer
    {
        internal string ZpNm { get; set; }  // Zip name
        internal string XPath { get; set; }
        internal bool Completed { get; set; }
        internal bool Error { get; set; }
        internal bool Overwrite { get; set; }
    }
}
