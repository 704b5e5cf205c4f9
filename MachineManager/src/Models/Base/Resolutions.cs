/*
 * Holds one resolution record as a bindable object. Each scalar property keeps a private field,
 * and its setter raises PropertyChanged with its own name only when the value actually changes. A
 * Machines collection is attached to the record. Setters do no validation or cross-field work, so
 * a binding or caller sees exactly what was assigned.
 */
using MachineManager.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MachineManager.Models.Base
{
    public class Resolutions : INotifyPropertyChanged
    {
        private int _id;
        private int _width;
        private int _height;
        /// <summary>
        /// Stored on its own: setting width to 1920 and height to 1080 leaves num_pixels unchanged,
        /// so whoever fills the record must set it to 2073600 separately.
        /// </summary>
        private int _num_pixels;
        private short _is_popuplar;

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

        public int width
        {
            get { return _width; }
            set
            {
                if (_width == value) return;
                _width = value;
                OnPropertyChanged("width");
                
            }
        }

        public int height
        {
            get { return _height; }
            set
            {
                if (_height == value) return;
                _height = value;
                OnPropertyChanged("height");
                
            }
        }

        public int num_pixels
        {
            get { return _num_pixels; }
            set
            {
                if (_num_pixels == value) return;
                _num_pixels = value;
                OnPropertyChanged("num_pixels");
                
            }
        }

        public short is_popuplar
        {
            get { return _is_popuplar; }
            set
            {
                if (_is_popuplar == value) return;
                _is_popuplar = value;
                OnPropertyChanged("is_popuplar");
                
            }
        }

        public ObservableCollection<Machines> Machines
        {
            get { return _Machines; }
            set
            {
                // ObservableCollection does not override Equals, so this is reference equality.
                // Assigning a different collection with the same items still raises the event,
                // while adding items to the current one raises only that collection's
                // CollectionChanged.
                if (Equals(_Machines, value)) return;
                _Machines = value;
                OnPropertyChanged("Machines");
                
            }
        }
        private ObservableCollection<Machines> _Machines = new ObservableCollection<Machines>();

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
