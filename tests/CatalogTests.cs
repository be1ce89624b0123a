/*
 * Checks the product catalog and texts embedded in the installer against the install engine's
 * operations, using xUnit. The constructor adds the processor registry key only when it is
 * missing, and records that, so Dispose removes only what this class created. xUnit builds a new
 * instance for each test, so every test runs with the key present. Catalog() loads the embedded
 * XML that two of the tests query.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using Microsoft.Win32;
using Xunit;

namespace EvteVexInstaller.Tests
{
    /// <summary>
    /// The catalog and texts shipped in the exe, and the folders the catalog names, as the install engine reads them.
    /// </summary>
    public class CatalogTests : IDisposable
    {
        private const string Processor = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";
        private static readonly string Namespace = "GrapeCity.Installers.EvteVexWebInstaller";
        /// <summary>
        /// Stays false when the key already existed, so Dispose leaves a pre-existing key
        /// untouched.
        /// </summary>
        private readonly bool _processorAdded;

        public CatalogTests()
        {
            // Misc.CheckIf64 reads the processor key, which Mono's registry lacks.
            if (Registry.LocalMachine.OpenSubKey(Processor) == null)
            {
                using (var key = Registry.LocalMachine.CreateSubKey(Processor))
                    key.SetValue("Identifier", "x86 Family 6 Model 1");
                _processorAdded = true;
            }
        }

        public void Dispose()
        {
            if (_processorAdded)
                Registry.LocalMachine.DeleteSubKeyTree(Processor, false);
        }

        private static XDocument Catalog()
        {
            // The resource name is the namespace prefix plus the file name, looked up in the
            // assembly that holds XmlOps.
            using (var stream = typeof(XmlOps).Assembly.GetManifestResourceStream(Namespace + ".ProductCatalog.xml"))
                return XDocument.Load(stream);
        }

        [Fact]
        public void EveryPayloadAndToolTheInstallExtractsIsEmbedded()
        {
            var catalog = Catalog();
            var names = catalog.Descendants("extract").Concat(catalog.Descendants("CommonMsi")).Select(e => e.Attribute("value").Value)
                .Concat(new[] { "Tools.7za.exe", "Tools.NuGet.exe", "Tools.FixRDNW.exe", "Gac.four.gacutil.exe", "Gac.four.gacutil.exe.config",
                                "Gac.four.gacutlrc.dll", "Gac.two.gacutil.exe", "Gac.two.gacutil.exe.config", "License.C1LicenseActivation.exe",
                                "dll.Interop.SHDocVw.dll", "dll.Newtonsoft.Json.dll" });

            // Each name is passed as the assertion message, so a failure shows which entry is
            // missing.
            Assert.All(names, name => Assert.True(Common.CheckIfLinkLive("file://" + Namespace + "." + name), name));
            // A deliberately absent name shows the check can fail; a check that always returned
            // true would otherwise pass every entry above.
            Assert.False(Common.CheckIfLinkLive("file://" + Namespace + ".Payload.Missing.zip"));
        }

        [Fact]
        public void ExtractElementResolvesToTheProductFolder()
        {
            var programFiles = Path.Combine(Path.GetTempPath(), "ProgramFiles");
            // This sets a process-wide variable, so the resolved path lands under the temp folder.
            Environment.SetEnvironmentVariable("ProgramFiles", programFiles);
            // Single throws unless exactly one product with this name and exactly one extract
            // element exist.
            var extract = Catalog().Descendants("Product").Single(p => p.Attribute("displnm").Value == "Sample Controls").Descendants("extract").Single();
            var path = "";

            // GetRoot fills path through the ref argument, starting from the empty string.
            var root = XmlOps.GetRoot(extract, ref path, new VSVersions());

            Assert.Equal("PgmFls", root.Attribute("base").Value);
            // The trailing separator is trimmed so the comparison passes whether or not the
            // returned path ends with one.
            Assert.Equal(Path.Combine(programFiles, "VelteNor", "Sample Controls"), path.TrimEnd(Path.DirectorySeparatorChar));
        }

        [Fact]
        public void EveryFailureOutcomeHasAText()
        {
            // ProgressPage.ProcessCompleted shows the success page for an empty message.
            var outcomes = new[] { "ExtractingResourceFailLog", "ErrorDescInstall", "ErrorDownloadingProductResources", "ErrorAllUnInstall",
                                   "ErrorSomeUninstall", "InstallAllError", "RepairAllError", "ErrorSomeInstall", "ErrorSomeRepair" };

            Assert.All(outcomes, key => Assert.False(string.IsNullOrEmpty(Common.GetResourceString(key)), key));
        }
    }
}
