/*
 * Derives the language model from its base record and adds only a constructor.
 */
using MachineManager.Helpers;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MachineManager.Models
{
    public class Languages : Base.Languages
    {
        public Languages() : base()
        {

        }

    }
}
