/*
 * Shows one machine record in a dialog for editing, or, when none is passed in, asks the REST
 * client for a random machine and shows that. The constructor starts Setup, which sets the owner,
 * applies the fader to it, loads lookup lists into static collections shared by every instance,
 * fetches a random machine if needed, then turns the machine's ids into selected lookup objects.
 * Load and fetch failures are handled inside their methods, which close the window, and the
 * `closed` flag tells Setup to stop. Each lookup setter writes its id back into the machine, and
 * Save sends the machine and closes with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MachineManager.Helpers;
using Client = MachineManager.RestWrapper.Client;
using System.Collections.ObjectModel;
using MachineManager.DialogLib;
using MachineManager.Models;
using MachineManager.WindowFaderLib;
using MahApps.Metro.Controls;

namespace MachineManager.Manager
{
	/// <summary>
	/// Interaction logic for MachineWindow.xaml
	/// </summary>
	public partial class MachineWindow : MetroWindow, INotifyPropertyChanged
	{
		 

		/// <summary>
		/// Created in Setup; GetDisposable scopes a labelled busy state to a using block in
		/// LoadData and GetRandomMachine.
		/// </summary>
		ActivityIndicator _activityIndicator;
		public ActivityIndicator ActivityIndicator
		{
			get { return _activityIndicator; }
			set { if (Equals(_activityIndicator, value)) return; _activityIndicator = value; OnPropertyChanged("ActivityIndicator"); }
		}

		Machines _machine;
		public Machines Machine
		{
			get { return _machine; }
			set { if (Equals(_machine, value)) return; _machine = value; OnPropertyChanged("Machine"); }
		}

		private bool _showAllFields = true;
		public bool ShowAllFields
		{
			get { return _showAllFields; }
			set { if (_showAllFields == value) return; _showAllFields = value; OnPropertyChanged("ShowAllFields"); }
		}

		Client __client;
		/// <summary>
		/// Private override for the client; it stays null unless Client is assigned.
		/// </summary>
		Client _client { get { return __client; } set { if (Equals(__client, value)) return; __client = value; OnPropertyChanged("Client"); OnPropertyChanged("_client"); } }
		/// <summary>
		/// The getter falls back to Client.MainInstance when no override is set. The setter
		/// compares against that effective value, so assigning MainInstance with no override set
		/// changes nothing.
		/// </summary>
		public Client Client { get { if (_client != null) return _client; else return Client.MainInstance; } set { if (Equals(Client, value)) return; _client = value; OnPropertyChanged("Client"); } }

		/// <summary>
		/// All base data is stored here, statically, for performance, to avoid fetching and reloading them, and also to allow cross queries
		/// </summary>
		public static ObservableCollection<Browsers> Browsers { get; set; } = new ObservableCollection<Browsers>();
		public static ObservableCollection<Countries> Countries { get; set; } = new ObservableCollection<Countries>();
		public static ObservableCollection<Fonts> Fonts { get; set; } = new ObservableCollection<Fonts>();
		public static ObservableCollection<Languages> Languages { get; set; } = new ObservableCollection<Languages>();
		public static ObservableCollection<MachineImages> MachineImages { get; set; } = new ObservableCollection<MachineImages>();
		public static ObservableCollection<Resolutions> Resolutions { get; set; } = new ObservableCollection<Resolutions>();
		public static ObservableCollection<ScaleFactors> ScaleFactors { get; set; } = new ObservableCollection<ScaleFactors>();
		public static ObservableCollection<Timezones> Timezones { get; set; } = new ObservableCollection<Timezones>();

		/// <summary>
		/// Becomes this window's Owner in Setup, and windowFader is applied to it there.
		/// </summary>
		MetroWindow ownerWindow;

		/// <summary>
		/// Disposed in MetroWindow_Closed, so the fader's effect lasts for the life of this window.
		/// </summary>
		WindowFader windowFader = new WindowFader();

		/// <summary>
		/// Set only by the Closed handler. Setup checks it after each awaited step, because
		/// LoadData and GetRandomMachine close the window on error instead of throwing.
		/// </summary>
		bool closed;

		public MachineWindow(MetroWindow ownerWindow, Machines machine = null)
		{
			this.ownerWindow = ownerWindow;
			this.Machine = machine;
			// An error that Setup ends with is logged and closes the window, as a failed load does.
			Setup().ContinueWith(task =>
			{
				// The continuation runs only on a fault and on the UI context, so the dialog and
				// Close run on the UI thread; only the first inner exception's message is logged.
				Log.WriteLine("Error while setting up the machine window: '{0}'", task.Exception.InnerException.Message);
				new DialogWindow().ShowDialog("Error!", "There was a problem while loading the machine!", this, false);
				this.Close();
			}, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());
		}

		public async Task Setup()
		{
			Log.WriteLine("MachineWindow Setup");

			// A machine passed in means fewer fields are shown; with no machine, ShowAllFields
			// keeps its initial true.
			if (this.Machine != null)
				ShowAllFields = false;

			this.Owner = ownerWindow;

			windowFader.Apply(ownerWindow);

			this.InitializeComponent();

			// Bindings in the XAML resolve against this window's own properties, including the
			// static lookup lists.
			DataContext = this;

			this.ActivityIndicator = new ActivityIndicator();
			this.ActivityIndicator.ScaleFactor = 0.85;
			await LoadData();
			// A failed load or random machine closes the window, and setup ends there.
			if (closed)
				return;

			// With no machine given, the window shows a random one fetched from the server.
			if (this.Machine == null)
				await GetRandomMachine();
			if (closed)
				return;

			// For a random machine this is the second call, since GetRandomMachine already made
			// it; the setters skip values that are already equal.
			AssignModels();

		}

		async Task LoadData()
		{
			Log.WriteLine("Loading Data");
			using (ActivityIndicator.GetDisposable("Loading Data"))
			{
				try
				{
					List<Task> tasks = new List<Task>();
					// Only empty collections are queried, so once any window has filled a list,
					// later windows reuse it without a request; each query fills the static
					// collection passed to it.
					if (Browsers.Count == 0)
						tasks.Add(Client.Query(Browsers, showArchived : true));
					if (Countries.Count == 0)
						tasks.Add(Client.Query(Countries, showArchived : true));
					if (Fonts.Count == 0)
						tasks.Add(Client.Query(Fonts, showArchived : true));
					if (Languages.Count == 0)
						tasks.Add(Client.Query(Languages, showArchived : true));
					if (MachineImages.Count == 0)
						tasks.Add(Client.Query(MachineImages, showArchived : true));
					if (Resolutions.Count == 0)
						tasks.Add(Client.Query(Resolutions, showArchived : true));
					if (ScaleFactors.Count == 0)
						tasks.Add(Client.Query(ScaleFactors, showArchived : true));
					if (Timezones.Count == 0)
						tasks.Add(Client.Query(Timezones, showArchived : true));

					// All queries are already running before this loop, so they proceed
					// concurrently; awaiting them in list order sends the first fault met into the
					// catch below.
					foreach (var item in tasks)
					{
						await item;
					}
				}
				catch (Exception e)
				{
					Log.WriteLine("Could not load data: '{0}'", e.Message);
					new DialogWindow().ShowDialog("Error!", "Could not load base data!", this, false);
					// Closing ends Setup once this returns.
					this.Close();
				}
			}
		}

		async Task GetRandomMachine()
		{
			Log.WriteLine("Getting a random machine");
			using (ActivityIndicator.GetDisposable("Getting a random Machine"))
			{
				try
				{
					// Calls the server action named "random" and treats the result as a Machines
					// record.
					Machine = await Client.Action<Machines>("random");
					AssignModels();
				}
				catch (Exception e)
				{
					Log.WriteLine("Error while getting a random machine: '{0}'", e.Message);
					new DialogWindow().ShowDialog("Error!", "There was a problem while getting a random machine!", this, false);
					// DialogResult is set to false before closing, marking the dialog as not
					// saved.
					this.DialogResult = false;
					this.Close();
				}
			}
		}

		/// <summary>
		/// Matches each foreign id on Machine to an object in the loaded lists, for example
		/// country_id 7 selects the Countries entry whose id is 7. Only country, machine image,
		/// resolution, scale factor and browser are matched here; wallpaper stays unset.
		/// </summary>
		void AssignModels()
		{
			this.Country = Countries.FirstOrDefault(x => x.id == Machine.country_id);
			this.MachineImage = MachineImages.FirstOrDefault(x => x.id == Machine.machine_image_id);
			this.Resolution = Resolutions.FirstOrDefault(x => x.id == Machine.resolution_id);
			this.ScaleFactor = ScaleFactors.FirstOrDefault(x => x.id == Machine.scale_factor_id);
			this.Browser = Browsers.FirstOrDefault(x => x.id == Machine.browser_id);
		}

		async void Button_Click_1(object sender, RoutedEventArgs e)
		{
			await Save();
		}

		private async Task Save()
		{
			// Image is cleared on every attempt, including attempts that then fail.
			Machine.Image = null;
			Log.WriteLine("Saving machine '{0}', wallpaper_id: '{1}'", Machine.name, Machine.wallpaper_id);
			try
			{
				await Client.Save(Machine);
			}
			catch (Exception e)
			{
				Log.WriteLine("Error while saving: '{0}'", e.Message);
				new DialogWindow().ShowDialog("Error!", "There was a problem while saving the machine!", this, false);
				// On failure the window stays open with the edits intact, so the user can try
				// again.
				return;
			}


			// DialogResult true tells the code that opened this dialog that the save succeeded.
			DialogResult = true;
			Close();
		}

		private void MetroWindow_Closed(object sender, EventArgs e)
		{
			closed = true;
			windowFader.Dispose();
		}

		#region Models

		Countries _country;
		/// <summary>
		/// Each private setter raises the public name "Country" as well as "_country".
		/// </summary>
		Countries _Country { get { return _country; } set { if (Equals(_country, value)) return; _country = value; OnPropertyChanged("Country"); OnPropertyChanged("_country"); } }
		/// <summary>
		/// Selecting a country stores it and copies its id into Machine.country_id, so the saved
		/// machine matches the selection. "Country" is raised twice per real change: once by
		/// _Country and once here. The same pattern holds for the four properties below.
		/// </summary>
		public Countries Country
		{
			get { return _Country; }
			set
			{
				if (Equals(Country, value)) return;
				_Country = value;
				if (Machine != null)
					Machine.country_id = value.id;
				OnPropertyChanged("Country");
			}
		}

		MachineImages _machineImage;
		MachineImages _MachineImage { get { return _machineImage; } set { if (Equals(_machineImage, value)) return; _machineImage = value; OnPropertyChanged("MachineImage"); OnPropertyChanged("_machineImage"); } }
		public MachineImages MachineImage
		{
			get { return _MachineImage; }
			set
			{
				if (Equals(MachineImage, value)) return;
				_MachineImage = value;
				if (Machine != null)
					Machine.machine_image_id = value.id;
				OnPropertyChanged("MachineImage");
			}
		}

		Resolutions _resolution;
		Resolutions _Resolution { get { return _resolution; } set { if (Equals(_resolution, value)) return; _resolution = value; OnPropertyChanged("Resolution"); OnPropertyChanged("_resolution"); } }
		public Resolutions Resolution
		{
			get { return _Resolution; }
			set
			{
				if (Equals(Resolution, value)) return;
				_Resolution = value;
				if (Machine != null)
					Machine.resolution_id = value.id;
				OnPropertyChanged("Resolution");
			}
		}

		ScaleFactors _scaleFactor;
		ScaleFactors _ScaleFactor { get { return _scaleFactor; } set { if (Equals(_scaleFactor, value)) return; _scaleFactor = value; OnPropertyChanged("ScaleFactor"); OnPropertyChanged("_scaleFactor"); } }
		public ScaleFactors ScaleFactor
		{
			get { return _ScaleFactor; }
			set
			{
				if (Equals(ScaleFactor, value)) return;
				_ScaleFactor = value;
				if (Machine != null)
					Machine.scale_factor_id = value.id;
				OnPropertyChanged("ScaleFactor");
			}
		}

		Browsers _browser;
		Browsers _Browser { get { return _browser; } set { if (Equals(_browser, value)) return; _browser = value; OnPropertyChanged("Browser"); OnPropertyChanged("_browser"); } }
		public Browsers Browser
		{
			get { return _Browser; }
			set
			{
				if (Equals(Browser, value)) return;
				_Browser = value;
				if (Machine != null)
					Machine.browser_id = value.id;
				OnPropertyChanged("Browser");
			}
		}

		/// <summary>
		/// Unlike the other lookups, this one is never set from Machine.wallpaper_id, so it stays
		/// null until it is assigned.
		/// </summary>
		Wallpapers _wallpaper;
		Wallpapers _Wallpaper { get { return _wallpaper; } set { if (Equals(_wallpaper, value)) return; _wallpaper = value; OnPropertyChanged("Wallpapers"); OnPropertyChanged("_wallpaper"); } }
		public Wallpapers Wallpapers
		{
			get { return _Wallpaper; }
			set
			{
				if (Equals(Wallpapers, value)) return;
				_Wallpaper = value;
				// Writes into wallpaper_id, the field logged by Save.
				if (Machine != null)
					Machine.wallpaper_id = value.id;
				OnPropertyChanged("Wallpapers");
			}
		}

		#endregion

		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged for the given name when anything is subscribed; the setters above
		/// pass their public property names.
		/// </summary>
		public virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
