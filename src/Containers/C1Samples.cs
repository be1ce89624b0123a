/*
 * Nests sample listings: a root list of editions, each with its own sample entries.
 */
using System.Collections.Generic;

namespace GrapeCity.Installers.EvteVexWebInstaller.Containers
{
    public class C1Samples
    {
        public List<EditionSamples> Samples { get; set; }
    }

    public class EditionSamples
    {
        public string Edition { get; set; }
        public List<Sample> Samples { get; set; }
    }

    public partial class Sample
    {
        public string SampleDescription { get; set; }
        /// <summary>
        /// Kept as a string, so no time unit or format is enforced.
        /// </summary>
        public string MinimumExpectedSampleTime { get; set; }
        public string SampleLink { get; set; }
    }
}
