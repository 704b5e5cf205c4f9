/*
 * Holds one browser plugin record: numeric ids, name, hash and link as scalar fields, plus a
 * reference to its browser and a collection of per-machine plugin links. Every setter compares the
 * new value with the stored one and returns early when they match, so PropertyChanged fires only
 * on real changes and bound views do not refresh needlessly. Strings compare ordinally, so a
 * change of letter case counts as a change. The reference and collection properties use
 * object.Equals, which compares references unless the type overrides Equals.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MachineManager.Models.Base
{
    public class BrowserPlugins : INotifyPropertyChanged
    {
        private int _id;
        /// <summary>
        /// Assigning the current value does nothing. Otherwise the event carries the property name
        /// as a literal string, which has to be edited by hand if the property is renamed.
        /// </summary>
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

        private int _browser_id;
        public int browser_id
        {
            get { return _browser_id; }
            set
            {
                // Allow normal set if same object
                if (_browser_id == value) { return; }
                _browser_id = value;
                OnPropertyChanged("browser_id");
            }
        }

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

        private string _hash;
        public string hash
        {
            get { return _hash; }
            set
            {
                // Allow normal set if same object
                if (string.Equals(_hash, value, StringComparison.Ordinal)) { return; }
                _hash = value;
                OnPropertyChanged("hash");
            }
        }

        private string _link;
        public string link
        {
            get { return _link; }
            set
            {
                // Allow normal set if same object
                if (string.Equals(_link, value, StringComparison.Ordinal)) { return; }
                _link = value;
                OnPropertyChanged("link");
            }
        }

        private Models.Browsers _Browser;
        public Models.Browsers Browser
        {
            get { return _Browser; }
            set
            {
                // Allow normal set if same object
                if (object.Equals(_Browser, value))
                {
                    return;
                }
                _Browser = value;
                OnPropertyChanged("Browser");
            }
        }

        /// <summary>
        /// Starts as an empty collection, so callers can Add without a null check unless null is
        /// later assigned. Replacing the whole collection raises PropertyChanged, but adding or
        /// removing items raises only the collection's own CollectionChanged.
        /// </summary>
        private ObservableCollection<Models.MachineBrowserPlugins> _MachineBrowserPlugins = new ObservableCollection<Models.MachineBrowserPlugins>();
        public ObservableCollection<Models.MachineBrowserPlugins> MachineBrowserPlugins
        {
            get { return _MachineBrowserPlugins; }
            set
            {
                // Allow normal set if same object
                if (object.Equals(_MachineBrowserPlugins, value))
                {
                    return;
                }
                _MachineBrowserPlugins = value;
                OnPropertyChanged("MachineBrowserPlugins");
            }
        }

        /// <summary>
        /// The field target applies NonSerialized to the event's backing delegate, so subscribers
        /// are left out when the record is binary-serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the delegate into a local before the null check, so a handler removed on another
        /// thread between the check and the call cannot cause a null dereference. Virtual, so
        /// subclasses can intercept every notification.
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
