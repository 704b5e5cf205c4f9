using System;

namespace MachineManager.Helpers
{
    /// <summary>
    /// Writes each formatted line with its time to the console; errors go to the error stream.
    /// </summary>
    public static class Log
    {
        public static void WriteLine(string format, params object[] args)
        {
            Console.WriteLine(Line(format, args));
        }

        public static void WL(string format, params object[] args)
        {
            WriteLine(format, args);
        }

        public static void ER(string format, params object[] args)
        {
            Console.Error.WriteLine(Line("ERROR: " + format, args));
        }

        public static void Error(string format, params object[] args)
        {
            ER(format, args);
        }

        private static string Line(string format, object[] args)
        {
            // A message passed without arguments is written as it is, braces included.
            string text = (args == null || args.Length == 0) ? format : string.Format(format, args);
            return string.Format("[{0:HH:mm:ss.fff}] {1}", DateTime.Now, text);
        }
    }
}
