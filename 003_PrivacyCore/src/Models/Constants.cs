/*
 * Constants are grouped into nested static classes: stored setting names, registry key and value
 * names, relative file and registry paths, analytics labels, browser display names and certificate
 * allow-lists. Apart from AppSettingsConfig.debugLogging, every field is static readonly rather
 * than const. Each value is therefore set at run time, no later than the first read of a field of
 * its own nested class, and is not copied into calling code at compile time. That timing matters
 * for AvatarConst, whose MaxAvatarId reads the running product. AppSettingsConfig holds the only
 * state here that can change while the program runs.
 */
using System;
using System.Security.Cryptography;

namespace PrivacyCore.Models
{
    public static class Constants
    {
        /// <summary>
        /// MaxRetry and LastNCheck are both 5 and MinAvatarId is 1, and what they bound is up to
        /// their callers. AvatarAdjective has 56 entries and AvatarNoun 77, so picking one word
        /// from each gives 56 × 77 = 4312 index pairs.
        /// </summary>
        public static class AvatarConst
        {
            public static readonly int MaxRetry = 5;
            public static readonly int LastNCheck = 5;
            public static readonly int MinAvatarId = 1;
            /// <summary>
            /// Resolved once, when AvatarConst is first touched, so PrivacyCore.Instance.Product
            /// must already be set by then. A later change of product does not alter the bound. The
            /// VelrarenAntiTrack product gets ids 1 to 30 and every other product 1 to 110.
            /// </summary>
            public static readonly int MaxAvatarId = (PrivacyCore.Instance.Product == Enum.Products.VelrarenAntiTrack) ? 30 : 110;
            /// <summary>
            /// All of AvatarConst's fields are set together when the class initializes, so the
            /// first read of this array also evaluates MaxAvatarId and needs PrivacyCore.Instance
            /// to be ready.
            /// </summary>
            public static readonly string[] AvatarAdjective = new string[] { "Agreeable", "Ambitious", "Brave", "Calm", "Delightful", "Eager", "Hopeful", "Faithful", "Gentle", "Happy", "Jolly", "Fierce", "Grumpy", "Mysterious", "Dazzling", "Elegant", "Beautiful", "Lit", "Better", "Careful", "Clever", "Famous", "Gifted", "Helpful", "Odd", "Powerful", "Shy", "Vast", "Echoing", "Faint", "Howling", "Melodic", "Quiet", "Rhythmic", "Screeching", "Squeaking", "Thundering", "Whispering", "Cool", "Fresh", "Sweet", "Breezy", "Cold", "Cool", "Dry", "Fluffy", "Freezing", "Sharp", "Strong", "Wooden", "Substantial", "Brazen", "Silly", "Whacky", "Whimsical", "Quick" };
            public static readonly string[] AvatarNoun = new string[] { "Mountain", "Estate", "Ocean", "Building", "Companion", "Moon", "Communicator", "Photo", "Eyes", "Light", "Sun", "Suitcase", "Flower", "Movie", "Train", "Book", "Phone", "Match", "Speaker", "Clock", "Pen", "Violin", "Raft", "Snow", "Rain", "Music", "Tablecloth", "Tail", "Ship", "Hero", "Word", "Business", "Magazine", "Side", "Lid", "Power", "Hour", "Game", "Line", "Law", "Car", "Leader", "Minute", "Idea", "Identity", "Back", "Other", "Level", "Office", "Door", "Art", "Battle", "Party", "Result", "Change", "Morning", "Reason", "Research", "Moment", "Air", "Boat", "Motorcycle", "Skate", "Rink", "Map", "Cereal", "Ghost", "Cornmeal", "Anchor", "Forest", "Glacier", "Jungle", "Cliff", "Cloud", "Unity", "Drone", "Card" };
        }

