/*
 * Decides whether an installation may go on by checking the machine registry for a fixed set of
 * application versions, asking the user whether to continue when any are found, and ending the
 * process with an exit code. Main calls DetectApps, which picks a display language from the
 * command line, loads the translated texts, and skips all checks when IsDS6Installed finds its
 * values. CheckApplicationInstalled and CheckAppInstalledUnderKey fill two shared lists in step,
 * one description and one GUID per match. StoreAppsDetectedFlag then writes both lists to the
 * registry for the later install steps.
 */
namespace DetectUnsupportedApps
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Microsoft.Win32;
    using System.Reflection;
    using System.IO;
    using MELTAZA.ELNOREN.Data;

    using MELTAZA.ELNOREN.Tools;
    using System.Globalization;

    public partial class App : Application
    {

        private static void DetectApps()
        {
            // Process exit code: stays 0 unless the user cancels the warning, when it becomes
            // 1602.
            int result = 0;

            // Create list of application guids and descriptions to 
            // store in registry - for IS to launch other installers

            IList<Guid> unsupportedAppGuids = new List<Guid>();
            // Filled in step with unsupportedAppGuids, so index i in both lists describes the same
            // match.
            IList<string> unsupportedApps = new List<string>();

            // Every failure inside this block, including unreadable registry values or an unknown
            // language code, lands in the catch below, which still stores what was found and exits
            // with 0.
            try
            {
                bool unsupportedAppsDetected = false;

                // Contains on the argument array needs an exact, case-sensitive element "-debug";
                // every debug prompt in this class uses the same test.
                if (Environment.GetCommandLineArgs().Contains("-debug"))
                    MessageBox.Show("Debug Mode - " + Environment.CommandLine, "DetectUnsupportedApps");

                // extract the language for the translations
                string strLanguage = GetLanguageFromArgs();

                // extract folder name for the text db
                if (Environment.GetCommandLineArgs().Contains("-debug")) MessageBox.Show("Language: " + strLanguage);

                // The text database is looked for next to the running executable, not in the
                // working directory.
                string strLanguageDBPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ISSupport.dat");

                // debug
                if (Environment.GetCommandLineArgs().Contains("-debug")) MessageBox.Show("TextDB: " + strLanguageDBPath);

                // load definition of translations from file
                Translations transLanguage = new Translations(strLanguageDBPath, strLanguage);
                // Passed by ref to every GetTranslation call; its value is not read afterwards
                // here.
                bool fTransFound = false;

                // build the warning message
                string strWarning = transLanguage.GetTranslation(101, "The following applications are not supported", ref fTransFound) + ":" + Environment.NewLine;

                // this is maintained only for DS6 support - should not add any new apps here
                // check if DS6 is installed
                bool ds6Installed = IsDS6Installed();

                // With DS6 present no checks run, both lists stay empty, result stays 0, and empty
                // strings are stored below.
                if (!ds6Installed)
                {

                    // now check for unsupported apps
                    unsupportedAppsDetected |= CheckApplicationInstalled(new Guid("{1F863405-2CE5-426F-B154-44D5A57DF129}"), 1, 4, "ElbowSoft 1.4", unsupportedApps, unsupportedAppGuids);
                    // Each check uses |= so that one later miss cannot clear an earlier match, and
                    // every check runs even after one has matched.
                    unsupportedAppsDetected |= CheckApplicationInstalled(new Guid("{4D0E8CFD-AF05-4478-911F-CD3C95911526}"), 2, 4, "C-Soft 2.4",unsupportedApps,unsupportedAppGuids);
                    unsupportedAppsDetected |= CheckApplicationInstalled(new Guid("{E4050729-E710-4793-A50E-D83C9DD7C52C}"), 2, 2, "C-Soft 2.2", unsupportedApps, unsupportedAppGuids);
                    unsupportedAppsDetected |= CheckApplicationInstalled(new Guid("{346B7A89-F7F0-4AB2-ADE4-356B26B7E27B}"), 2, 0, "C-Soft 2.0", unsupportedApps, unsupportedAppGuids);
                    unsupportedAppsDetected |= CheckApplicationInstalled(new Guid("{F1D99778-54AD-42DB-A902-5D79938BD7D2}"), 1, 0, "PAULA/TED/MovoPAULA 1.0", unsupportedApps, unsupportedAppGuids);
                    unsupportedAppsDetected |= CheckApplicationInstalled(new Guid("{910F8074-2AB0-4EC8-A3F8-07E3B365047B}"), 8, 0, "TF Design 8.0", unsupportedApps, unsupportedAppGuids);
                    unsupportedAppsDetected |= CheckApplicationInstalled(new Guid("{43B7374A-33CD-464E-829F-BD3451EF2048}"), 8, 10, "TF Design 8.10", unsupportedApps, unsupportedAppGuids);
                    unsupportedAppsDetected |= CheckApplicationInstalled(new Guid("{4DB9F5C7-6F52-4C54-82AC-7921C4E15946}"), 5, 0, "TT Design 5.0", unsupportedApps, unsupportedAppGuids);
                    unsupportedAppsDetected |= CheckApplicationInstalled(new Guid("{76CF0D03-5723-4B56-BBF5-2953524C5773}"), 5, 10, "TT Design 5.10", unsupportedApps,unsupportedAppGuids);

                    // True exactly when at least one entry was added to the lists.
                    if (unsupportedAppsDetected)
                    {
                        // Joining with a newline plus tab and then prefixing a tab indents every
                        // entry; for two entries A and B this gives tab A, newline, tab B.
                        string appList = string.Join(Environment.NewLine + "\t", unsupportedApps);
                        appList = "\t" + appList;

                        strWarning += Environment.NewLine + appList;
                        strWarning += Environment.NewLine + Environment.NewLine + transLanguage.GetTranslation(102, "Please go to <link>www.evvodor.com/support</link> to check for updated versions of these applications", ref fTransFound);
                        strWarning += Environment.NewLine + Environment.NewLine + transLanguage.GetTranslation(103, "If you continue, you will not be able to use the above applications until they are updated.", ref fTransFound);
                        strWarning += Environment.NewLine + Environment.NewLine + transLanguage.GetTranslation(104, "Continue with installation?", ref fTransFound);

                        // give user the option to continue
                        MessageBoxResult dlgResult = MessageBox.Show(strWarning, transLanguage.GetTranslation(100, "Warning", ref fTransFound), MessageBoxButton.OKCancel);

                        // Only OK keeps result at 0; any other answer gives 1602, which also stops
                        // the registry write below.
                        if (dlgResult == MessageBoxResult.OK)
                            result = 0;
                        else
                            result = 1602;
                    }
                }
                else
                {
                    if (Environment.GetCommandLineArgs().Contains("-debug")) MessageBox.Show("No warning required -- DS6 already installed.");
                }

                // save the apps detected in the registry for later use - as part of the install - to allow the installer to offer to uninstall them
                if (result == 0)
                {
                    StoreAppsDetectedFlag(unsupportedAppGuids, unsupportedApps);
                }
            }
            catch( Exception ex)
            {
                // The full exception text, stack included, goes to the log before the partial
                // lists are stored.
                OBLogger.WriteOBLog("Installation Error", "Error occurred trying to detect unsupported apps: " + ex.ToString(), 2);

                // just pretend there's no problem and store the list of lapps found so far
                StoreAppsDetectedFlag(unsupportedAppGuids, unsupportedApps);
            }

            // Ends the process here, so Main never goes on to run the WPF application loop.
            Environment.Exit(result);
        }

        /// <summary>
        /// Returns the language name used to open the text database; it falls back to English when
        /// there is no -lang: argument, when the code is not numeric, or when the language is not
        /// in the switch.
        /// </summary>
        private static string GetLanguageFromArgs()
        {
            // Default used when no usable language code is given.
            string strLanguage = "English";
            string strLanguageCode = null;

            // Element 0 is the executable path, so it can never match the prefix.
            string[] arrParameters = Environment.GetCommandLineArgs();

            for (int count = 0; count < arrParameters.Length; count++)
            {
                string str = arrParameters[count];

                // The prefix test ignores case, but the value after it keeps its case; only the
                // first -lang: argument counts because of the break.
                if (str.ToLowerInvariant().StartsWith("-lang:"))
                {
                    // Remove the prefix from the arguments string
                    strLanguageCode = str.Substring(6);
                    break;
                }
            }

            if (Environment.GetCommandLineArgs().Contains("-debug"))
                MessageBox.Show("Language Code: '" + strLanguageCode + "'");

            if (!string.IsNullOrEmpty(strLanguageCode))
            {
                int iCultureCode = 0;
                
                // The code must be a numeric culture identifier; for example -lang:1031 gives
                // 1031, whose culture has the two-letter name "de", so "Deutsch" is returned,
                // while a text code such as "de" fails here and leaves English.
                if (Int32.TryParse(strLanguageCode, out iCultureCode))
                {
                    // An identifier with no known culture makes GetCultureInfo throw
                    // CultureNotFoundException instead of returning null; DetectApps' handler
                    // catches it.
                    CultureInfo culture = CultureInfo.GetCultureInfo(iCultureCode);
                    
                    if (culture != null)
                    {
                        string strLC = culture.TwoLetterISOLanguageName;

                        // Regional variants share one entry, since only the two-letter language
                        // name is compared.
                        switch (strLC.ToLowerInvariant())
                        {
                            case "de":
                                strLanguage = "Deutsch";
                                break;
                            case "en":
                                strLanguage = "English";
                                break;
                            case "fr":
                                strLanguage = "Français";
                                break;
                            case "es":
                                strLanguage = "Español";
                                break;
                            case "it":
                                strLanguage = "Italiano";
                                break;
                            case "sv":
                                strLanguage = "Svenska";
                                break;
                            case "nl":
                                strLanguage = "Nederlands";
                                break;
                            case "tr":
                                strLanguage = "Türkçe";
                                break;
                            case "zh":
                                strLanguage = "中文";
                                break;
                            case "ru":
                                strLanguage = "Русский";
                                break;
                            case "cs":
                                strLanguage = "Česky";
                                break;
                            default:
                                strLanguage = "English";
                                break;
                        }
                    }
                }
            }

            return strLanguage;
        }

        /// <summary>
        /// Treats DS6 as installed only when both registry values exist and are read as strings.
        /// </summary>
        private static bool IsDS6Installed()
        {
            bool installCheckResult = false;

            RegistryKey EvvodorKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\EvvoDor");

            if (EvvodorKey != null)
            {
                // The as string cast turns a non-string value, such as a DWORD, into null, which
                // counts as not installed.
                string DSVersion = EvvodorKey.GetValue("DSVersion", null) as string;
                string InstallCount = EvvodorKey.GetValue("InstallCount", null) as string;

                if ((DSVersion != null) && (InstallCount != null))
                {
                    if (Environment.GetCommandLineArgs().Contains("-debug"))
                        MessageBox.Show("DS6 Installation Detected - DSVersion: " + DSVersion +
                            " InstallCount: " + InstallCount);

                    installCheckResult = true;
                }
            }

            return installCheckResult;
        }

        /// <summary>
        /// Writes both lists as " / "-joined strings under HKLM, creating the parent keys when
        /// missing; empty lists write empty strings over any earlier values.
        /// </summary>
        private static void StoreAppsDetectedFlag(IList<Guid> unsupportedAppGuids, IList<string> 
            unsupportedApps)
        {
            string appGuids = string.Join(" / ", unsupportedAppGuids);
            string appDescriptions = string.Join(" / ", unsupportedApps);

            try
            {
                RegistryKey EvvodorKey =
                    Registry.LocalMachine.OpenSubKey("SOFTWARE\\EvvoDor\\UnsupportedApps", true);

                // Opening for write failed or the key is missing, so the path is built one level
                // at a time.
                if (EvvodorKey == null)
                {
                    RegistryKey SoftwareEvvodorKey =
                        Registry.LocalMachine.OpenSubKey("SOFTWARE\\EvvoDor", true);

                    if (SoftwareEvvodorKey == null)
                    {
                        RegistryKey SoftwareKey = Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
                        if (SoftwareKey != null)
                        {
                            SoftwareEvvodorKey = SoftwareKey.CreateSubKey("EvvoDor");
                        }
                    }

                    // If no parent key could be opened or created, nothing is written and no error
                    // is raised.
                    if (SoftwareEvvodorKey != null)
                        EvvodorKey = SoftwareEvvodorKey.CreateSubKey("UnsupportedApps");
                }
                
                // Write the key to the registry
                if (EvvodorKey != null)
                {
                    EvvodorKey.SetValue("UnsupportedAppGuids", appGuids);
                    EvvodorKey.SetValue("UnsupportedAppDescriptions", appDescriptions);

                    if (Environment.GetCommandLineArgs().Contains("-debug"))
                        MessageBox.Show("Setting registry values:" +
                            Environment.NewLine + Environment.NewLine +
                            "HKLM\\SOFTWARE\\EvvoDor\\UnsuppoortedApps\\UnsupportedAppGuids=" +
                            appGuids + Environment.NewLine +
                            "HKLM\\SOFTWARE\\EvvoDor\\UnsupportedApps\\UnsupportedAppDescriptions=" +
                            appDescriptions);
                }
            }
            catch(Exception ex)
            {
                // Shows the error and rethrows; a throw during DetectApps' own catch leaves the
                // process before Environment.Exit is reached.
                MessageBox.Show(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Returns true when the given GUID is registered with exactly the given major and minor
        /// version in either registry view, adding a list entry for each view that matches.
        /// </summary>
        private static bool CheckApplicationInstalled(Guid installerGUID, int majorVersion, int minorVersion, 
            string appDescription, IList<string> unsupportedApps, IList<Guid> unsupportedAppsGuids)
        {
            bool checkResult = false;

            // if the GUID of the launching installer is passed as an argument, 
            // don't check for that application
            string[] args = Environment.GetCommandLineArgs();

            bool bIgnore = false;

            // An argument that parses to this GUID means the running installer belongs to that
            // application, so it is not reported against itself.
            foreach (string arg in args)
            {
                Guid guidIarg = Guid.Empty;

                if (!string.IsNullOrEmpty(arg))
                {
                    // Guid.TryParse accepts the GUID with or without braces; empty or unparseable
                    // arguments leave Guid.Empty, which never equals any of the GUIDs checked.
                    Guid.TryParse(arg, out guidIarg);
                }

                if (guidIarg == installerGUID)
                {
                    bIgnore = true;
                    break;
                }
            }

            if (!bIgnore)
            {
                // Guid.ToString gives the bare form without braces, so the braces are added around
                // it to build the uninstall key name.
                RegistryKey MicrosoftKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{" + installerGUID + @"}");

                checkResult = CheckAppInstalledUnderKey(installerGUID, MicrosoftKey, majorVersion, minorVersion, appDescription, unsupportedApps, unsupportedAppsGuids);

                // Checks the 32-bit view as well; when both views match, the description and GUID
                // are added twice.
                MicrosoftKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{" + installerGUID + @"}");

                checkResult |= CheckAppInstalledUnderKey(installerGUID, MicrosoftKey, majorVersion, minorVersion, appDescription, unsupportedApps, unsupportedAppsGuids);
            }

            return checkResult;
        }

        /// <summary>
        /// Adds one entry to each list and returns true when the key exists and its version values
        /// equal the expected ones; a null key returns false.
        /// </summary>
        private static bool CheckAppInstalledUnderKey(Guid installerGUID, RegistryKey installerKey,
            int majorVersion, int minorVersion, string appDescription, IList<string> unsupportedApps,
            IList<Guid> unsupportedAppsGuids)
        {
            bool checkResult = false;

            if (installerKey != null)
            {
                // A missing value falls back to the expected number, so a key with no VersionMajor
                // or VersionMinor still counts as a match; a value not stored as an integer throws
                // InvalidCastException.
                int instMajorVersion = (int)installerKey.GetValue(@"VersionMajor", majorVersion);
                int instMinorVersion = (int)installerKey.GetValue(@"VersionMinor", minorVersion);

                // Both parts must be equal; for an expected 2.4, an installed 2.40 or 2.5 is not
                // reported.
                if ((instMajorVersion == majorVersion)
                    && (instMinorVersion == minorVersion))
                {
                    if (Environment.GetCommandLineArgs().Contains("-debug"))
                        MessageBox.Show("Installed application found: " +
                        installerGUID + " - " + appDescription + " (" + instMajorVersion +
                        "." + instMinorVersion + ")");

                    checkResult = true;

                    unsupportedApps.Add(appDescription);

                    unsupportedAppsGuids.Add(installerGUID);
                }
            }

            return checkResult;
        }

        /// <summary>
        /// WPF needs the single-threaded apartment for its dialogs and components.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            var app = new App();
            // Loads the application resources before DetectApps starts showing message boxes.
            app.InitializeComponent();

            DetectApps();
        }
    }
}
