using System;
using System.IO;

namespace MachineManager.Helpers
{
    public static class Files
    {
        /// <summary>
        /// A path in directory where no file stands yet: "name.ext", then "name (1).ext",
        /// "name (2).ext" and so on. An empty file name gets a made-up one.
        /// </summary>
        public static string GetUniquePath(string directory, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                fileName = "download-" + Guid.NewGuid().ToString("N");

            string name = Path.GetFileNameWithoutExtension(fileName);
            string extension = Path.GetExtension(fileName);
            string path = Path.Combine(directory, fileName);
            for (int i = 1; File.Exists(path) || Directory.Exists(path); i++)
            {
                path = Path.Combine(directory, string.Format("{0} ({1}){2}", name, i, extension));
            }
            return path;
        }
    }
}
