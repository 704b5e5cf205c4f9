/*
 * Login window that checks the host against VirtualBox and hardware requirements before signing
 * the user in through the REST client. The constructor restores window placement from the app
 * Config and calls Setup, which runs CheckStatus. If CheckStatus throws, the InstallerWindow is
 * shown modally and Setup runs once more; a second failure or a failed install shuts the
 * application down. CheckStatus fills StatusItems through the Check overloads, each of which adds
 * one row and returns true only for a Passed result. A successful Login hands the same Client to
 * MainWindow and closes this window, and on close the placement is written back into Config.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using ByteSizeLib;
using MachineManager.DialogLib;
using MachineManager.Helpers;
using MachineManager.Manager.Config;
using MachineManager.RestWrapper;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using VirtualBox;

namespace MachineManager.Manager
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : MetroWindow, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Like the other bound properties below, the setter raises PropertyChanged only when the
        /// value actually changes; the window is its own DataContext, so the XAML binds straight to
        /// these.
        /// </summary>
        public ActivityIndicator ActivityIndicator
        {
            get { return ActivityIndicatorValue; }
            set
            {
                if (Equals(ActivityIndicatorValue, value)) return;
                ActivityIndicatorValue = value;
                OnPropertyChanged("ActivityIndicator");
            }
        }

        /// <summary>
        /// Rows for the status panel; the Check overloads append to this same instance, which
        /// CheckStatus clears at its start.
        /// </summary>
        public ObservableCollection<StatusItem> StatusItems
        {
            get { return _statusItems; }
            set
            {
                if (Equals(_statusItems, value)) return;
                _statusItems = value;
                OnPropertyChanged("StatusItems");
            }
        }

        public Config.Config Config
        {
            get { return _config; }
            set
            {
                if (Equals(_config, value)) return;
                _config = value;
                OnPropertyChanged("Config");
            }
        }

        /// <summary>
        /// ToggleSystemStatus keeps StatusVisible and StatusHidden as opposites, so the XAML can
        /// bind to either sense.
        /// </summary>
        public bool StatusVisible
        {
            get { return _statusVisible; }
            set
            {
                if (_statusVisible == value) return;
                _statusVisible = value;
                OnPropertyChanged("StatusVisible");
            }
        }

        public bool StatusHidden
        {
            get { return _statusHidden; }
            set
            {
                if (_statusHidden == value) return;
                _statusHidden = value;
                OnPropertyChanged("StatusHidden");
            }
        }


        /// <summary>
        /// Created on first access and then reused, so the Client that performed Login is the same
        /// instance handed to MainWindow.
        /// </summary>
        private Client Api
        {
            get
            {
                if (_api == null)
                {
                    _api = new Client("http://vm-portal.example/api");
                }
                return _api;
            }
        }

        #endregion

        #region Private fields

        private ActivityIndicator ActivityIndicatorValue;
        private ObservableCollection<StatusItem> _statusItems = new ObservableCollection<StatusItem>();
        private Client _api;
        private Config.Config _config;
        private bool _statusVisible;
        private bool _statusHidden;

        /// <summary>
        /// CheckStatus compares this plus ":\" with DriveInfo names using ==, which is ordinal and
        /// case-sensitive, so "K" matches only "K:\".
        /// </summary>
        public string SharedDriveLetter = "K";

        #endregion

        #region Constructor

        public LoginWindow()
        {
            InitializeComponent();

            this.DataContext = this;

            ActivityIndicator = new ActivityIndicator();
            ActivityIndicator.ScaleFactor = 0.85;

            string year = DateTime.Now.Year.ToString();
            // Fills the :CURRENT_YEAR: placeholder in the label's XAML text with the current year.
            lblCopyright.Content = lblCopyright.Content.ToString().Replace(":CURRENT_YEAR:", year);

            // Placement comes from the shared App Config; MetroWindow_Closed stores it back when
            // the window closes.
            this.Config = ((App)Application.Current).Config;
            WindowConfig.Apply(this.Config.loginWindow, this);

            // Setup runs synchronously inside the constructor, so the installer dialog can appear
            // before this window is ever shown.
            Setup();
        }

        #endregion

        #region Methods

        /// <summary>
        /// firstRun is false only on the call made after a successful install, so the installer is
        /// offered at most once; a second failure shuts down instead.
        /// </summary>
        public void Setup(bool firstRun = true)
        {
            Log.WriteLine("Initializing LoginWindow");

            bool success = true;
            bool vboxError = false;
            // Check status
            try
            {
                // Any exception from CheckStatus, not only a failed COM activation, is handled
                // here as VirtualBox being unavailable.
                success = CheckStatus();
            }
            catch (Exception x)
            {
                Log.WL("Error: {0}", x.Message);
                vboxError = true;
            }

            if (vboxError)
            {
                if (!firstRun)
                {
                    Log.WL("Could not initialize VirtualBox after installation, shutting down.");
                    Application.Current.Shutdown();
                    return;
                }

                // Shown modally, so Setup waits here until the installer window closes with its
                // DialogResult.
                Window dlg = new InstallerWindow();
                dlg.ShowDialog();

                bool? dlgresult = dlg.DialogResult;
                // Both false and null, a window closed without a result, fall through to shutdown.
                if (dlgresult == true)
                {
                    // Run setup again now virtualbox is installed.
                    Setup(false);
                    return;
                }

                Log.WL("Could not download VirtualBox, shutting down.");
                Application.Current.Shutdown();
                return;
            }



            // Reached only when CheckStatus returned. The status panel is shown when success is
            // true and hidden otherwise.
            ToggleSystemStatus(success);
        }

        public void ToggleSystemStatus()
        {
            // Flips the panel based on its current Visibility; Grid_MouseDown calls this.
            bool isVisible = gridStatus.Visibility == Visibility.Visible;
            ToggleSystemStatus(!isVisible);
        }

        public void ToggleSystemStatus(bool show)
        {
            if (show)
            {
                
                // Widens the window to fit both grids side by side. For example, widths of 400 and
                // 300 give 700, and hiding the panel returns the window to 400.
                this.Width = gridLogin.Width + gridStatus.Width;
            }
            else
            {
                this.Width = gridLogin.Width;
            }
            gridStatus.Visibility = show ? Visibility.Visible : Visibility.Hidden;
            StatusVisible = show;
            StatusHidden = !show;
        }

        #endregion

        #region Eventhandlers

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Login();
        }

        private void txtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
                Login();
        }

        /// <summary>
        /// Null defaults make callers without arguments read the text boxes, while an explicit
        /// empty string is kept as given. The method is async void and is called here only from the
        /// two event handlers.
        /// </summary>
        private async void Login(string username = null, string password = null)
        {
            MetroDialogSettings settings = new MetroDialogSettings();
            settings.ColorScheme = MetroDialogColorScheme.Theme;

            if (username == null) username = txtLogin.Text;
            if (password == null) password = txtPassword.Password;

            bool loginSuccessful = false;
  
            using (ActivityIndicator.GetDisposable("Logging in"))
            {
                
                try
                {
                    // A false result leads to the Login Failed dialog below; an exception shows
                    // the communication error and returns early.
                    loginSuccessful = await Api.Login(username, password);
                    
                }
                catch (Exception x)
                {
                    
                    Log.WriteLine("Error while logging in: '{0}'", x.Message);
                    new DialogWindow().ShowDialog("Communication Error", "There was a problem while communicating with the server.", this, false);
                    return;
                }
            }
            

            if (loginSuccessful)
            {
                // Closing this window after MainWindow is shown fires MetroWindow_Closed, which
                // saves the placement.
                MainWindow window = new MainWindow(Api);
                window.Show();
                this.Close();
                return;
            }
            

            new DialogWindow().ShowDialog("Login Failed", "Please verify your login details and try again.", this, false);
        }

        private void MetroWindow_Closed(object sender, EventArgs e)
        {
            Config.loginWindow = WindowConfig.Create(this);
        }

        #endregion

        #region Status

        /// <summary>
        /// Builds the status list and throws, after adding a single NO row, when the VirtualBox COM
        /// object cannot be created; Setup treats that as the cue to install. Every later check
        /// still runs whatever the earlier results were, because &amp;= on bool evaluates both
        /// sides. success stays true only if every row is Passed, so a single BareMinimum row makes
        /// it false.
        /// </summary>
        private bool CheckStatus()
        {
            StatusItem status;
            // Setup runs again after an installation; the rows of the earlier check go.
            StatusItems.Clear();

            VirtualBox.VirtualBox vbox;
            try
            {
                vbox = (VirtualBox.VirtualBox)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("B1A7A4F2-47B9-4A1E-82B2-07CCD5323C3F")));
            }
            catch (Exception x)
            {
                Log.WriteLine("Could not init VBOX: '{0}'", x.Message);
                status = new StatusItem()
                {
                    Name = "VirtualBox Installed",
                    Value = "NO",
                    State = StatusItemStates.Insufficient,
                };
                StatusItems.Add(status);
                throw new Exception("VirtualBox not Installed");

            }

            bool success = true;

            success &= Check("VirtualBox version", vbox.Version, "5.2.2");
            success &= Check("VirtualBox API version", vbox.APIVersion, "5_2");
            // Memory sizes are converted from megabytes. For example, 12288 MB is 12 GB, at least
            // 8 but under 16, so the row is BareMinimum with a Recommended description, and
            // success becomes false.
            success &= Check("System RAM", ByteSize.FromMegaBytes(vbox.Host.MemorySize), ByteSize.FromGigaBytes(8), ByteSize.FromGigaBytes(16));
            success &= Check("Available RAM", ByteSize.FromMegaBytes(vbox.Host.MemoryAvailable), ByteSize.FromGigaBytes(2), ByteSize.FromGigaBytes(4));
            // These two calls resolve to the Check(string, int, bool) overload: 1 passes and 0
            // fails.
            success &= Check("Virtualization support", vbox.Host.GetProcessorFeature(ProcessorFeature.ProcessorFeature_HWVirtEx), true);
            success &= Check("3D Acceleration available", vbox.Host.Acceleration3DAvailable, true);
            // The integer literals convert for the uint overload. 1 core is Insufficient, 3 is
            // BareMinimum, and 4 or more is Passed.
            success &= Check("CPU Cores", vbox.Host.ProcessorCoreCount, 2, 4);


            // FreeSpace Check
            int numDrives = 0;
            // Only fixed drives count; removable, network and optical drives are skipped here and
            // in the next loop.
            foreach (var di in System.IO.DriveInfo.GetDrives())
            {
                if (di.DriveType != System.IO.DriveType.Fixed) continue;
                numDrives++;
            }
            // One fixed drive is BareMinimum against a recommended 2, so a single-disk machine
            // makes success false.
            success &= Check("Number or HDD's", (uint)numDrives,  1, 2);

            foreach (var di in System.IO.DriveInfo.GetDrives())
            {
                if (di.DriveType != System.IO.DriveType.Fixed) continue;
                // One row per fixed drive. For example, 30 GB free is BareMinimum, and 10 GB is
                // Insufficient with a Minimum description.
                success &= Check(String.Format("Drive {0} empty space", di.Name), ByteSize.FromBytes(di.AvailableFreeSpace), ByteSize.FromGigaBytes(20), ByteSize.FromGigaBytes(50));

            }

            bool driveLetterAvailable = true;
            foreach (var di in System.IO.DriveInfo.GetDrives())
            {
                // DriveInfo names have the form letter, colon, backslash, so with the default
                // letter this matches "K:\".
                if (di.Name == SharedDriveLetter+":\\")
                {
                    driveLetterAvailable = false;
                    break;
                }
            }

            // Converted to 1 or 0 to use the int overload; the row reads YES when the letter is
            // free.
            success &= Check(String.Format("Drive letter {0} available", SharedDriveLetter), driveLetterAvailable ? 1 : 0, true);

            return success;
        }

        /// <summary>
        /// Below minimum is Insufficient, at or above recommended is Passed, and anything in
        /// between is BareMinimum; only Passed returns true. The description names the threshold
        /// not met: the recommended size for BareMinimum, the minimum for Insufficient and none for
        /// Passed.
        /// </summary>
        public bool Check(String name, ByteSize value, ByteSize minimum, ByteSize recommended)
        {
            Log.WriteLine("Checking '{0}', value: '{1}', minimum: '{2}', recommended: '{3}'", name, value, minimum, recommended);
            StatusItemStates state;
            if (value < minimum)
            {
                state = StatusItemStates.Insufficient;
            }
            else if (value >= recommended)
            {
                state = StatusItemStates.Passed;
            }
            else
            {
                state = StatusItemStates.BareMinimum;
            }

            StatusItem status = new StatusItem()
            {
                Name = name,
                Value = value.ToString(),
                RecommendedValue = recommended.ToString(),
                State = state,
            };

            if (state == StatusItemStates.BareMinimum)
            {
                status.Description = String.Format("Recommended: {0}", recommended);
            }
            if (state == StatusItemStates.Insufficient)
            {
                status.Description = String.Format("Minimum: {0}", minimum);
            }

            StatusItems.Add(status);


            return state == StatusItemStates.Passed;
        }

        /// <summary>
        /// Same three-way rule for counts. For example, minValue 1, recommendedValue 2 and value 1
        /// give BareMinimum with "Recommended: 2".
        /// </summary>
        public bool Check(String name, uint value, uint minValue, uint recommendedValue)
        {
            Log.WriteLine("Checking '{0}', value: '{1}', minValue: '{2}', recommendedValue: '{3}'", name, value, minValue, recommendedValue);
            StatusItemStates state;
            if (value < minValue)
            {
                state = StatusItemStates.Insufficient;
            }
            else if (value >= recommendedValue)
            {
                state = StatusItemStates.Passed;
            }
            else
            {
                state = StatusItemStates.BareMinimum;
            }

            StatusItem status = new StatusItem()
            {
                Name = name,
                Value = "" + value,
                RecommendedValue = ""+recommendedValue,
                State = state,
            };

            if (state == StatusItemStates.BareMinimum)
            {
                status.Description = String.Format("Recommended: {0}", recommendedValue);
            }
            if (state == StatusItemStates.Insufficient)
            {
                status.Description = String.Format("Minimum: {0}", minValue);
            }

            StatusItems.Add(status);


            return state == StatusItemStates.Passed;
        }

        /// <summary>
        /// Treats 1 as true and 0 as false. Any other value fails and, like 0, is shown as NO; no
        /// description is set.
        /// </summary>
        public bool Check(String name, int value, bool targetValue)
        {
            Log.WriteLine("Checking '{0}', value: '{1}', targetValue: '{2}'", name, value, targetValue);
            StatusItemStates state;
            if (value == (targetValue ? 1 : 0))
            {
                state = StatusItemStates.Passed;
            }
            else
            {
                state = StatusItemStates.Insufficient;
            }

            StatusItem status = new StatusItem()
            {
                Name = name,
                Value = value == 1 ? "YES" : "NO",
                State = state,
            };

            StatusItems.Add(status);


            return state == StatusItemStates.Passed;
        }

        /// <summary>
        /// Requires an exact ordinal match, so "5.2.2" passes while any other string, such as
        /// "5.2.4", fails. A null value is shown as an empty string.
        /// </summary>
        public bool Check(String name, string value, string targetValue)
        {
            Log.WriteLine("Checking '{0}', value: '{1}', targetValue: '{2}'", name, value, targetValue);
            StatusItemStates state;
            if (value == targetValue)
            {
                state = StatusItemStates.Passed;
            }
            else
            {
                state = StatusItemStates.Insufficient;
            }

            StatusItem status = new StatusItem()
            {
                Name = name,
                Value = value ?? "",
                State = state,
            };

            StatusItems.Add(status);


            return state == StatusItemStates.Passed;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.ToggleSystemStatus();
        }

        #endregion

        #region INotifyPropertyChanged

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

    }
}
