/*
 * Checks the library's helpers one at a time: the XML item store, the text cipher, the
 * string-to-enum converters, the date helpers and the controller's short-name rule. Each fact
 * stands alone, and only the store test keeps state, under a tool name made unique per run.
 */
using System;
using LicenseApi;
using Xunit;

namespace LicenseApi48.Tests
{
    public class HelperTests
    {
        [Fact]
        public void XmlStoreKeepsItemsAndFirstRowStorage()
        {
            var store = new CXmlQueries();
            // A new GUID-based name keeps rows left by earlier runs out of the counts below.
            string tool = "T" + Guid.NewGuid().ToString("N");

            store.Insert(tool, "M1", "a.txt", 10);
            store.Insert(tool, "M1", "b.txt", 20);
            // Inserting a.txt again overwrites its size instead of adding a row, so the count
            // stays 2 and a.txt reads 15.
            store.Insert(tool, "M1", "a.txt", 15);
            Assert.Equal(15, store.ReadItemSize(tool, "M1", "a.txt"));
            Assert.Equal(-1, store.ReadItemSize(tool, "M1", "missing.txt"));
            Assert.Equal(2, store.GetRowCount(tool, "M1"));

            // The first row is a.txt, inserted first, so its 15 is returned and the update lands
            // on a.txt.
            Assert.Equal(15, store.GetFirstRowStorage(tool, "M1"));
            store.UpdateFirstRowStorage(tool, "M1", 100);
            Assert.Equal(100, store.ReadItemSize(tool, "M1", "a.txt"));

            store.UpdateStorage(tool, "M1", "b.txt", 30);
            Assert.Equal(30, store.ReadItemSize(tool, "M1", "b.txt"));

            store.Delete(tool, "M1", "a.txt");
            Assert.Equal(1, store.GetRowCount(tool, "M1"));
            // With a.txt gone, b.txt becomes the first row and reports its 30.
            Assert.Equal(30, store.GetFirstRowStorage(tool, "M1"));

            store.DeleteTable(tool, "M1");
            Assert.Equal(0, store.GetRowCount(tool, "M1"));
            // An empty or dropped table answers -1, the same as a missing item.
            Assert.Equal(-1, store.GetFirstRowStorage(tool, "M1"));
        }

        [Fact]
        public void CryptoRoundTripsNonAsciiText()
        {
            // Mixes CJK, accented letters, tabs and newlines to show the cipher keeps multibyte
            // text and the line and field separators intact.
            string text = "LicStart\n授权 Größe\tÉté\nLicEnd";
            string encrypted = CCryptoHelper.Encrypt(text, "secret");
            Assert.NotEqual(text, encrypted);
            Assert.Equal(text, CCryptoHelper.Decrypt(encrypted, "secret"));
        }

        [Fact]
        public void EnumConversionsTrimQuotesIgnoreCaseAndDefault()
        {
            // Spaces and double quotes are trimmed and case is ignored. Empty and unrecognised
            // input fall back per enum, and only PricingType gives them different values: Fixed
            // for empty, Storage_Account for unknown.
            Assert.Equal(PricingType.Account, ConvertStringEnum.ConvertStringToPricingType(" \"account\" "));
            Assert.Equal(PricingType.Fixed, ConvertStringEnum.ConvertStringToPricingType(""));
            Assert.Equal(PricingType.Storage_Account, ConvertStringEnum.ConvertStringToPricingType("unknown"));

            Assert.Equal(ModuleStatus.Expired, ConvertStringEnum.ConvertStringToModuleStatus("\"EXPIRED\""));
            Assert.Equal(ModuleStatus.NotSubscribed, ConvertStringEnum.ConvertStringToModuleStatus(""));
            Assert.Equal(ModuleStatus.NotSubscribed, ConvertStringEnum.ConvertStringToModuleStatus("unknown"));

            Assert.Equal(ToolVersion.DemoExpired, ConvertStringEnum.ConvertStringToToolVersion("demoexpired"));
            Assert.Equal(ToolVersion.Demo, ConvertStringEnum.ConvertStringToToolVersion(""));
            Assert.Equal(ToolVersion.Demo, ConvertStringEnum.ConvertStringToToolVersion("unknown"));

            Assert.Equal(ItemStatus.Exist, ConvertStringEnum.ConvertStringToItemStatus("\"exist\""));
            Assert.Equal(ItemStatus.Failed, ConvertStringEnum.ConvertStringToItemStatus(""));
            Assert.Equal(ItemStatus.Failed, ConvertStringEnum.ConvertStringToItemStatus("unknown"));
        }

        [Fact]
        public void DatesParseWithAndWithoutFormatAndAddDays()
        {
            Assert.True(CDateTimeHelper.TryParse("2026-01-31 10:20:30", out DateTime exact, "yyyy-MM-dd HH:mm:ss"));
            Assert.Equal(new DateTime(2026, 1, 31, 10, 20, 30), exact);
            Assert.False(CDateTimeHelper.TryParse("31/01/2026", out _, "yyyy-MM-dd HH:mm:ss"));

            DateTime now = DateTime.Now;
            Assert.True(CDateTimeHelper.TryParse(now.ToString(), out DateTime parsed));
            // Compared through ToString because the text form drops the sub-second ticks that Now
            // carries.
            Assert.Equal(now.ToString(), parsed.ToString());

            var fallback = new DateTime(2000, 1, 1);
            Assert.Equal(fallback, CDateTimeHelper.ParseOrDefault("not a date", fallback));
            // Adding 15 days to 31 January crosses the month end to 15 February.
            Assert.Equal(new DateTime(2026, 2, 15), CDateTimeHelper.AddDay(new DateTime(2026, 1, 31), 15));
        }

        [Fact]
        public void ShortNameKeepsCapitalLetters()
        {
            Assert.Equal("ST", new LicenseController(1, "Security Tool").GetShotName("Security Tool"));
        }
    }
}
