/*
 * Holds one country record: id, name, and numeric time zone and language ids, plus the matching
 * Timezone and Language objects and the machines placed in that country. Each setter ignores
 * assignments equal to the current value and otherwise stores the value and raises PropertyChanged
 * with a literal name, which keeps bound views in step without redundant refreshes. Ids and object
 * references are separate properties, so assigning one never updates the other.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MachineManager.Models.Base
{
    public class Countries : INotifyPropertyChanged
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
        /// Ordinal comparison, so a case-only change of the name raises the event.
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

        /// <summary>
        /// Like every int field here it starts at 0; assigning 0 to a fresh instance matches the
        /// stored value and raises nothing.
        /// </summary>
        private int _timezone_id;
        public int timezone_id
        {
            get { return _timezone_id; }
            set
            {
                // Allow normal set if same object
                if (_timezone_id == value) { return; }
                _timezone_id = value;
                OnPropertyChanged("timezone_id");
            }
        }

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
        /// Compared through object.Equals: two nulls or the same reference count as unchanged.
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
        /// Setting this does not change timezone_id, and setting timezone_id does not change this.
        /// </summary>
        private Models.Timezones _Timezone;
        public Models.Timezones Timezone
        {
            get { return _Timezone; }
            set
            {
                // Allow normal set if same object
                if (object.Equals(_Timezone, value))
                {
                    return;
                }
                _Timezone = value;
                OnPropertyChanged("Timezone");
            }
        }

        /// <summary>
        /// Empty by default so callers can Add without a null check; item changes raise only
        /// CollectionChanged.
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
        /// NonSerialized keeps the event's subscribers out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying to a local first means a handler removed concurrently cannot leave a null to
        /// invoke.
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