        /// <summary>
        /// Callers use the string value, not the field name, so a field can be renamed freely, but
        /// changing a value points to a different key. Several values differ from their field
        /// names, e.g. AppVersion is app_version and TrackingAttemptsBlocked_Total is
        /// TrackingAttemptsBlocked.
        /// </summary>
        public static class ConfigKey
        {
            public static readonly string ActivationKey = "ActivationKey";
            public static readonly string ActivatedLastUpdatedOn = "ActivatedLastUpdatedOn";
            public static readonly string AllowHttpsTracking = "AllowHttpsTracking"; 
            public static readonly string AppVersion = "app_version";
            public static readonly string BasicActivationKey = "BasicActivationKey";
            public static readonly string BasicCallout = "BasicCallout";
            public static readonly string BasicCalloutSuccess = "BasicCalloutSuccess";
            public static readonly string ClearCookiesInterval = "ClearCookiesInterval";
            /// <summary>
            /// The All key and one key per browser suffix (CH, Edge, FF, IE, Opera) follow one
            /// pattern. The same five suffixes recur in the CookieClearInterval and
            /// ScheduleClearCookies groups below.
            /// </summary>
            public static readonly string ClearDataSelectionSetting = "ClearDataSelectionSetting";
            public static readonly string ClearDataSelectionSettingAll = "ClearDataSelectionSettingAll";
            public static readonly string ClearDataSelectionSettingCH = "ClearDataSelectionSettingCH";
            public static readonly string ClearDataSelectionSettingEdge = "ClearDataSelectionSettingEdge";
            public static readonly string ClearDataSelectionSettingFF = "ClearDataSelectionSettingFF";
            public static readonly string ClearDataSelectionSettingIE = "ClearDataSelectionSettingIE";
            public static readonly string ClearDataSelectionSettingOpera = "ClearDataSelectionSettingOpera";
            public static readonly string CommandArgs = "CommandArgs";
            public static readonly string CookieClearedByWeek = "CookieClearedByWeek";
            public static readonly string CookieClearedToday = "CookieClearedToday";
            public static readonly string CookieClearIntervalCH = "CookieClearIntervalCH";
            public static readonly string CookieClearIntervalEdge = "CookieClearIntervalEdge";
            public static readonly string CookieClearIntervalFF = "CookieClearIntervalFF";
            public static readonly string CookieClearIntervalIE = "CookieClearIntervalIE";
            public static readonly string CookieClearIntervalOpera = "CookieClearIntervalOpera";
            public static readonly string CookiesLastCleared = "CookiesLastCleared";
            public static readonly string EliteCalloutSuccess = "EliteCalloutSuccess";
            public static readonly string EnableDigitalFingerprintObfuscation = "EnableDigitalFingerprintObfuscation";
            public static readonly string EnabledSchedCookieClearing = "EnabledSchedCookieClearing";
            public static readonly string EpochAtActivation = "EpochAtActivation";
            public static readonly string EpochAtEliteActivation = "EpochAtEliteActivation";
            /// <summary>
            /// These two keys start in lower case, in both field and value, unlike the other Epoch
            /// keys.
            /// </summary>
            public static readonly string epochAtLicenseActivate = "epochAtLicenseActivate";
            public static readonly string epochAtLicenseDisabled = "epochAtLicenseDisabled";
            public static readonly string EpochAtPlusActivation = "EpochAtPlusActivation";
            public static readonly string EpochAtTrialActivate = "EpochAtTrialActivate";
            public static readonly string FontPath = "Fonts_Path";
            public static readonly string FFPluginPath = "FF_PluginPath";
            public static readonly string FreeCalloutSuccess = "FreeCalloutSuccess";
            /// <summary>
            /// These suffixes are upper case (EDGE, OPERA), unlike the mixed-case suffixes of the
            /// cookie groups, and the group adds a NetFilter entry.
            /// </summary>
            public static readonly string GlobalFGChangesCH = "GlobalFGChangesCH";
            public static readonly string GlobalFGChangesEDGE = "GlobalFGChangesEDGE";
            public static readonly string GlobalFGChangesFF = "GlobalFGChangesFF";
            public static readonly string GlobalFGChangesIE = "GlobalFGChangesIE";
            public static readonly string GlobalFGChangesNetFilter = "GlobalFGChangesNetFilter";
            public static readonly string GlobalFGChangesOPERA = "GlobalFGChangesOPERA";
            public static readonly string GUID = "GUID";
            public static readonly string HasSeenHowTo = "HasSeenHowTo";
            /// <summary>
            /// Here the field starts in upper case but the value in lower case, as with
            /// StartVelrarenAtBoot and StartMIDALINAtBoot; only the value matters to a lookup.
            /// </summary>
            public static readonly string HasSuccessfulExit = "hasSuccessfulExit";
            public static readonly string InstallDate = "InstallDate";
            public static readonly string IsEliteAvailable = "IsEliteAvailable";
            public static readonly string IsFingerprintNotify = "IsFingerprintNotify";
            public static readonly string IsFreemiumAvailable = "IsFreemiumAvailable";
            public static readonly string IsSaveMySetting = "IsSaveMySetting";
            public static readonly string IsTrackingNotify = "IsTrackingNotify";
            public static readonly string LastProtectionTime = "LastProtectionTime";
            public static readonly string LastShownTrackingActivityID = "LastShownTrackingActivityID";
            public static readonly string LastSixDaysData = "LastSixDaysData";
            public static readonly string LastSixMonthsData = "LastSixMonthsData";
            public static readonly string LicenseType = "LicenseType";
            public static readonly string MinimizedAtStart = "MinimizedAtStart";
            public static readonly string NextTrackingIDChangeIn = "NextTrackingIDChangeIn";
            public static readonly string OnBoardingSteps = "OnBoardingSteps";
            public static readonly string ScheduleClearCookiesCH = "ScheduleClearCookiesCH";
            public static readonly string ScheduleClearCookiesEdge = "ScheduleClearCookiesEdge";
            public static readonly string ScheduleClearCookiesFF = "ScheduleClearCookiesFF";
            public static readonly string ScheduleClearCookiesIE = "ScheduleClearCookiesIE";
            public static readonly string ScheduleClearCookiesOpera = "ScheduleClearCookiesOpera";
            public static readonly string StartVelrarenAtBoot = "startVelrarenAtBoot";
            public static readonly string StartMIDALINAtBoot = "startMIDALINAtBoot";
            public static readonly string TotalCookiesCleared = "TotalCookiesCleared";
            /// <summary>
            /// The values keep Trackign as written, and those of the TrackignDetailsChrome and
            /// TrackignDetailsFirefox fields use the full browser name without spaces, e.g.
            /// TrackignDetailsGoogleChrome. Keep them exact to reach existing entries.
            /// </summary>
            public static readonly string TrackignDetailsAutomatic = "TrackignDetailsAutomatic";
            public static readonly string TrackignDetailsChrome = "TrackignDetailsGoogleChrome";
            public static readonly string TrackignDetailsFirefox = "TrackignDetailsMozillaFirefox";
            public static readonly string TrackignDetailsOpera = "TrackignDetailsOpera";
            public static readonly string TrackingAttemptInterval = "TrackingAttemptInterval";
            /// <summary>
            /// The Blocked counters come per period (Today, Yesterday, Week, Month, Year), plus
            /// CurrentID and a total whose value has no suffix.
            /// </summary>
            public static readonly string TrackingAttemptsBlocked_CurrentID = "TrackingAttemptsBlocked_CurrentID";
            public static readonly string TrackingAttemptsBlocked_Month = "TrackingAttemptsBlocked_Month";
            public static readonly string TrackingAttemptsBlocked_Today = "TrackingAttemptsBlocked_Today";
            public static readonly string TrackingAttemptsBlocked_Total = "TrackingAttemptsBlocked";
            public static readonly string TrackingAttemptsBlocked_Week = "TrackingAttemptsBlocked_Week";
            public static readonly string TrackingAttemptsBlocked_Year = "TrackingAttemptsBlocked_Year";
            public static readonly string TrackingAttemptsBlocked_Yesterday = "TrackingAttemptsBlocked_Yesterday";
            /// <summary>
            /// The Cleared counters cover only Today, Week, Month and Year, with no Yesterday,
            /// total or CurrentID entry.
            /// </summary>
            public static readonly string TrackingAttemptsCleared_Month = "TrackingAttemptsCleared_Month";
            public static readonly string TrackingAttemptsCleared_Today = "TrackingAttemptsCleared_Today";
            public static readonly string TrackingAttemptsCleared_Week = "TrackingAttemptsCleared_Week";
            public static readonly string TrackingAttemptsCleared_Year = "TrackingAttemptsCleared_Year";
            public static readonly string UserEmail = "UserEmail";
        }

