using System.Windows;

namespace MachineManager.Manager
{
    /// <summary>
    /// Saved window placement. -1 means no stored position and 9999 means no stored size.
    /// </summary>
    public class WindowConfig
    {
        /// <summary>
        /// Defaults are sentinels rather than real values, so a window that really sits at -1 is
        /// treated as unset.
        /// </summary>
        public double Left = -1, Top = -1, Width = 9999, Height = 9999;
        public bool Maximized;

        /// <summary>
        /// Position applies to any window; size and maximized state apply only to resizable
        /// windows, matching what Create records.
        /// </summary>
        public static void Apply(WindowConfig config, Window window)
        {
            //If the window config is setup manually, then request a manually when creating the window, because otherwise the window will be centered on screen
            if(config.Left != -1 || config.Top != -1)
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
            }
            if(config.Left != -1)
            {
                window.Left = config.Left;
            }
            if(config.Top != -1)
            {
                window.Top = config.Top;
            }
            // Size and maximized state are skipped for fixed-size windows so their designed size
            // is kept.
            if(window.ResizeMode == ResizeMode.CanResize || window.ResizeMode == ResizeMode.CanResizeWithGrip)
            {
                if(config.Width != 9999)
                {
                    window.Width = config.Width;
                }
                if(config.Height != 9999)
                {
                    window.Height = config.Height;
                }
                if(config.Maximized == true)
                {
                    // Maximized is set after Width and Height, so the stored size remains as the
                    // restore size.
                    window.WindowState = WindowState.Maximized;
                }
            }
        }

        /// <summary>
        /// Fixed-size windows keep the 9999 size defaults, so Apply later leaves their size alone.
        /// When the window is maximized, Width and Height are whatever the window reports then.
        /// </summary>
        public static WindowConfig Create(Window window)
        {
            //Get the window config
            WindowConfig config = new WindowConfig
            {
                Left = window.Left,
                Top = window.Top
            };
            //Check if the window can be resized
            if(window.ResizeMode == ResizeMode.CanResize || window.ResizeMode == ResizeMode.CanResizeWithGrip)
            {
                config.Maximized = (window.WindowState == WindowState.Maximized);
                config.Width = window.Width;
                config.Height = window.Height;
            }
            //Return the window config
            return(config);
        }
    }
}
