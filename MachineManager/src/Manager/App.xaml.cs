using MachineManager.Helpers;
using MachineManager.Manager.Config;
using System;
using System.Windows;

namespace MachineManager.Manager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private SingleGlobalInstance singleGlobalInstance;
        public Config.Config Config;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Log.WriteLine("Starting...");

            // Config is loaded before the instance check; Application_Exit saves it only in the
            // copy that holds the handle.
            Config = Manager.Config.Config.Load("config.xml");

            //Make sure the application is single instanced
            try
            {
                // Waits up to 1000 ms for the global handle; failure means another copy holds it.
                singleGlobalInstance = new SingleGlobalInstance(1000);          //1 second timeout
            }
            catch (Exception ex)
            {
                Log.WriteLine("Could not obtain the handle! ({0})", ex.Message);
                // Shutdown still raises Exit, which leaves the running copy's config and drive
                // alone, as this copy holds no handle.
                Application.Current.Shutdown();
                return;
            }

            //Start the window
            LoginWindow loginWindow = new LoginWindow();
            loginWindow.Show();



           Console.WriteLine("Ending");
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (singleGlobalInstance == null)
                return;

            //See if we should not remember the username
            if(!Config.RememberMe)
            {
                // Cleared before saving, so the username never reaches the file when RememberMe is
                // off.
                Config.Username = string.Empty;
            }

            //Save configuration
            Config.Save("config.xml");

            //Close the mutex
            if(singleGlobalInstance._hasHandle)
            {
                singleGlobalInstance.Dispose();
            }

            //Disconnect the mapped network drive
            Execute.Run("net", @"use K: /DELETE /Y", background: false, isPath: true);
        }
    }
}
