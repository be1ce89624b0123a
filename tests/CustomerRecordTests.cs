/*
 * Tests how a customer record stored in the current user's registry decides whether a sign-in is
 * asked for, and which customer ID the machine report carries. Each test stores a record with
 * RegistryOps.CreateUID and reads it back through LoginOps.IsLoginRequired and
 * RegistryOps.GetCustomerID. All tests share that one registry value, so parallel runs are turned
 * off and each instance restores the earlier value in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvteVexInstaller.Tests
{
    /// <summary>
    /// The customer record saved after a sign-in: written with XmlOps.CreateUIDDoc and RegistryOps.CreateUID,
    /// read by LoginOps (whether to ask for a login) and RegistryOps.GetCustomerID (the machine report).
    /// </summary>
    public class CustomerRecordTests : IDisposable
    {
        private const string RecordKey = @"SOFTWARE\VelteNor";
        /// <summary>
        /// xUnit builds a new instance for each test, so this holds the value from before that
        /// test; it is null when the key or the value is absent.
        /// </summary>
        private readonly object _savedUid = Registry.CurrentUser.OpenSubKey(RecordKey)?.GetValue("UID");

        public void Dispose()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(RecordKey))
            {
                // Null means no record existed before the test, so the record is removed instead
                // of written back; false keeps DeleteValue from throwing if it is already gone.
                if (_savedUid == null)
                    key.DeleteValue("UID", false);
                else
                    key.SetValue("UID", _savedUid);
            }
        }

        /// <summary>
        /// Returns an encrypted record with fixed customer values and a new MachineID on each call;
        /// only LastUpdateDate is passed in, so tests control the record's age.
        /// </summary>
        private static string Record(DateTime lastUpdate)
        {
            return XmlOps.CreateUIDDoc(new List<XmlContainer>
            {
                new XmlContainer { Name = "MachineID", Val = Guid.NewGuid().ToString() },
                new XmlContainer { Name = "CustomerID", Val = "42" },
                new XmlContainer { Name = "CustomerFName", Val = "Ada" },
                new XmlContainer { Name = "CustomerLName", Val = "Lovelace" },
                new XmlContainer { Name = "CustomerCName", Val = "Engines Ltd" },
                new XmlContainer { Name = "LastUpdateDate", Val = lastUpdate.ToString() }
            });
        }

        [Fact]
        public void SavedRecordSkipsTheLoginAndNamesItsCustomer()
        {
            RegistryOps.CreateUID(Record(DateTime.Now));

            // The out values come from the stored record; the text "42" is returned as the integer
            // 42.
            Assert.False(LoginOps.IsLoginRequired(out var id, out var first, out var last, out var company));
            Assert.Equal(42, id);
            Assert.Equal("Ada", first);
            Assert.Equal("Lovelace", last);
            Assert.Equal("Engines Ltd", company);
            Assert.Equal(42, RegistryOps.GetCustomerID());
        }

        [Fact]
        public void StaleOrForeignRecordRequiresTheLoginAgain()
        {
            // A LastUpdateDate 31 days old must force a new sign-in.
            RegistryOps.CreateUID(Record(DateTime.Now.AddDays(-31)));
            Assert.True(LoginOps.IsLoginRequired());

            // CreateUIDDoc returns encrypted text, so the record is decrypted, given another
            // TargetService on its root, and encrypted again before it is stored.
            var foreign = XDocument.Parse(CryptOps.Decrypt(Record(DateTime.Now)));
            foreign.Root.SetAttributeValue("TargetService", "OTHER");
            RegistryOps.CreateUID(CryptOps.Encrypt(foreign.ToString()));
            Assert.True(LoginOps.IsLoginRequired());
            Assert.Equal(0, RegistryOps.GetCustomerID());
        }

        [Fact]
        public void RecordWithoutCustomerIdGivesNoCustomer()
        {
            RegistryOps.CreateUID(XmlOps.CreateUIDDoc(new List<XmlContainer>
            {
                new XmlContainer { Name = "MachineID", Val = Guid.NewGuid().ToString() },
                new XmlContainer { Name = "LastUpdateDate", Val = DateTime.Now.ToString() }
            }));

            Assert.Equal(0, RegistryOps.GetCustomerID());
        }

        [Fact]
        public void NoRecordRequiresTheLogin()
        {
            // Removes only the UID value and keeps the key.
            using (var key = Registry.CurrentUser.CreateSubKey(RecordKey))
                key.DeleteValue("UID", false);

            Assert.True(LoginOps.IsLoginRequired());
            Assert.Equal(0, RegistryOps.GetCustomerID());
        }
    }
}
