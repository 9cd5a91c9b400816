using CyberCafeMonitorClient.Attributes;
using Ixlevex.Language;
using System;
using System.Globalization;
using System.IO;
using Xunit;

// The dongle stand-in and FileConfig.xaml are shared by every test, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyberCafeMonitorClient.Tests
{
    public class MajorTests
    {
        private static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "Resource", "Dictionary", "Files", "FileConfig.xaml");

        private static string TimeBasedVersion()
        {
            return "Ver:" + File.GetLastWriteTime(typeof(Major).Assembly.Location).ToString("yyyyMMdd");
        }

        private static void AssertDefaults(Major major)
        {
            Assert.Equal(TimeBasedVersion(), major.AppInfo.BuildDateVersion);
            Assert.Equal("Internet Cafe Wireless Mouse Software", major.AppInfo.MutexName);
            Assert.Equal(0, major.AppConfig.TXpower);
            Assert.Equal(0, major.AppConfig.ReportRate);
            Assert.False(major.AppConfig.ReportRateIsSave);
            Assert.Equal(0, major.AppConfig.PageTab);
            Assert.Equal(20, major.AppConfig.Debounce);
            Assert.Equal(60, major.AppConfig.Powerdown);
        }

        [Fact]
        public void ShippedConfigIsReadWithItsValues()
        {
            Assert.True(File.Exists(ConfigPath));

            AssertDefaults(new Major());
        }

        [Fact]
        public void MissingConfigGivesTheDefaults()
        {
            File.Move(ConfigPath, ConfigPath + ".moved");
            try
            {
                AssertDefaults(new Major());
            }
            finally
            {
                File.Move(ConfigPath + ".moved", ConfigPath);
            }
        }

        [Fact]
        public void ConfigValuesReplaceTheDefaults()
        {
            string shipped = File.ReadAllText(ConfigPath);
            File.WriteAllText(ConfigPath, "[Version]\nVer=Ver:2.1.0\n[DefaultTX]\nPower=3\n[DefaultReportRate]\nReportRate=2\nIsSave=True\n"
                + "[Tabs]\nActivePage=1\n[Debounce]\nValue=8\n[Powerdown]\nValue=30\n");
            try
            {
                Major major = new Major();

                Assert.Equal("Ver:2.1.0", major.AppInfo.BuildDateVersion);
                Assert.Equal(3, major.AppConfig.TXpower);
                Assert.Equal(2, major.AppConfig.ReportRate);
                Assert.True(major.AppConfig.ReportRateIsSave);
                Assert.Equal(1, major.AppConfig.PageTab);
                Assert.Equal(8, major.AppConfig.Debounce);
                Assert.Equal(30, major.AppConfig.Powerdown);
            }
            finally
            {
                File.WriteAllText(ConfigPath, shipped);
            }
        }

        [Theory]
        [InlineData("de-DE", "German", 3079)]
        [InlineData("is-IS", "English", 1033)]
        public void LanguageFollowsTheCurrentCulture(string culture, string language, int languageId)
        {
            CultureInfo current = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            try
            {
                Major major = new Major();

                Assert.Equal(language, major.AppConfig.Language);
                Assert.Equal(languageId, major.AppConfig.LanguageID);
            }
            finally
            {
                CultureInfo.CurrentCulture = current;
            }
        }

        [Fact]
        public void LookupsKeepTheirOwnTables()
        {
            Subroutines subroutines = new Subroutines();

            Assert.Equal("Klingon", subroutines.GetLanguage("Klingon"));
            Assert.Equal("Indonesian", subroutines.GetLanguageByLCID(1057));
            Assert.Equal("English", subroutines.GetLanguageEx(1057));
            Assert.Equal(1033, subroutines.GetLanguageID("Klingon"));
        }
    }
}
