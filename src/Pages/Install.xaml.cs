/*
 * Runs the install-waiting page. It asks a helper utility which groups of known applications are
 * open, lists the matching running processes, and holds back the start of the install until every
 * listed process has exited. When the list is empty or becomes empty, it registers the
 * Install_Started message, marks the core window's install as in progress, and starts a one-minute
 * timer that swaps in longer-wait text. Win32Helper's InstallDoneCallback fades the page out, and
 * the fade-out's completion raises PageClosedCallback and clears the in-progress flag. CoreWindow
 * must be set before Run, which dereferences it.
 */
using LDeviceInstaller.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace LDeviceInstaller.Pages
{
    /// <summary>
    /// One row of the must-close list. ExeName is matched against Process.ProcessName, and
    /// DisplayName starts as the name plus .exe until the process's file description replaces it.
    /// </summary>
    public class RunningExe
    {
        public ImageBrush Icon { get; set; }
        public string ExeName { get; set; }
        public string DisplayName { get; set; }

        public RunningExe(string exeName)
        {
            this.ExeName = exeName;
            this.DisplayName = exeName + ".exe";
        }
    }

    /// <summary>
    /// Interaction logic for Install.xaml
    /// </summary>
    public partial class Install : System.Windows.Controls.Grid
    {
        private Storyboard FadeInStoryboard;
        private Storyboard FadeOutStoryboard;
        private Storyboard LoadingRotationStoryboard;

        public event PageClosedEventHandler PageClosedCallback;
        /// <summary>
        /// Processes whose Exited event is hooked; this list holds a reference to each of them
        /// while they are watched.
        /// </summary>
        private List<Process> _monitoredProcesses = new List<Process>();
        /// <summary>
        /// Ticks every minute once installation starts; each tick shows the second pair of text
        /// blocks, which does no harm when repeated.
        /// </summary>
        private DispatcherTimer _stillInstallingTimer = new DispatcherTimer();

        public ICoreUI CoreWindow
        {
            get { return (ICoreUI)GetValue(CoreWindowProperty); }
            set { SetValue(CoreWindowProperty, value); }
        }

        public ObservableCollection<RunningExe> AppsThatMustClose
        {
            get { return (ObservableCollection<RunningExe>)GetValue(AppsThatMustCloseProperty); }
            set { SetValue(AppsThatMustCloseProperty, value); }
        }

        public static readonly DependencyProperty CoreWindowProperty =
             DependencyProperty.Register("CoreWindow", typeof(ICoreUI), typeof(Install), new PropertyMetadata(null));

        /// <summary>
        /// The metadata default is a single collection shared by every instance, so the constructor
        /// assigns each page a fresh one.
        /// </summary>
        public static readonly DependencyProperty AppsThatMustCloseProperty =
             DependencyProperty.Register("AppsThatMustClose", typeof(ObservableCollection<RunningExe>), typeof(Install), new PropertyMetadata(new ObservableCollection<RunningExe>()));

        /// <summary>
        /// Indexed by position in the utility's bit string: group i is searched when character i is
        /// '1'. The first group holds four process names, and each of the others holds one.
        /// </summary>
        private readonly List<List<string>> blockingApps = new List<List<string>>
        {
            new List<string>() {"InDesign", "Illustrator", "Adobe Premiere Pro", "Photoshop"},
            new List<string>() {"WINWORD"},
            new List<string>() {"EXCEL"},
            new List<string>() {"POWERPNT"}            
        };

        private int _clickCount = 0;

        public Install()
        {
            AppsThatMustClose = new ObservableCollection<RunningExe>();

            InitializeComponent();
            FadeInStoryboard = InstallGrid.TryFindResource("FadeInStoryboard") as Storyboard;
            FadeOutStoryboard = InstallGrid.TryFindResource("FadeOutStoryboard") as Storyboard;
            LoadingRotationStoryboard = InstallCircle.TryFindResource("LoadingRotationStoryboard") as Storyboard;
            _stillInstallingTimer.Tick += new EventHandler(StillInstallingTimer_Elapsed);
            _stillInstallingTimer.Interval = TimeSpan.FromMinutes(1);
          }

        private void Instance_InstallDoneCallback()
        {
            if (FadeOutStoryboard != null)
            {
                FadeOutStoryboard.Begin();
            }
        }

        /// <summary>
        /// Hooked only when Run found apps to wait for. The change that empties the list performs
        /// the install-start steps that Run would otherwise take at once; any change that leaves
        /// rows stops the timer.
        /// </summary>
        private void ItemChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (AppsThatMustClose.Count == 0)
            {
                _stillInstallingTimer.Start();

                if (!MutexHelper.RegisterMessage(MutexHelper.Messages.Install_Started))
                {
                    Trace.TraceError("[Mutex] Start install mutex is already registered.");
                }

                CoreWindow.Actual.InstallInProgress = true;
            }
            else
            {
                _stillInstallingTimer.Stop();
            }
        }

        /// <summary>
        /// Exited is raised off the UI thread, so the removal is queued to the dispatcher at Send
        /// priority; the observable collection must be changed on the thread that owns it.
        /// </summary>
        public void OnProcessExited(object sender, EventArgs e)
        {
            var closedProcess = sender as Process;

            // Thread bound Win32 UI event.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // ProcessName is name without the extension. An app whose row could not be built
                // has none, and Remove then leaves the list as it is.
                var processToRemove = AppsThatMustClose
                                                .Where(x => x.ExeName.Equals(closedProcess.ProcessName)).FirstOrDefault();

                AppsThatMustClose.Remove(processToRemove);

            }), DispatcherPriority.Send);
        }

        /// <summary>
        /// Runs PluginInstallerUtility.exe /q from the current directory and reads its exit code as
        /// a bit mask of open application groups.
        /// </summary>
        private void QueryPluginInstaller()
        {
            var queryPluginProcess = new Process();

            queryPluginProcess.StartInfo.FileName = Directory.GetCurrentDirectory() + "\\PluginInstallerUtility.exe";
            queryPluginProcess.StartInfo.Arguments = "/q";

            // Only query if it exists. Otherwise, we're done.
            if (File.Exists(queryPluginProcess.StartInfo.FileName))
            {
                try
                {
                    queryPluginProcess.Start();
                    // If the utility has not exited within 3000 ms, reading ExitCode throws, and
                    // the outer catch only logs it, leaving the list empty.
                    queryPluginProcess.WaitForExit(3000);

                    // Exit code 5 gives "101", which the loop below pads to "0101". Characters 1
                    // and 3 are '1', so groups 1 and 3 are searched; the leftmost character maps
                    // to the first group.
                    var results = Convert.ToString(queryPluginProcess.ExitCode, 2);

                    // If the result is small, pad it out
                    // so that we 'match up' correctly
                    // with the applications list.
                    while (results.Length < this.blockingApps.Count)
                    {
                        results = "0" + results;
                    }

                    // Loop through the results
                    for (int i = 0; i < results.Length; ++i)
                    {
                        // If we find a 1, let's start
                        // looking for the process by name.
                        if (results[i] == '1')
                        {
                            // Loop through the array of blocking apps[i]
                            // and find each process and add it the list.
                            foreach (String appName in blockingApps[i])
                            {
                                try
                                {
                                    // Only the first process found under each name is watched and
                                    // listed.
                                    var processes = System.Diagnostics.Process.GetProcessesByName(appName);

                                    // Hmmm.  Apps closed between the
                                    // plugin installer returning the
                                    // result and the execution of
                                    // the below line.
                                    if (processes.Length == 0 || processes[0] == null)
                                    {
                                        continue;
                                    }

                                    var runningExe = new RunningExe(appName);

                                    // Required for the Exited event to be raised at all.
                                    processes[0].EnableRaisingEvents = true;
                                    processes[0].Exited += new EventHandler(OnProcessExited);
                                    _monitoredProcesses.Add(processes[0]);

                                    // If reading the module or icon throws, the process stays
                                    // watched but gets no row; the inner catch logs the error and
                                    // moves on to the next name.
                                    runningExe.DisplayName = processes[0].MainModule.FileVersionInfo.FileDescription;
                                    var icon = System.Drawing.Icon.ExtractAssociatedIcon(processes[0].MainModule.FileName).ToBitmap().GetHbitmap();
                                    var wpfIcon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(icon, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

                                    runningExe.Icon = new ImageBrush(wpfIcon);
                                    AppsThatMustClose.Add(runningExe);
                                }
                                catch (Exception e)
                                {
                                    Trace.TraceError("[BlockingApps] Failed to load process information for app: {0}. Error: {1}", appName, e.ToString());
                                }
                            }

                        }

                    }

                }
                catch (Exception e)
                {
                    Trace.TraceError("[BlockingApps] Failed to load process information for app: {0}. Error: {1}", queryPluginProcess.StartInfo.FileName, e.ToString());
                }
            }
        }

        /// <summary>
        /// Sets the page as its own DataContext and fills the list. It then either starts the
        /// install steps at once or leaves them to ItemChanged; the fade-in and the done callback
        /// are set up in either case.
        /// </summary>
        public void Run()
        {
            this.DataContext = this;

            QueryPluginInstaller();

            if (AppsThatMustClose.Count == 0)
            {
                if (!MutexHelper.RegisterMessage(MutexHelper.Messages.Install_Started))
                {
                    Trace.TraceError("[Mutex] Start install mutex is already registered.");
                }

                CoreWindow.Actual.InstallInProgress = true;
                _stillInstallingTimer.Start();
            }
            else
            {
                AppsThatMustClose.CollectionChanged += new NotifyCollectionChangedEventHandler(ItemChanged);
            }

            if (FadeInStoryboard != null)
            {
                FadeInStoryboard.Begin();
            }

            Win32Helper.instance.InstallDoneCallback += Instance_InstallDoneCallback;
        }

        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            PageClosedCallback();
            CoreWindow.Actual.InstallInProgress = false;
        }

        private void StillInstallingTimer_Elapsed(object sender, EventArgs e)
        {
            tb_Installing.Visibility = Visibility.Hidden;
            tb_Installing2.Visibility = Visibility.Visible;

            tb_Description.Visibility = Visibility.Hidden;
            tb_Description2.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Input is enabled together with the spinner, so it stays off if the rotation storyboard
        /// was not found.
        /// </summary>
        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
            if (LoadingRotationStoryboard != null)
            {
                IsHitTestVisible = true;
                LoadingRotationStoryboard.Begin();
            }
        }

        /// <summary>
        /// The eleventh click on the icon starts the fade-out as if installation had finished; the
        /// count then resets to zero.
        /// </summary>
        private void IconGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _clickCount++;

            if (_clickCount > 10)
            {
                FadeOutStoryboard.Begin();
                _clickCount = 0;
            }
        }

        /// <summary>
        /// Exits immediately with the QuitTryLater code, without fading out or closing the page.
        /// </summary>
        private void btn_Quit(object sender, RoutedEventArgs e)
        {
            Environment.Exit((int)ExitCodes.QuitTryLater);
        }
    }
}
