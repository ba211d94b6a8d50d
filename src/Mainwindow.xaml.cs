using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using LDeviceInstaller.Pages;
using System.Diagnostics;
using System.Reflection;
using LDeviceInstaller.Util;
using System.Windows.Data;
using System.Management;
using System.Net;
using System.Security.Principal;

namespace LDeviceInstaller
{
    #region Events
    public delegate void PageClosedEventHandler();
    #endregion

    /// <summary>
    /// Values are numbered implicitly from Success = 0, so the other codes are 1, 2 and 3 in the
    /// listed order. Reordering or inserting members changes the numbers callers receive.
    /// </summary>
    public enum ExitCodes
    {
        Success = 0,
        WarnPrimaryButton,
        WarnSecondaryButton,
        QuitTryLater
    }

    public partial class MainWindow : Window, ICoreUI
    {
        #region UI popup placements
        /// <summary>
        /// This function will align the popup's top right corner with the target's top right corner. The "popupSize" is provided automatically,
        /// the "targetSize" is the size of the UIElement specified as the Placement Target.
        /// (To put the Popup on the opposite side, attach it to the bottom right corner.)
        /// </summary>
        /// <param name="popupSize"></param>
        /// <param name="targetSize"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignTop(Size popupSize, Size targetSize, Point offset)
        {
            // The right edges line up: x = target width - popup width, so a 200-wide target and an
            // 80-wide popup give x = 120. The popup sits wholly above the target, with its bottom
            // 6 units above the target's top.
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, -6 - popupSize.Height), PopupPrimaryAxis.Vertical);
            CustomPopupPlacement[] ttplaces = new CustomPopupPlacement[] { placement1 };

