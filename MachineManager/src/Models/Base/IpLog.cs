/*
 * Holds one IP log entry: its id, a user id and a machine id, an address value held as an int, the
 * time it was added, and the related User object. Each setter skips equal values and otherwise
 * stores the value and raises PropertyChanged with its name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MachineManager.Models.Base
{
    public class IpLog : INotifyPropertyChanged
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

        private int _user_id;
        public int user_id
        {
            get { return _user_id; }
            set
            {
                // Allow normal set if same object
                if (_user_id == value) { return; }
                _user_id = value;
                OnPropertyChanged("user_id");
            }
        }

        private int _machine_id;
        public int machine_id
        {
            get { return _machine_id; }
            set
            {
                // Allow normal set if same object
                if (_machine_id == value) { return; }
                _machine_id = value;
                OnPropertyChanged("machine_id");
            }
        }

        /// <summary>
        /// Stored in a signed 32-bit int, so it spans -2,147,483,648 to 2,147,483,647; equality is
        /// a plain integer comparison.
        /// </summary>
        private int _ip_address_long;
        public int ip_address_long
        {
            get { return _ip_address_long; }
            set
            {
                // Allow normal set if same object
                if (_ip_address_long == value) { return; }
                _ip_address_long = value;
                OnPropertyChanged("ip_address_long");
            }
        }

        /// <summary>
        /// The default DateTime comparer matches on ticks only, so the same instant with a
        /// different Kind counts as equal and raises no event. An unset value is DateTime.MinValue.
        /// </summary>
        private DateTime _added_at;
        public DateTime added_at
        {
            get { return _added_at; }
            set
            {
                // Allow normal set if same object
                if (EqualityComparer<DateTime>.Default.Equals(_added_at, value)) { return; }
                _added_at = value;
                OnPropertyChanged("added_at");
            }
        }

        /// <summary>
        /// Compared through object.Equals; setting it does not change user_id.
        /// </summary>
        private Models.Users _User;
        public Models.Users User
        {
            get { return _User; }
            set
            {
                // Allow normal set if same object
                if (object.Equals(_User, value))
                {
                    return;
                }
                _User = value;
                OnPropertyChanged("User");
            }
        }

        /// <summary>
        /// NonSerialized keeps subscribers out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The local copy guards against the handler becoming null between check and call.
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
