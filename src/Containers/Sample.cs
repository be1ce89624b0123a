/*
 * Describes one sample: its name, short and detailed descriptions, readme, preview image,
 * directory, and four solution entries. Being partial, it can gain members in other partial
 * declarations.
 */
namespace GrapeCity.Installers.EvteVexWebInstaller.Containers
{
    public partial class Sample
    {
        public string SampleName { get; set; }
        public string Description { get; set; }
        public string DetailedDescription { get; set; }
        public string CSSolution { get; set; }
        public string ReadMe { get; set; }
        public string PreviewImage { get; set; }
        public string VBSolution { get; set; }
        public string JSSolution { get; set; }
        public string SampleDir { get; set; }
        public string TSSolution { get; set; }
    }
}
