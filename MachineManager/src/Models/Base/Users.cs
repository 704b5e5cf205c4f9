/*
 * Represents one user record as a bindable object. Each property's setter returns early on an
 * unchanged value; otherwise it stores the value and raises PropertyChanged with the property's
 * name. Alongside the scalar columns the record carries an IpLogs collection and a single
 * WallpaperPack reference, and both can be replaced through setters that notify the same way. No
 * setter checks or derives anything, so values such as the login details and the samba fields are
 * stored exactly as given.
 */
using MachineManager.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MachineManager.Models.Base
{
    public class Users : INotifyPropertyChanged
    {
        private int _id;
        private string _name;
        private string _login;
        private string _password_hash;
        private string _auth_key;
        private string _access_token;
        /// <summary>
        /// Kept independently of WallpaperPack: assigning one does not update the other, so code
        /// that changes the pack must set both to keep them in step.
        /// </summary>
        private int _wallpaper_pack_id;
        private System.DateTime _active_until;
        private string _samba_username;
        private string _samba_password;
        private string _samba_share_name;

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

        public string login
        {
            get { return _login; }
            set
            {
                if (_login == value) return;
                _login = value;
                OnPropertyChanged("login");

            }
        }

        public string password_hash
        {
            get { return _password_hash; }
            set
            {
                if (_password_hash == value) return;
                _password_hash = value;
                OnPropertyChanged("password_hash");

            }
        }

        public string auth_key
        {
            get { return _auth_key; }
            set
            {
                if (_auth_key == value) return;
                _auth_key = value;
                OnPropertyChanged("auth_key");

            }
        }

        public string access_token
        {
            get { return _access_token; }
            set
            {
                if (_access_token == value) return;
                _access_token = value;
                OnPropertyChanged("access_token");

            }
        }

        public int wallpaper_pack_id
        {
            get { return _wallpaper_pack_id; }
            set
            {
                if (_wallpaper_pack_id == value) return;
                _wallpaper_pack_id = value;
                OnPropertyChanged("wallpaper_pack_id");

            }
        }

        public System.DateTime active_until
        {
            get { return _active_until; }
            set
            {
                // DateTime equality compares ticks only, so assigning the same instant with a
                // different DateTimeKind is treated as no change and raises no event.
                if (Equals(_active_until, value)) return;
                _active_until = value;
                OnPropertyChanged("active_until");

            }
        }

        public string samba_username
        {
            get { return _samba_username; }
            set
            {
                if (_samba_username == value) return;
                _samba_username = value;
                OnPropertyChanged("samba_username");

            }
        }

        public string samba_password
        {
            get { return _samba_password; }
            set
            {
                if (_samba_password == value) return;
                _samba_password = value;
                OnPropertyChanged("samba_password");

            }
        }

        public string samba_share_name
        {
            get { return _samba_share_name; }
            set
            {
                if (_samba_share_name == value) return;
                _samba_share_name = value;
                OnPropertyChanged("samba_share_name");

            }
        }

        public ObservableCollection<IpLog> IpLogs
        {
            get { return _IpLogs; }
            set
            {
                if (Equals(_IpLogs, value)) return;
                _IpLogs = value;
                OnPropertyChanged("IpLogs");

            }
        }
        /// <summary>
        /// Begins empty rather than null; mutating it raises CollectionChanged on the collection
        /// itself, not PropertyChanged on this user.
        /// </summary>
        private ObservableCollection<IpLog> _IpLogs = new ObservableCollection<IpLog>();

        /// <summary>
        /// Typed as the WallpaperPacks class in MachineManager.Models, not the one in
        /// MachineManager.Models.Base, so only that type can be assigned here.
        /// </summary>
        public global::MachineManager.Models.WallpaperPacks WallpaperPack
        {
            get { return _WallpaperPack; }
            set
            {
                // The field starts null and Equals(null, null) is true, so assigning null to a
                // user with no pack raises nothing. For two objects, the comparison uses that
                // type's own Equals.
                if (Equals(_WallpaperPack, value)) return;
                _WallpaperPack = value;
                OnPropertyChanged("WallpaperPack");

            }
        }
        private global::MachineManager.Models.WallpaperPacks _WallpaperPack;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public and virtual, so a subclass can add work on every change, or outside code can
        /// raise a notification for a name of its choosing.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
