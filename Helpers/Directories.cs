using System.IO;

namespace MachineManager.Helpers
{
    public static class Directories
    {
        /// <summary>
        /// Deletes a folder with all it holds; a missing folder is left alone.
        /// </summary>
        public static void Delete(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }
    }
}
