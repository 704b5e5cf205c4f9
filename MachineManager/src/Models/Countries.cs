/*
 * Derives the country model from its base record and adds only a constructor.
 */
using MachineManager.Helpers;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MachineManager.Models
{
    public class Countries : Base.Countries
    {
        public Countries() : base()
        {

        }

    }
}
