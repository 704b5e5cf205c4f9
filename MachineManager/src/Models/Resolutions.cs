/*
 * Extends the resolution record with a display name built from width and height.
 */
using MachineManager.Helpers;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MachineManager.Models
{
    public class Resolutions: Base.Resolutions
    {
        public string Name
        {
            get
            {
                // Example: width 1920 and height 1080 give "1920x1080".
                return width + "x" + height;
            }
        }

        public Resolutions() : base()
        {
        }

    }
}
