/*
 * Tracks downloads for a WPF view. A base class holds the name, paths, state, status text, speed
 * and percentage, and raises PropertyChanged for each. Two subclasses supply Start: one for HTTP
 * transfers and one for torrents. A timer started in the base constructor ticks every 100 ms; it
 * turns byte counts into a speed while the state is Downloading, refreshes the status text, and
 * stops once it sees a final state. Subclasses move State, and the State setter starts and stops
 * the stopwatch that the speed figure is measured against. A value converter maps a state to a
 * brush for display.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Ragnar;
using MachineManager.Helpers;

namespace MachineManager.Downloader
{
    /// <summary>
    /// Complete, Failed and Stopped end the timer's updates, and Initializing is the only state
    /// from which WebDownloader.Start proceeds.
    /// </summary>
    public enum States
    {
        Initializing,
        Checking,
        Resuming,
        Downloading,
        Paused,
        Stopped,
        Failed,
        Complete
    }

    /// <summary>
    /// The contract a view binds to and drives. Downloading, Idle, Complete and Failed are
    /// read-only views of State, while Start, Pause, Cancel and the like act on the transfer.
    /// </summary>
    public interface IDownloader
    {
        string Name { get; set; }
        string FromUrl { get; set; }
        string ToFolder { get; set; }
        string Path { get; set; }
        bool UseResume { get; set; }
        bool EnsureUniqueName { get; set; }
        States State { get; }
        string Status { get; }
        int Percentage { get; set; }
        string StatusIconResourceName { get; }
        string Type { get; }
        string TypeIconResourceName { get; }
        string Speed { get; }
        bool Downloading { get; }
        bool Idle { get; }
        bool Complete { get; }
        bool Failed { get; }
        Task Download(string url, string folder);
        Task Start();
        bool Resumable { get; }
        Task Resume();
        bool Pausable { get; }
        Task Pause();
        Task Unpause();
        Task Cancel();
        void Delete();
    }

    /// <summary>
    /// In the base class, Start, Resume, Pause, Unpause, Cancel, Type, TypeIconResourceName,
    /// Resumable and Pausable throw NotSupportedException unless a subclass overrides them.
    /// </summary>
    public class Downloader : IDownloader, INotifyPropertyChanged
    {
        private string _name;
        private string _url;
        private string _folder;
        private string _path;
        private bool _useResume;
        private bool _ensureUniqueName;
        private States _State;
        private string _status;
        private string _speed;
        private int _percentage;

        /// <summary>
        /// Shared across threads. WebDownloader's progress handler writes the total, and
        /// CalculateSpeed on the timer thread keeps the total it last measured from in
        /// numBytesReceivedLast.
        /// </summary>
        public long numBytesReceivedLast = 0;
        public long numBytesReceivedTotal = 0;

        /// <summary>
        /// Ticks on a thread-pool thread every timerInterval milliseconds, from construction onward
        /// and in any state, until Timer_Elapsed stops it.
        /// </summary>
        private Timer timer = new System.Timers.Timer();
        private int timerInterval = 100;

        /// <summary>
        /// Measures time spent in Downloading since the last speed measurement. The State setter
        /// starts and stops it, and CalculateSpeed resets it.
        /// </summary>
        Stopwatch sw = new Stopwatch();

        public Downloader()
        {
            Log.WriteLine("Downloader.Downloader()");

            timer.Interval = timerInterval;
            timer.Start();
            timer.Elapsed += Timer_Elapsed;

        }

        /// <summary>
        /// Runs on a thread-pool thread, so PropertyChanged raised from here and from
        /// CalculateSpeed arrives off the UI thread.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The speed is measured first so that Update below shows the figure just computed.
            CalculateSpeed();
            // Complete, Failed and Stopped are final: the timer ends after the tick that shows them.
            States state = State;
            Update();
            if (state == States.Complete || state == States.Failed || state == States.Stopped)
                timer.Stop();
        }

        /// <summary>
        /// Speed is the bytes gained since the last measurement divided by the stopwatch time. For
        /// example, 50,000 new bytes over 200 ms gives 50,000 / 0.2 = 250,000 bytes per second,
        /// which Format.NumberToFilesize then formats. If no bytes or no time have passed, nothing
        /// is reset, so the next measurement averages over the longer span.
        /// </summary>
        private void CalculateSpeed()
        {
            if (State == States.Downloading)
            {
                long ms = sw.ElapsedMilliseconds;
                // The total is read once, as progress events update it on another thread.
                long numBytesReceivedNow = numBytesReceivedTotal;
                long numBytesReceivedCurrently = numBytesReceivedNow - numBytesReceivedLast;

                if (ms > 0 && numBytesReceivedCurrently > 0)
                {
                    // The division is done in floating point, so an interval under a second is
                    // scaled up to a per-second rate instead of an integer ms / 1000 becoming
                    // zero.
                    long bytesPerSecond = (long)(numBytesReceivedCurrently / (ms / 1000.0));

                    Speed = Format.NumberToFilesize(bytesPerSecond);

                    // Refreshes Status at once so the new speed shows without waiting for the next
                    // tick.
                    Update();

                    // The baseline and the stopwatch restart together, so each measurement covers
                    // exactly the bytes and time since the previous one.
                    numBytesReceivedLast = numBytesReceivedNow;
                    sw.Reset();
                    sw.Start();
                }
            }
        }

        /// <summary>
        /// Rewrites Status from State. Status only raises PropertyChanged when the text differs, so
        /// calling this on every tick adds no churn. Downloading shows "---" until a first speed
        /// has been measured.
        /// </summary>
        public void Update()
        {
            switch (State)
            {
                case States.Initializing:
                    Status = "Initializing";
                    break;
                case States.Checking:
                    Status = "Checking";
                    break;
                case States.Resuming:
                    Status = "Resuming";
                    break;
                case States.Downloading:
                    Status = "Downloading: " + (Speed != null ? Speed : "---");
                    break;
                case States.Paused:
                    Status = "Paused";
                    break;
                case States.Stopped:
                    Status = "Stopped";
                    break;
                case States.Failed:
                    Status = "Failed";
                    break;
                case States.Complete:
                    Status = "Complete";
                    break;
                default:
                    return;
            }
        }

        private void BytesReceived(long numBytesTotal)
        {
            numBytesReceivedTotal = numBytesTotal;
        }

        public string GetUniquePath(string directory, string filename)
        {
            // WebDownloader calls this when EnsureUniqueName is true.
            return Files.GetUniquePath(directory, filename);
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (String.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string FromUrl
        {
            get { return _url; }
            set
            {
                if (String.Equals(_url, value, StringComparison.Ordinal))
                    return;
                _url = value;
                OnPropertyChanged("FromUrl");
            }
        }

        public string ToFolder
        {
            get { return _folder; }
            set
            {
                if (String.Equals(_folder, value, StringComparison.Ordinal))
                    return;
                _folder = value;
                OnPropertyChanged("ToFolder");
            }
        }

        public string Path
        {
            get { return _path; }
            set
            {
                if (String.Equals(_path, value, StringComparison.Ordinal))
                    return;
                _path = value;
                OnPropertyChanged("Path");
            }
        }

        public bool UseResume
        {
            get { return _useResume; }
            set
            {
                if (_useResume == value)
                    return;
                _useResume = value;
                // Also raises EnsureUniqueName, because that getter depends on this value.
                OnPropertyChanged("EnsureUniqueName");
                OnPropertyChanged("UseResume");
            }
        }

        public bool EnsureUniqueName
        {
            // Reads false whenever UseResume is true, whatever was stored; the stored value shows
            // again once UseResume is cleared.
            get { return _ensureUniqueName && !UseResume; }
            set
            {
                if (_ensureUniqueName == value)
                    return;
                _ensureUniqueName = value;
                OnPropertyChanged("EnsureUniqueName");
            }
        }

        /// <summary>
        /// The backing property that notifies every property derived from the state when it
        /// changes. State wraps it so that the stopwatch is driven as well.
        /// </summary>
        private States _state
        {
            get { return _State; }
            set
            {
                if (_State == value)
                    return;
                _State = value;
                OnPropertyChanged("State");
                OnPropertyChanged("StatusIconResourceName");
                OnPropertyChanged("Downloading");
                OnPropertyChanged("Idle");
                OnPropertyChanged("Complete");
                OnPropertyChanged("Failed");
                OnPropertyChanged("_state");
            }
        }

        public States State
        {
            get
            {
                return _state;
            }

            set
            {
                if (_state != value)
                {
                    // Entering Downloading starts the stopwatch and leaving it stops it, so
                    // CalculateSpeed counts only time spent downloading.
                    if (value == States.Downloading)
                        sw.Start();
                    if (_state == States.Downloading)
                        sw.Stop();
                    _state = value;
                }
                // These notifications are raised on every set, including when the value is
                // unchanged.
                OnPropertyChanged("StatusIconResourceName");
                OnPropertyChanged("Downloading");
                OnPropertyChanged("Idle");
                OnPropertyChanged("Complete");
                OnPropertyChanged("Failed");
                OnPropertyChanged("State");
            }
        }

        public string Status
        {
            get { return _status; }
            private set
            {
                if (String.Equals(_status, value, StringComparison.Ordinal))
                    return;
                _status = value;
                OnPropertyChanged("Status");
            }
        }

        public string StatusIconResourceName
        {
            get
            {
                // Maps each state to a resource key, and returns null for a value outside the
                // enum.
                switch (State)
                {
                    case States.Initializing:
                        return "appbar_camera_flash";
                    case States.Checking:
                        return "appbar_progress";
                    case States.Resuming:
                        return "appbar_control_resume";
                    case States.Downloading:
                        return "appbar_download";
                    case States.Paused:
                        return "appbar_control_pause";
                    case States.Stopped:
                        return "appbar_control_stop";
                    case States.Failed:
                        return "appbar_stop";
                    case States.Complete:
                        return "appbar_check";
                    default:
                        return null;
                }
            }
        }

        public string Speed
        {
            get { return _speed; }
            set
            {
                if (String.Equals(_speed, value, StringComparison.Ordinal))
                    return;
                _speed = value;
                OnPropertyChanged("Speed");
            }
        }

        public bool Downloading
        {
            get { return State == States.Downloading; }
        }

        public bool Idle
        {
            // True in every state except Downloading, including Checking, Resuming and Paused.
            get { return !Downloading; }
        }

        public bool Complete
        {
            get { return State == States.Complete; }
        }

        public bool Failed
        {
            get { return State == States.Failed; }
        }

        public virtual string Type
        {
            // WebDownloader and TorrentDownloader override this and TypeIconResourceName with
            // fixed strings.
            get { throw new NotSupportedException(); }
        }

        public virtual string TypeIconResourceName
        {
            get { throw new NotSupportedException(); }
        }

        public virtual bool Resumable
        {
            get { throw new NotSupportedException(); }
        }

        public virtual bool Pausable
        {
            get { throw new NotSupportedException(); }
        }

        public int Percentage
        {
            get { return _percentage; }
            set
            {
                if (_percentage == value)
                    return;
                _percentage = value;
                OnPropertyChanged("Percentage");
            }
        }

        public Task Download(string url, string folder)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Path may be a folder (a torrent's own folder under ToFolder) or a single file, so both
        /// are checked. A folder is deleted recursively with everything in it. If neither exists,
        /// nothing happens.
        /// </summary>
        public void Delete()
        {
            if (System.IO.Directory.Exists(Path))
                System.IO.Directory.Delete(Path, true);
            else if (System.IO.File.Exists(Path))
                System.IO.File.Delete(Path);
        }

        public virtual Task Resume()
        {
            throw new NotSupportedException();
        }

        public virtual Task Start()
        {
            throw new NotSupportedException();
        }

        public virtual Task Pause()
        {
            throw new NotSupportedException();
        }

        public virtual Task Unpause()
        {
            throw new NotSupportedException();
        }

        public virtual Task Cancel()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of any binary serialization of
        /// the downloader.
        /// </summary>
        [field: NonSerializedAttribute()]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying to a local means a handler removed on another thread between the null check
            // and the call cannot cause a NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class DownloaderStateToBrushConverter : IValueConverter
    {
        /// <summary>
        /// The value must be a boxed States. Failed and Complete each get their own colour, and
        /// every other state shares a third. A new brush is built on each call.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Brush result;
            switch ((States)value)
            {
                case States.Failed:
                    result = new SolidColorBrush(Color.FromRgb(194, 47, 10));
                    break;
                case States.Complete:
                    result = new SolidColorBrush(Color.FromRgb(13, 150, 196));
                    break;
                default:
                    result = new SolidColorBrush(Color.FromRgb(200, 200, 200));
                    break;
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class WebDownloader : Downloader
    {
        public override string Type { get; } = "HTTP Download";
        public override string TypeIconResourceName { get; } = "appbar_download";

        /// <summary>
        /// Replaced on every Start; the instance created here is only ever disposed.
        /// </summary>
        WebClient client = new WebClient();

        public WebDownloader()
        {

        }

        /// <summary>
        /// Requires FromUrl, ToFolder and the Initializing state. The returned task ends when the
        /// transfer ends, and the final state comes from the completion handler or from the
        /// WebException catch.
        /// </summary>
        public override async Task Start()
        {
            Log.WriteLine("WebDownloader.Start()");

            if (FromUrl == null)
                throw new Exception("FromUrl must be set before downloading.");
            if (ToFolder == null)
                throw new Exception("ToFolder must be set before downloading.");

            Name = System.IO.Path.GetFileName(FromUrl);

            if (Name.Length == 0 && !EnsureUniqueName)
                throw new Exception(String.Format("Could not find out file name for url: '{0}'", FromUrl));

            if (EnsureUniqueName)
                Path = GetUniquePath(ToFolder, Name);
            else
                Path = System.IO.Path.Combine(ToFolder, Name);

            if (!Directory.Exists(ToFolder))
                Directory.CreateDirectory(ToFolder);
            if (State != States.Initializing)
                throw new Exception("To start the download must be in the Initializing state");
            // Each Start gets a fresh client, so the handlers are attached exactly once and no
            // client from an earlier run is reused.
            client.Dispose();
            client = new WebClient();
            client.DownloadFileCompleted += Client_DownloadFileCompleted;
            client.DownloadProgressChanged += Client_DownloadProgressChanged;
            Log.WriteLine("Starting the download of '{0}' to '{1}'", FromUrl, Path);
            // Setting Downloading here starts the stopwatch before any bytes arrive.
            State = States.Downloading;

            try
            {
                await client.DownloadFileTaskAsync(new Uri(FromUrl), Path);
            }
            catch (WebException ex)
            {
                Log.WriteLine("Error while downloading '{0}' to '{1}': '{2}'", FromUrl, Path, ex.Message);

                // Moves to Failed only if no other final state has already been set.
                if (State == States.Downloading)
                    State = States.Failed;
            }
            catch (OperationCanceledException)
            {
                // Cancel can end the task as cancelled; the completion handler has moved to Stopped.
            }
            finally
            {
                // The client is disposed after every attempt, whatever the outcome.
                client.Dispose();
            }
        }

        /// <summary>
        /// Runs synchronously. CancelAsync only requests the stop, and the state becomes Stopped
        /// when the completion handler sees Cancelled. Outside Downloading it does nothing.
        /// </summary>
        public override async Task Cancel()
        {
            if (State == States.Downloading)
                client.CancelAsync();
        }

        /// <summary>
        /// Raised as data arrives. Percentage goes straight to the view, and the byte total is what
        /// CalculateSpeed reads on its next tick.
        /// </summary>
        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Percentage = e.ProgressPercentage;
            numBytesReceivedTotal = e.BytesReceived;
        }

        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Cancelled is checked before Error, so a cancelled transfer ends in Stopped rather
            // than Failed.
            if (e.Cancelled)
            {
                Log.WriteLine("Download canceled");
                State = States.Stopped;
            }
            else if (e.Error != null)
            {
                Log.WriteLine("Error while downloading '{0}' to '{1}': '{2}'", FromUrl, Path, e.Error.Message);
                State = States.Failed;
            }
            else
            {
                Log.WriteLine("Download completed");
                State = States.Complete;
            }
        }
    }

    public class TorrentDownloader : Downloader
    {
        public override string Type { get; } = "Torrent Download";
        public override string TypeIconResourceName { get; } = "appbar_cloud_download";

        /// <summary>
        /// Polls a session every 100 ms until the torrent is seeding, and the session is disposed
        /// when Start returns or throws. Unlike WebDownloader, it does not check for Initializing,
        /// and Speed comes from the session's own rate rather than from CalculateSpeed.
        /// </summary>
        public override async Task Start()
        {
            using (var session = new Session())
            {
                State = States.Checking;
                // Listens on a port in the range 6881 to 6889.
                session.ListenOn(6881, 6889);

                var param = new AddTorrentParams
                {
                    SavePath = ToFolder,
                    Url = FromUrl,
                };

                // A torrent's files stand under ToFolder by the torrent's name, so Path is set to
                // that once the metadata gives the name; ToFolder holds other downloads too.
                Path = null;
                var handle = session.AddTorrent(param);
                bool hasMetadata = false;

                // This first Name is whatever the status reports before metadata, and it is
                // replaced once metadata arrives.
                using (var status = handle.QueryStatus())
                    Name = status.Name;

                int lastDownloadRate = 0;
                while (true)
                {
                    var status = handle.QueryStatus();
                    // The hasMetadata flag makes this block run once, so Name and Path are set
                    // only from the first status that has metadata.
                    if (status.HasMetadata && !hasMetadata)
                    {
                        hasMetadata = true;
                        Name = status.Name;
                        Path = System.IO.Path.Combine(ToFolder, Name);
                    }

                    // Paused is checked before Downloading, so a status that is both paused and in
                    // the downloading state leaves State at Downloading for this pass.
                    if (status.Paused && State != States.Paused)
                        State = States.Paused;

                    if (status.State == TorrentState.Downloading && State != States.Downloading)
                        State = States.Downloading;

                    // Seeding means all wanted data is present, so the download is Complete. The
                    // status is disposed here because returning skips the disposal further down.
                    if (status.IsSeeding)
                    {
                        status.Dispose();
                        State = States.Complete;
                        return;
                    }

                    // Speed and the status text change only when the session's rate differs from
                    // the last poll.
                    if (lastDownloadRate != status.DownloadRate)
                    {
                        lastDownloadRate = status.DownloadRate;
                        Speed = Format.NumberToFilesize(status.DownloadRate);
                        Update();
                    }

                    // Progress is a fraction from 0 to 1, and the cast truncates: 0.456 gives 45,
                    // and only exactly 1 gives 100.
                    Percentage = (int)(status.Progress * 100f);
                    status.Dispose();

                    await Task.Delay(100);
                }
            }
        }
    }
}
