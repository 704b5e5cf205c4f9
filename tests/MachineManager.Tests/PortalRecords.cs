using System;

namespace MachineManager.Tests.PortalRecords
{
    // The program's models (MachineManager.Models) each hold a list whose items refer to
    // Models.Machines, and that class's picture field is a WPF type, so Mono cannot construct
    // them. These records carry the same names, which are all that Client and the portal read.

    public class Users
    {
        public string name { get; set; }
        public string samba_share_name { get; set; }
        public DateTime active_until { get; set; }
    }

    public class Languages
    {
        public string code_long { get; set; }
    }

    public class Countries
    {
        public int id { get; set; }
        public string name { get; set; }
        public Languages Language { get; set; }
    }

    public class WallpaperPacks
    {
        public string name { get; set; }
    }

    public class Wallpapers
    {
        public WallpaperPacks WallpaperPack { get; set; }
    }

    public class Machines
    {
        public int id { get; set; }
        public string name { get; set; }
        public int country_id { get; set; }
        public int machine_image_id { get; set; }
        public int resolution_id { get; set; }
        public int scale_factor_id { get; set; }
        public int browser_id { get; set; }
        public int wallpaper_id { get; set; }
        public Countries Country { get; set; }
        public Wallpapers Wallpaper { get; set; }
    }
}
