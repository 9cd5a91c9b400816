/*
 * Manages the interface language and maps Windows locale identifiers to language names.
 * CulturesHelper builds a fixed list of cultures when it is constructed. It then picks the culture
 * whose LCID matches the configured language ID, or else the last saved culture. It applies that
 * culture by repointing two merged WPF resource dictionaries at per-culture XAML files and saving
 * the choice in user settings. Subroutines holds stateless lookups: from the current or a given
 * LCID to an English language name with "English" as the fallback, and from a name back to one
 * representative LCID.
 */
using Ixlevex.Language;
using CyberCafeMonitorClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Ixlevex.Language
{
    /// <summary>
    /// Creating an instance is what applies the starting language. ChangeCulture can be called
    /// later to switch, and it accepts only cultures in SupportedCultures.
    /// </summary>
    public class CulturesHelper
    {
        /// <summary>
        /// Filled once in the constructor, in the order of the name list below. The property
        /// returns this same list object, so a caller that modifies it changes what ChangeCulture
        /// will accept.
        /// </summary>
        private List<CultureInfo> SupportedCultureList = new List<CultureInfo>();

        public List<CultureInfo> SupportedCultures
        {
            get { return this.SupportedCultureList; }
        }

        /// <summary>
        /// Starts false for each instance and is set true at the end of the constructor.
        /// </summary>
        private bool FoundInstalledCultures = false;


        /// <summary>
        /// Builds the culture list, then applies a starting culture. The selection step is skipped
        /// when no culture could be created or when no culture has been saved in settings.
        /// </summary>
        public CulturesHelper()
        {
            if (FoundInstalledCultures == false)
            {

                
                // Starts as the invariant culture and is overwritten on each pass of the loop.
                CultureInfo cultureInfo = new CultureInfo("");

                // Names are tried and kept in this order, so SupportedCultures[0] is zh-TW
                // whenever that name resolves.
                List<string> cultureList = new List<string>() {
                    "zh-TW",
                    "zh-CN",
                    "en-US",
                    "ru-RU",
                    "tr-TR",
                    "nl-NL",
                    "fr-FR",
                    "de-DE",
                    "it-IT",
                    "pl-PL",
                    "pt-PT",
                    "es-ES",
                    "ja-JP",
                    "ko-KR"
                };

                // Each name is resolved on its own, so an unknown name drops only that entry.
                foreach (string rstrCultureName in cultureList)
                {
                    //constructor throws exception if CultureInfo is invalid
                    try
                    {
                        // GetCultureInfo returns a cached read-only instance. A name the system
                        // does not know raises an ArgumentException, which is handled below.
                        cultureInfo = CultureInfo.GetCultureInfo(rstrCultureName);
                        if (cultureInfo != null)
                        {
                            SupportedCultureList.Add(cultureInfo);
                        }
                    }
                    catch (ArgumentException ex)
                    {
                        // A caught ArgumentException is rethrown when its Source is set. Only one
                        // with a null Source is swallowed, and that name is then left out of the
                        // list.
                        bool malformedException = ex.Source != null;
                        if (malformedException)
                        {
                            throw;
                        }
                    }
                }



                // DefaultCulture comes from the user settings. When it is null, ChangeCulture is
                // not called and the merged dictionaries are left as they are.
                if (SupportedCultureList.Count > 0 && Properties.Settings.Default.DefaultCulture != null)
                {
                    // -1 marks "no match". The loop stops at the first culture whose LCID equals
                    // the configured language ID; if every name resolved, en-US sits at index 2.
                    int selectedCultureIndex = -1;
                    for (int i = 0; i < SupportedCultureList.Count; i++)
                    {
                        // Matching is by numeric LCID, so a configured 2058 (es-MX in the tables
                        // below) matches nothing, because only es-ES is listed.
                        if (SupportedCultureList[i].LCID == App.Attribute.AppConfig.LanguageID)
                        {
                            selectedCultureIndex = i;
                            break;
                        }
                    }

                    // A configured ID that matches no listed culture falls back to the saved
                    // culture. ChangeCulture also ignores that culture if it is not in the list,
                    // which leaves the resources unchanged.
                    if (selectedCultureIndex == -1)
                    {
                        ChangeCulture(Properties.Settings.Default.DefaultCulture);
                    }
                    else
                    {
                        // Applying the matched culture also saves it as the new default, so a
                        // later start still uses it even if the configured ID then matches
                        // nothing.
                        ChangeCulture(SupportedCultureList[selectedCultureIndex]);
                    }
                }

                FoundInstalledCultures = true;
            }
        }

        /// <summary>
        /// Switches both language resources together. It builds the text and file dictionary paths
        /// for the culture, then finds the single merged dictionary whose GetName() is
        /// "languageResource" and the single one whose GetName() is "fileResource" in
        /// Application.Current.Resources. Setting their Source to the new paths makes WPF reload
        /// them and update DynamicResource references. Single() throws if either name matches no
        /// dictionary or more than one, so each must be declared exactly once.
        /// </summary>
        public void ChangeCulture(CultureInfo culture)
        {
            // Contains uses CultureInfo.Equals, which compares by culture name, so an equal
            // instance built elsewhere is accepted. A culture that is not listed returns with no
            // change and no error.
            if (SupportedCultureList.Contains(culture))
            {
                // siteoforigin resolves against the application's site of origin, so these XAML
                // files are loose files on disk, not compiled resources. The culture formats as
                // its name, so fr-FR gives Resource/Dictionary/Texts/TextDictionary.fr-FR.xaml.
                string textResourcePath = "pack://siteoforigin:,,,/Resource/Dictionary/Texts/TextDictionary." + culture + ".xaml";
                // Setting Source on a new ResourceDictionary loads the file. A missing or
                // malformed file therefore raises an exception here, before the application's
                // merged dictionaries are touched.
                ResourceDictionary dictionary = new ResourceDictionary();
                dictionary.Source = new Uri(textResourcePath, UriKind.Absolute);

                // Built the same way under Files, so fr-FR gives FileDictionary.fr-FR.xaml.
                string fileResourcePath = "pack://siteoforigin:,,,/Resource/Dictionary/Files/FileDictionary." + culture + ".xaml";
                ResourceDictionary fileDictionary = new ResourceDictionary();
                fileDictionary.Source = new Uri(fileResourcePath, UriKind.Absolute);

                (from c in Application.Current.Resources.MergedDictionaries
                 where c.GetName() == "languageResource"
                 select c).Single().Source = new Uri(textResourcePath);

                (from c in Application.Current.Resources.MergedDictionaries
                 where c.GetName() == "fileResource"
                 select c).Single().Source = new Uri(fileResourcePath);

                // The chosen culture is written to user settings and saved at once, so the
                // constructor's fallback picks it up on the next start.
                Properties.Settings.Default.DefaultCulture = culture;
                Properties.Settings.Default.Save();
            }
        }

        private bool CheckApplicationUriValid(string sUriPath)
        {
            try
            {
                Uri uri;
                Uri.TryCreate(sUriPath, UriKind.Absolute, out uri);
                if (Application.GetResourceStream(uri).Stream != null)
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

       
     
    }


    /// <summary>
    /// Stateless name and ID lookups. Each method has its own switch, so a new language must be
    /// added to every table that should know it.
    /// </summary>
    public class Subroutines
    {
        /// <summary>
        /// A non-empty argument is returned as given, without checking. Only an empty string falls
        /// through to the current culture's LCID, and null is returned as null because it is not
        /// equal to "".
        /// </summary>
        public String GetLanguage(String sSpecifyLng)
        {
            String sLanguage = sSpecifyLng;

            if (sLanguage != "")
            {
                return sLanguage;
            }

            // CurrentCulture is the thread's formatting culture, not its UI culture. For example,
            // LCID 2058 gives "Spanish", and any unlisted LCID gives "English".
            switch (System.Globalization.CultureInfo.CurrentCulture.LCID)
            {
                case 1028:  // zh-TW
                case 3076:  // zh-HK
                case 4100:  // zh-SG
                    sLanguage = "ChineseT";
                    break;
                case 2052:
                    sLanguage = "ChineseS";  // zh-CN
                    break;
                case 1049:
                    sLanguage = "Russian";
                    break;
                case 1055:
                    sLanguage = "Turkish";
                    break;
                case 1040:
                case 2064:
                    sLanguage = "Italian";
                    break;
                case 3082:  //es-ES
                case 13322:  //es-CL
                case 4106:  //es-GT
                case 16394:  //es-BO
                case 2058:  //es-MX
                case 5130:  //es-CR
                case 6154:  //es-PA
                case 19466:  //es-NI
                case 7178:  //es-DO
                case 9226:  //es-CO
                case 11274:  //es-AR
                case 8202:  //es-VE
                case 12298:  //es-EC
                case 18442:  //es-HN
                case 20490:  //es-PR
                case 17418:  //es-SV
                case 10250:  //es-PE
                case 14346:  //es-UY
                case 15370:  //es-PY
                    sLanguage = "Spanish";
                    break;
                case 1046:  //pt-BR
                case 2070:
                    sLanguage = "Portuguese";  //pt-PT
                    break;
                case 1036:  //fr-FR
                case 2060:  //fr-BE
                case 3084:  //fr-CA
                case 4108:  //fr-CH
                case 5132:  //fr-LU
                case 6156:  //fr-MC
                    sLanguage = "French";
                    break;
                case 1043:  //nl-NL
                case 2067:  //nl-BE
                    sLanguage = "Dutch";
                    break;
                case 1031:  //de-DE
                case 2055:  //de-CH
                case 3079:  //de-AT
                case 4103:  //de-LU
                case 5127:  //de-LI
                    sLanguage = "German";
                    break;
                case 1045:  //pl-PL
                    sLanguage = "Polish";
                    break;
                case 1041:  //ja-JP
                    sLanguage = "Japanese";
                    break;
                case 1042:  //ko-KR
                    sLanguage = "Korean";
                    break;
                case 1057:  //id-ID
                    sLanguage = "Indonesian";
                    break;
                case 1029:  //cs-CZ
                    sLanguage = "Czech";
                    break;
                case 1048:  //ro-RO
                case 2072:  //ro-MD
                    sLanguage = "Romanian";
                    break;
                case 1086:  //ms-MY
                case 2110:  //ms-BN
                    sLanguage = "Malay";
                    break;
                case 1053:  //sv-SE
                case 2077:  //sv-FI
                    sLanguage = "Swedish";
                    break;
                case 1066:  //vi-VN
                    sLanguage = "Vietnamese";
                    break;
                case 1044:  //nb-NO
                case 2068:  //nn-NO
                    sLanguage = "Norwegian";
                    break;
                case 1035:  //fi-FI
                    sLanguage = "Finnish";
                    break;
                case 1038:  //hu-HU
                    sLanguage = "Hungarian";
                    break;
                case 1026:  //bg-BG
                    sLanguage = "Bulgarian";
                    break;
                case 1032:  //el-GR
                    sLanguage = "Greek";
                    break;
                case 1050:  //hr-HR
                    sLanguage = "Croatian";
                    break;
                case 1030:  //da-DK
                    sLanguage = "Danish";
                    break;
                case 1065:  //fa-IR
                    sLanguage = "Persian";
                    break;
                case 1025:  //ar-SA
                case 5121:  //ar-DZ
                case 2049:  //ar-IQ
                case 15361:  //ar-BH
                case 3073:  //ar-EG
                case 11265:  //ar-JO
                case 13313:  //ar-KW
                case 12289:  //ar-LB
                case 4097:  //ar-LY
                case 6145:  //ar-MA
                case 8193:  //ar-OM
                case 16385:  //ar-QA
                case 10241:  //ar-SY
                case 7169:  //ar-TN
                case 14337:  //ar-AE
                case 9217:  //ar-YE
                    sLanguage = "Arabic";
                    break;
                case 1061:  //et-EE
                    sLanguage = "Estonian";
                    break;
                case 1068:  //az-Latn-AZ
                case 2092:  //az-Cyrl-AZ
                    sLanguage = "Azerbaijan";
                    break;
                case 1071:  //mk-MK
                    sLanguage = "Macedonian";
                    break;
                case 1054:  //th-TH
                    sLanguage = "Thai";
                    break;
                case 1051:  //sk-SK
                    sLanguage = "Slovak";
                    break;
                // Any LCID not matched above ends here, including neutral cultures and unlisted
                // regional ones.
                default:
                    sLanguage = "English";
                    break;
            }

            return sLanguage;
        }

        /// <summary>
        /// Uses the same table as GetLanguage, applied to the LCID passed in instead of the current
        /// culture. Unknown values, including 0, give "English".
        /// </summary>
        public String GetLanguageByLCID(int iLCID)
        {
            String sLanguage = "";

            switch (iLCID)
            {
                case 1028:  // zh-TW
                case 3076:  // zh-HK
                case 4100:  // zh-SG
                    sLanguage = "ChineseT";
                    break;
                case 2052:
                    sLanguage = "ChineseS";  // zh-CN
                    break;
                case 1049:
                    sLanguage = "Russian";
                    break;
                case 1055:
                    sLanguage = "Turkish";
                    break;
                case 1040:
                case 2064:
                    sLanguage = "Italian";
                    break;
                case 3082:  //es-ES
                case 13322:  //es-CL
                case 4106:  //es-GT
                case 16394:  //es-BO
                case 2058:  //es-MX
                case 5130:  //es-CR
                case 6154:  //es-PA
                case 19466:  //es-NI
                case 7178:  //es-DO
                case 9226:  //es-CO
                case 11274:  //es-AR
                case 8202:  //es-VE
                case 12298:  //es-EC
                case 18442:  //es-HN
                case 20490:  //es-PR
                case 17418:  //es-SV
                case 10250:  //es-PE
                case 14346:  //es-UY
                case 15370:  //es-PY
                    sLanguage = "Spanish";
                    break;
                case 1046:  //pt-BR
                case 2070:
                    sLanguage = "Portuguese";  //pt-PT
                    break;
                case 1036:  //fr-FR
                case 2060:  //fr-BE
                case 3084:  //fr-CA
                case 4108:  //fr-CH
                case 5132:  //fr-LU
                case 6156:  //fr-MC
                    sLanguage = "French";
                    break;
                case 1043:  //nl-NL
                case 2067:  //nl-BE
                    sLanguage = "Dutch";
                    break;
                case 1031:  //de-DE
                case 2055:  //de-CH
                case 3079:  //de-AT
                case 4103:  //de-LU
                case 5127:  //de-LI
                    sLanguage = "German";
                    break;
                case 1045:  //pl-PL
                    sLanguage = "Polish";
                    break;
                case 1041:  //ja-JP
                    sLanguage = "Japanese";
                    break;
                case 1042:  //ko-KR
                    sLanguage = "Korean";
                    break;
                case 1057:  //id-ID
                    sLanguage = "Indonesian";
                    break;
                case 1029:  //cs-CZ
                    sLanguage = "Czech";
                    break;
                case 1048:  //ro-RO
                case 2072:  //ro-MD
                    sLanguage = "Romanian";
                    break;
                case 1086:  //ms-MY
                case 2110:  //ms-BN
                    sLanguage = "Malay";
                    break;
                case 1053:  //sv-SE
                case 2077:  //sv-FI
                    sLanguage = "Swedish";
                    break;
                case 1066:  //vi-VN
                    sLanguage = "Vietnamese";
                    break;
                case 1044:  //nb-NO
                case 2068:  //nn-NO
                    sLanguage = "Norwegian";
                    break;
                case 1035:  //fi-FI
                    sLanguage = "Finnish";
                    break;
                case 1038:  //hu-HU
                    sLanguage = "Hungarian";
                    break;
                case 1026:  //bg-BG
                    sLanguage = "Bulgarian";
                    break;
                case 1032:  //el-GR
                    sLanguage = "Greek";
                    break;
                case 1050:  //hr-HR
                    sLanguage = "Croatian";
                    break;
                case 1030:  //da-DK
                    sLanguage = "Danish";
                    break;
                case 1065:  //fa-IR
                    sLanguage = "Persian";
                    break;
                case 1025:  //ar-SA
                case 5121:  //ar-DZ
                case 2049:  //ar-IQ
                case 15361:  //ar-BH
                case 3073:  //ar-EG
                case 11265:  //ar-JO
                case 13313:  //ar-KW
                case 12289:  //ar-LB
                case 4097:  //ar-LY
                case 6145:  //ar-MA
                case 8193:  //ar-OM
                case 16385:  //ar-QA
                case 10241:  //ar-SY
                case 7169:  //ar-TN
                case 14337:  //ar-AE
                case 9217:  //ar-YE
                    sLanguage = "Arabic";
                    break;
                case 1061:  //et-EE
                    sLanguage = "Estonian";
                    break;
                case 1068:  //az-Latn-AZ
                case 2092:  //az-Cyrl-AZ
                    sLanguage = "Azerbaijan";
                    break;
                case 1071:  //mk-MK
                    sLanguage = "Macedonian";
                    break;
                case 1054:  //th-TH
                    sLanguage = "Thai";
                    break;
                case 1051:  //sk-SK
                    sLanguage = "Slovak";
                    break;
                default:
                    sLanguage = "English";
                    break;
            }

            return sLanguage;
        }

        /// <summary>
        /// An LCID of 0 stands for the current culture. This table is shorter than
        /// GetLanguageByLCID's and stops at Korean, so 1057 gives "English" here but "Indonesian"
        /// there.
        /// </summary>
        public String GetLanguageEx(int iLCID)
        {
            String sLanguage = "";
            if (iLCID == 0)
            {
                iLCID = System.Globalization.CultureInfo.CurrentCulture.LCID;
            }

            switch (iLCID)
            {
                case 1028:  // zh-TW
                case 3076:  // zh-HK
                case 4100:  // zh-SG
                    sLanguage = "ChineseT";
                    break;
                case 2052:
                    sLanguage = "ChineseS";  // zh-CN
                    break;
                case 1049:
                    sLanguage = "Russian";
                    break;
                case 1055:
                    sLanguage = "Turkish";
                    break;
                case 1040:
                case 2064:
                    sLanguage = "Italian";
                    break;
                case 3082:  //es-ES
                case 13322:  //es-CL
                case 4106:  //es-GT
                case 16394:  //es-BO
                case 2058:  //es-MX
                case 5130:  //es-CR
                case 6154:  //es-PA
                case 19466:  //es-NI
                case 7178:  //es-DO
                case 9226:  //es-CO
                case 11274:  //es-AR
                case 8202:  //es-VE
                case 12298:  //es-EC
                case 18442:  //es-HN
                case 20490:  //es-PR
                case 17418:  //es-SV
                case 10250:  //es-PE
                case 14346:  //es-UY
                case 15370:  //es-PY
                    sLanguage = "Spanish";
                    break;
                case 1046:  //pt-BR
                case 2070:
                    sLanguage = "Portuguese";  //pt-PT
                    break;
                case 1036:  //fr-FR
                case 2060:  //fr-BE
                case 3084:  //fr-CA
                case 4108:  //fr-CH
                case 5132:  //fr-LU
                case 6156:  //fr-MC
                    sLanguage = "French";
                    break;
                case 1043:  //nl-NL
                case 2067:  //nl-BE
                    sLanguage = "Dutch";
                    break;
                case 1031:  //de-DE
                case 2055:  //de-CH
                case 3079:  //de-AT
                case 4103:  //de-LU
                case 5127:  //de-LI
                    sLanguage = "German";
                    break;
                case 1045:  //pl-PL
                    sLanguage = "Polish";
                    break;
                case 1041:  //ja-JP
                    sLanguage = "Japanese";
                    break;
                case 1042:  //ko-KR
                    sLanguage = "Korean";
                    break;
                // Every LCID listed after Korean in the longer tables, such as 1029 or 1066, lands
                // here.
                default:
                    sLanguage = "English";
                    break;
            }

            return sLanguage;
        }

        /// <summary>
        /// Reverse lookup by exact, case-sensitive comparison with the names the other methods
        /// return. Each name yields one representative LCID, which may be a regional variant; for
        /// example, "German" gives 3079. Passing the result to GetLanguageByLCID returns the same
        /// name. Any other string, null included, gives 1033, which those tables send to their
        /// default "English" case.
        /// </summary>
        public Int32 GetLanguageID(String sLanguage)
        {
            if (sLanguage == "ChineseT")
            { return 1028; }
            else if (sLanguage == "ChineseS")
            { return 2052; }
            else if (sLanguage == "Russian")
            { return 1049; }
            else if (sLanguage == "Turkish")
            { return 1055; }
            else if (sLanguage == "Italian")
            { return 1040; }
            else if (sLanguage == "Spanish")
            {
                return 11274;  //es-AR
            }
            else if (sLanguage == "Portuguese")
            {
                return 1046;  //pt-BR
            }
            else if (sLanguage == "French")
            {
                return 2060;  //fr-BE
            }
            else if (sLanguage == "Dutch")
            {
                return 2067;  //nl-BE
            }
            else if (sLanguage == "German")
            {
                return 3079;  //de-AT
            }
            else if (sLanguage == "Japanese")
            { return 1041; }
            else if (sLanguage == "Korean")
            { return 1042; }
            else if (sLanguage == "Polish")
            { return 1045; }
            else if (sLanguage == "Indonesian")
            { return 1057; }
            else if (sLanguage == "Czech")
            { return 1029; }
            else if (sLanguage == "Romanian")
            {
                return 1048;  //ro-RO
            }
            else if (sLanguage == "Malay")
            {
                return 1086;  //ms-MY
            }
            else if (sLanguage == "Swedish")
            {
                return 1053;  //sv-SE
            }
            else if (sLanguage == "Vietnamese")
            { return 1066; }
            else if (sLanguage == "Norwegian")
            {
                return 1044;  //nb-NO
            }
            else if (sLanguage == "Finnish")
            { return 1035; }
            else if (sLanguage == "Hungarian")
            { return 1038; }
            else if (sLanguage == "Bulgarian")
            { return 1026; }
            else if (sLanguage == "Greek")
            { return 1032; }
            else if (sLanguage == "Croatian")
            { return 1050; }
            else if (sLanguage == "Danish")
            { return 1030; }
            else if (sLanguage == "Persian")
            { return 1065; }
            else if (sLanguage == "Arabic")
            {
                return 1025;  //ar-SA
            }
            else if (sLanguage == "Estonian")
            { return 1061; }
            else if (sLanguage == "Azerbaijan")
            {
                return 1068;  //az-Latn-AZ
            }
            else if (sLanguage == "Macedonian")
            { return 1071; }
            else if (sLanguage == "Thai")
            { return 1054; }
            else if (sLanguage == "Slovak")
            { return 1051; }
            else
            { return 1033; }
        }
    
    }
}
