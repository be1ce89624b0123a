/*
 * Checks the JSON text that JsonConvertOps builds for the machine report and for the samples list,
 * and how it reads the access token from a token reply.
 */
using System.Collections.Generic;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using Xunit;

namespace EvteVexInstaller.Tests
{
    /// <summary>
    /// JsonConvertOps through the Json.NET that Properties/Resources.resx embeds.
    /// </summary>
    public class JsonConvertOpsTests
    {
        [Fact]
        public void MachineReportIsSerializedWithItsTransactions()
        {
            var json = JsonConvertOps.SerializeMachineInfo(new MachineInfo
            {
                MachineID = "machine-1",
                SN = "key1,key2",
                CustomerId = 42,
                Mode = 1,
                Transactions = new List<TransactionInfo> { new TransactionInfo { ProductSKU = "EVX-SAMPLE", ProductVersion = "1.0.0.0", Action = "Installation", Success = true } }
            });

            // These exact substrings expect compact output with no whitespace between tokens.
            Assert.Contains("\"MachineID\":\"machine-1\"", json);
            Assert.Contains("\"CustomerId\":42", json);
            Assert.Contains("\"Transactions\":[{\"ProductSKU\":\"EVX-SAMPLE\",\"ProductVersion\":\"1.0.0.0\",\"Action\":\"Installation\",\"Success\":true}]", json);
            // VS is never set, so this expects unset members to be written as null rather than
            // left out.
            Assert.Contains("\"VS\":null", json);
        }

        [Fact]
        public void SamplesFileHoldsEveryMemberOfTheSample()
        {
            var json = JsonConvertOps.GetWritableSamples(new C1Samples
            {
                Samples = new List<EditionSamples>
                {
                    new EditionSamples { Edition = "WinForms", Samples = new List<Sample> { new Sample { SampleName = "Grid", Description = "A grid", CSSolution = "Grid.sln" } } }
                }
            });

            // Fixes the outer shape: a Samples array of editions, each holding its own Samples
            // array.
            Assert.StartsWith("{\"Samples\":[{\"Edition\":\"WinForms\",\"Samples\":[{", json);
            Assert.Contains("\"SampleName\":\"Grid\"", json);
            Assert.Contains("\"Description\":\"A grid\"", json);
            Assert.Contains("\"CSSolution\":\"Grid.sln\"", json);
            Assert.Contains("\"SampleLink\":null", json);
        }

        [Fact]
        public void TokenIsReadFromTheReplyAndEmptyForOtherText()
        {
            Assert.Equal("abc", JsonConvertOps.GetToken("{\"access_token\":\"abc\",\"expires_in\":3600,\"token_type\":\"Bearer\"}"));
            // Text that is not a token reply gives an empty string rather than an exception.
            Assert.Equal("", JsonConvertOps.GetToken("Service unavailable"));
        }
    }
}
