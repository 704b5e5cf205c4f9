/*
 * Holds one font record: id, display name and file name, plus the per-machine font links. Setters
 * skip equal values and otherwise raise PropertyChanged, so bound views refresh only on real
 * changes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MachineManager.Models.Base
{
    public class Fonts : INotifyPropertyChanged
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
        /// Ordinal comparison: "Arial.ttf" replacing "arial.ttf" counts as a change.
        /// </summary>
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
        /// Empty by default; replacing it raises MachineFonts, while item changes raise only
        /// CollectionChanged.
        /// </summary>
        private ObservableCollection<Models.MachineFonts> _MachineFonts = new ObservableCollection<Models.MachineFonts>();
        public ObservableCollection<Models.MachineFonts> MachineFonts
        {
            get { return _MachineFonts; }
            set
            {
                // Allow normal set if same object
                if (object.Equals(_MachineFonts, value))
                {
                    return;
                }
                _MachineFonts = value;
                OnPropertyChanged("MachineFonts");
            }
        }

        /// <summary>
        /// NonSerialized keeps subscribers out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The local copy prevents a null dereference if the last handler is removed between check
        /// and call.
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
