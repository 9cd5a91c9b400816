/*
 * Builds the application's startup settings in one constructor. It makes a version string from the
 * assembly's last write time and builds paths under the executable's folder. Device settings are
 * read from FileConfig.xaml in Resource\Dictionary\Files, or set to fixed defaults when that file
 * is absent, and then the interface language is resolved. Callers read the three public struct
 * fields after construction.
 */
using System;
using System.Collections.Generic;

namespace CyberCafeMonitorClient.Attributes
{
    public class Major
    {
        /// <summary>
        /// Version, build-date and mutex fields; AppType, AppInstallType and MainFormCaption are
        /// never set here and stay null.
        /// </summary>
        public struct AppInfomation
        {
            public string AppType;
            public string AppInstallType;
            public string BuildDateVersion;
            public string MainFormCaption;
            public string MutexName;
            public int YearOfBuildDate;
            public int MonthOfBuildDate;
            public int DayOfBuildDate;
        }

        public struct AppPaths
        {
            public string ExeDir;
            public string ResourceDir;
            public string PublicResourceDir;
        }

        public struct AppConfigs
        {
            public int LanguageID;
            public string Language;
            public byte TXpower;
            public byte ReportRate;
            public bool ReportRateIsSave;
            public byte PageTab;
            public byte Debounce;
            public byte Powerdown;
        }

        public struct AppInspections
        {
            public bool ConflictAppExists;
        }

        public struct FirmwareFile
        {
            public List<string> File;
        }

        public Major.AppInfomation AppInfo;
        public Major.AppPaths AppPath;
        public Major.AppConfigs AppConfig;

        public Major()
        {
            // The version follows the file's last write time on disk, so rewriting the assembly
            // file changes it.
            DateTime lastWriteTime = System.IO.File.GetLastWriteTime(GetType().Assembly.Location);

            // Gives "Ver:" plus an eight-digit year, month and day; the three int fields hold the
            // same parts separately.
            this.AppInfo.BuildDateVersion = "Ver:" + lastWriteTime.ToString("yyyyMMdd");
            this.AppInfo.YearOfBuildDate = lastWriteTime.Year;
            this.AppInfo.MonthOfBuildDate = lastWriteTime.Month;
            this.AppInfo.DayOfBuildDate = lastWriteTime.Day;
            this.AppInfo.MutexName = "Internet Cafe Wireless Mouse Software";

            string strExePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The trailing backslash lets later folders be built by plain concatenation, e.g.
            // ExeDir + Resource\Public\.
            this.AppPath.ExeDir = System.IO.Path.GetDirectoryName(strExePath) + "\\";
            this.AppPath.ResourceDir = this.AppPath.ExeDir + @"Resource\";
            this.AppPath.PublicResourceDir = this.AppPath.ResourceDir + @"Public\";
            // The config path is given once here, before ExistIniFile and IniReadValue, which take
            // no path of their own.
            CODE_Utils.Utils_IniFiles.IniFiles(this.AppPath.ResourceDir + @"Dictionary\Files\FileConfig.xaml");

            if (CODE_Utils.Utils_IniFiles.ExistIniFile())
            {
                string strBuildDateVersion;

                strBuildDateVersion = CODE_Utils.Utils_IniFiles.IniReadValue("Version", "Ver");

                // A blank or missing entry keeps the time-based version.
                if (!string.IsNullOrWhiteSpace(strBuildDateVersion))
                {
                    this.AppInfo.BuildDateVersion = strBuildDateVersion;
                }

                // Convert.ToByte accepts 0 to 255; other or non-numeric text throws out of the
                // constructor.
                this.AppConfig.TXpower = Convert.ToByte(CODE_Utils.Utils_IniFiles.IniReadValue("DefaultTX", "Power"));
                this.AppConfig.ReportRate = Convert.ToByte(CODE_Utils.Utils_IniFiles.IniReadValue("DefaultReportRate", "ReportRate"));
                this.AppConfig.ReportRateIsSave = Convert.ToBoolean(CODE_Utils.Utils_IniFiles.IniReadValue("DefaultReportRate", "IsSave"));
                this.AppConfig.PageTab = Convert.ToByte(CODE_Utils.Utils_IniFiles.IniReadValue("Tabs", "ActivePage"));
                this.AppConfig.Debounce = Convert.ToByte(CODE_Utils.Utils_IniFiles.IniReadValue("Debounce", "Value"));
                this.AppConfig.Powerdown = Convert.ToByte(CODE_Utils.Utils_IniFiles.IniReadValue("Powerdown", "Value"));
            }
            else
            {
                // Without the file, ReportRate stays 0 and ReportRateIsSave false as struct
                // defaults.
                this.AppConfig.TXpower = 0;
                this.AppConfig.PageTab = 0;
                this.AppConfig.Debounce = 20;
                this.AppConfig.Powerdown = 60;
            }

            String language = "";
            Ixlevex.Language.Subroutines subroutines = new Ixlevex.Language.Subroutines();

            // Starts from an empty name and maps name to ID and ID back to a name, so Language and
            // LanguageID both come from the name GetLanguageEx returns.
            language = subroutines.GetLanguage(language);

            int languageId = subroutines.GetLanguageID(language);

            this.AppConfig.Language = subroutines.GetLanguageEx(languageId);
            this.AppConfig.LanguageID = subroutines.GetLanguageID(this.AppConfig.Language);
        }
    }
}
