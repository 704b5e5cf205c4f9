using System;
using System.Windows;

namespace MachineManager.WindowFaderLib
{
    /// <summary>
    /// Dims a window while another one is open over it.
    /// </summary>
    public class WindowFader : IDisposable
    {
        private Window window;
        private double opacity;

        public void Apply(Window owner)
        {
            window = owner;
            opacity = owner.Opacity;
            owner.Opacity = opacity * 0.5;
        }

        public void Dispose()
        {
            if (window == null)
                return;
            window.Opacity = opacity;
            window = null;
        }
    }
}
