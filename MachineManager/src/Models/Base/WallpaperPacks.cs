/*
 * Represents one wallpaper pack record with id, name, folder and a short-typed
 * contains_adult_content value, plus collections of the Users and Wallpapers it relates to. It
 * raises PropertyChanged when a setter is given a new value. The two collections use the types in
 * MachineManager.Models rather than the Base classes alongside this one.
 */
using MachineManager.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MachineManager.Models.Base
{
    public class WallpaperPacks : INotifyPropertyChanged
    {
        private int _id;
        private string _name;
        private string _folder;
        /// <summary>
        /// Held as a short with no range check in the setter, so any value from -32768 to 32767 is
        /// stored as given.
        /// </summary>
        private short _contains_adult_content;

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
                if (_name == value) return;
                _name = value;
                OnPropertyChanged("name");

            }
        }

        public string folder
        {
            get { return _folder; }
            set
            {
                if (_folder == value) return;
                _folder = value;
                OnPropertyChanged("folder");

            }
        }

        public short contains_adult_content
        {
            get { return _contains_adult_content; }
            set
            {
                if (_contains_adult_content == value) return;
                _contains_adult_content = value;
                OnPropertyChanged("contains_adult_content");

            }
        }

        public ObservableCollection<global::MachineManager.Models.Users> Users
        {
            get { return _Users; }
            set
            {
                // Only a different collection instance counts as a change. Swapping in a new
                // collection that holds the same users still raises the event, and adding a user
                // to the current collection does not.
                if (Equals(_Users, value)) return;
                _Users = value;
                OnPropertyChanged("Users");

            }
        }
        private ObservableCollection<global::MachineManager.Models.Users> _Users = new ObservableCollection<global::MachineManager.Models.Users>();

        public ObservableCollection<global::MachineManager.Models.Wallpapers> Wallpapers
        {
            get { return _Wallpapers; }
            set
            {
                if (Equals(_Wallpapers, value)) return;
                _Wallpapers = value;
                OnPropertyChanged("Wallpapers");

            }
        }
        private ObservableCollection<global::MachineManager.Models.Wallpapers> _Wallpapers = new ObservableCollection<global::MachineManager.Models.Wallpapers>();

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