        /// <summary>
        /// A single key name; EllaLio is also a Products member and a table name in DBTables.
        /// </summary>
        public static class EllaLioEntryKey
        {
            public static readonly string EllaLioEntryDate = "EllaLioEntryDate";
        }

        /// <summary>
        /// These are value names only and hold no key path. Each product brand has a protection
        /// flag and an installed-date name. debugLogging shares its name with
        /// AppSettingsConfig.debugLogging, but nothing in this class links the two.
        /// </summary>
        public static class HKCURegistryKey
        {
            public static readonly string VelrarenIDProtection = "VelrarenIDProtection";
            public static readonly string velrarenInstalledDate = "velrarenInstalledDate";
            public static readonly string AVGIDProtection = "AVGIDProtection";
            public static readonly string midalinInstalledDate = "midalinInstalledDate";
            public static readonly string MIDALINAntiTrack = "MIDALINAntiTrack";
            public static readonly string debugLogging = "debugLogging";
        }

        /// <summary>
        /// InstallDate has the same string as ConfigKey.InstallDate. Two of the native messaging
        /// names are dotted, in reverse-domain style, while the one in the FF field is a single
        /// word.
        /// </summary>
        public static class HKLMRegistryKey
        {
            public static readonly string InstallDate = "InstallDate";
            public static readonly string MIDALINChromeNativeMessaging = "com.midalin.antitrack.chrome";
            public static readonly string MIDALINOperaNativeMessaging = "com.midalin.antitrack.opera";
            public static readonly string AVGFFNativeMessaging  = "MIDALINAntiTrackNativeMessaging";
        }

