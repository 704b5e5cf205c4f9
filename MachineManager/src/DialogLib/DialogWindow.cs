using System.Windows;

namespace MachineManager.DialogLib
{
    public class DialogWindow
    {
        /// <summary>
        /// Asks yes or no when cancelable, and gives true for yes; otherwise shows a plain message.
        /// </summary>
        public bool? ShowDialog(string title, string message, Window owner, bool cancelable = true)
        {
            MessageBoxResult result = MessageBox.Show(owner, message, title, cancelable ? MessageBoxButton.YesNo : MessageBoxButton.OK);
            return result == MessageBoxResult.Yes || result == MessageBoxResult.OK;
        }
    }
}
