using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MachineManager.Models.Base
{
    /// <summary>
    /// Language row referenced by browsers, countries and machines. Setters skip values equal to
    /// the current one.
    /// </summary>
    public class Languages : INotifyPropertyChanged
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
        /// Appended in brackets to a browser's display name.
        /// </summary>
        private string _code_long;
        public string code_long
        {
            get { return _code_long; }
            set
            {
                // Allow normal set if same object
                if (string.Equals(_code_long, value, StringComparison.Ordinal)) { return; }
                _code_long = value;
                OnPropertyChanged("code_long");
            }
        }

        /// <summary>
        /// Ordinal comparison: a case-only change counts as a change and is announced.
        /// </summary>
        private string _code_short;
        public string code_short
        {
            get { return _code_short; }
            set
            {
                // Allow normal set if same object
                if (string.Equals(_code_short, value, StringComparison.Ordinal)) { return; }
                _code_short = value;
                OnPropertyChanged("code_short");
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

        /// <summary>
        /// These collections start empty, never null unless set so. Membership changes notify
        /// through each collection, not through this event.
        /// </summary>
        private ObservableCollection<Models.Browsers> _Browsers = new ObservableCollection<Models.Browsers>();
        public ObservableCollection<Models.Browsers> Browsers
        {
            get { return _Browsers; }
            set
            {
                // Allow normal set if same object
                if (object.Equals(_Browsers, value))
                {
                    return;
                }
                _Browsers = value;
                OnPropertyChanged("Browsers");
            }
        }

        private ObservableCollection<Models.Countries> _Countries = new ObservableCollection<Models.Countries>();
        public ObservableCollection<Models.Countries> Countries
        {
            get { return _Countries; }
            set
            {
                // Allow normal set if same object
                if (object.Equals(_Countries, value))
                {
                    return;
                }
                _Countries = value;
                OnPropertyChanged("Countries");
            }
        }

        /// <summary>
        /// Compared by reference, so a new collection holding the same machines still raises the
        /// event.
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

        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string propertyName)
        {
            // Read into a local so a handler removed between check and call cannot cause a call on
            // null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