        /// <summary>
        /// These strings are used as table names, so a change here must match the database.
        /// </summary>
        public static class DBTables
        {
            public static readonly string Config = "Config";
            public static readonly string EllaLioEntries = "EllaLioEntries";
        }

        /// <summary>
        /// No entry is rooted at a drive, so each one needs a base folder. The Edge entries begin
        /// with a backslash, which Path.Combine treats as rooted, so Path.Combine(base,
        /// EdgeCookiePath) returns the Edge part alone. Plain concatenation keeps the base, e.g.
        /// package folder + EdgeCookiePath + EdgeOneCookiePath ends in
        /// \AC\#!001\MicrosoftEdge\Cookies.
        /// </summary>
        public static class CookieLocations
        {
            public static readonly string ChromeUserCookiePath = @"Application Data\Google\Chrome\User Data\Default\Cookies";
            public static readonly string OperaCookiePath = @"Opera Software\Opera Stable\Cookies";
            public static readonly string IECookiePath = @"Microsoft\Windows\Cookies";
            public static readonly string IEFlashSharedPath = @"Macromedia\Flash Player\#SharedObjects";
            public static readonly string IEMacromediaFlashPath = @"Macromedia\Flash Player\macromedia.com";
            public static readonly string EdgeCookiePath = @"\Packages\Microsoft.MicrosoftEdge_8wekyb3d8bbwe";
            public static readonly string EdgeOneCookiePath = @"\AC\#!001\MicrosoftEdge\Cookies";
            public static readonly string EdgeTwoCookiePath = @"\AC\#!002\MicrosoftEdge\Cookies";
            public static readonly string EdgeBaseCookiePath = @"\AC\MicrosoftEdge\Cookies";
            /// <summary>
            /// The two DOMStore entries mirror the #!001 and #!002 cookie entries, with
            /// User\Default\DOMStore in place of Cookies.
            /// </summary>
            public static readonly string EdgeOneUserStore = @"\AC\#!001\MicrosoftEdge\User\Default\DOMStore";
            public static readonly string EdgeTwoUserStore = @"\AC\#!002\MicrosoftEdge\User\Default\DOMStore";
        }

        /// <summary>
        /// Strings for Google Analytics hits. EndUri holds only the scheme and host, with no path
        /// or trailing slash, so any path is added after it.
        /// </summary>
        public static class GAConfig
        {
            public static readonly string EndUri = "https://www.google-analytics.com";

