/*
 * Loads the signed-in user and that user's machines from a REST server and links each server-side
 * machine to a VirtualBox machine through extra-data ids. It launches a machine by cloning it when
 * needed, configuring it, starting it, and then copying and running a setup program inside the
 * guest. The constructor wires bindings and VirtualBox event listening, then starts Setup, which
 * loads the user, maps a network drive and loads the machine list. After each load,
 * RefreshIMachines links VirtualBox machines to the models and RefreshMachineWallpapers fills
 * their images, downloading missing files through the shared Downloads list. Long steps run inside
 * ActivityIndicator scopes and poll VirtualBox progress objects every 50 ms.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MachineManager.Downloader;
using MachineManager.Helpers;
using MachineManager.Helpers.Network;
using MachineManager.Models;
using MachineManager.PathsLib;
using MachineManager.RestWrapper;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using VirtualBox;
using BaseDownloader = MachineManager.Downloader.Downloader;
using Path = System.IO.Path;

namespace MachineManager.Manager {
	public partial class MainWindow : MetroWindow, IEventListener, INotifyPropertyChanged {
		/// <summary>
		/// Guest-side paths are built by string concatenation from this base, so the setup
		/// executable resolves to the base folder plus \MachineSetup\MachineSetup.exe.
		/// </summary>
		public static string GuestBaseDirectory = @"C:\Users\Admin\Documents\Manager";
		public static string GuestSetupDirectory = GuestBaseDirectory + @"\MachineSetup";
		public static string GuestSetupExePath = GuestSetupDirectory + @"\MachineSetup.exe";
		
		public static string GuestControlDirectory = GuestBaseDirectory + @"\Control";
		public static string GuestControlExePath = GuestControlDirectory + @"\Control.exe";
		
		private ActivityIndicator _activityIndicator;
		private NetworkDrive drive;
		public ActivityIndicator ActivityIndicator {
			get { return _activityIndicator; }
			set {
				if (Equals(_activityIndicator, value))
					return;
				_activityIndicator = value;
				OnPropertyChanged(nameof(ActivityIndicator));
			}
		}
		
		private Config.Config _config;
		public Config.Config Config {
			get { return this._config; }
			set {
				if (Equals(this._config, value))
					return;
				this._config = value;
				OnPropertyChanged("Config");
			}
		}
		
		// Client
		private RestWrapper.Client _clientValue;
		/// <summary>
		/// Raises change notifications for both "Client" and "_client", so bindings on the public
		/// property also refresh when the backing value changes.
		/// </summary>
		private RestWrapper.Client _client {
			get { return this._clientValue; }
			set {
				if (Equals(this._clientValue, value))
					return;
				this._clientValue = value;
				this.OnPropertyChanged("Client");
				this.OnPropertyChanged("_client");
			}
		}
		public RestWrapper.Client Client {
			// Falls back to the shared main instance while no client has been set. Every REST call
			// in this window therefore has a client even when the constructor received null.
			get { return this._client ?? RestWrapper.Client.MainInstance; }
			set {
				// The comparison uses the effective client, including the fallback. Assigning the
				// main instance while nothing is set is therefore a no-op and leaves the backing
				// field null.
				if (Equals(this.Client, value))
					return;
				this._client = value;
				this.OnPropertyChanged("Client");
			}
		}
		MetroDialogSettings DialogSettings = new MetroDialogSettings();
		public VirtualBox.VirtualBox virtualBox = new VirtualBox.VirtualBox();
		
		public string BaseTitle = "Manager";
		/// <summary>
		/// The client is assigned before InitializeComponent, so bindings see it as they are
		/// created.
		/// </summary>
		public MainWindow(Client client) {
			Client = client;
			InitializeComponent();
			// Binding against the window itself lets the XAML bind directly to Machines,
			// Downloads, User, Config and ActivityIndicator.
			DataContext = this;
			ActivityIndicator = new ActivityIndicator();
			ActivityIndicator.ScaleFactor = 0.85;
			DialogSettings.ColorScheme = MetroDialogColorScheme.Theme;
			Config = (Application.Current as App).Config;
			// Restores the saved window placement; MetroWindow_Closed writes it back into the same
			// config entry.
			WindowConfig.Apply(Config.mainWindow, this);
			// Subscribes only to extra-data and registration events. Registration events let a
			// newly registered clone be linked to its model through MachineRegisteredEvent.
			virtualBox.EventSource.RegisterListener(this, new[] {
				VBoxEventType.VBoxEventType_OnExtraDataChanged,
				VBoxEventType.VBoxEventType_OnMachineRegistered
			}, 1);
			// Setup is started without being awaited, so the window finishes construction while
			// user data loads.
			Setup();
			foreach(IMachine m in virtualBox.Machines) {
				Log.WL("Machine '{0}' type '{1}'", m.Name, m.OSTypeId);
			}
		}
		void DownloadCancel(object sender, RoutedEventArgs e) {
			Log.WriteLine("Canceling download");
			((BaseDownloader)lvDownloads.SelectedItem).Cancel();
		}
		/// <summary>
		/// The download is cancelled before it is removed, so it stops rather than running on
		/// outside the list.
		/// </summary>
		void DownloadRemove(object sender, RoutedEventArgs e) {
			Log.WriteLine("Removing download");
			var item = (BaseDownloader)lvDownloads.SelectedItem;
			item.Cancel();
			Downloads.Remove(item);
		}
		void MetroWindow_Closed(object sender, EventArgs e) {
			Config.mainWindow = WindowConfig.Create(this);
		}
		
		void New_Machine_Button_Click(object sender, RoutedEventArgs e) {
			// new machine
			MachineWindow newMachine = new MachineWindow(this);
			if(newMachine.ShowDialog() == true) {
				Log.WriteLine("Refreshing machine list");
				// The list is reloaded from the server so that changes made in the dialog appear.
				LoadMachines(true);
			}
		}
		/// <summary>
		/// Errors from any launch step end up in ReportLaunchError instead of escaping the async
		/// void handler.
		/// </summary>
		async void Launch_Machine_Button_Click(object sender, RoutedEventArgs e) {
			// launch
			var m = (Machines)lvMachines.SelectedItem;
			try {
				await LaunchMachine(m);
			}
			catch(Exception err) {
				ReportLaunchError(err);
			}
		}
		void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			Console.WriteLine("Item clicked!");
			// Selects the clicked item before the click is handled further, so context-menu
			// commands that read SelectedItem act on the row under the mouse.
			var m = (sender as ListViewItem).DataContext as Machines;
			lvMachines.SelectedItem = m;
		}
		void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			var m = (sender as ListViewItem).DataContext as Machines;
			// edit existing machine
			MachineWindow newMachine = new MachineWindow(this, m);
			if(newMachine.ShowDialog() == true) {
				Log.WriteLine("Refreshing machine list");
				LoadMachines(true);
			}
		}
		async void MenuItem_LaunchMachine_Click(object sender, RoutedEventArgs e) {
			var m = (Machines)lvMachines.SelectedItem;
			// The indicator scope stays open until the launch finishes or fails, and disposing it
			// clears the busy state on both paths.
			using(ActivityIndicator.GetDisposable("Launching machine")) {
				try {
					await LaunchMachine(m);
				}
				catch(Exception err) {
					ReportLaunchError(err);
				}
			}
		}
		void ReportLaunchError(Exception err) {
			Log.WriteLine("Error while launching machine: '{0}'", err.Message);
			new DialogLib.DialogWindow().ShowDialog("Error!", "There was a problem while launching the machine!", this, false);
		}
		async void MenuItem_Delete_Click(object sender, RoutedEventArgs e) {
			var m = (Machines)lvMachines.SelectedItem;
			// confirm delete
			var dw = new DialogLib.DialogWindow();
			// Deletion runs only when the user confirms; DeleteMachine removes the machine on the
			// server first and then on disk.
			if(dw.ShowDialog("Confirm Deletion", "Do you really want to delete this machine?", this) == true) {
				await DeleteMachine(m);
			}
		}
		
		
		private Models.Users _user;
		public Models.Users User {
			get { return this._user; }
			set {
				if (Equals(this._user, value))
					return;
				this._user = value;
				this.OnPropertyChanged("User");
				// The title is rebuilt only for a non-null user. For example, a user with the name
				// "Name" yields "Manager [Name, valid: <active_until>]". Setting null leaves the
				// previous title in place.
				if (this._user != null) {
					Title = BaseTitle + " [" + this._user.name + ", valid: " + this._user.active_until.ToString() + "]";
				}
			}
		}
		private ObservableCollection<Machines> _Machines = new ObservableCollection<Machines>();
		public ObservableCollection<Machines> Machines {
			get { return this._Machines; }
			set {
				if (Equals(this._Machines, value))
					return;
				this._Machines = value;
				this.OnPropertyChanged("Machines");
			}
		}
		/// <summary>
		/// The two branches handle failure differently. With the indicator, an error is shown in a
		/// dialog and the early return skips both refresh steps. Without it, the exception
		/// propagates to the caller.
		/// </summary>
		public async Task LoadMachines(bool showIndicator = false) {
			Log.WriteLine("Loading machines...");
			if(showIndicator) {
				using(ActivityIndicator.GetDisposable("Refreshing machines")) {
					try {
						await Client.Query<Machines>(Machines, true);
					}
					catch(Exception e) {
						Log.WriteLine("Error while loading machines: '{0}'", e.Message);
						var dw = new DialogLib.DialogWindow();
						dw.ShowDialog("Communication Error", "There was a problem while loading machine list.", this, false);
						return;
					}
				}
				
			} else {
				await Client.Query<Machines>(Machines, true);
			}
			// Runs only after the query has refilled Machines, because linking and wallpaper
			// loading walk the freshly loaded models.
			RefreshIMachines();
			RefreshMachineWallpapers();
		}
		private ObservableCollection<BaseDownloader> _Downloads = new ObservableCollection<BaseDownloader>();
		public ObservableCollection<BaseDownloader> Downloads {
			get { return this._Downloads; }
			set {
				if (Equals(this._Downloads, value))
					return;
				this._Downloads = value;
				this.OnPropertyChanged("Downloads");
			}
		}
		ObservableCollection<string> _DownloadUrls = new ObservableCollection<string>();
		public ObservableCollection<string> DownloadUrls {
			get { return this._DownloadUrls; }
			set {
				if (Equals(this._DownloadUrls, value))
					return;
				this._DownloadUrls = value;
				this.OnPropertyChanged("DownloadUrls");
			}
		}
		/// <summary>
		/// Downloads are de-duplicated by URL. A matching entry is polled every 50 ms until it
		/// leaves the Downloading state and is then returned, or null is returned when attaching is
		/// not wanted. Any URL containing ".torrent" goes to the torrent downloader, and everything
		/// else goes over HTTP.
		/// </summary>
		async Task<BaseDownloader> Download(string url, bool attachToExisting = true) {
			Log.WriteLine("Downloading: '{0}'", url);
			foreach(var d in Downloads) {
				if (d.FromUrl == url) {
					if(attachToExisting == false) {
						return null;
					}
					while(d.State == States.Downloading) {
						await Task.Delay(50);
					}
					return d;
				}
			}
			if(url.Contains(".torrent")) {
				return await DownloadTorrent(url);
			}
			return await DownloadHTTP(url);
		}
		async Task<BaseDownloader> DownloadHTTP(string url) {
			var downloader = new WebDownloader() {
				FromUrl = url,
				ToFolder = Paths.TmpDirectory,
				EnsureUniqueName = true,
			};
			// New downloads are inserted at index 0, so the list shows the newest first. Download
			// also searches this list to find existing transfers.
			Downloads.Insert(0, downloader);
			await downloader.Start();
			return downloader;
		}
		async Task<BaseDownloader> DownloadTorrent(string url) {
			var downloader = new TorrentDownloader() {
				FromUrl = url,
				ToFolder = Paths.TmpDirectory,
				EnsureUniqueName = true,
			};
			Downloads.Insert(0, downloader);
			await downloader.Start();
			return downloader;
		}
		/// <summary>
		/// Models without a wallpaper are skipped. Existing files are loaded directly as images,
		/// while missing ones are downloaded in the background without awaiting, so the loop
		/// continues at once.
		/// </summary>
		public void RefreshMachineWallpapers() {
			foreach(var m in Machines) {
				if(m.Wallpaper == null) {
					continue;
				}
				string folder = Path.Combine(Paths.WallpaperDirectory, m.Wallpaper.WallpaperPack.name);
				string path = Path.Combine(folder,  m.Wallpaper.file_name);
				// The pack name and file name come from server data, so both the folder and the
				// final path must resolve under the wallpaper directory; anything else is logged
				// and skipped.
				if(!IsInsideDirectory(Paths.WallpaperDirectory, folder) || !IsInsideDirectory(Paths.WallpaperDirectory, path)) {
					Log.WriteLine("Wallpaper '{0}' in '{1}' is outside of the wallpaper directory, skipping", m.Wallpaper.file_name, folder);
					continue;
				}
				if(File.Exists(path)) {
					m.Image = new BitmapImage(new Uri(path));
				} else {
					Log.WriteLine("Wallpaper '{0}' in '{1}' does not exist, downloading", m.Wallpaper.file_name, folder);
					if(!Directory.Exists(folder)) {
						Directory.CreateDirectory(folder);
					}
					// not all wallpapers have been downloaded, download
					DownloadWallpaper("http://wallpapers.example" + m.Wallpaper.web_path, path, m);
				}
			}
		}
		/// <summary>
		/// Both paths are made absolute and given exactly one trailing separator before the prefix
		/// test. Example: base C:\W and path C:\W\p\a.jpg give C:\W\ and C:\W\p\a.jpg\, which is
		/// inside. C:\W2\x gives C:\W2\x\, which does not start with C:\W\. C:\W\..\x normalizes to
		/// C:\x\ and is outside.
		/// </summary>
		private static bool IsInsideDirectory(string baseDirectory, string path) {
			// An empty or null base counts as the current directory.
			var root = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			var full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}
		public async Task DownloadWallpaper(string url, string path, Machines machine) {
			// Download may return an already running or finished transfer for the same URL instead
			// of starting a new one.
			var download = await Download(url);
			try {
				// The downloaded file sits in the temp directory under a unique name, and this
				// step moves it to its final wallpaper path. A failed move is only logged.
				File.Move(download.Path, path);
			} catch(Exception e) {
				Log.WL("Could not move file '{0}' to '{1}': {2}", download.Path, path, e.Message);
			}
			// The image is created from the target path after the move attempt, whether or not the
			// move succeeded.
			machine.Image = new BitmapImage(new Uri(path));
		}
		public void RefreshIMachines() {
			Log.WL("RefreshIMachines");
			AssignIMachines(virtualBox.Machines);
		}
		/// <summary>
		/// Linear search over all registered machines; returns null when no id matches.
		/// </summary>
		public IMachine FindIMachine(string id) {
			foreach(IMachine m in virtualBox.Machines) {
				if(m.Id == id) {
					return m;
				}
			}
			return null;
		}
		public void AssignIMachines(System.Array imachines) {
			foreach(IMachine i in imachines) {
				AssignIMachine(i);
			}
		}
		/// <summary>
		/// Links a VirtualBox machine to models through two extra-data keys. A matching Machine/id
		/// makes it the model's own machine, and a matching MachineImage/id makes it the base that
		/// clones are made from. One base machine can match several models.
		/// </summary>
		public void AssignIMachine(IMachine imachine) {
			Log.WL("AssignIMachine '{0}' ({1})", imachine.Name, imachine.Id);
			var machineId = imachine.GetExtraData("MM/v3/Machine/id");
			var baseMachineId = imachine.GetExtraData("MM/v3/MachineImage/id");
			foreach(var m in Machines) {
				// Ids are compared as strings, so the model id is turned into text to match the
				// stored extra-data value.
				if(m.id.ToString() == machineId) { // assign this machine to *this* machine
					if(m.VBoxMachine != imachine) { // ... but only if this machine is not assigned yet
						Log.WL("IMachine matched to Machine '{0}' => '{1}'", imachine.Name, m.name);
						m.VBoxMachine = imachine;
					}
				}
				if(m.MachineImage != null) {
					if(m.MachineImage.id.ToString() == baseMachineId) {
						if(m.VBoxBaseMachine != imachine) {
							Log.WL("Base IMachine matched to Machine '{0}' => '{1}'", imachine.Name, m.name);
							m.VBoxBaseMachine = imachine;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Takes a write lock, starts the snapshot, polls until the progress reports completion,
		/// and throws with the progress description on a non-zero result code. The returned string
		/// is the new snapshot id that TakeSnapshot hands back.
		/// </summary>
		public async Task<string> CreateSnapshot(IMachine im, string name = "MM Clone Snapshot") {
			Log.WL("Creating snapshot '{0}' on '{1}' [{2}]", name, im.Name, im.Id);
			var session = new Session();
			im.LockMachine(session, LockType.LockType_Write);
			if(session == null) {
				throw new Exception("Could not lock machine!");
			}
			var id = string.Empty;
			// The write lock is released whether the snapshot succeeds or fails.
			try {
				using(ActivityIndicator.GetDisposable("Creating a snapshot")) {
					var m = session.Machine;
					var progress = m.TakeSnapshot(name, "", 0, out id);
					// Completed is read as a number, and 1 means done. The loop yields to the UI
					// every 50 ms instead of blocking.
					while(progress.Completed != 1) {
						await Task.Delay(50);
					}
					if(progress.ResultCode != 0) {
						var descr = string.Format("Could not create snapshot: {0}", progress.Description);
						Log.WL(descr);
						throw new Exception(descr);
					}
					Log.WL("Snapshot created with id '{0}'", id);
				}
			} finally {
				session.UnlockMachine();
			}
			return id;
		}
		/// <summary>
		/// Creates an empty VirtualBox machine named and typed after the model, clones the base
		/// into it, and then stamps its extra data.
		/// </summary>
		public async Task<IMachine> CloneMachine(IMachine source, Machines model) {
			Log.WL("Starting machine clone process");
			// create machine
			var target = virtualBox.CreateMachine(string.Empty, model.name, null, model.MachineImage.os_type_id, string.Empty);
			await CloneMachine(source, target);
			// Clearing the image id keeps the clone from being matched as a base machine, and
			// setting the machine id makes AssignIMachine link it as this model's own machine.
			target.SetExtraData("MM/v3/MachineImage/id", string.Empty);
			target.SetExtraData("MM/v3/Machine/id", model.id.ToString());
			target.SaveSettings();
			using(ActivityIndicator.GetDisposable("Registering Machine")) {
				// Registration runs off the UI thread. It also raises the registration event that
				// MachineRegisteredEvent handles.
				await Task.Run(delegate {
					               virtualBox.RegisterMachine(target);
				               });
			}
			return target;
		}
		public async Task CloneMachine(IMachine from, IMachine to) {
			Log.WL("Cloning machine from '{0}' [{1}] to '{2}' [{3}]", from.Name, from.Id, to.Name, to.Id);
			using(ActivityIndicator.GetDisposable("Cloning Machine")) {
				if(from.SnapshotCount == 0) {
					// snapshot on source is needed, otherwise link cloning fails
					// but its only needed verry first time, leftover snapshot is okay
					await CreateSnapshot(from);
				}
				CloneOptions[] cloneOptions = {
					CloneOptions.CloneOptions_Link
				};
				// Creates a linked clone in machine-state mode from the source's current snapshot,
				// so the source must have one; the snapshot step above ensures that.
				var progress = from.CurrentSnapshot.Machine.CloneTo(to, CloneMode.CloneMode_MachineState, cloneOptions);
				while(progress.Completed != 1) {
					await Task.Delay(50);
				}
				if(progress.ResultCode == 0) {
					Log.WL("Cloning process complete! '{0}'", progress.Description);
				} else {
					var descr = string.Format("Could not clone machine: '{0}'", progress.Description);
					Log.WL(descr);
					throw new Exception(descr);
				}
			}
		}
		/// <summary>
		/// Steps run in a fixed order. Attributes and shared folders need write locks on the
		/// machine, so they are applied before the VM starts. The guest session must exist before
		/// any guest file work, and the setup files are copied before the setup program is run.
		/// </summary>
		public async Task LaunchMachine(Machines m) {
			Log.WL("Launching machine '{0}' [{1}]", m.name, m.id);
			var imachine = m.VBoxMachine;
			// A model without its own VirtualBox machine gets one by cloning its base machine.
			// With neither machine present, the launch stops with an exception.
			if(imachine == null) {
				Log.WL("IMachine not found");
				if(m.VBoxBaseMachine == null) {
					var exc = "BaseMachine not found, cannot launch!";
					Log.WL(exc);
					throw new Exception(exc);
				}
				// create clone if it does not exist
				imachine = await CloneMachine(m.VBoxBaseMachine, m);
				// Assigned here as well as through the registration event, so the launch continues
				// with the clone even if the event has not yet been handled.
				m.VBoxMachine = imachine;
			}
			if(imachine == null) {
				var exc = "Cannot launch machine, no IMachine found!";
				Log.WL(exc);
				throw new Exception(exc);
			}
			await ApplyAttributes(m, imachine);
			await MountSharedDrives(m);
			var session = await LaunchIMachine(imachine);
			m.VBoxSession = session;
			var guestSession = await GetGuestSession(m.VBoxSession);
			m.VBoxGuestSession = guestSession;
			// guest work
			await SetupDirectories(m);
			await LaunchSetup(m);
		}
		/// <summary>
		/// The server record and list entry are removed first, and then the local VirtualBox
		/// machine. If the server call throws, no local files are touched.
		/// </summary>
		public async Task DeleteMachine(Machines machine) {
			using(ActivityIndicator.GetDisposable("Deleting Machine from Server")) {
				Log.WL("Before machine delete: '{0}' [{1}]", machine.name, machine.id);
				await Client.Delete<Machines>(machine);
				Machines.Remove(machine);
			}
			using(ActivityIndicator.GetDisposable("Deleting Machine Files")) {
				if(machine.VBoxMachine != null) {
					// Deletes the folder that holds the machine's settings file, then unregisters
					// it with full cleanup.
					Directories.Delete(Path.GetDirectoryName(machine.VBoxMachine.SettingsFilePath));
					machine.VBoxMachine.Unregister(CleanupMode.CleanupMode_Full);
				}
			}
		}
		public async Task<Session> LaunchIMachine(IMachine im) {
			using(ActivityIndicator.GetDisposable("Launching Machine")) {
				var session = new Session();
				// A launch failure throws, so the guest-session steps are not reached.
				var progress = im.LaunchVMProcess(session, "gui", "");
				while(progress.Completed != 1) {
					await Task.Delay(50);
				}
				if(progress.ResultCode == 0) {
					Log.WL("Machine launched!");
				} else {
					var descr = string.Format("Could not launch machine: '{0}'", progress.Description);
					Log.WL(descr);
					throw new Exception(descr);
				}
				return session;
			}
		}
		/// <summary>
		/// Creates the guest session, waits for it to start with no timeout on a worker thread so
		/// the UI stays responsive, then polls every 50 ms until the Guest Additions report the
		/// desktop run level.
		/// </summary>
		public async Task<IGuestSession> GetGuestSession(Session session) {
			using(ActivityIndicator.GetDisposable("Waiting for Virtual Machine")) {
				var guestSession = session.Console.Guest.CreateSession(
					"Admin",    // user
					string.Empty,   // password
					string.Empty,   // domain
					string.Empty);  // session name
				Log.WL("Waiting for start");
				await Task.Run(delegate {
					                          return guestSession.WaitFor(
						                          (uint)GuestSessionWaitForFlag.GuestSessionWaitForFlag_Start,
						                          0);
				                          });
				Log.WL("waiting for desktop!");
				while(session.Console.Guest.GetAdditionsStatus(AdditionsRunLevelType.AdditionsRunLevelType_Desktop) != 1) {
					await Task.Delay(50);
				}
				return guestSession;
			}
		}
		/// <summary>
		/// Tries up to 15 times with a 150 ms pause after each failure. A missing guest file counts
		/// as a failure, so a file that is still being copied gets retried. When every attempt
		/// fails, the method returns without throwing.
		/// </summary>
		public async Task ExecuteProcess(Machines machine, string path, bool wait = false, params string[] arguments) {
			int numMaxRetries = 15;
			int numRetries = 0;
			int delayMS = 150;
			uint timeout = 5000;
			while(numRetries < numMaxRetries) {
				try {
					Log.WL("Launching '{0}', args: '{1}'", path, string.Join("','", arguments));
					if(!GuestFileExists(machine, path)) {
						throw new Exception(string.Format("File '{0}' does not exist", path));
					}
					var environmentChanges = new string[0];
					var flags = new[] { 
						ProcessCreateFlag.ProcessCreateFlag_Profile 
					};
					// execute control
					Log.WL("Starting process");
					// Process creation runs on a worker thread with a 5000 ms timeout, so the UI
					// stays responsive while the guest responds.
					IGuestProcess process = await Task.Run(delegate {
						                                       return machine.VBoxGuestSession.ProcessCreate(
							                                       path,
							                                       arguments,
							                                       environmentChanges,
							                                       flags,
							                                       timeout);
					                                       });
					Log.WL("Waiting for process to be started");
					await Task.Run(delegate {
						                                 return process.WaitFor(
							                                 (uint)ProcessWaitForFlag.ProcessWaitForFlag_Start,
							                                 timeout);
					                                 });
					// A process that did not reach the started state is only logged; it is not
					// retried.
					if(process.Status != ProcessStatus.ProcessStatus_Started) {
						Log.ER("Process not started!");
					}
					if(wait) {
						Log.WL("Waiting for process to finish");
						// When asked to wait, this call blocks with no timeout until the process
						// ends.
						process.WaitFor((uint)ProcessWaitForFlag.ProcessWaitForFlag_Terminate, 0);
						Log.WL("Process finished");
					}
					var processStatus = process.Status;
					Log.WL("Process status: '{0}'", processStatus);
					break;
				} catch(Exception e) {
					Log.WL("Exception while launching process: '{0}'", e.Message);
					await Task.Delay(delayMS);
					numRetries++;
				}
			}
		}
		/// <summary>
		/// Everything set under the write lock is written by SaveSettings, and the finally block
		/// releases the lock even if a step throws.
		/// </summary>
		public async Task ApplyAttributes(Machines from, IMachine to) {
			using(ActivityIndicator.GetDisposable("Applying Machine Attributes")) {
				var session = new Session();
				try {
					// A failed lock is logged and thrown on, as the steps that follow need
					// session.Machine, which has no locked machine behind it then.
					to.LockMachine(session, LockType.LockType_Write);
				} catch(Exception e) {
					Log.Error("Could not lock machine to apply attributes: '{0}'", e.Message);
					throw;
				}
				var m = session.Machine;
				try {
					// Clipboard and drag-and-drop are opened in both directions between host and
					// guest.
					m.ClipboardMode = ClipboardMode.ClipboardMode_Bidirectional;
					m.DnDMode = DnDMode.DnDMode_Bidirectional;
					// GUI/LastGuestSizeHint == "width,height"
					if(from.Resolution != null) {
						// For example, a 1920 by 1080 resolution is stored as "1920,1080".
						string val = from.Resolution.width + "," + from.Resolution.height;
						SetExtraData(m, "GUI/LastGuestSizeHint", val);
					}
					// GUI/ScaleFactor == "x.xx"
					if(from.ScaleFactor != null) {
						// The scale is stored as a fraction: 125 percent becomes "1.25", with a point
						// in every culture.
						string val = (from.ScaleFactor.percentage / 100.0f).ToString(System.Globalization.CultureInfo.InvariantCulture);
						SetExtraData(m, "GUI/ScaleFactor", val);
					}
					// MM/v3/Wallpaper/Path == "relative/path/to/wallpaper"
					if(from.Wallpaper != null) {
						// Stores the wallpaper's relative path and file name as extra data on the
						// VirtualBox machine.
						SetExtraData(m, "MM/v3/Wallpaper/Path", from.Wallpaper.PathRelative);
						SetExtraData(m, "MM/v3/Wallpaper/Filename", from.Wallpaper.file_name);
					}
					// Hides the VM window's menu bar and status bar and turns off guest
					// auto-resize, which would otherwise resize the guest to the window and
					// override the size hint.
					SetExtraData(m, "GUI/MenuBar/Enabled", "false");
					SetExtraData(m, "GUI/StatusBar/Enabled", "false");
					SetExtraData(m, "GUI/AutoresizeGuest", "false");
					await Task.Run(delegate {
						               m.SaveSettings();
					               });
				} finally {
					session.UnlockMachine();
				}
			}
		}
		/// <summary>
		/// Failures are logged and swallowed, so one rejected key does not stop the remaining
		/// attributes from being written.
		/// </summary>
		public void SetExtraData(IMachine machine, string key, string value) {
			Log.WL("Setting '{0}' extra data '{1}' to '{2}'", machine.Name, key, value);
			try {
				machine.SetExtraData(key, value);
			} catch(Exception e) {
				Log.WL("Could not set extra data '{0}' to '{1}': {2}", key, value, e.Message);
			}
		}
		/// <summary>
		/// Replaces every shared folder with two fixed ones: drive K:, which Setup maps, as
		/// "Documents", and the manager base directory as "Manager". Errors are logged rather than
		/// thrown, so the launch continues even if sharing fails.
		/// </summary>
		public async Task MountSharedDrives(Machines m) {
			Log.WL("Mounting shared drives");
			var session = new Session();
			IMachine im = null;
			try {
				m.VBoxMachine.LockMachine(session, LockType.LockType_Write);
				im = session.Machine;
				var shareds = im.SharedFolders.GetEnumerator();
				while(shareds.MoveNext()) {
					var item = (ISharedFolder)shareds.Current;
					im.RemoveSharedFolder(item.Name);
					Log.WL("Folder: '{0}'", item.Name);
				}
				im.CreateSharedFolder("Documents", @"K:\", 0, 1);
				im.CreateSharedFolder("Manager", Paths.BaseDirectory, 0, 1);
				im.SaveSettings();
				session.UnlockMachine();
			} catch(Exception e) {
				// The lock is released in the error path only when the session holds a machine,
				// which covers failures that happen after a successful lock.
				if(session.Machine != null) {
					session.UnlockMachine();
				}
				Log.WL("error: {0}", e.Message);
			}
		}
		public async Task SetupDirectories(Models.Machines m) {
			// A package named "MachineSetup" supplies the host folder for its latest version, and
			// the files in that folder are copied, overwriting, into the guest setup directory.
			Packages pConsole = new Packages();
			pConsole.name = "MachineSetup";
			await CopyDirectoryToGuest(m, pConsole.LatestVersionPath, GuestSetupDirectory, true);
		}
		public async Task CopyWallpaper(Models.Machines m) {
			using(ActivityIndicator.GetDisposable("Copying Wallpaper")) {
				await CopyFileToGuest(m, m.Image.UriSource.ToString().Replace("file:///", ""), GuestBaseDirectory, true);
			}
		}
		/// <summary>
		/// The existence check and delete use guestPath itself. Copy errors are logged and
		/// swallowed, so the caller continues either way.
		/// </summary>
		public async Task CopyFileToGuest(Models.Machines machine, string hostPath, string guestPath, bool overwrite = false) {
			// When the file exists and overwrite is true, the file is deleted and then copied
			// again.
			if(GuestFileExists(machine, guestPath)) {
				if(overwrite == false) {
					Log.WL("File '{0}' already exists on guest", guestPath);
					return;
				} else {
					GuestDeleteFile(machine, guestPath);
				}
			}
			try {
				Log.WL("Copying '{0}' to '{1}'", hostPath, guestPath);
				var flags = new FileCopyFlag[0] {
					
				};
				var progress = machine.VBoxGuestSession.FileCopyToGuest(hostPath, guestPath, flags);
				Log.WL("Progress, operationCount: {0}, operation: {1} ({2})",
					progress.OperationCount,
					progress.Operation,
					progress.OperationDescription
				);
				// Waits for the copy to finish on a worker thread; the 0 passed with the current
				// operation means no timeout.
				await Task.Run(delegate {
					               progress.WaitForOperationCompletion(progress.Operation, 0);
				               });
				
				Log.WL("Done");
			}
			catch(Exception e) {
				Log.WL("Error while copying file: {0}", e.Message);
			}
		}
		/// <summary>
		/// The guest directory is created first. Only files at the top level of the host folder are
		/// copied, because Directory.GetFiles does not recurse, and errors such as a missing host
		/// folder are logged.
		/// </summary>
		public async Task CopyDirectoryToGuest(Models.Machines machine, string hostPath, string guestPath, bool overwrite = false) {
			GuestCreateDirectory(machine, guestPath);
			try {
				Log.WL("Copying directory '{0}' to '{1}'", hostPath, guestPath);
				var files = Directory.GetFiles(hostPath);
				foreach(var f in files) {
					await CopyFileToGuest(machine, f, guestPath,  overwrite);
				}
			}
			catch(Exception e) {
				Log.WL("Error while copying directory: {0}", e.Message);
			}
		}
		public bool GuestCreateDirectory(Models.Machines machine, string path) {
			Log.WL("Creating guest directory '{0}'", path);
			bool ret = true;
			try {
				var flags = new[] { 
					DirectoryCreateFlag.DirectoryCreateFlag_Parents 
				};
				// The Parents flag also creates any missing intermediate folders. The mode is
				// parsed from octal, so "777" becomes 511.
				machine.VBoxGuestSession.DirectoryCreate(
					path,
					Convert.ToUInt32("777", 8),    // mode
					flags);
			} catch(Exception e) {
				Log.WL("Could not create directory '{0}': {1}", path, e.Message);
				ret = false;
			}
			return ret;
		}
		/// <summary>
		/// Runs a guest-side FileCopy from one path to the other; it returns false only when the
		/// call throws.
		/// </summary>
		public bool GuestMoveFile(Models.Machines machine, string from, string to) {
			Log.WL("Moving guest file from '{0}' to '{1}'", from, to);
			bool ret = true;
			try {
				var flags = new FileCopyFlag[0] {
				};
				machine.VBoxGuestSession.FileCopy(from,
					to,
					flags);
			} catch(Exception e) {
				Log.WL("Could not move file from '{0}' to '{1}': {2}", from, to, e.Message);
				ret = false;
			}
			return ret;
		}
		public bool GuestDeleteDirectory(Models.Machines machine, string path) {
			Log.WL("Deleting guest directory '{0}'", path);
			bool ret = true;
			try {
				machine.VBoxGuestSession.DirectoryRemove(path);
			} catch(Exception e) {
				Log.WL("Could not delete directory '{0}': {1}", path, e.Message);
				ret = false;
			}
			return ret;
		}
		public bool GuestDeleteFile(Models.Machines machine, string path) {
			Log.WL("Deleting guest file '{0}'", path);
			bool ret = true;
			try {
				machine.VBoxGuestSession.FsObjRemove(path);
			} catch(Exception e) {
				Log.WL("Could not delete file '{0}': {1}", path, e.Message);
				ret = false;
			}
			return ret;
		}
		public bool GuestFileExists(Models.Machines machine, string path) {
			bool ret = false;
			try {
				// The call returns 1 for an existing file. Any exception, for example from a
				// missing guest session, is treated as "does not exist".
				ret = machine.VBoxGuestSession.FileExists(path, 0) == 1;
			} catch(Exception) {
				
			}
			return ret;
		}
		
		
		public async Task LaunchSetup(Models.Machines m) {
			Log.WL("Launching Setup!");
			await ExecuteProcess(m, GuestSetupExePath, false);
		}
		
		#region IEventListener
		
		/// <summary>
		/// Extra-data events match a case that does nothing. Registration events go to
		/// MachineRegisteredEvent, and any other type falls through.
		/// </summary>
		public void HandleEvent(IEvent aEvent) {
			switch(aEvent.Type) {
				case VBoxEventType.VBoxEventType_OnExtraDataChanged:
					break;
				case VBoxEventType.VBoxEventType_OnMachineRegistered:
					MachineRegisteredEvent(aEvent);
					break;
			}
		}
		
		public void ExtraDataChangedEvent(IEvent aEvent) {
			var e = (IExtraDataChangedEvent)aEvent;
			Log.WL("ExtraDataChanged '{0}' to '{1}'", e.Key, e.Value);
		}
		
		public void MachineRegisteredEvent(IEvent aEvent) {
			var e = (IMachineRegisteredEvent)aEvent;
			Log.WL("New machine registered with id '{0}'", e.MachineId);
			// Only registrations are linked; deregistrations are logged and then ignored.
			if(e.Registered == 1) { // 1 is registered, 0 is deregistered
				var im = FindIMachine(e.MachineId);
				if(im != null) {
					AssignIMachine(im);
				}
			}
		}
		#endregion
		
		/// <summary>
		/// Loads the user and then maps drive K: to the user's share with the user's credentials.
		/// Any failure shows an error and shuts the application down. On success, the machine list
		/// is loaded without being awaited.
		/// </summary>
		public async Task Setup() {
			Log.WriteLine("Setting up MainWindow");
			using(ActivityIndicator.GetDisposable("Loading user data")) {
				try {
					await LoadUser();
					// Every argument taken from server or config data goes through QuoteArgument,
					// so an embedded quote cannot split the command line.
					await Execute.RunAsync("net", "use K: " + QuoteArgument("\\\\" + Config.ShareAddress + "\\" + User.samba_share_name) + " " + QuoteArgument(User.samba_password) + " /USER:" + QuoteArgument(User.samba_username), false, true);
				}
				catch(Exception err) {
					Log.WriteLine("Error while loading user data: '{0}'", err.Message);
					await DialogManager.ShowMessageAsync(this, "Error!", "Could not load user data from server!", MessageDialogStyle.Affirmative, DialogSettings);
					System.Windows.Application.Current.Shutdown();
					return;
				}
			}
			LoadMachines(true);
		}
		/// <summary>
		/// Null becomes an empty string and any embedded double quotes are removed before wrapping.
		/// For example, ab"c becomes "abc".
		/// </summary>
		static string QuoteArgument(string value) {
			return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
		}
		public async Task LoadUser() {
			Log.WriteLine("Loading user information");
			// The "me" action returns the signed-in user. Through the User setter, this also
			// updates the window title.
			User = await Client.Action<Models.Users>("me");
		}
		
		public event PropertyChangedEventHandler PropertyChanged;
		public virtual void OnPropertyChanged(string propertyName) {
			// Copying the handler to a local first means a subscriber removed between the null
			// check and the call cannot cause a null invocation.
			var handler = PropertyChanged;
			if (handler != null) {
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
