/*
 * Extends the scale factor record with a display name built from the percentage.
 */
using MachineManager.Helpers;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MachineManager.Models
{
    public class ScaleFactors : Base.ScaleFactors
    {
        public string Name
        {
            get
            {
                // Example: a percentage of 150 gives "150%".
                return percentage + "%";
            }
        }

        public ScaleFactors() : base()
        {
        }

    }
}
