/*
 * Derives the machine browser plugin model from its base record and adds only a constructor.
 */
using MachineManager.Helpers;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MachineManager.Models
{
    public class MachineBrowserPlugins : Base.MachineBrowserPlugins
    {
        public MachineBrowserPlugins() : base()
        {
        }

    }
}
