/*
 * Drives the licence controller against real storage: trial status, module status, item adding,
 * storage checks, request generation and activation. The tests plant items in the same XML store
 * the controller reads, under ST plus the tool index and CB1. They read and forge licence files
 * with one shared password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LicenseApi;
using Microsoft.Win32;
using Xunit;

namespace LicenseApi48.Tests
{
    // Every test starts a fresh install: a tool index of its own, new on every run.
    public class LicenseControllerTests
    {
        /// <summary>
        /// Decrypts the generated request and encrypts the forged licence, so both directions of
        /// the file format are checked with one key.
        /// </summary>
        private const string LicenceFilePassword = "<license-file-password>";

        private static int NewToolIndex()
        {
            // Masking with int.MaxValue clears the sign bit, so a negative hash such as -5 becomes
            // 2147483643 and every index is non-negative.
            return Guid.NewGuid().GetHashCode() & int.MaxValue;
        }

        [Fact]
        public void TrialIsDemoWithinItsDaysAndExpiredAfter()
        {
            var tool = new LicenseController(NewToolIndex(), "Security Tool");
            Assert.Equal(ToolVersion.Demo, tool.GetLicenceStatus(15));
            Assert.Equal(ToolVersion.Demo, tool.GetLicenceStatus(15));

            var expired = new LicenseController(NewToolIndex(), "Security Tool");
            Assert.Equal(ToolVersion.DemoExpired, expired.GetLicenceStatus(0));
            // After a zero-day trial the tool stays expired even when called with the default
            // trial length.
            Assert.Equal(ToolVersion.DemoExpired, expired.GetLicenceStatus());
        }

        [Fact]
        public void ModuleWithoutLicenceIsNotSubscribed()
        {
            var tool = new LicenseController(NewToolIndex(), "Security Tool");
            Assert.Equal(ModuleStatus.NotSubscribed, tool.GetModuleStatus(1, "Cloud Backup"));
        }

        [Fact]
        public void AddItemFailsWithoutLicenceAndFindsStoredItem()
        {
            int toolIndex = NewToolIndex();
            var tool = new LicenseController(toolIndex, "Security Tool");
            var store = new CXmlQueries();
            string error = "";

            Assert.Equal(ItemStatus.Failed, tool.GetItemStatusOnAddItem(1, "Cloud Backup", "report.pdf", ref error));
            // The failed add must not leave a row in the store.
            Assert.Equal(0, store.GetRowCount("ST" + toolIndex, "CB1"));

            store.Insert("ST" + toolIndex, "CB1", "report.pdf", 5);
            // Planting the row directly, under the short names the controller derives, makes the
            // same call report Exist.
            Assert.Equal(ItemStatus.Exist, tool.GetItemStatusOnAddItem(1, "Cloud Backup", "report.pdf", ref error));
        }

        [Fact]
        public void ValidateItemAndStorageChecksStorageThenItemLimit()
        {
            int toolIndex = NewToolIndex();
            var tool = new LicenseController(toolIndex, "Security Tool");
            string error = "";

            Assert.False(tool.ValidateItemAndStorage(1, "Cloud Backup", "report.pdf", 0, ref error));
            // Size 0 passes the storage check, so the missing item is what fails.
            Assert.Equal("License item limit exceeded.", error);

            Assert.False(tool.ValidateItemAndStorage(1, "Cloud Backup", "report.pdf", 10L * 1024 * 1024 + 1, ref error));
            // 10485761 bytes is one byte over 10 MiB. The storage check runs first, so its message
            // wins although the item is also missing.
            Assert.Equal("License storage limit exceeded.", error);

            new CXmlQueries().Insert("ST" + toolIndex, "CB1", "report.pdf", 5);
            Assert.True(tool.ValidateItemAndStorage(1, "Cloud Backup", "report.pdf", 1024, ref error));
        }

        [Fact]
        public void StorageCallsRefuseItemOrModuleNotInStore()
        {
            var tool = new LicenseController(NewToolIndex(), "Security Tool");
            string error = "";

            Assert.False(tool.UpdateStorage(1, "Cloud Backup", "report.pdf", 1024, ref error));
            Assert.False(tool.UpdateStorage(1, "Cloud Backup", 1024, ref error));
            // Neither the item nor the module has rows in this fresh store, so every storage call
            // must refuse.
            Assert.False(tool.isStorageAvailable(1, "Cloud Backup", "report.pdf", 1024, ref error));
        }

        [Fact]
        public void LicenceRequestIsEncryptedReadOnlyAndReplaced()
        {
            int toolIndex = NewToolIndex();
            var tool = new LicenseController(toolIndex, "Security Tool");
            string desktop = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(desktop);
            // The test expects the request file to be written into this fresh folder rather than a
            // real desktop.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
            var request = new List<SubscriptionRequestModel>
            {
                new SubscriptionRequestModel { ModuleIndex = 1, ModelName = "Cloud Backup", pricingType = PricingType.Storage },
                new SubscriptionRequestModel { ModuleIndex = 2, ModelName = "File Sync", pricingType = PricingType.Account }
            };

            string path = tool.GenerateCustomLicenceRequest(request);

            Assert.Equal(Path.Combine(desktop, "Licence request.req"), path);
            Assert.True(File.GetAttributes(path).HasFlag(FileAttributes.ReadOnly));
            string machineGuid = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography").GetValue("MachineGuid").ToString();
            Assert.NotEmpty(machineGuid);
            // The request's plain text holds the start marker, the machine GUID, the tool index
            // and the module count. It then has one tab-separated line per module with index, name
            // and pricing type, followed by the end marker.
            string expected = string.Join("\n", "LicStart", machineGuid, toolIndex.ToString(), "2",
                "1\tCloud Backup\tStorage", "2\tFile Sync\tAccount", "LicEnd");
            Assert.Equal(expected, CCryptoHelper.Decrypt(File.ReadAllText(path), LicenceFilePassword));

            // A second request over the read-only file must succeed and return the same path.
            Assert.Equal(path, tool.GenerateCustomLicenceRequest(request));
        }

        [Fact]
        public void ActivationRefusesInvalidFileAndOtherMachinesLicence()
        {
            int toolIndex = NewToolIndex();
            var tool = new LicenseController(toolIndex, "Security Tool");
            // Starts the trial so the last asserts can show that the refused activations leave it
            // unchanged.
            Assert.Equal(ToolVersion.Demo, tool.GetLicenceStatus());
            string file = Path.GetTempFileName();
            string error = "";

            File.WriteAllText(file, "not a licence");
            Assert.False(tool.ActivateLicense(file, ref error));
            Assert.Equal("Please provide a valid File.", error);

            // The file is well formed and encrypted with the right password, but a random GUID
            // stands where the request puts the machine GUID, so the machine check rejects it.
            string otherMachine = string.Join("\n", "LicStart", Guid.NewGuid().ToString(), Guid.NewGuid().ToString(),
                toolIndex.ToString(), "1", "1\tCloud Backup\t10\t1048576\t30", "LicEnd");
            File.WriteAllText(file, CCryptoHelper.Encrypt(otherMachine, LicenceFilePassword));
            Assert.False(tool.ActivateLicense(file, ref error));
            Assert.Equal("License is not valid for this machine.", error);

            Assert.Equal(ToolVersion.Demo, tool.GetLicenceStatus());
            Assert.Equal(ModuleStatus.NotSubscribed, tool.GetModuleStatus(1, "Cloud Backup"));
        }
    }
}
