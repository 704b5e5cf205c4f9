/*
 * Extends the machine record with runtime data kept outside the base fields: a lifecycle state
 * with a matching icon name, busy and picture flags, an optional bitmap, and handles to a
 * VirtualBox machine, its base machine, a session and a guest session. Setting State raises
 * notifications for both State and StateIconName, because the icon name is computed from the state
 * and has no setter of its own. Setting Image also updates HasPicture, so bindings to either stay
 * consistent.
 */
using MachineManager.Helpers;
using MachineManager.PathsLib;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Imaging;
using VirtualBox;

namespace MachineManager.Models
{
    public class Machines : Base.Machines
    {
        private MachineStates _state;
        public MachineStates State
        {
            get
            {
                return _state;
            }
            set
            {
                // Notifications go out only on a real change, and the icon name is raised before
                // State itself.
                if (_state == value)
                {
                    // No change
                    return;
                }
                _state = value;
                OnPropertyChanged("StateIconName");
                OnPropertyChanged("State");
            }
        }
        public string StateIconName
        {
            get
            {
                // Each listed state maps to its own icon key; Unknown and any value outside the
                // listed cases fall back to the question-mark key.
                string icon = "appbar_question";
                switch (State)
                {
                    case MachineStates.Unknown:
                        icon = "appbar_question";
                        break;
                    case MachineStates.Installing:
                        icon = "appbar_disk_download";
                        break;
                    case MachineStates.Starting:
                        icon = "appbar_refresh_counterclockwise_up";
                        break;
                    case MachineStates.Running:
                        icon = "appbar_control_play";
                        break;
                    case MachineStates.Stopped:
                        icon = "appbar_control_stop";
                        break;
                    case MachineStates.Aborted:
                        icon = "appbar_stop";
                        break;
                    default:
                        icon = "appbar_question";
                        break;
                }
                return icon;
            }
        }

        /// <summary>
        /// Normally kept in step by the Image setter, but can also be set directly.
        /// </summary>
        private bool _hasPicture = false;
        public bool HasPicture
        {
            get
            {
                return _hasPicture;
            }
            set
            {
                if (_hasPicture == value)
                {
                    // No change
                    return;
                }
                _hasPicture = value;
                OnPropertyChanged("HasPicture");
            }
        }

        /// <summary>
        /// Raises Busy only on a change.
        /// </summary>
        private bool _busy = false;
        public bool Busy
        {
            get
            {
                return _busy;
            }
            set
            {
                if (_busy == value)
                {
                    // No change
                    return;
                }
                _busy = value;
                OnPropertyChanged("Busy");
            }
        }

        /// <summary>
        /// Plain public fields rather than properties, so assigning them raises no change
        /// notification.
        /// </summary>
        public IMachine VBoxMachine;
        public IMachine VBoxBaseMachine;
        public Session VBoxSession;
        public IGuestSession VBoxGuestSession;

        private BitmapImage _bitmapImage;
        /// <summary>
        /// The setter raises "Image" as well as "_image", because Image reads its value through
        /// this private property.
        /// </summary>
        private BitmapImage _image
        {
            get { return _bitmapImage; }
            set
            {
                if (object.Equals(_bitmapImage, value))
                {
                    return;
                }
                _bitmapImage = value;

                OnPropertyChanged("Image");
                OnPropertyChanged("_image");
            }
        }

        public BitmapImage Image
        {
            get
            {
                return _image;
            }
            set
            {
                // Equal values return early. Otherwise the private setter raises Image, the
                // HasPicture setter raises HasPicture if the flag flips, and then both names are
                // raised again, so a listener can see Image twice and HasPicture up to twice per
                // assignment.
                if (object.Equals(Image, value))
                {
                    return;
                }
                _image = value;
                // Example: assigning a bitmap while none is set turns HasPicture from false to
                // true; assigning null turns it back to false.
                HasPicture = value != null;

                OnPropertyChanged("HasPicture");
                OnPropertyChanged("Image");
            }
        }

        

        public Machines() : base()
        {
        }
    }
}
