/*
 * Holds one browser record: id, display name, file name, version string and language id, with its
 * Language object and collections of its plugins and of the machines that use it. Each setter
 * skips equal values and otherwise stores the value and raises PropertyChanged with the property's
 * name, so bound views update only on real changes. The language_id number and the Language
 * reference are set independently, and nothing here keeps them in agreement. A subclass builds a
 * display Name from name and Language, yet neither setter here raises a notification for that
 * derived name.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MachineManager.Models.Base
{
    public class Browsers : INotifyPropertyChanged
    {
        private int _id;
        public int id
        {
            get { return _id; }
            set
            {
                // Allow normal set if same object
                if (_id == value) { return; }
                _id = value;
                OnPropertyChanged("id");
            }
        }

        /// <summary>
        /// Ordinal comparison: "Chrome" replacing "chrome" counts as a change and raises the event.
        /// </summary>
        private string _name;
        public string name
        {
            get { return _name; }
            set
            {
                // Allow normal set if same object
                if (string.Equals(_name, value, StringComparison.Ordinal)) { return; }
                _name = value;
                OnPropertyChanged("name");
            }
        }

        private string _file_name;
        public string file_name
        {
            get { return _file_name; }
            set
            {
                // Allow normal set if same object
                if (string.Equals(_file_name, value, StringComparison.Ordinal)) { return; }
                _file_name = value;
                OnPropertyChanged("file_name");
            }
        }

        /// <summary>
        /// The version is kept as text and compared ordinally, so "1.0" and "1.00" count as
        /// different values.
        /// </summary>
        private string _version;
        public string version
        {
            get { return _version; }
            set
            {
                // Allow normal set if same object
                if (string.Equals(_version, value, StringComparison.Ordinal)) { return; }
                _version = value;
                OnPropertyChanged("version");
            }
        }

        /// <summary>
        /// Only the number is stored; setting it neither loads nor clears Language.
        /// </summary>
        private int _language_id;
        public int language_id
        {
            get { return _language_id; }
            set
            {
                // Allow normal set if same object
                if (_language_id == value) { return; }
                _language_id = value;
                OnPropertyChanged("language_id");
            }
        }

        /// <summary>
        /// Initialised to an empty collection so callers can Add at once. Replacing the whole
        /// collection raises BrowserPlugins, while item changes raise only the collection's
        /// CollectionChanged.
        /// </summary>
        private ObservableCollection<Models.BrowserPlugins> _BrowserPlugins = new ObservableCollection<Models.BrowserPlugins>();
        public ObservableCollection<Models.BrowserPlugins> BrowserPlugins
        {
            get { return _BrowserPlugins; }
            set
            {
                // Allow normal set if same object
                if (object.Equals(_BrowserPlugins, value))
                {
                    return;
                }
                _BrowserPlugins = value;
                OnPropertyChanged("BrowserPlugins");
            }
        }

        /// <summary>
        /// Raises "Language" only, so bindings to the subclass's derived Name are not told to
        /// refresh.
        /// </summary>
        private Models.Languages _Language;
        public Models.Languages Language
        {
            get { return _Language; }
            set
            {
                // Allow normal set if same object
                if (object.Equals(_Language, value))
                {
                    return;
                }
                _Language = value;
                OnPropertyChanged("Language");
            }
        }

        /// <summary>
        /// Empty by default; replacing it is compared by reference through object.Equals.
        /// </summary>
        private ObservableCollection<Models.Machines> _Machines = new ObservableCollection<Models.Machines>();
        public ObservableCollection<Models.Machines> Machines
        {
            get { return _Machines; }
            set
            {
                // Allow normal set if same object
                if (object.Equals(_Machines, value))
                {
                    return;
                }
                _Machines = value;
                OnPropertyChanged("Machines");
            }
        }

        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The local copy guards against the handler list becoming null between the check and the
        /// call.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
