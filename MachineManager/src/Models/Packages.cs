/*
 * Extends the package record with a lazily found path to the newest version folder that contains
 * an executable named after the package.
 */
using MachineManager.Helpers;
using MachineManager.PathsLib;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MachineManager.Models
{    
    public class Packages : Base.Packages
    {
        private string _latestVersionPath = String.Empty;

        public string LatestVersionPath
        {
            get
            {
                // An empty string means the path has not been found yet. A missing package
                // directory returns empty without caching, so the lookup runs again on the next
                // read.
                if (_latestVersionPath == String.Empty)
                {
                    string packageDirectory = Path.Combine(Paths.BaseDirectory, name);
                    Log.WL("Package directory: '{0}'", packageDirectory);
                    if (!Directory.Exists(packageDirectory))
                    {
                        Log.WriteLine("Could not find directory '{0}'", packageDirectory);
                        return _latestVersionPath;
                    }

                    // The entries come back prefixed with packageDirectory, in no guaranteed
                    // order. Reversing them and taking the first match picks the last listed
                    // folder that holds name plus ".exe".
                    string[] versions = Directory.GetDirectories(packageDirectory);

                    foreach (string path in versions.Reverse())
                    {
                        if (File.Exists(Path.Combine(packageDirectory, path, name + ".exe")))
                        {
                            _latestVersionPath = Path.Combine(packageDirectory, path);
                            Log.WL("Package directory: '{0}'", _latestVersionPath);
                            break;
                        }
                    }


                }


                return _latestVersionPath;
            }
        }

        public Packages() : base()
        {
        }

    }
}
