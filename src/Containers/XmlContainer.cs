namespace GrapeCity.Installers.EvteVexWebInstaller.Containers
{
    //One xml element will contain just one attribute in a xml
    //and usualy will be distinguished based on product name
    internal class XmlContainer
    {
        internal string Name { get; set; }
        internal string Val { get; set; }
    }
}
