/*
 * Declares part of a partial language class: an ordinally compared short code and a collection of
 * machines. Each setter skips equal values and otherwise raises PropertyChanged through
 * OnPropertyChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MachineManager.Models.Base
{
    public partial class Languages : INotifyPropertyChanged
    {
        /// <summary>
        /// Ordinal comparison, so "en" and "EN" count as different codes.
        /// </summary>
        private string _code_short;
        public string code_short
        {
            get { return _code_short; }
            set
            {
                // Allow normal set if same object
                if (string.Equals(_code_short, value, StringComparison.Ordinal)) { return; }
                _code_short = value;
                OnPropertyChanged("code_short");
            }
        }

        /// <summary>
        /// Empty by default; replacing the collection raises Machines, while item changes raise
        /// only CollectionChanged.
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

    }
}