            return ttplaces;
        }
        /// <summary>
        /// This function will align the popup's bottom right corner with the target's bottom right corner. The "popupSize" is provided automatically,
        /// the "targetSize" is the size of the UIElement specified as the Placement Target.
        /// (To put the Popup on the opposite side, attach it to the top right corner.)
        /// </summary>
        /// <param name="popupSize"></param>
        /// <param name="targetSize"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public CustomPopupPlacement[] PopupPlacement_RightEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            // The right edges line up as above. The popup's top sits 6 units below the target's
            // bottom edge.
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(targetSize.Width - popupSize.Width, targetSize.Height + 6), PopupPrimaryAxis.Vertical);
            CustomPopupPlacement[] ttplaces = new CustomPopupPlacement[] { placement1 };

            return ttplaces;
        }
        /// <summary>
        /// This function will align the popup's bottom left corner with the target's bottom left corner. The "popupSize" is provided automatically,
        /// the "targetSize" is the size of the UIElement specified as the Placement Target.
        /// (To put the Popup on the opposite side, attach it to the top left corner.)
        /// </summary>
        /// <param name="popupSize"></param>
        /// <param name="targetSize"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public CustomPopupPlacement[] PopupPlacement_LeftEdgeAlignBottom(Size popupSize, Size targetSize, Point offset)
        {
            // The popup sits 2 units left of the target's left edge and 2 units below its bottom
            // edge.
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(-2, targetSize.Height + 2), PopupPrimaryAxis.Vertical);
            CustomPopupPlacement[] ttplaces = new CustomPopupPlacement[] { placement1 };

            return ttplaces;
        }
        #endregion


        #region Start UI Commands

        // Command line starting modes
        enum StartUpCommands
        {
            /// <summary>
            /// The text after "cmd:" is matched to these names with a case-sensitive Enum.TryParse.
            /// An unknown value leaves none, so renaming a member changes the accepted command
            /// line.
            /// </summary>
            none,
            jump,
            warn,
            err
        }

        // Setup Pages
        enum Pages
        {
            /// <summary>
            /// A "jump" parameter is matched to these names the same way. An unknown or
            /// mismatched-case value falls back to Splash, the zero value.
            /// </summary>
            Splash,
            Welcome,
            Analytics,
            Install,
            Finished
        }

        private Win32Helper _winHelper;
        private StartUpCommands _startupCommand = StartUpCommands.none;

        /// <summary>
        /// This stays empty when no "param:" argument is given, and the error or warning screen
        /// then receives an empty string.
        /// </summary>
        private string _cmdLineParam = "";

        #endregion


        #region DependencyProperties
        /// <summary>
        /// While this is true, MainWindowActual_Closing cancels every close request.
        /// </summary>
        public static readonly DependencyProperty InstallInProgressProperty =
            DependencyProperty.Register("InstallInProgress", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));

        public bool InstallInProgress
        {
            get { return (bool)GetValue(InstallInProgressProperty); }
            set { SetValue(InstallInProgressProperty, value); }
        }

        /// <summary>
        /// This stays empty when the regional licence file is not found.
        /// </summary>
        public static readonly DependencyProperty EULAFileLocationProperty =
            DependencyProperty.Register("EULAFileLocation", typeof(string), typeof(MainWindow), new PropertyMetadata(""));

        public string EULAFileLocation
        {
            get { return (string)GetValue(EULAFileLocationProperty); }
            set { SetValue(EULAFileLocationProperty, value); }
        }
        #endregion

        public MainWindow Actual
        {
            get { return this; }
        }

        #region Main
        public MainWindow()
        {
            Trace.TraceInformation("Mainwindow ctor");

            InitializeComponent();

            Trace.TraceInformation("Mainwindow initialized");

            // Bindings in the XAML and the Inline runs built below resolve against this window's
            // own properties.
            this.DataContext = this;

            // Set correct name of expected window for closing it in case of "full" and "silent" installs.
            Application.Current.MainWindow.Name = "LDeviceInstallerUI";

            // Setup the CultureInfo of this applicaiton
            CultureObject cultureObject = CultureHelper.Instance.CultureObject;

            // Load the string localization.
            string stringAssemblyDirectory;
            string stringRunDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string stringAssemblyRuntimeFC = string.Format(@"{0}\Strings\{1}", stringRunDir, cultureObject.FullNameCode);
            string stringAssemblyRuntimeLC = string.Format(@"{0}\Strings\{1}", stringRunDir, cultureObject.LanguageCode);
            string stringAssemblyRuntimeEN = string.Format(@"{0}\Strings\{1}", stringRunDir, "en");

            string stringAssemblyLocalizationFC = string.Format(@"{0}\Resources\Strings\{1}", stringRunDir, cultureObject.FullNameCode);
            string stringAssemblyLocalizationLC = string.Format(@"{0}\Resources\Strings\{1}", stringRunDir, cultureObject.LanguageCode);
            string stringAssemblyLocalizationEN = string.Format(@"{0}\Resources\Strings\{1}", stringRunDir, "en");

            // The candidate folders are listed most specific first: the full culture code, then
            // the language code, then English. Each is tried under Strings and then under
            // Resources\Strings. The folder reported back is where the licence file is looked for
            // next.
            StringDictionary strings = ModelFactory<StringDictionary>.CreateModel("coreui", out stringAssemblyDirectory,
                stringAssemblyRuntimeFC,
                stringAssemblyRuntimeLC,
                stringAssemblyRuntimeEN,
                stringAssemblyLocalizationFC,
                stringAssemblyLocalizationLC,
                stringAssemblyLocalizationEN
                );

            // Get the EULA
            stringAssemblyDirectory = string.Format(@"{0}\License{1}.rtf", stringAssemblyDirectory, RegionHelper.GetUserGeoId() == 122 && cultureObject.LanguageCode == "en" ? "_calvara" : "");
            // The file is License.rtf, or License_calvara.rtf when the geo id is 122 and the
            // language is "en". If that file is absent, no licence path is set.
            if (File.Exists(stringAssemblyDirectory))
            {
                EULAFileLocation = stringAssemblyDirectory;
            }

            // Load strings from Strings xml file into local resource object.
            if (strings != null)
            {
                ResourceDictionary rd = new ResourceDictionary();
                foreach (LDeviceInstaller.Util.StringDictionaryElement s in strings.Strings)
                {
                    // Replace all sub-strings for localization.
                    bool stringRessSubs = false;

                    #region Replace Locale-based strings
                    // Replace references to other strings '%%'.
                    if (s.Text != null && s.Text.Contains("%%"))
                    {
                        StringBuilder sbLocale = new StringBuilder();
                        // Splitting on "%%" puts keys at the odd positions: "A %%B%% C" gives ["A
                        // ", "B", " C"], and B is looked up. When no closing marker follows, as in
                        // "A %%B", the last piece is appended unchanged.
                        Queue<string> qLocale = new Queue<string>(s.Text.Split(new string[] { "%%" }, StringSplitOptions.None));
                        while (qLocale.Count > 0)
                        {
                            sbLocale.Append(qLocale.Dequeue());
                            if (qLocale.Count > 0)
                            {
                                string lookLocale = qLocale.Dequeue();

                                if (qLocale.Count > 0) // Check again for malformed text.
                                    sbLocale.Append(strings.GetText(lookLocale, lookLocale));
                                else
                                    sbLocale.Append(lookLocale);
                            }
                        }
                        // This pass must run before the single-% pass, or the double markers would
                        // be caught by the "%name%" pattern.
                        s.Text = sbLocale.ToString();
                    }
                    #endregion

                    #region Replace Resource-based strings
                    // Replace references to other resources '%'.
                    if (s.Text != null && s.Text.Contains("%"))
                    {
                        // The pattern matches lazily, so "%a% and %b%" yields a and b separately.
                        // A name that does not resolve to a string resource stays in the text
                        // without its markers: "%Foo%" becomes "Foo".
                        Regex regExResourceName = new Regex("%(.+?)%");
                        MatchCollection resourceMatches = regExResourceName.Matches(s.Text);

                        foreach (Match m in resourceMatches)
                        {
                            GroupCollection gp = m.Groups;
                            Regex exSub = new Regex(string.Format("%{0}%", Regex.Escape(gp[1].Value)));

                            // Find direct "string" reference or Brush reference.
                            string strSubVal = this.TryFindResource(gp[1].Value) as string;

                            // Make sure we found a string value.
                            if (strSubVal == null)
                                strSubVal = gp[1].Value;
                            // If no value, show substitution.
                            s.Text = exSub.Replace(s.Text, strSubVal.Replace("$", "$$"));
                        }

                        // Set value to special inline enabled binding for this.
                        stringRessSubs = true;
                    }
                    #endregion


                    if (s.Text != null)
                    {
                        // Only text that contained a "%" gets an Inline variant, even when no
                        // pattern actually matched.
                        if (stringRessSubs)
                        {
                            // Add string with "Inline" K/V extension
                            // for UI Elements to that it can be used with "text" blocks with runs.
                            List<string> bindingProperties = new List<string>();
                            // Each literal occurrence of these names becomes a Run bound one-way
                            // to the property of that name on this window. "Found DeviceName."
                            // becomes "Found ", a bound run and ".".
                            bindingProperties.Add("DeviceName");
                            bindingProperties.Add("DeviceList");
                                
                            foreach (string bInline in bindingProperties)
                            {
                                if (s.Text != null && s.Text.Contains(bInline))
                                {
                                    Span spanInline = new Span();
                                    // Splitting on every name at once, with the names kept as their own
                                    // pieces, gives one span that binds all of them.
                                    Queue<string> qInline = new Queue<string>(Regex.Split(s.Text, "(" + string.Join("|", bindingProperties) + ")"));
                                    while (qInline.Count > 0)
                                    {
                                        spanInline.Inlines.Add(qInline.Dequeue());
                                        if (qInline.Count > 0)
                                        {
                                            // Add Inline Run using binding
                                            Run runInline = new Run();
                                            Binding b = new Binding(qInline.Dequeue());
                                            b.Source = this;
                                            b.Mode = BindingMode.OneWay;
                                            runInline.SetBinding(Run.TextProperty, b);
                                            spanInline.Inlines.Add(runInline);
                                        }
                                    }
                                    // The span is stored under the string's key plus "Inline",
                                    // next to the plain text.
                                    rd.Add(s.Key + "Inline", spanInline);
                                    break;
                                }

                            }
                        }
                    }
                    // The plain text is always stored under its own key, after both substitution
                    // passes.
                    rd.Add(s.Key, s.Text);
                }
                // The merge happens only after the loop, so the TryFindResource lookups above
                // cannot see strings from this same file. They see only resources that already
                // exist.
                this.Resources.MergedDictionaries.Add(rd);
            }

            // Check command line parameter for a cmd command, a parameter and overwrite them if any found.
            string[] args = Environment.GetCommandLineArgs();
            string cmd = "";

            // args[0] is the executable path, so options start at index 1.
            if (args.Length > 1)
            {
                Trace.TraceInformation("Found command line argument {0}", args[1]);
                try
                {
                    // get the command line options "cmnd:whatever param:whatever"
                    foreach (string temp in args)
                    {
                        if (temp.Contains("cmd"))
                        {
                            // The value is the text between the first and second colons:
                            // "param:C:\x" yields "C". An argument without a colon throws and is
                            // caught below, leaving the values read so far.
                            cmd = temp.Split(':')[1];
                        }
                        else if (temp.Contains("param"))
                        {
                            _cmdLineParam = temp.Split(':')[1];
                        }
                    }

                    // move up to Jump/Warn/Err
                    if (cmd != "")
                    {
                        // No errors if it fails, just check the prop later.
                        Enum.TryParse<StartUpCommands>(cmd, out _startupCommand);
                    }
                }
                catch (Exception)
                {
                    Trace.TraceError("Error in finding resource {0}", string.Format("Error:{0}", args[1]));
                }
            }

            // The install page reaches InstallInProgress through this window.
            MyInstallScreen.CoreWindow = this;

            // Global page control handlers
            MySplashScreen.PageClosedCallback += new PageClosedEventHandler(MySplashScreen_Closed);
            MyWelcomeScreen.PageClosedCallback += new PageClosedEventHandler(MyWelcomeScreen_Closed);
            MyAnalyticsScreen.PageClosedCallback += new PageClosedEventHandler(MyAnalyticsScreen_Closed);
            MyInstallScreen.PageClosedCallback += new PageClosedEventHandler(MyInstallScreen_Closed);
        }

        /// <summary>
        /// Normal flow runs splash, welcome, analytics (skipped in developer mode) and then
        /// install. Each step is triggered by the previous page's PageClosedCallback.
        /// </summary>
        void MySplashScreen_Closed()
        {
            MyWelcomeScreen.Run();
            MyWelcomeScreen.IsHitTestVisible = false;
        }

        void MyWelcomeScreen_Closed()
        {
            // Zero means the consent page is shown. Every failure keeps zero: a missing key gives
            // null and the int cast throws, and a non-integer value also fails the cast.
            int developerModeOnAction = 0;

            // Read windows registry to confirm whether developer mode is enabled or not.
            try
            {
                // HKEY_USERS plus the SID of the logged-on user reaches that user's hive even when
                // the process runs under a different account.
                string keyPath;
                string currentUserSID = GetCurrentUserSID();
                // When WMI returns no rows, GetCurrentUserSID returns null. CompareTo then throws,
                // and developer mode stays off.
                if (currentUserSID.CompareTo("") != 0)
                {
                    // Use HKEY_USERS path for both Win7 / Win10 to make compatible
                    keyPath = @"HKEY_USERS\" + currentUserSID + @"\SOFTWARE\Calbelia\FenleRix";
                }
                else
                {
                    keyPath = @"HKEY_CURRENT_USER\SOFTWARE\Calbelia\FenleRix";
                }
                string valueName = "DeveloperMode";
                developerModeOnAction = (int)Registry.GetValue(keyPath, valueName, 0);
            }
            catch { }

            // Any nonzero value skips the analytics-consent page.
            if (developerModeOnAction == 0)
            {
                MyAnalyticsScreen.Run();
                MyAnalyticsScreen.IsHitTestVisible = false;

            }
            else
            {
                MyInstallScreen.Run();
                MyInstallScreen.IsHitTestVisible = false;
            }
        }

        void MyAnalyticsScreen_Closed()
        {

            MyInstallScreen.Run();
            MyInstallScreen.IsHitTestVisible = false;

        }

        /// <summary>
        /// Nothing follows the install page from here.
        /// </summary>
        void MyInstallScreen_Closed()
        {
        }

        private void OnMinimize(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BeginDrag(object sender, MouseButtonEventArgs e)
        {
            // drag the window around
            this.DragMove();
        }

        private void MainWindowActual_Loaded(object sender, RoutedEventArgs e)
        {
            _winHelper = new Win32Helper();

            Trace.TraceInformation("MainWindowLoaded.Actual()");

            // For err and warn, the parameter is passed straight to the message screen. Any other
            // command, or a failed parse, shows the splash screen.
            switch (_startupCommand)
            {
                case StartUpCommands.err:
                    Trace.TraceInformation("There is an error message {0}. Launching error message screen.", _cmdLineParam);
                    MyErrorScreen.Run(_cmdLineParam);
                    break;
                case StartUpCommands.warn:
                    Trace.TraceInformation("There is a warning message {0}. Launching warning message screen.", _cmdLineParam);
                    MyWarningScreen.Run(_cmdLineParam);
                    break;
                case StartUpCommands.jump:
                    Pages pg = Pages.Splash;
                    // On a failed parse TryParse sets pg to default(Pages), which is Splash. A
                    // jump also bypasses the developer-mode check.
                    Enum.TryParse<Pages>(_cmdLineParam, out pg);
                    switch (pg)
                    {
                        case Pages.Welcome:
                            MyWelcomeScreen.Run();
                            break;
                        case Pages.Analytics:
                            MyAnalyticsScreen.Run();
                            break;
                        case Pages.Install:
                            MyInstallScreen.Run();
                            break;
                        case Pages.Finished:
                            MyFinishedScreen.Run();
                            break;
                        case Pages.Splash:
                        default:
                            MySplashScreen.Run();
                            break;
                    }
                    break;
                case StartUpCommands.none:
                default:
                    Trace.TraceInformation("No error, warning, or jump message. Launching splash screen.");
                    MySplashScreen.Run();
                    break;
            }
        }

        private void MainWindowActual_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Close goes through this handler whether it comes from the close button or from the
            // system.
            if (InstallInProgress)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// This returns the SID of the user reported by Win32_ComputerSystem, or "" on any
        /// exception, including a null username when nobody is logged on. If there are several
        /// rows, the last one wins; if there are none, the result is null.
        /// </summary>
        private String GetCurrentUserSID()
        {
            String SID = null;
            try
            {
                var wmiQuery = "SELECT * FROM Win32_ComputerSystem";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiQuery);
                ManagementObjectCollection computerSystems = searcher.Get();
                foreach (ManagementObject computerSystem in computerSystems)
                {
                    string userName = computerSystem["username"].ToString();
                    NTAccount account = new NTAccount(userName);
                    SecurityIdentifier identifier = (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));
                    SID = identifier.ToString();
                }

            }
            catch (Exception)
            {
                SID = "";
            }
            return SID;
        }
        #endregion

        #region Helpers for the screens
        public static void LogEvent(string message)
        {
            Trace.TraceInformation(message);
        }

        /// <summary>
        /// True when an HTTP request to the ServerAddress resource gets an answer, even an error
        /// status, within five seconds. False when there is no such resource or no answer.
        /// </summary>
        public static bool IsServerRunning()
        {
            string serverAddress = Application.Current.TryFindResource("ServerAddress") as string;
            if (serverAddress == null)
            {
                return false;
            }

            try
            {
                WebRequest request = WebRequest.Create(serverAddress);
                request.Timeout = 5000;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                LogEvent("IsServerRunning: " + e.Message);
                WebException webException = e as WebException;
                return webException != null && webException.Response != null;
            }
        }

        /// <summary>
        /// True when a file in the folder named by HKLM\SOFTWARE\Calbelia\Capture value InstallDir
        /// is in use, that is cannot be opened for exclusive access. False when the value or the
        /// folder is missing.
        /// </summary>
        public static bool IsFileLocked()
        {
            string installDir = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Calbelia\Capture", "InstallDir", null) as string;
            if (string.IsNullOrEmpty(installDir) || !Directory.Exists(installDir))
            {
                return false;
            }

            foreach (string file in Directory.GetFiles(installDir))
            {
                try
                {
                    using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                    }
                }
                catch (IOException)
                {
                    LogEvent("IsFileLocked: in use: " + file);
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
