/*
 * Bindable row for one status check. Name, Value, RecommendedValue, Description and State raise
 * PropertyChanged only when they change, and the string properties compare ordinally.
 * HasDescription, StatusIconResourceName and StatusIconColor have no setters and are computed from
 * Description and State. For that reason the setters of those two also raise the computed property
 * names; without that, a bound icon or description would not refresh when the state changes after
 * the row is shown.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace MachineManager.Manager
{
    public class StatusItem : INotifyPropertyChanged
    {
        #region Properties

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Ordinal comparison means a change only in letter case still counts as a change
                // and raises the event; null equals null.
                if (String.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        private string _value;
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (String.Equals(_value, value, StringComparison.Ordinal)) return;
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        private string _recommendedValue;
        public string RecommendedValue
        {
            get
            {
                return _recommendedValue;
            }
            set
            {
                if (String.Equals(_recommendedValue, value, StringComparison.Ordinal)) return;
                _recommendedValue = value;
                OnPropertyChanged("RecommendedValue");
            }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                if (String.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                // HasDescription is computed from Description, so it is raised together with it.
                OnPropertyChanged("HasDescription");
                OnPropertyChanged("Description");
            }
        }

        public bool HasDescription
        {
            get
            {
                // False for both null and an empty string.
                return Description != null && Description.Length > 0;
            }
        }

        private StatusItemStates _state;
        
        public StatusItemStates State
        {
            get
            {
                return _state;
            }
            set
            {
                if (_state == value) return;
                _state = value;
                // Both icon properties depend on State, so bindings to them are told to re-read.
                OnPropertyChanged("StatusIconResourceName");
                OnPropertyChanged("StatusIconColor");
                OnPropertyChanged("State");
            }
        }

        public String StatusIconResourceName
        {
            get
            {
                // Maps each state to an icon resource key; any other value of State falls through
                // to appbar_progress.
                switch (State)
                {
                    case StatusItemStates.Insufficient:
                        return "appbar_close";
                    case StatusItemStates.BareMinimum:
                        return "appbar_warning";
                    case StatusItemStates.Passed:
                        return "appbar_check";
                    default:
                        return "appbar_progress";
                }

            }
        }

        public Brush StatusIconColor
        {
            get
            {
                // A new brush is created on each read. Insufficient is red, BareMinimum amber and
                // Passed white; any other state gets white at alpha 155 of 255.
                switch (State)
                {
                    case StatusItemStates.Insufficient:
                        return new SolidColorBrush(Color.FromRgb(255, 0, 0));
                    case StatusItemStates.BareMinimum:
                        return new SolidColorBrush(Color.FromRgb(255, 191, 0));
                    case StatusItemStates.Passed:
                        return new SolidColorBrush(Color.FromRgb(255, 255, 255));
                    default:
                        return new SolidColorBrush(Color.FromArgb(155, 255, 255, 255));
                }

            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region INotifyPropertyChanged

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
