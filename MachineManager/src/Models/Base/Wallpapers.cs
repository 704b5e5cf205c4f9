/*
 * Represents one wallpaper record with an id, its pack id, a file name and a web path, plus a
 * Machines collection and a WallpaperPack reference. Each setter raises PropertyChanged only on an
 * actual change.
 */
using MachineManager.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MachineManager.Models.Base
{
    public class Wallpapers : INotifyPropertyChanged
    {
        private int _id;
        private int _wallpaper_pack_id;
        private string _file_name;
        private string _web_path;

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

        public int wallpaper_pack_id
        {
            get { return _wallpaper_pack_id; }
            set
            {
                if (_wallpaper_pack_id == value) return;
                // Updating the id does not touch WallpaperPack, and setting WallpaperPack does not
                // update this id, so a caller moving a wallpaper to pack 7 must set both or they
                // will disagree.
                _wallpaper_pack_id = value;
                OnPropertyChanged("wallpaper_pack_id");

            }
        }

        public string file_name
        {
            get { return _file_name; }
            set
            {
                if (_file_name == value) return;
                _file_name = value;
                OnPropertyChanged("file_name");

            }
        }

        public string web_path
        {
            get { return _web_path; }
            set
            {
                // A null web_path and an empty one are different values here, so moving between
                // them raises the event.
                if (_web_path == value) return;
                _web_path = value;
                OnPropertyChanged("web_path");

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
        private ObservableCollection<Machines> _Machines = new ObservableCollection<Machines>();

        public global::MachineManager.Models.WallpaperPacks WallpaperPack
        {
            get { return _WallpaperPack; }
            set
            {
                if (Equals(_WallpaperPack, value)) return;
                _WallpaperPack = value;
                OnPropertyChanged("WallpaperPack");

            }
        }
        /// <summary>
        /// Null until assigned, while Machines starts as an empty collection, so bindings and code
        /// reading WallpaperPack must allow for null.
        /// </summary>
        private global::MachineManager.Models.WallpaperPacks _WallpaperPack;

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
