/*
 * Represents a timezone record with id, name and code, plus a Countries collection, as a bindable
 * object whose setters raise PropertyChanged only on an actual change.
 */
using MachineManager.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MachineManager.Models.Base
{
    public class Timezones : INotifyPropertyChanged
    {
        private int _id;
        private string _name;
        private string _code;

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

        public string name
        {
            get { return _name; }
            set
            {
                // String == compares contents ordinally, so assigning an equal string from another
                // source raises nothing, while null and the empty string count as different and do
                // raise.
                if (_name == value) return;
                _name = value;
                OnPropertyChanged("name");

            }
        }

        public string code
        {
            get { return _code; }
            set
            {
                if (_code == value) return;
                _code = value;
                OnPropertyChanged("code");

            }
        }

        public ObservableCollection<Countries> Countries
        {
            get { return _Countries; }
            set
            {
                if (Equals(_Countries, value)) return;
                _Countries = value;
                // The string passed must match the property name exactly; a rename that leaves
                // this literal behind makes bindings on Countries stop updating.
                OnPropertyChanged("Countries");

            }
        }
        private ObservableCollection<Countries> _Countries = new ObservableCollection<Countries>();

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