            /// <summary>
            /// Screen names are lower case with spaces, and the popup screens end in popup. For
            /// example, MyTracks_ClearData here is clear data popup, while
            /// EventAction.MyTracks_ClearData is clear data.
            /// </summary>
            public static class Screenview
            {
                public static readonly string WelcomeScreen = "welcome";
                public static readonly string Dashboard = "dashboard";
                public static readonly string Browsers = "browsers";
                public static readonly string MyTracks = "my tracks";
                public static readonly string Reports = "reports";
                public static readonly string Reports_TrackingActivity = "reports tracking activity";
                public static readonly string Reports_FingerprintChanges = "reports fingerprint changes";
                public static readonly string Reports_PrivacyScore = "reports privacy score";
                public static readonly string MyTracks_ClearData = "clear data popup";
                public static readonly string Settings = "settings popup";
                public static readonly string MyTracks_OpenWhitelist = "open whitelist popup";
                public static readonly string Browsers_ExtensionInstruction = "extension instruction popup";
                public static readonly string ReActivatePopup = "re-activate popup";
            }

            /// <summary>
            /// Dashboard, MyTracks and Browsers share their strings with the Screenview fields of
            /// the same names, though the classes are separate.
            /// </summary>
            public static class EventCategory
            {
                public static readonly string Installation = "installation";
                public static readonly string Dashboard = "dashboard";
                public static readonly string Licensing = "licensing";
                public static readonly string MyTracks = "my tracks";
                public static readonly string Browsers = "browsers";
                public static readonly string System = "system";
            }

            public static class EventLabel
            {
                public static readonly string Click = "click";
                public static readonly string Timer = "timer";
                public static readonly string Done = "done";
            }

            /// <summary>
            /// All actions are lower case except the three Activation entries, which use
            /// capitalized words.
            /// </summary>
            public static class EventAction
            {
                public static readonly string Updates = "updates";
                public static readonly string ActivationSuccess = "Activation Success";
                public static readonly string ReActivationSuccess = "ReActivation Success";
                public static readonly string ActivationFailure = "Activation Failure";
                public static readonly string ImproveMyPrivacyScore = "improve my privacy score";
                public static readonly string ClearTrackingActivity = "clear tracking activity";
                public static readonly string ClearFPChangeHistoryActivity = "clear fingerprint change history";
                public static readonly string MyTracks_ClearData = "clear data";
                public static readonly string MyTracks_OpenWhitelist = "open whitelist";
                public static readonly string Browsers_Enable = "enable";
                public static readonly string Minimize = "minimize";
                public static readonly string Hide = "hide";
                public static readonly string Close = "close";
            }

            /// <summary>
            /// Each activation failure has a text form and a numeric form kept as a string, paired
            /// by name as X and XInt, with the numbers running from 3 to 6.
            /// </summary>
            public static class EventValue
            {
                public static readonly string ActivationKeyNotFound = "activation key cannot be found";
                public static readonly string ActivationKeyNotFoundInt = "3";
                public static readonly string ActivationKeyMaxActivation = "activation key already used max activations";
                public static readonly string ActivationKeyMaxActivationInt = "4";
                public static readonly string AccountDisabled = "account disabled";
                public static readonly string AccountDisabledInt = "5";
                public static readonly string ActivationFailureUnknown = "unknown";
                public static readonly string ActivationFailureUnknownInt = "6";
            }
        }
        
