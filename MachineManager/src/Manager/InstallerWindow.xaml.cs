/*
 * Installs VirtualBox from a modal window. Setup starts from the constructor and works in stages:
 * it downloads the installer into the temp directory, runs it, then polls until the VirtualBox COM
 * class can be activated. Each stage runs inside its own ActivityIndicator scope, and the using
 * block disposes that scope even when the stage throws. On its normal path Setup ends the dialog
 * itself, setting DialogResult to true once VirtualBox answers or to false on timeout. An
 * exception from download or install instead reaches the constructor's faulted-only continuation,
 * which sets false on the UI thread, so the caller always gets a result after ShowDialog returns.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MachineManager.Downloader;
using MachineManager.Helpers;
using MachineManager.PathsLib;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using VirtualBox;

namespace MachineManager.Manager
{
    /// <summary>
    /// Interaction logic for InstallerWindow.xaml
    /// </summary>
    public partial class InstallerWindow : MetroWindow
    {
        #region Properties

        /// <summary>
        /// Bound through DataContext; it is created before Setup is called, so every stage can open
        /// a scope on it.
        /// </summary>
        public ActivityIndicator ActivityIndicator { get; set; }

        #endregion

        #region Constructor

        public InstallerWindow()
        {
            InitializeComponent();

            ActivityIndicator = new ActivityIndicator();
            ActivityIndicator.ScaleFactor = 0.85;

            this.DataContext = this;

            // A setup that fails ends the dialog as failed, so the caller is not left waiting.
            Setup().ContinueWith(task =>
            {
                // A faulted task carries an AggregateException; InnerException is the exception
                // rethrown from the download or install stage.
                Log.WL("VirtualBox setup failed: {0}", task.Exception.InnerException.Message);
                this.DialogResult = false;
                this.Close();
            }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());
        }

        #endregion

        #region Methods

        public async Task Setup()
        {
            // Declared outside the download block because the install stage runs the file at
            // downloader.Path.
            WebDownloader downloader;

            // Deps: Download virtual box
            using (ActivityIndicator.GetDisposable("Downloading VirtualBox"))
            {
                downloader = new WebDownloader
                {
                    FromUrl = "http://vm-portal.example/downloads/VirtualBox/VirtualBox-5.2.2-119230-Win.exe",
                    ToFolder = Paths.TmpDirectory,
                    EnsureUniqueName = true
                };

                try
                {
                    await downloader.Start();
                    // Start ends a download that fails as Failed, without throwing.
                    if (downloader.Failed)
                        throw new Exception("The download failed.");
                }
                catch (Exception x)
                {
                    Log.WL("Error while downloading VirtualBox from '{0}' to '{1}': {2}", 
                        downloader.FromUrl, Paths.TmpDirectory, x.Message);
                    // Rethrown after logging so Setup's task ends faulted and the constructor's
                    // continuation closes the dialog as failed.
                    throw;
                }

                Log.WL("Download completed to '{0}' '{1}'", downloader.Path, downloader.Name);
            }

            // Install virtualbox
            using (ActivityIndicator.GetDisposable("Starting VirtualBox Installation"))
            {
                try
                {
                    await Execute.RunAsync(downloader.Path, "--silent --msiparams REBOOT=ReallySuppress", true, false);
                }
                catch (Exception x)
                {
                    Log.WL("Error while installing VirtualBox from '{0}': {1}", downloader.Path, x.Message);
                    // Same pattern as the download stage: log, then rethrow so the continuation
                    // closes the dialog.
                    throw;
                }
                
                Log.WL("Setup complete!");
            }


            // Completion is judged by polling rather than by the installer run alone. The counter
            // adds only the sleep time and not the time spent inside CheckVirtualBoxInstalled, so
            // the real wait can run past 300 seconds.
            int timeoutSeconds = 300;
            int timePassedSeconds = 0;
            int sleepSeconds = 1;

            using (ActivityIndicator.GetDisposable("Waiting for VirtualBox Installation to complete"))
            {
                while (timePassedSeconds < timeoutSeconds)
                {
                    if (CheckVirtualBoxInstalled())
                    {
                        break;
                    }

                    await Task.Delay(sleepSeconds * 1000);
                    timePassedSeconds += sleepSeconds;
                }

                // Checked once more after the loop. In the worst case the loop checks at 0 through
                // 299 seconds, 300 checks, and this is the 301st, made after the last delay.
                if (!CheckVirtualBoxInstalled())
                {
                    Log.WL("VirtualBox installation timed out!");

                    this.DialogResult = false;
                    this.Close();
                    return;
                }

                Log.WL("Setup complete!");
                this.DialogResult = true;
                this.Close();
            }
        }

        /// <summary>
        /// Reports whether VirtualBox's COM class can be activated. Any exception from the type
        /// lookup, the activation or the cast counts as not installed, and the created object is
        /// discarded.
        /// </summary>
        private bool CheckVirtualBoxInstalled()
        {
            try
            {
                VirtualBox.VirtualBox vbox =
                    (VirtualBox.VirtualBox) Activator.CreateInstance(
                        Type.GetTypeFromCLSID(new Guid("B1A7A4F2-47B9-4A1E-82B2-07CCD5323C3F")));
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
