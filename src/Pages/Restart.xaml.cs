/*
 * Shows a page asking the user to restart now or later, and stores the answer in the registry
 * before shutting down the application. The constructor opens or creates a subkey under
 * HKEY_LOCAL_MACHINE. Each button writes the string "1" (now) or "0" (later) to the Enabled value
 * of that subkey. Run fades the page in, and hit testing returns when the fade-in finishes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Management;

namespace LDeviceInstaller.Pages
{
    /// <summary>
    /// Interaction logic for Restart.xaml
    /// </summary>
    public partial class Restart : Grid
    {
        //=====================================================================
        // PROPERTIES

        public event PageClosedEventHandler PageClosedCallback;

        /// <summary>
        /// These storyboards are looked up by key in the constructor and are null if a resource is
        /// missing.
        /// </summary>
        private Storyboard FadeInStoryboard;
        private Storyboard FadeOutStoryboard;

        /// <summary>
        /// The key is opened for writing in the constructor and stays open while the page is alive,
        /// so both buttons can write to it.
        /// </summary>
        private RegistryKey _HKLMRestartRegistryKey;


        //=====================================================================
        // REG KEYS

        string _registryPath = @"SOFTWARE\Calbelia\Capture\Restart";
        /// <summary>
        /// Both buttons write to this value name: "1" for restart now and "0" for restart later.
        /// </summary>
        string _registryName = "Enabled";

        
        //=====================================================================
        // MEMBERS


        public Restart()
        {
            InitializeComponent();
            FadeInStoryboard = this.TryFindResource("FadeInStoryboard") as Storyboard;
            FadeOutStoryboard = this.TryFindResource("FadeOutStoryboard") as Storyboard;

            // CreateSubKey opens the key if it already exists and creates it otherwise. Writing
            // under HKEY_LOCAL_MACHINE needs suitable rights, and without them the call throws, so
            // the page cannot be constructed.
            _HKLMRestartRegistryKey = Registry.LocalMachine.CreateSubKey(_registryPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
        }

        //=========================================================================================
        // PUBLIC METHODS
        public void Run()
        {
            MainWindow.LogEvent("Restart: Run");
            if (FadeInStoryboard != null)
            {
                FadeInStoryboard.Begin();
            }
        }

        private void btn_Yes_Share_Click(object sender, RoutedEventArgs e)
        {
            // Appending the key to the log string writes its name, so the log shows which key will
            // be written.
            MainWindow.LogEvent("Restart: btn_Yes_Share_Click: user wants to restart later: _HKLMRestartRegistryKey = " + _HKLMRestartRegistryKey);
            if(_HKLMRestartRegistryKey != null)
            {
                // Passing a string to SetValue stores it as a string value, so whatever reads this
                // setting gets "0", not a number.
                _HKLMRestartRegistryKey.SetValue(_registryName, "0");
            }
            // Both buttons end the application right after writing the value, so this page closes
            // the installer instead of passing control to a next page.
            App.Current.Shutdown();
        }

        private void btn_No_Share_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.LogEvent("Restart: btn_No_Share_Click: user wants to restart now: _HKLMRestartRegistryKey = " + _HKLMRestartRegistryKey);
            if (_HKLMRestartRegistryKey != null)
            {
                // "1" records that the user chose to restart now; this code only stores the choice
                // and does not restart anything.
                _HKLMRestartRegistryKey.SetValue(_registryName, "1");
            }
            App.Current.Shutdown();
        }



        //===================================================================
        // SCRIPTING OBJECT CODE
        private void AdvanceToInstall(bool OptIn)
        {
            if (FadeOutStoryboard != null)
            {
                this.IsHitTestVisible = false;
                FadeOutStoryboard.Begin();
            }
        }

        //=================================================================
        // ANIMATION COMPLETE EVENTHANDLERS
        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            PageClosedCallback();
        }

        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
            // Hit testing is turned back on only when the fade-in completes, so buttons cannot be
            // clicked while the page is still appearing.
            this.IsHitTestVisible = true;
        }
    }
}
