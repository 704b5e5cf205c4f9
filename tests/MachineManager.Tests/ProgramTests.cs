/*
 * Checks program logic that needs no server: Config round-tripping through an XML file in the temp
 * folder, Packages.LatestVersionPath scanning version folders under Paths.BaseDirectory, and
 * Wallpapers.PathRelative. Each test works under a unique Guid-based name and removes what it
 * made.
 */
using System;
using System.IO;
using System.Linq;
using MachineManager.Manager;
using MachineManager.Models;
using MachineManager.PathsLib;
using Xunit;
using Config = MachineManager.Manager.Config.Config;

namespace MachineManager.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void SettingsSavedAreLoadedBackAndAMissingFileGivesTheDefaults()
        {
            string path = Path.Combine(Path.GetTempPath(), "mm-config-" + Guid.NewGuid().ToString("N") + ".xml");
            var config = new Config
            {
                RememberMe = true,
                Username = "alice",
                ShareAddress = "127.0.0.1",
                loginWindow = new WindowConfig { Left = 10, Top = 20 },
                mainWindow = new WindowConfig { Left = 30, Top = 40, Width = 800, Height = 600, Maximized = true }
            };

            config.Save(path);
            Config loaded = Config.Load(path);
            // Deleting right after loading lets the later Load on the same path find no file and
            // fall back to defaults.
            File.Delete(path);

            Assert.True(loaded.RememberMe);
            Assert.Equal("alice", loaded.Username);
            Assert.Equal("127.0.0.1", loaded.ShareAddress);
            // The login window's Width and Height were never set, yet come back as 9999 rather
            // than 0.
            Assert.Equal(new[] { 10.0, 20.0, 9999, 9999 }, new[] { loaded.loginWindow.Left, loaded.loginWindow.Top, loaded.loginWindow.Width, loaded.loginWindow.Height });
            Assert.Equal(new[] { 30.0, 40.0, 800, 600 }, new[] { loaded.mainWindow.Left, loaded.mainWindow.Top, loaded.mainWindow.Width, loaded.mainWindow.Height });
            Assert.True(loaded.mainWindow.Maximized);

            Config defaults = Config.Load(path);
            Assert.False(defaults.RememberMe);
            Assert.Equal(string.Empty, defaults.Username);
            Assert.Equal("203.0.113.10", defaults.ShareAddress);
            Assert.Equal(-1, defaults.mainWindow.Left);
        }

        [Fact]
        public void LatestVersionPathIsTheLastVersionThatHoldsTheProgram()
        {
            string name = "Package" + Guid.NewGuid().ToString("N");
            string package = Path.Combine(Paths.BaseDirectory, name);
            // Before the package folder exists the result is an empty string, not an exception.
            Assert.Equal(string.Empty, new Packages { name = name }.LatestVersionPath);
            try
            {
                foreach (string version in new[] { "1.0", "2.0", "3.0" })
                    Directory.CreateDirectory(Path.Combine(package, version));
                // Version folders alone are not enough while none holds name + ".exe".
                Assert.Equal(string.Empty, new Packages { name = name }.LatestVersionPath);

                File.WriteAllText(Path.Combine(package, "1.0", name + ".exe"), "");
                File.WriteAllText(Path.Combine(package, "3.0", name + ".exe"), "");
                // "Last" is in the order the file system lists the folders (by name on Windows).
                string last = Directory.GetDirectories(package).Last(d => !d.EndsWith("2.0"));
                // Folder 2.0 has no program, so only 1.0 and 3.0 are candidates.
                Assert.Equal(last, new Packages { name = name }.LatestVersionPath);
            }
            finally
            {
                // Runs even when an assertion fails, removing the folders and empty .exe files.
                Directory.Delete(package, true);
            }
        }

        [Fact]
        public void WallpaperPathJoinsThePackAndTheFileName()
        {
            var packed = new Wallpapers { file_name = "forest.png", WallpaperPack = new WallpaperPacks { name = "Nature" } };
            var loose = new Wallpapers { file_name = "forest.png" };

            Assert.Equal(Path.Combine("Nature", "forest.png"), packed.PathRelative);
            // Without a pack the file name stands alone.
            Assert.Equal("forest.png", loose.PathRelative);
        }
    }
}
