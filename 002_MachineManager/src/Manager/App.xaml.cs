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

            // Config is loaded before the instance check so Application_Exit always has a Config
            // to save, even when this instance shuts down.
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
                // Shutdown still raises Exit, which saves config and runs the drive disconnect,
                // though the handle is released only if it was obtained.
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
            if(singleGlobalInstance != null && singleGlobalInstance._hasHandle)
            {
                singleGlobalInstance.Dispose();
            }

            //Disconnect the mapped network drive
            Execute.Run("net", @"use K: /DELETE /Y", background: false, isPath: true);
        }
    }
}
