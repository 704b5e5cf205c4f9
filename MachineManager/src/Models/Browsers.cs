/*
 * Extends the browser record with a display name that appends the language code, or a
 * system-language note when no language is set.
 */
using MachineManager.Helpers;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MachineManager.Models
{
    public class Browsers : Base.Browsers
    {
        /// <summary>
        /// Example: name "Firefox" with code_long "de-DE" gives "Firefox (de-DE)"; a null name
        /// gives " (system language)".
        /// </summary>
        public string Name
        {
            get
            {
                string name = base.name;

                if (Language != null)
                {
                    name += " (" + Language.code_long + ")";
                }
                else
                {
                    name += " (system language)";
                }

                return name;
            }
        }

        public Browsers() : base()
        {

        }

    }
}
