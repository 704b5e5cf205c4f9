/*
 * Derives the IP log model from its base record and adds only a constructor.
 */
using MachineManager.Helpers;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MachineManager.Models
{
    public class IpLog : Base.IpLog
    {
        public IpLog() : base()
        {
        }

    }
}
