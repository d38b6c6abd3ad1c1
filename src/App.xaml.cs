using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MetroSidebarLib.Utilities.Microsoft.Shell;
using MetroSidebarLib;
using System.Threading;
using MetroSidebar.Classes;
using MetroSidebar.Controls;
using MetroSidebar.WindowView;
using CSharpAnalytics;


namespace MetroSidebar
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : ISingleInstanceApp
    {

        /// <summary>
        /// Every launch must pass this same key, so that a later launch can find the running
        /// instance.
        /// </summary>
        private const string Unique = "MetroSidebar";

        /// <summary>
        /// WPF windows and the Windows Forms calls made here need a single-threaded apartment on
        /// the main thread.
        /// </summary>
        [STAThread]
        public static void Main()
        {

            // Both handlers are attached before anything else runs, so failures during startup are
            // logged too.
            System.Windows.Forms.Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            string[] arrArguments = Environment.GetCommandLineArgs();


            // Handle Command Line 
            if (arrArguments.Length > 1)
            {
                // Element 0 is the program path, so only the first real argument is kept and any
                // further ones are ignored.
                _argument = arrArguments[1];

            }
            else
            {
                // With no arguments, ReadArgument matches no option and only shows or activates
                // the main window.
                _argument = "/default";
            }

            // Only the first instance builds and runs the App; any later launch leaves Main here
            // without showing a window.
            if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
            {
                var application = new App();

                // Run blocks until the application shuts down, so Cleanup runs only after exit.
                application.Run();

                // Allow single instance code to perform cleanup operations
                SingleInstance<App>.Cleanup();
            }
        }
  
        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // The second argument is false because this handler does not end the process.
            AutoMeasurement.Client.TrackException("Unhandled Thread Exception "+e.Exception.Message, false);
            Logger.Log("Unhandled Thread Exception: " + e.Exception.Message);
        }
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The finally block makes sure shutdown still happens if tracking or logging throws;
            // it runs on the UI thread, whichever thread raised the exception.
            try
            {
                AutoMeasurement.Client.TrackException("Unhandled UI Exception: " + (e.ExceptionObject as Exception).Message, true);
                Logger.Log("Unhandled UI Exception: " + (e.ExceptionObject as Exception).Message);
            }
            finally
            {
                Application.Current.Dispatcher.Invoke(new Action(() => Application.Current.Shutdown()));
            }
        }



        #region external command line args

        /// <summary>
        /// This runs in the first instance with the arguments of a later launch. As in Main,
        /// args[0] is the program path. It always reports success.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            if (args.Count > 1)
            {
                _argument = args[1];
            }
            else
            {
                _argument = "/default";
            }
            
            ReadArgument();
            return true;
        }

        #endregion

        #region = Properties

        public static MainWindow _mainWindow = new MainWindow();
        public static ShowerWindow _showerWindow = new ShowerWindow();
        public static DemoWindow _demoWindow = new DemoWindow();
        public static ShadowW _shadowW = new ShadowW();
        public static NotificationWindow _notificationWindow = new NotificationWindow();


        /// <summary>
        /// Windows that are not loaded yet are skipped, so this returns null until the window has
        /// loaded. The three getters below use the same pattern.
        /// </summary>
        public static TilesBrowser GetTilesBrowser()
        {
            foreach (Window win in Application.Current.Windows)
            {
                try
                {
                    if (win.GetType()==typeof(TilesBrowser))
                    {
                        if (win.IsLoaded)
                        {
                            return (TilesBrowser)win;
                        }
                    }
                }
                catch
                {
                }
            }

            return null;
        }
        public static About GetAboutWindow()
        {
            foreach (Window win in Application.Current.Windows)
            {
                try
                {
                    if (win.GetType() == typeof(About))
                    {
                        if (win.IsLoaded)
                        {
                            return (About)win;
                        }
                    }
                }
                catch
                {
                }
            }

            return null;
        }
        public static Settings GetSettingsWindow()
        {
            foreach (Window win in Application.Current.Windows)
            {
                try
                {
                    if (win.GetType() == typeof(Settings))
                    {
                        if (win.IsLoaded)
                        {
                            return (Settings)win;
                        }
                    }
                }
                catch
                {
                }
            }

            return null;
        }
        public static DemoWindow GetDemoWindow()
        {
            foreach (Window win in Application.Current.Windows)
            {
                try
                {
                    if (win.GetType() == typeof(DemoWindow))
                    {
                        if (win.IsLoaded)
                        {
                            return (DemoWindow)win;
                        }
                    }
                }
                catch
                {
                }
            }

            return null;
        }

        #endregion

        /// <summary>
        /// When set, the end of the main window's hide animation exits the process.
        /// </summary>
        public static bool _isShutDown = false;

        public static MovingTile _movingTile;
        /// <summary>
        /// This holds the single argument shared by Main, SignalExternalCommandLineArgs and
        /// ReadArgument, and is set before each ReadArgument call.
        /// </summary>
        public static string _argument;

        private void ReadArgument()
        {

            if (_argument.Contains("/overview"))
            {
                // For example, "/overview=42" gives the uid "42".
                string uid = _argument.Replace("/overview=", "");
                try
                {

                    // The result is discarded; the call only rejects a non-numeric uid, and the
                    // catch then skips the overview.
                    System.Convert.ToInt64(uid);

                    // A window just shown is not loaded yet, so GetTilesBrowser would not find it.
                    TilesBrowser tilesBrowser = GetTilesBrowser();
                    if (tilesBrowser == null)
                    {
                        tilesBrowser = new TilesBrowser("");
                        tilesBrowser.Show();
                    }
                    else
                    {
                        tilesBrowser.Activate();
                    }
                    tilesBrowser.GoToOverView(uid);
                }
                catch
                {}
            }

            // If the main window is already registered, it is brought forward and nothing new is
            // created. The windows made before the App (the static ones) are not registered, and a
            // Tiles Browser opened above may be the only one.
            if (Current.Windows.Cast<Window>().Contains(_mainWindow))
            {
                foreach (Window win in Application.Current.Windows)
                {
                    try
                    {
                        if (win == _mainWindow)
                        {
                            MetroSidebar.Classes.WindowActivationHelper.ShowWindow(true);
                            return;
                        }
                    }
                    catch { }
                }


            }
            else
            {
                // A new MainWindow replaces the static one before it is shown together with its
                // shadow.
                _mainWindow = new MainWindow();
                _mainWindow.Show();
                _shadowW.Show();
            }


        }


        protected override void OnExit(ExitEventArgs e)
        {
            // Setting the edge to None gives back the screen edge the sidebar reserved.
            MetroSidebarLib.Win32.AppBar.AppBarFunctions.SetAppBar(_mainWindow, MetroSidebarLib.Win32.AppBar.ABEdge.None);

        }

        protected override void OnStartup(StartupEventArgs e)
        {

            // Main creates the App itself, so App.xaml is loaded here to apply its resources before
            // the argument is read; ReadArgument shows the windows.
            Application.LoadComponent(this, new Uri("/MetroSidebar;component/app.xaml", UriKind.Relative));

            ReadArgument();
        }

    }
}
