// Stand-in for the VM portal's server: starts PortalServer until Enter is pressed.
using System;
using System.IO;
using System.Linq;

namespace Portal
{
    public static class Program
    {
        /// <summary>
        /// Portal.exe FILES-FOLDER PREFIX [PREFIX ...], for example
        /// Portal.exe files http://127.0.0.1:8080/
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Portal.exe FILES-FOLDER PREFIX [PREFIX ...]");
                return 2;
            }
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "portal-data.json");
            using (var server = new PortalServer(dataFile, args[0], args.Skip(1).ToArray()))
            {
                server.Start();
                Console.WriteLine("Portal listening on {0}; press Enter to stop.", string.Join(", ", args.Skip(1)));
                Console.ReadLine();
            }
            return 0;
        }
    }
}
