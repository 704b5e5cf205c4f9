/*
 * Represents one scale factor with an id, a percentage and a related Machines collection, and
 * notifies bound views through PropertyChanged whenever a setter receives a new value.
 */
using MachineManager.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MachineManager.Models.Base
{
    public class ScaleFactors : INotifyPropertyChanged
    {
        private int _id;
        private int _percentage;

        public int id
        {
            get { return _id; }
            set
            {
                if (_id == value) return;
                _id = value;
                OnPropertyChanged("id");

            }
        }

        public int percentage
        {
            get { return _percentage; }
            set
            {
                if (_percentage == value) return;
                _percentage = value;
                OnPropertyChanged("percentage");

            }
        }

        public ObservableCollection<Machines> Machines
        {
            get { return _Machines; }
            set
            {
                if (Equals(_Machines, value)) return;
                _Machines = value;
                OnPropertyChanged("Machines");

            }
        }
        /// <summary>
        /// Starts as an empty collection so callers can add to it right away, but the setter
        /// accepts null, after which the getter returns null.
        /// </summary>
        private ObservableCollection<Machines> _Machines = new ObservableCollection<Machines>();

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
