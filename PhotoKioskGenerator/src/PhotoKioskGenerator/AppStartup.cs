/*
 * Lets only one copy run. It registers a named single instance and, if another copy holds it,
 * shows a warning and returns. Otherwise it creates and runs the App, shows any exception that
 * escapes in a message box, and then releases the registration.
 */
using System;
using Microsoft.Shell;
using System.Runtime.Remoting;
using System.Windows;

namespace PhotoKioskGenerator
{
    public static class AppStartup
    {
        private const string ApplicationInstanceIdentifier = "co.priveria.photogallerygenerator";

        [STAThread]
        public static void Main()
        {
            bool isFirstInstance = false;

            try
            {
                // NOTE: If you are running this code from within Visual Studio it will
                // throw a RemotingException on your first attempt and you'll have to
                // hit "continue" to move past it
                isFirstInstance = SingleInstanceApplication<App>.InitializeAsFirstInstance(ApplicationInstanceIdentifier);
            }
            catch (RemotingException)
            {
            }

            if (!isFirstInstance)
            {
                // No App exists yet in this process, so only the message box appears and no window
                // is activated.
                ShowSingleInstanceMessage();
                return;
            }

            try                
            {
                var application = new App();
                application.InitializeComponent();
                application.Run();
            }
            catch (Exception ex)
            {
                // The stack trace is cut to its first 500 characters; a 1200-character trace shows
                // characters 0 to 499 followed by " ...".
                var stackTrace = ex.StackTrace ?? "";
                System.Windows.MessageBox.Show("An unexpected error occurred. The application must now shut down.\r\n\r\n"
                    + "Details of the error were as follows:\r\n"
                    + ex.Message
                    + "\r\n\r\nStack Trace:\r\n"
                    + stackTrace.Substring(0, Math.Min(500, stackTrace.Length))
                    + " ...", "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            finally
            {
                // Runs after a normal exit and after the error box, but not for a second copy,
                // which returned before this try.
                SingleInstanceApplication<App>.Cleanup();
            }        
        }   

        public static void ShowSingleInstanceMessage()
        {
            var app = App.Current;
            // A window is activated only when this process already has an App with a main window.
            if (app != null && app.MainWindow != null)
            {
                app.MainWindow.Activate();
            }

            System.Windows.MessageBox.Show("You may only run one copy of the Gallery Generator at one time.\r\n\r\nIf you wish to run another version of this software then you must close the copy that is running",
                "Application already running", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
