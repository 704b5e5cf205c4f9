using System;
using System.IO;

namespace MachineManager.PathsLib
{
    /// <summary>
    /// The program's folders: its own, where packages such as MachineSetup stand, and below it
    /// the downloads and the wallpapers.
    /// </summary>
    public static class Paths
    {
        public static string BaseDirectory
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static string TmpDirectory
        {
            get { return Path.Combine(BaseDirectory, "Tmp"); }
        }

        public static string WallpaperDirectory
        {
            get { return Path.Combine(BaseDirectory, "Wallpapers"); }
        }
    }
}
