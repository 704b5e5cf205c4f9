using System.Text.RegularExpressions;

namespace MachineManager.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// "MachineImages" gives "machine-images", "Users" gives "users".
        /// </summary>
        public static string ToDashCase(this string value)
        {
            return Regex.Replace(value, "(?<=[a-z0-9])([A-Z])", "-$1").ToLowerInvariant();
        }
    }
}
