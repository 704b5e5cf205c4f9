using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace MachineManager.Helpers
{
    public static class Execute
    {
        /// <summary>
        /// Starts file with args. isPath: file is a command found on the PATH; otherwise it is
        /// the path of a program, which starts in its own folder. Unless background is set, waits
        /// for the process to end.
        /// </summary>
        public static void Run(string file, string args, bool background, bool isPath)
        {
            Log.WL("Running '{0}' {1}", file, args);
            var info = new ProcessStartInfo(file, args) { UseShellExecute = false };
            if (!isPath)
                info.WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(file));
            Process process = Process.Start(info);
            if (!background)
                process.WaitForExit();
        }

        public static Task RunAsync(string file, string args, bool background, bool isPath)
        {
            return Task.Run(() => Run(file, args, background, isPath));
        }
    }
}