        public static class RegistryPath
        {
            public static readonly string VelrarenPath = @"SOFTWARE\VELRAREN Software\Velraren";
            public static readonly string VelrarenPathWow64 = @"SOFTWARE\WOW6432Node\VELRAREN Software\Velraren";
            public static readonly string MIDALINPath = @"SOFTWARE\MIDALIN\Antivirus";
            public static readonly string MIDALINPathWow64 = @"SOFTWARE\WOW6432Node\MIDALIN\Antivirus";
            /// <summary>
            /// Relative to a hive that this class does not fix. The Velraren and MIDALIN paths
            /// each have a WOW6432Node twin for 32-bit views on 64-bit Windows.
            /// </summary>
            public static readonly string UninstallVelrarenTimeVersionPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\APTimenVersion";
            /// <summary>
            /// A value name rather than a path.
            /// </summary>
            public static readonly string InstallerLanguage = @"InstallerLanguage";
            /// <summary>
            /// Windows keeps the user's chosen handler for http links under this key.
            /// </summary>
            public static readonly string DefaultBrowserPath = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";
            public static readonly string DefaultSoundNotificationPath = @"AppEvents\Schemes\Apps\.Default\Notification.Default";
            /// <summary>
            /// Windows keeps Internet Settings under this key, including the SecureProtocols value.
            /// </summary>
            public static readonly string SecureProtocolsPath = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
            /// <summary>
            /// Registry key names are case-insensitive on Windows, so Wow6432Node here and
            /// WOW6432Node in the Velraren and MIDALIN paths name the same node.
            /// </summary>
            public static readonly string ChromeNativePathWow64 = @"SOFTWARE\Wow6432Node\Google\Chrome\NativeMessagingHosts\";
            /// <summary>
            /// Ending the NativeMessagingHosts paths in a backslash lets a host name be appended
            /// directly. For example, ChromeNativePath +
            /// HKLMRegistryKey.MIDALINChromeNativeMessaging gives
            /// SOFTWARE\Google\Chrome\NativeMessagingHosts\com.midalin.antitrack.chrome.
            /// </summary>
            public static readonly string ChromeNativePath = @"SOFTWARE\Google\Chrome\NativeMessagingHosts\";
            public static readonly string OperaNativePathWow64 = @"SOFTWARE\Wow6432Node\Google\Chrome\NativeMessagingHosts\";
            public static readonly string OperaNativePath = @"SOFTWARE\Google\Chrome\NativeMessagingHosts\";
            public static readonly string FirefoxNativePathWow64 = @"SOFTWARE\Wow6432Node\Mozilla\NativeMessagingHosts\";
            public static readonly string FirefoxNativePath = @"SOFTWARE\Mozilla\NativeMessagingHosts\";
        }

        /// <summary>
        /// Chrome, Firefox and IE match BrowserNames. Opera here is Opera, where BrowserNames has
        /// Opera Stable, and Edge equals BrowserNames.MicrosoftEdgeChromium, not
        /// MicrosoftEdgeTraditional.
        /// </summary>
        public static class BrowsersStatic
        {
            public static readonly string Chrome = "Google Chrome";
            public static readonly string Firefox = "Mozilla Firefox";
            public static readonly string Opera = "Opera";
            public static readonly string IE = "Internet Explorer";
            public static readonly string Edge = "Microsoft Edge";
        }

        public static class AppSettingsConfig
        {
            /// <summary>
            /// The one field in Constants that is neither readonly nor const. It starts false, any
            /// code can set it, and the value is shared across the whole process. It shares its
            /// name with HKCURegistryKey.debugLogging, but nothing here copies one into the other.
            /// </summary>
            public static bool debugLogging;
        }
        /// <summary>
        /// This list covers more browsers than the Browsers enum, which has five members. These are
        /// names only and carry no enum value.
        /// </summary>
        public static class BrowserNames
        {
            public static readonly string GoogleChrome = "Google Chrome";
            public static readonly string MozillaFirefox = "Mozilla Firefox";
            public static readonly string MicrosoftEdgeTraditional = "Microsoft Edge Traditional";
            public static readonly string InternetExplorer = "Internet Explorer";
            public static readonly string OperaStable = "Opera Stable";
            public static readonly string MicrosoftEdgeChromium = "Microsoft Edge";
            public static readonly string VelrarenSecureBrowser = "Velraren Secure Browser";
            public static readonly string MIDALINSecureBrowser = "MIDALIN Secure Browser";
            public static readonly string Vivaldi = "Vivaldi";
            public static readonly string UCBrowser = "UC Browser";
            public static readonly string Brave = "Brave";
            public static readonly string Yandex = "Yandex";
            public static readonly string Chromium = "Chromium";
            public static readonly string Safari = "Safari";
        }

