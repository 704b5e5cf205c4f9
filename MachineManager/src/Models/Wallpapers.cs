/*
 * Extends the wallpaper record with a path relative to the wallpaper folder, cached on first read,
 * and an absolute path built from it.
 */
using MachineManager.Helpers;
using MachineManager.PathsLib;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MachineManager.Models
{
    public class Wallpapers : Base.Wallpapers
    {
        private string _pathAbsolute = String.Empty;
        public string PathAbsolute
        {
            get
            {
                // While the field is empty, the path is rebuilt on each read from the wallpaper
                // directory and PathRelative.
                if (_pathAbsolute == String.Empty)
                {
                    return Path.Combine(Paths.WallpaperDirectory, PathRelative);
                }
                return _pathAbsolute;
            }
        }
        private string _pathRelative = String.Empty;
        public string PathRelative
        {
            get
            {
                // Computed once and then cached. With a pack, the file is nested under the pack's
                // name, so pack "Nature" and file "a.jpg" give "Nature\a.jpg" on Windows; without
                // a pack, it is the file name alone. A pack assigned after the first read is not
                // reflected.
                if (_pathRelative == String.Empty)
                {
                    if (WallpaperPack != null)
                    {
                        _pathRelative = Path.Combine(WallpaperPack.name, file_name);
                    }
                    else
                    {
                        _pathRelative = Path.Combine(new string[] { file_name });
                    }
                }
                return _pathRelative;
            }
        }
        public Wallpapers() : base()
        {
        }

    }
}
