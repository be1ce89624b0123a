using System.IO;
using System.Linq;
using System.Xml.Linq;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using Xunit;

namespace EvteVexInstaller.Tests
{
    /// <summary>
    /// The .config that OtherOps.CopyExe writes beside the exe copy that Programs and Features runs for Modify and Uninstall.
    /// </summary>
    public class MaintenanceCopyTests
    {
        [Fact]
        public void TheCopysConfigStartsTheNet4RuntimeFirst()
        {
            var config = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            File.WriteAllText(config, "stale");
            try
            {
                XmlOps.CreateConfigXML(config);

                // The runtime starts the first listed runtime that is installed, and the exe is built for net48.
                var runtimes = XDocument.Load(config).Descendants("supportedRuntime").Select(r => r.Attribute("version").Value);
                Assert.Equal(new[] { "v4.0", "v2.0.50727" }, runtimes);
            }
            finally
            {
                File.Delete(config);
            }
        }
    }
}