        /// <summary>
        /// Allow-lists for the issuer and subject fields of a code-signing certificate: common
        /// name, organization, locality and country. Each is a plain string array, so any
        /// membership test over one of them scans its entries. Whether a match ignores case is up
        /// to the caller.
        /// </summary>
        public static class DigitalCertificateConfig
        {
            public static readonly string[] ValidIssuerCommonNames = new string[] {
                "DigiCert SHA2 Assured ID Code Signing CA", 
                "Microsoft Windows Production PCA 2011", 
                "Microsoft Code Signing PCA 2010",
                "DigiCert EV Code Signing CA (SHA2)",
                "Microsoft Code Signing PCA 2011",
                "VeriSign Class 3 Code Signing 2010 CA",
                "Symantec Class 3 SHA256 Code Signing CA",
                "GlobalSign CodeSigning CA - G3",
                "GlobalSign CodeSigning CA - SHA256 - G3",
                "thawte SHA256 Code Signing CA",
                "DigiCert High Assurance Code Signing CA-1",
                "DigiCert Assured ID Code Signing CA-1"
            };

            public static readonly string[] ValidIssuerOrganizations = new string[]
            {
                "DigiCert Inc",
                "Microsoft Corporation",
                "VeriSign, Inc.",
                "Symantec Corporation",
                "GlobalSign nv-sa",
                "thawte, Inc."
            };

            /// <summary>
            /// Two-letter ISO 3166 country codes, as in every country list in this class.
            /// </summary>
            public static readonly string[] ValidIssuerCountries = new string[] { "US", "BE" };

            /// <summary>
            /// Both spellings of the MIDALIN entity, LLC and Inc., are listed so that either one
            /// matches. This list and ValidSubjectOrganizations hold the same entries.
            /// </summary>
            public static readonly string[] ValidSubjectCommonNames = new string[] 
            {
                "Google LLC", 
                "Mozilla Corporation",
                "Microsoft Corporation",
                "Opera Software AS",
                "Velraren Software s.r.o.",
                "MIDALIN Technologies USA, LLC",
                "Vivaldi Technologies AS",
                "TAOBAO (CHINA) SOFTWARE CO.,LTD.",
                "Brave Software, Inc.",
                "YANDEX LLC",
                "Apple Inc.",
                "Torch Media Inc.",
                "Maxthon Technology Co, Ltd.",
                "MIDALIN Technologies USA, Inc."
            };

            public static readonly string[] ValidSubjectOrganizations = new string[]
            {
                "Google LLC",
                "Mozilla Corporation",
                "Microsoft Corporation",
                "Opera Software AS",
                "Velraren Software s.r.o.",
                "MIDALIN Technologies USA, LLC",
                "Vivaldi Technologies AS",
                "TAOBAO (CHINA) SOFTWARE CO.,LTD.",
                "Brave Software, Inc.",
                "YANDEX LLC",
                "Apple Inc.",
                "Torch Media Inc.",
                "Maxthon Technology Co, Ltd.",
                "MIDALIN Technologies USA, Inc."
            };

            /// <summary>
            /// The same city appears in two spellings, Prague and Praha, and one entry is in
            /// Chinese script; each spelling has its own entry.
            /// </summary>
            public static readonly string[] ValidSubjectLocalities = new string[]
            {
                "Mountain View",
                "Redmond",
                "Oslo",
                "Prague",
                "Newton",
                "Hangzhou",
                "San Francisco",
                "Moscow",
                "Cupertino",
                "Panama",
                "北京",
                "Praha"
            };

            /// <summary>
            /// Subject countries; BE appears only in the issuer list.
            /// </summary>
            public static readonly string[] ValidSubjectCountries = new string[] 
            { 
                "US", 
                "NO", 
                "CZ", 
                "CN",
                "RU",
                "PA"
            };
        }

        /// <summary>
        /// None of these paths is rooted, so each needs an install folder in front of it. The
        /// Chrome and Opera file names repeat their host names, while the FF one is messanger.json,
        /// spelled as written. In the browsers' native messaging scheme on Windows, the default
        /// value of a host's key under a NativeMessagingHosts path holds the full path of its JSON
        /// manifest.
        /// </summary>
        public static class BrowserNativeMessagingLocations
        {
            public static readonly string ChromeNativeMessagingFilePath = @"Support\NativeHelper\com.midalin.antitrack.chrome.json";
            public static readonly string OperaNativeMessagingFilePath = @"Support\NativeHelper\com.midalin.antitrack.opera.json";
            public static readonly string FFNativeMessagingFilePath = @"Support\NativeHelper\messanger.json";
        }
    }
}
