/*
 * Runs the startup of a WPF tool that selects, activates and configures licenses. The App
 * constructor registers localized module texts in a shared ModIdDb. OnStartup then reads the
 * command-line switches into static fields (CallMode, appName, infoMessage, helpFile) and finds a
 * help file. It checks that the CM runtime is at least version 6.20, starts LicenseTracker and
 * opens exactly one modal window, chosen by the switches. OnExit hands the static exitCode to the
 * process. BorrowItem converts between borrow-period strings such as "7", "30_m" or "7_r", their
 * display texts, and concrete dates.
 */
using Lic3Lib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace Lic3Conf
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Process exit code. OnExit copies it into ExitEventArgs, so it must be set before
        /// Shutdown is called; the failed version checks set it to 12.
        /// </summary>
        public static int exitCode;
        #region CallMode

        /// <summary>
        /// Represents the origin/mode/use of this configuration app
        /// </summary>
        public enum CallModes
        {
            Other = 0,
            ByDormerioSelectLicense = 1,
            BySetupActivateLicense = 2,
            BySetupSelectLicense = 3,
            ByBridge = 4
        }
        /// <summary>
        /// Stays Other unless a switch sets it. When several switches are given, the last one in
        /// argument order wins.
        /// </summary>
        public static CallModes CallMode { get; private set; }
        #endregion
        #region appname, message

        /// <summary>
        /// Window title: the Title resource or the /Title: value, with
        /// IO.Instance.ImportantConfigurationInformation appended during OnStartup.
        /// </summary>
        public static string appName;
        public static string infoMessage;
        public static string helpFile;
        #endregion
        #region do stuff when starting

        /// <summary>
        /// Created and filled in the constructor, so it is populated before OnStartup and before
        /// any window reads it.
        /// </summary>
        public static ModIdDb modIds;
        /// <summary>
        /// Runs before OnStartup, so module texts are read in the UI culture in effect at
        /// construction, before any /CultureInfo: switch is applied.
        /// </summary>
        private App()
        {
            exitCode = 0;
            CallMode = CallModes.Other;

            modIds = new ModIdDb();
            setupModIds();
        }

        /// <summary>
        /// Order matters here: switches are parsed first, then logging and the help file are set
        /// up, the error lookup is wired, the CM version is checked, and finally one modal dialog
        /// is shown. A failed check skips every dialog and shuts down with exitCode 12.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Accepts a server certificate only when SslPolicyErrors reports no error at all, for
            // every ServicePointManager connection in the process.
            ServicePointManager.ServerCertificateValidationCallback +=
                (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            // Only exceptions raised on the UI dispatcher thread reach this handler.
            Dispatcher.UnhandledException += OnDispatcherUnhandledException;

            appName = Lic3Conf.Properties.Resources.Title;
            infoMessage = string.Empty;

            // getting extra information/arguments
            bool selectLicense = false;
            bool activateLicense = false;
            // Switches are case-sensitive exact prefixes and are checked independently, so one
            // argument can match several tests. For example "/Select /ByBridge" leaves CallMode as
            // ByBridge, but selectLicense stays true and the select window is still shown.
            foreach (string arg in e.Args)
            {
                // If both /Select and /Activate are given, the select window wins later on, while
                // CallMode follows whichever of the two came last.
                if (arg == "/Select")
                {
                    selectLicense = true;
                    CallMode = CallModes.BySetupSelectLicense;
                }
                if (arg == "/Activate")
                {
                    activateLicense = true;
                    CallMode = CallModes.BySetupActivateLicense;
                }
                // Takes everything after the first colon, including any further colons: "/Title:My
                // App" gives "My App".
                if (arg.StartsWith("/Title:"))
                {
                    int firstColonPos = arg.IndexOf(':');
                    if (firstColonPos > 1)
                    {
                        appName = arg.Substring(1 + firstColonPos);
                    }
                }
                // Accepts either a numeric culture id or a culture name. A value that contains
                // another colon splits into more than two parts and is ignored. An unknown culture
                // raises ArgumentException, which is swallowed, so the UI culture stays unchanged.
                if (arg.StartsWith("/CultureInfo:"))
                {
                    string[] teile = arg.Split(':');
                    if (teile.Length == 2)
                    {
                        try
                        {
                            int testCult;

                            if (int.TryParse(teile[1], out testCult))
                                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(testCult);
                            else
                                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(teile[1]);
                        }
                        catch (ArgumentException) { }
                    }
                }
                // Given here, the help file skips the directory search below. An empty value after
                // the colon also leaves the search enabled.
                if (arg.StartsWith("/Help:"))
                {
                    int firstColonPos = arg.IndexOf(':');
                    if (firstColonPos > 0)
                    {
                        helpFile = arg.Substring(1 + firstColonPos);
                    }
                }
                if (arg.StartsWith("/Info:"))
                {
                    int firstColonPos = arg.IndexOf(':');
                    if (firstColonPos > 0)
                    {
                        infoMessage = arg.Substring(1 + firstColonPos);
                    }
                }

                if (arg.Equals("/ByDormerio"))
                {
                    CallMode = CallModes.ByDormerioSelectLicense;
                }

                if (arg.Equals("/ByBridge"))
                {
                    CallMode = CallModes.ByBridge;
                }

                // Writes a marker entry and enables object dumping for the rest of the run.
                if (arg.Equals("/DumpObjects"))
                {
                    ObjectDumperJs.DumpToFile((ObjectDumpOption.TimeString + ObjectDumpOption.Counter() + "_ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ _ "), System.Reflection.MethodBase.GetCurrentMethod());
                    ObjectDumpOption.IsEnable = true;
                }
            }

            // Maximum logging also enables dumping. The IsEnable check keeps the marker from being
            // written twice when /DumpObjects already did it.
            if (IO.Instance.Logging == IO.LoggingEnum.Allmighty && !ObjectDumpOption.IsEnable)
            {
                ObjectDumperJs.DumpToFile((ObjectDumpOption.TimeString + ObjectDumpOption.Counter() + "- - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - "), System.Reflection.MethodBase.GetCurrentMethod());
                ObjectDumpOption.IsEnable = true;
            }
            // determine help file name
            if (helpFile == null || helpFile.Length == 0)
            {
                // first try: with culture extension
                string cultureDirecory = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

                // Looks in a subdirectory of the base directory named after the two-letter UI
                // language, e.g. "de" for de-DE, and takes the first *.chm found. It falls back to
                // the "en" directory. If neither has one, helpFile stays unset.
                DirectoryInfo dirInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + cultureDirecory);
                FileInfo[] fileInfos = dirInfo.Exists ? dirInfo.GetFiles("*.chm") : new FileInfo[0];
                if (fileInfos.Length > 0)
                {
                    helpFile = AppDomain.CurrentDomain.BaseDirectory + cultureDirecory + @"\" + fileInfos[0].Name;
                }
                else
                {
                    // second try, the us directory
                    cultureDirecory = "en";
                    dirInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + cultureDirecory);
                    if (dirInfo.Exists)
                    {
                        fileInfos = dirInfo.GetFiles("*.chm");
                        if (fileInfos.Length > 0)
                        {
                            helpFile = AppDomain.CurrentDomain.BaseDirectory + cultureDirecory + @"\" + fileInfos[0].Name;
                        }
                    }
                }
            }


            // Appended after the /Title: parsing, so the extra information is also added to a
            // custom title.
            appName += IO.Instance.ImportantConfigurationInformation;

            // Lets the library turn numeric error codes into localized texts through ErrorLookup
            // below.
            LicenseCentral.Instance.ErrorCodeLookup = ErrorLookup;

            // check if CM is there, and the correct version
            Version minVer = new Version("6.20.0.0");
            // A null version means the runtime is not installed at all. That case and a too-old
            // version are handled separately so each gets its own message.
            Version instVer = CmAccessHelper.GetCMVersion();
            if (instVer == null)
            {
                MessageBox.Show(Lic3Conf.Properties.Resources.WibuNotInstalled, Lic3Conf.Properties.Resources.DepNotSatified, MessageBoxButton.OK);
                App.exitCode = 12;
                Current.Shutdown();
            }
            else
            {
                Version apiVer = CmAccessHelper.cmApi.CmGetVersion(null);
                // Both the installed runtime and the API version must reach minVer. Either one
                // being older, e.g. 6.10, fails the check.
                if (apiVer.CompareTo(minVer) < 0 || instVer.CompareTo(minVer) < 0)
                {
                    MessageBox.Show(Lic3Conf.Properties.Resources.WibuTooOld, Lic3Conf.Properties.Resources.DepNotSatified, MessageBoxButton.OK);
                    App.exitCode = 12;
                    Current.Shutdown();
                }
                else
                {
                    // Waits at most two seconds for tracker initialization. The window opens
                    // whether or not initialization has finished by then.
                    LicenseTracker.Instance.Initialize().Wait(2000);

                    // check if called by special setup
                    if (selectLicense)
                    {
                        SetupSelectWindow ssw = new SetupSelectWindow();
                        ssw.ShowDialog();
                    }
                    else
                    if (activateLicense)
                    {
                        SetupActivateWindow saw = new SetupActivateWindow();
                        saw.ShowDialog();
                    }
                    else
                    {
                        // normal call
                        MainWindow mw = new MainWindow();
                        mw.ShowDialog();
                    }
                }
            }
        }
        #endregion

        #region UAC etc

        /// <summary>
        /// Checks whether current user is administrator
        /// </summary>
        /// <returns>returns true if app is running as administrator</returns>
        public static Boolean IsAdministrator()
        {
            // Checks whether the current process token is in the built-in Administrators role. Any
            // exception during the check yields false instead of propagating.
            bool isAdmin;
            try
            {
                System.Security.Principal.WindowsIdentity user = System.Security.Principal.WindowsIdentity.GetCurrent();
                System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(user);
                isAdmin = principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException)
            {
                isAdmin = false;
            }
            catch (Exception)
            {
                isAdmin = false;
            }
            return isAdmin;
        }

        /// <summary>
        /// Checks if current operating system is a windows server
        /// </summary>
        /// <returns>true if we're running on a windows server</returns>
        [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
        private static extern bool IsOS(int os);
        /// <summary>
        /// Asks the native shell helper whether the OS is a server edition, using the OS_ANYSERVER
        /// constant.
        /// </summary>
        public static bool IsWindowsServer()
        {
            return IsOS(OS_ANYSERVER);
        }

        /// <summary>
        /// Restarts itself with UAC rights
        /// </summary>
        /// <returns>true if successful</returns>
        public static Boolean RestartWithUAC()
        {
            // Starts a second instance of the same executable with the "runas" verb, which asks
            // Windows for elevation. The result is true when Process.Start reports a started
            // process, and false on any exception, for example when the elevation prompt is
            // declined. The current instance keeps running; the caller decides whether to exit.
            bool retVal = true;
            try
            {
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                startInfo.Verb = "runas";
                startInfo.Arguments = Environment.CommandLine;
                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo = startInfo;
                retVal = proc.Start();
            }
            catch (Exception)
            {
                retVal = false;
            }
            return retVal;


        }
        #endregion

        #region errror code lookup

        private const int OS_ANYSERVER = 29;
        private static Dictionary<uint, string> errorCodes;
        /// <summary>
        /// Returns the localized text for an error number, or an empty string if none is known. The
        /// table is built lazily on the first call from the resource set of the UI culture at that
        /// moment; later culture changes do not rebuild it.
        /// </summary>
        public static string ErrorLookup(uint number)
        {
            if (errorCodes != null)
            {
                if (errorCodes.ContainsKey(number))
                {
                    return errorCodes[number];
                }
                else
                    return string.Empty;
            }
            else
            {
                // Only entries in the single resource set returned for the current UI culture (or
                // its nearest parent) are scanned.
                errorCodes = new Dictionary<uint, string>();
                ResourceSet resSet = Lic3Conf.Properties.Resources.ResourceManager.GetResourceSet(System.Globalization.CultureInfo.CurrentUICulture, true, true);
                foreach (System.Collections.DictionaryEntry elem in resSet)
                {
                    string k = elem.Key as string;
                    // Keys must start with "ETx" and have at least one character after it; that
                    // remainder is parsed as hexadecimal, so "ETx1A" maps number 26 to its text.
                    if (k != null && k.Length > 3 && k[0] == 'E' && k[1] == 'T' && k[2] == 'x')
                    {
                        string v = elem.Value as string;
                        if (v == null)
                            continue;

                        StringBuilder sb = new StringBuilder(k);
                        sb.Remove(0, 3);

                        uint result;
                        if (uint.TryParse(sb.ToString(), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out result))
                        {
                            // Add throws if two keys parse to the same number, e.g. "ETx1A" and
                            // "ETx01A".
                            errorCodes.Add(result, v);
                        }
                    }
                }

                // The table is non-null now, so this second call takes the lookup branch and does
                // not recurse again.
                return ErrorLookup(number);
            }

        }

        #endregion

        #region exception handling

#pragma warning disable IDE0060 // Remove unused parameter
        /// <summary>
        /// Shows the exception message to the user. Handled is left false, so WPF's default
        /// handling continues after the box is closed.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
#pragma warning restore IDE0060 // Remove unused parameter
        {
            string errorMessage = string.Format("An unhandled exception occurred: {0}", e.Exception.Message);
            MessageBox.Show(errorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        #endregion

        #region quit

        protected override void OnExit(ExitEventArgs e)
        {
            // Passes the static exitCode on as the process exit code, including after the early
            // Shutdown calls in OnStartup.
            e.ApplicationExitCode = exitCode;

            base.OnExit(e);
        }
        #endregion

        // mouse cursor animation stuff
        private static volatile System.Collections.Generic.Stack<Cursor> s_OverwriteCursorStack = new System.Collections.Generic.Stack<Cursor>();
        /// <summary>
        /// Nests: true pushes the current override cursor and shows the wait cursor, and false
        /// restores the most recently pushed one. Two true calls followed by two false calls end
        /// with the original cursor. Each false must match an earlier true, because popping the
        /// empty stack throws.
        /// </summary>
        public static void WaitCursor(bool bOnOff)
        {
            if (bOnOff)
            {
                s_OverwriteCursorStack.Push(Mouse.OverrideCursor);
                Mouse.OverrideCursor = Cursors.Wait;
            }
            else
            {
                Mouse.OverrideCursor = s_OverwriteCursorStack.Pop();
            }
        }

        #region setupModIds

        /// <summary>
        /// Registers each module id with its localized resource text. The optional array names the
        /// language codes, including ModIdDb.Generic, to register the text under; calls without an
        /// array leave that choice to ModIdDb. Ids that are not listed, such as 22, 44 or 49, get
        /// no text here.
        /// </summary>
        private void setupModIds()
        {
            // ModIds are configured here because these are language specific, but ModIdDb is not. 
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_001, 1, new string[] { "de", ModIdDb.Generic });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_002, 2);
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_003, 3);
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_004, 4);
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_005, 5);
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_006, 6);
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_007, 7, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_008, 8);
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_009, 9, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_010, 10, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_011, 11, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_012, 12, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_013, 13, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_014, 14, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_015, 15, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_016, 16, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_017, 17, new string[] { "de", ModIdDb.Generic });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_018, 18, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_019, 19, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_020, 20, new string[] { "de", ModIdDb.Generic });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_021, 21, new string[] { "de", ModIdDb.Generic });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_023, 23, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_024, 24);
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_025, 25);
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_026, 26, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_027, 27, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_028, 28, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_029, 29, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_030, 30, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_031, 31, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_032, 32, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_033, 33, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_034, 34, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_035, 35, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_036, 36, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_037, 37, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_038, 38, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_039, 39, new string[] { "de", ModIdDb.Generic });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_040, 40, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_041, 41, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_042, 42, new string[] { "de", ModIdDb.Generic });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_043, 43, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_045, 45, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_046, 46, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_047, 47, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_048, 48, new string[] { "de", ModIdDb.Generic });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_050, 50, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_051, 51, new string[] { "de" });

            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_101, 101);
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_102, 102);
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_104, 104);
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_105, 105);
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_106, 106);
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_107, 107);
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_111, 111);
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_124, 124, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_125, 125, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_187, 187);
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_188, 188, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_189, 189, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_190, 190, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_191, 191, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_192, 192, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_193, 193, new string[] { "de" });
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_194, 194);
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_195, 195);
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_196, 196);

            // Registered under ModIdDb.GenericModuleCode instead of a literal number, and only for
            // the generic language entry.
            modIds.AddText_withId_inLanguages(Lic3Conf.Properties.Resources.ModId_504, ModIdDb.GenericModuleCode, new string[] { ModIdDb.Generic });
        }

        #endregion
    }


    /// <summary>
    /// One choice of borrow period. IOText is the stored form: a number of days ("7"), minutes
    /// ("30_m"), or a rounded period ("1_r" until the end of today, "7_r" until the end of the
    /// current week). DisplayText is what the UI shows.
    /// </summary>
    public class BorrowItem
    {
        private string displayText = null;
        /// <summary>
        /// An explicitly set text wins. If it is null or empty, the text is derived from IOText on
        /// each read.
        /// </summary>
        public string DisplayText
        {
            get
            {
                if (string.IsNullOrEmpty(displayText)) return BorrowItem.GetDisplayText(IOText);
                else return displayText;
            }
            set
            {
                displayText = value;
            }
        }

        public string IOText { get; set; }

        /// <summary>
        /// The day before the period ends, counted from today's midnight. "7" gives today + 7 days
        /// − 1 day = today + 6, and "1_r" gives today itself.
        /// </summary>
        public DateTime GetLastDayOfBorrow()
        {
            return DateTime.Today.AddDays(-1) + GetTimeSpan(IOText, DateTime.Today);
        }

        public bool IsVisible;
        public BorrowItem()
        {
            IsVisible = true;
        }
        /// <summary>
        /// Maps IsVisible to Visible or Collapsed for binding.
        /// </summary>
        public Visibility Visible
        {
            get
            {
                if (IsVisible) return Visibility.Visible;
                else return Visibility.Collapsed;
            }
        }

        /// <param name="anIOText">Imports from the value entered by the user in the UI, what is like '7_r' for example.</param>
        /// <param name="aStartingPoint">Usually it is Datetime.Now. Give a constant if you desire to overwrite the Borrow-date-logic for example for a scenario of route planning.</param>
        /// <param name="offsetHours">Will be added to the last day of Borrow in "... + _r" case, which is a rounded date. So if you want to project visit to a customer at 10:30am</param>
        /// <returns>Time span between aStartingPoint and target date of Borrow (acc. to aStartingPoint and anIOText).</returns>
        public static TimeSpan GetTimeSpan(string anIOText, DateTime aStartingPoint, int offsetHours = 0)
        {
            // Midnight of the starting day. Day and rounded periods are counted from here, while
            // the returned span is measured from aStartingPoint itself.
            DateTime beforeStartingPoint = new DateTime(aStartingPoint.Year, aStartingPoint.Month, aStartingPoint.Day, 0, 0, 0);
            // Null, empty or non-numeric input, an 'r' amount other than 1 or 7, and similar cases
            // all keep this one-day span.
            TimeSpan timeSpanNow = TimeSpan.FromDays(1); // just as a fallback
            char unit = 'D';
            if (!string.IsNullOrEmpty(anIOText))
            {
                int amount;
                DateTime lastToday;
                // Only the text before the first underscore is the amount. Any suffix other than
                // "m" or "r" leaves the unit as days, so "7_x" means seven days.
                if (anIOText.Contains('_'))
                {
                    string[] parts = anIOText.Split('_');
                    anIOText = parts[0];
                    if (parts.Length > 1 && (parts[1] == "m" || parts[1] == "r")) unit = parts[1][0];
                }
                // Minutes are counted from aStartingPoint itself and ignore offsetHours: "30_m"
                // always gives 30 minutes.
                if (int.TryParse(anIOText, out amount))
                {
                    switch (unit)
                    {
                        case 'm':
                            timeSpanNow = TimeSpan.FromMinutes(amount);
                            break;
                        case 'r':
                            switch (amount)
                            {
                                // Searches forward from the next midnight until the culture's
                                // first day of the week. With Monday first, Wednesday 14:00 gives
                                // next Monday 00:00, a span of 4 days 10 hours. Starting on a
                                // Monday, the search skips today and gives the Monday one week
                                // later.
                                case 7:
                                    // all days until first day of week meaning the days in current week
                                    DayOfWeek dow = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek; // will receive 'Monday' for "de"
                                    for (lastToday = beforeStartingPoint.AddDays(1.0); dow != lastToday.DayOfWeek; lastToday = lastToday.AddDays(1.0))
                                        ;
                                    lastToday = lastToday.AddHours(offsetHours);
                                    timeSpanNow = lastToday - aStartingPoint;
                                    break;
                                // Ends at the next midnight plus offsetHours: 10:00 with offset 0
                                // gives 14 hours.
                                case 1:
                                    // all days until first day of today meaning end of day
                                    lastToday = beforeStartingPoint.AddDays(1.0).AddHours(offsetHours);
                                    timeSpanNow = lastToday - aStartingPoint;
                                    break;
                            }
                            break;
                        // Counts whole days from midnight: "3" at 10:00 ends at midnight three
                        // days on, giving 2 days 14 hours plus offsetHours.
                        case 'D':
                        default:
                            lastToday = beforeStartingPoint.AddDays(amount).AddHours(offsetHours);
                            timeSpanNow = lastToday - aStartingPoint;
                            break;
                    }
                }
            }
            return timeSpanNow;
        }

        /// <summary>
        /// Finds a localized label for an IO text. It scans the UI culture's resource set for
        /// entries whose value equals the text. When none matches, it falls back to "&lt;text&gt; "
        /// followed by the BorrowDays resource.
        /// </summary>
        public static string GetDisplayText(string anIOText)
        {
            string ret = string.Empty;
            if (anIOText == string.Empty)
            {
                return ret;
            }
            else if (anIOText == "0")
            {
                // "0" is shown with the same label as "1_r", the end of today.
                ret = BorrowItem.GetDisplayText("1_r");
                return ret;
            }
            else
            {
                System.Resources.ResourceSet resSet = Lic3Conf.Properties.Resources.ResourceManager.GetResourceSet(System.Globalization.CultureInfo.CurrentUICulture, true, true);
                foreach (System.Collections.DictionaryEntry elem in resSet)
                {
                    string v = elem.Value as string;
                    string k;
                    if (v != null && (k = elem.Key as string) != null)
                    {
                        // The loop does not stop at the first match, so if several entries hold
                        // this value, the last one enumerated sets the label.
                        if (v == anIOText)
                        {
                            int p;
                            if ((p = k.LastIndexOf('_')) != -1)
                            {
                                // The key's suffix, starting at its last underscore and including
                                // it, selects the label: a matching key ending in "_X" is looked
                                // up as "BorrowTime_X".
                                string translationKey = "BorrowTime" + k.Substring(p);
                                ret = Lic3Conf.Properties.Resources.ResourceManager.GetString(translationKey);
                            }
                        }
                    }
                }
                if (ret == string.Empty) ret = anIOText + " " + Lic3Conf.Properties.Resources.BorrowDays;
                return ret;
            }
        }

        /// <param name="lastDayOfBorrow">Says how many days of borrow will be when this date is program-localy the last day of validity. The instant itself does not matter for validity of a required licence, just the date of validity.</param>
        public static string GetIOText(DateTime lastDayOfBorrow)
        {
            // The day after the last borrow day. If this is the culture's first weekday, the
            // period ends exactly at a week boundary.
            DateTime firstDayOfNewLicenseTermNextWeek = lastDayOfBorrow.AddDays(1.0);
            // Days truncates the span, so a last day of today gives 0 and today + 6 gives 6, which
            // becomes "7" below.
            TimeSpan ts = lastDayOfBorrow - DateTime.Today; // 1 full day is 0.nn (because last day of Borrow is HERE or past).
            string ret = (ts.Days + 1).ToString(); // xml
            // A period ending today is stored as the rounded "1_r" rather than "1".
            if (ts.Days == 0) ret = "1_r"; // formatted text
            // Overrides both results above. With Monday first, calling on Wednesday with Sunday as
            // the last day gives 4 days, and the next day is a Monday, so the result is "7_r".
            // Feeding "7_r" back into GetLastDayOfBorrow on that Wednesday gives Sunday again.
            if (ts.Days < 7 && (firstDayOfNewLicenseTermNextWeek.DayOfWeek == System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek))
                ret = "7_r"; // if Borrow has ended exactly before the (current culture's actual) begin of a new calendar week and this is less than a week
            return ret;
        }
    }
}
