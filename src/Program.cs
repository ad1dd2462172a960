/*
 * Starts the program as a single instance, reads slash-prefixed command-line switches, and then
 * opens the wfFindLocation form with the chosen options, runs a check-and-update against a sync
 * server, or shows a help box. A named mutex decides whether this is the first instance; a later
 * instance brings the existing window forward and quits. GPS unit implementations are found by
 * loading every DLL beside the program, and a configuration dialog can change a provider's
 * settings. Exceptions are shown as a chain of message boxes, and two exception types put a fixed
 * prefix on their messages.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using DORRELIO.ThinkGIS.TM4.Interop;
using System.Runtime.InteropServices;
using System.Threading;
using DORRELIO.Enterprise.Sync.ApplicationUpdate;
using System.Reflection;


using DORRELIO.GPS.Core.Interfaces;
using DORRELIO.Enterprise.Core;
using CommonTools = DORRELIO.Enterprise.Core.CommonTools;
using DORRELIO.Enterprise.Core.Configuration;
using DORRELIO.Enterprise.Core.Configuration.Presentation.WindowsForms;
using System.IO;
using System.Globalization;


namespace DORRELIO.FindLocation
{
    static class Program
    {

        #region External Win API for sizing and positioning form window

        /// <summary>
        /// Win32 show-command values read from and written to WINDOWPLACEMENT.showCmd when a second
        /// instance restores the first one's window.
        /// </summary>
        private const int windowPositionNormal = 1;
        private const int windowPositionRestore = 9;

        private struct POINTAPI
        {
            public int x;
            public int y;
        }
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }
        /// <summary>
        /// These structs are passed by reference to the User32 placement calls, so their field
        /// order and int sizes must match the Win32 layout exactly; reordering fields would corrupt
        /// the data exchanged.
        /// </summary>
        private struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINTAPI ptMinPosition;
            public POINTAPI ptMaxPosition;
            public RECT rcNormalPosition;
        }

        [DllImport("User32")]
        private static extern IntPtr FindWindow(string className, string windowName);
        [DllImport("User32")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("User32")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("User32")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);
        [DllImport("User32")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);
        #endregion

        /// <summary>
        /// Both CheckForUpdates and UpdateApplication pass these as the updater's user name and
        /// password.
        /// </summary>
        private static string SYNC_REGISTRATION_NUMBER = "<SYNC_REGISTRATION_NUMBER>";
        private static string SYNC_REGISTRATION_PASSWORD = "<SYNC_REGISTRATION_PASSWORD>";
        /// <summary>
        /// Arguments are all parsed before any update runs, so a /syncURL switch replaces this
        /// value before CheckForUpdates or UpdateApplication reads it.
        /// </summary>
        private static string SYNC_SERVER_URL = "https://appsync1.updates.example/syncservice/syncservice.asmx";


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] incomingArguments)
        {
            // Both calls must come before any window is created, which is why they run ahead of
            // the mutex check and argument parsing.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            bool createdNew;
            bool useGPSOnly = false;
            bool centerOnXY = false;
            bool useTGIS = false;
            bool verifyAddress = false;
            double startingX = 0;
            double startingY = 0;

            string verifyAddressFileName = string.Empty;

            string commandArgument = string.Empty;
            string[] commandParameters;
            string[] commandArgumentPair;

            commandParameters = null;
            bool useDisplay = false;
            bool showHelp = false;
            bool performUpdate = false;

            // The mutex is requested already owned; createdNew is false when another process holds
            // a mutex of this name, meaning an instance is running.
            Mutex appMutex = new Mutex(true, "FindLocation", out createdNew);
            if (!createdNew)
            {
                // The running instance's window is looked up by class name and title; if none
                // matches, for example before its form is shown, this instance simply exits.
                IntPtr hWnd = FindWindow("WindowsForms10.Window.8.app3", "Find Location");
                if (hWnd != IntPtr.Zero)
                {
                    WINDOWPLACEMENT place = new WINDOWPLACEMENT();
                    // Win32 requires length to hold the struct's size before GetWindowPlacement
                    // fills it in.
                    place.length = Marshal.SizeOf(place);
                    GetWindowPlacement(hWnd, ref place);
                    // Any state other than normal, such as minimized or maximized, is switched to
                    // restore; a window already normal is only brought forward.
                    if (place.showCmd != windowPositionNormal)
                    {
                        place.showCmd = windowPositionRestore;
                        SetWindowPlacement(hWnd, ref place);
                    }
                    SetForegroundWindow(hWnd);
                }
                return;
            }

            // With no arguments at all, only the help box is shown and the form is not opened.
            showHelp = true;
            if (incomingArguments.Length > 0)
            {
                showHelp = false;
                foreach (string cArg in incomingArguments)
                {
                    // Both are reset for every argument so values split from an earlier argument
                    // never carry over to a switch without parameters.
                    commandArgumentPair = null;
                    commandParameters = null;
                    if (cArg.Contains("|"))
                    {
                        commandArgumentPair = cArg.Split("|".ToCharArray());
                        if ((commandArgumentPair != null) && (commandArgumentPair.Length > 0))
                        {
                            commandArgument = commandArgumentPair[0];
                            // For /startingXY|-86.2345,38.98776 the switch is /startingXY and the
                            // parameters are -86.2345 and 38.98776; any text after a second bar is
                            // dropped.
                            commandParameters = commandArgumentPair[1].Split(",".ToCharArray());
                        }
                    }
                    else
                    {
                        commandArgument = cArg;
                    }

                    // Switches are matched case-insensitively, so /useTGIS and /usetgis are the
                    // same.
                    switch (commandArgument.ToLower())
                    {
                        case ("/performupdate"):
                            performUpdate = true;
                            break;
                        case ("/usedisplay"):
                            useDisplay = true;
                            break;
                        case ("/centeronxy"):
                            centerOnXY = true;
                            break;
                        case ("/startingxy"):
                            // Exactly two values are required; /startingXY|1,2,3 is skipped and
                            // both coordinates stay 0.
                            if ((commandParameters != null) && (commandParameters.Length == 2))
                            {
                                // The values are read with a point for decimals whatever the
                                // machine's locale; a value that is not a number gives 0, which
                                // counts as no starting position.
                                double.TryParse(commandParameters[0], NumberStyles.Float, CultureInfo.InvariantCulture, out startingX);
                                double.TryParse(commandParameters[1], NumberStyles.Float, CultureInfo.InvariantCulture, out startingY);
                            }
                            break;
                        case ("/usetgis"):
                            useTGIS = true;
                            break;
                        case ("/verifyaddress"):
                            // A path that contains a comma splits into more than one parameter, so
                            // the switch is skipped and verification stays off.
                            if ((commandParameters != null) && (commandParameters.Length == 1))
                            {
                                verifyAddress = true;
                                verifyAddressFileName = commandParameters[0];
                            }
                            break;
                        // This clears useDisplay, but a later /useDisplay sets it again, so the
                        // order of these two switches decides the result.
                        case ("/getgpspointonly"):
                            useGPSOnly = true;
                            useDisplay = false;
                            break;
                        case ("/syncurl"):
                            // Only the first comma-separated part is kept, so a URL containing a
                            // comma is cut off at that comma.
                            if ((commandParameters != null) && (commandParameters.Length > 0))
                            {
                                SYNC_SERVER_URL = commandParameters[0];
                            }
                            break;
                        case ("/?"):
                        case ("/help"):
                            showHelp = true;
                            break;                        
                        // Nothing later in the loop clears showHelp, so one unrecognized argument
                        // in any position shows help instead of running.
                        default:
                            showHelp = true;
                            break;
                    }
                }
            }

            // /performUpdate takes precedence over every display option; when it is given the form
            // is never opened.
            if (!showHelp)
            {
                if (!performUpdate)
                {
                    // startingX and startingY are passed as 0 unless /startingXY supplied valid
                    // numbers.
                    Application.Run(new wfFindLocation(useGPSOnly, useDisplay, centerOnXY, useTGIS, startingX, startingY, verifyAddress, verifyAddressFileName));
                }
                else
                {
                    try
                    {
                        // The server is queried here and again inside UpdateApplication, which
                        // repeats the size check before patching.
                        if (CheckForUpdates())
                        {
                            UpdateApplication();
                        }
                        else
                        {
                            MessageBox.Show("No updates available at this time.", "Application Current");
                        }
                    }
                    catch (Exception exception)
                    {
                        // Errors from either update step end up here, and each exception in the
                        // inner chain gets its own message box.
                        Program.DisplayExceptionMessage(exception, "Check For Updates");
                    }
                }
            }
            else
            {
                MessageBox.Show("FindLocation.exe [/?] [/help] [/argumentName]\n" +
                    "\nArguments other than ones in the format above will be ignored.\n" +
                    "\n/? or /help Displays a help message.  If this argument is specified first, this overrides" +
                    "\nALL other arguments.\n" +
                    "\n/useTGIS" +
                    "\nThis argument is used if you would like to use TGIS instead of the UserControl to zoom" +
                    "\nto a point on the map and pick an XY." +
                    "\nThe default for the application is false.  Set to true to use the TGIS.\n" +
                    "\n/startingXY" +
                    "\nThis argument is used if you would like to pass a starting location for the map to zoom to" +
                    "\nbefore the user is prompted to pick a point.  For example /startingXY|-86.2345,38.98776\n" +
                    "\n/centerOnXY" +
                    "\nThis argument is used if you would like the map (UserControl or TGIS) to zoom to the current" +
                    "\nXY location (either from the GPS or passed in) before the user is prompted to pick a point.\n" +
                    "\n/useDisplay" +
                    "\nThis argument is used if you want to use this interface with no external windows." +
                    "\nThe default for the application is false.  Set to true to use the GUI.\n" +
                    "\n/getGPSPointOnly" +
                    "\nThis argument is used if you want to use this interface to get the current" +
                    "\nXY locaton from a connected GPS Unit only.\n" +
                    "\n/verifyAddress|pathToAddressListXML" +
                    "\nThis argument is used if you want to use this interface to perform address" +
                    "\nverifications against the map and report the results.  The interface will accept" +
                    "\na parameter with the command that is the full path to the xml file.  The interface" +
                    "\nwill then create a new xml file with the text _RESULTS appended to the file name" +
                    "\nthat contains the results of the address verification.  " +
                    "\nFor example verifyAddress|C:\\data\\addressesToVerify.xml" +
                    "\n\n/syncURL" +
                    "\nThis argument is used if you want to change the default sync url for updates." +
                    "\nie.../syncURL|https://sync.updates.example/syncservice/syncservice.asmx\n" +
                    "\n/performUpdate" +
                    "\nThis argument is used if you want to force the application to update itself using" +
                    "\nthe sync network.  It will first check to see if there are updates available, and" +
                    "\nwill then perform the update as neccessary.\n" +
                    "\n", "Find Location Help");
            }
            // Referencing the mutex after the form closes keeps it from being collected while Main
            // runs, so the name stays held and later launches see an instance.
            GC.KeepAlive(appMutex);
        }

        /// <summary>
        /// Call the Configure Dialog to configure GPS communications.
        /// </summary>
        /// <param name="provider">The object provider that will be configured.</param>
        static public void ConfigureObject(IConfigurable provider)
        {
            // The provider's current settings are cast to DataProviderParameterTypeCollection; a
            // provider returning another type throws, and that error is wrapped below like any
            // other.
            try
            {
                ConfigurationDialog cfg = new ConfigurationDialog();

                // get current connection params for gps unit
                cfg.AvailableParameters = (DataProviderParameterTypeCollection)provider.GetCurrentConfiguration();

                // show dialog to reconfigure com port or other connection params
                cfg.ShowDialog();
                // Settings go back to the provider only when the dialog reports ApplyChanges;
                // otherwise the provider is left untouched.
                if (cfg.ApplyChanges == true)
                {
                    // re-configure the gps unit from the dialog results
                    provider.SetCurrentConfiguration((DataProviderParameterTypeCollection)cfg.AvailableParameters);
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Unable to configure the specified interface.", exception);
            }
        }

        /// <summary>
        /// Every call reloads all DLLs and creates fresh instances through GetGPSInterfaces, then
        /// returns the first unit whose ID matches, or null when none does.
        /// </summary>
        public static IGPSUnit SetGPSInterface(Guid interfaceId)
        {
            Collection<IGPSUnit> interfaces = GetGPSInterfaces();
            foreach (IGPSUnit unit in interfaces)
            {
                if (unit.ID == interfaceId)
                {
                    return unit;
                }
            }
            return null;
        }

        /// <summary>
        /// Get a list of reflected Assembly Types. A list of .dll files will be 
        /// found in the executing directory and if a type in the DLL implements the IGPSUnit,
        /// an instance of it will be passed back in the collection
        /// </summary>
        /// <returns>Collection of IGPSUnits</returns>
        public static Collection<IGPSUnit> GetGPSInterfaces()
        {
            // passed object
            Collection<IGPSUnit> gpsInterfaces = new Collection<IGPSUnit>();

            // look for assembly files
            String[] files;
            String path = String.Empty;

            // get the execution path of this library
            path = CommonTools.IO.GetExecutingDirectory();

            // see if the path is bad or the folder doesn't exist
            if ((String.IsNullOrEmpty(path) == true) || (Directory.Exists(path) == false))
            {
                // just return
                return gpsInterfaces;
            }

            // get all assemblies from the execution path
            files = Directory.GetFiles(path, "*.dll");
            // Every DLL in the program's folder is loaded, not only GPS ones, and a type
            // implementing IGPSUnit is instantiated once per matching interface it lists.
            foreach (String file in files)
            {
                // Any exception while loading a file, listing its types or creating an instance
                // skips the rest of that file, and the search goes on with the next DLL.
                try
                {
                    // load the dll into memory
                    Assembly assembly = Assembly.LoadFrom(file);
                    foreach (Type type in assembly.GetTypes())
                    {
                        // iterate each interface looking for IGPSUnit
                        foreach (Type interfaceType in type.GetInterfaces())
                        {
                            // Comparing by full name matches the interface even when the DLL was
                            // built against a separately loaded copy of the interface's assembly.
                            if (interfaceType.FullName == typeof(IGPSUnit).FullName)
                            {
                                // found a match, create an instance and add it to the return array
                                gpsInterfaces.Add((IGPSUnit)Activator.CreateInstance(type));
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // return
            return gpsInterfaces;
        }

        /// <summary>
        /// Configures an updater the same way as UpdateApplication, without display settings, and
        /// only asks the server whether a patch exists.
        /// </summary>
        public static bool CheckForUpdates()
        {
            Update sync = new Update();

            // Application desired  
            sync.ApplicationToRun = "FindLocation.exe";

            // Name of sync update patch application
            sync.SyncUpdateName = "SyncUpdate.exe";

            // Where should sync copy its files -
            sync.OutputFolder = CommonTools.IO.GetExecutingDirectory();

            // Sync credentials
            sync.UserName = SYNC_REGISTRATION_NUMBER;
            sync.Password = SYNC_REGISTRATION_PASSWORD;

            // URL For sync patch server
            sync.SyncURL = SYNC_SERVER_URL;

            // This queries for the same application that UpdateApplication updates.
            Update.UpdateQueryResults query = sync.QueryForUpdates();

            // A reported size of zero or less counts as no update available.
            if (query.UpdateSize > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets up the updater with its progress texts, checks again for a patch, and applies it if
        /// there is one; errors are shown in message boxes rather than thrown.
        /// </summary>
        public static void UpdateApplication()
        {
            try
            {
                Update sync = new Update();

                // Application desired  
                sync.ApplicationToRun = "FindLocation.exe";

                // Name of sync update patch application
                sync.SyncUpdateName = "SyncUpdate.exe";

                // Where should sync copy its files -
                sync.OutputFolder = CommonTools.IO.GetExecutingDirectory();

                // Sync credentials
                sync.UserName = SYNC_REGISTRATION_NUMBER;
                sync.Password = SYNC_REGISTRATION_PASSWORD;

                // The updater's progress window is shown plainly instead of hidden or faded.
                sync.Stealth = false;
                sync.UseOpacity = false;

                sync.TextToDisplay.Download = "Downloading FindLocation Interface updates...";
                sync.TextToDisplay.Connect = "Connecting to UDX to retrieve updates...";
                sync.TextToDisplay.Commit = "Committing FindLocation Interface file updates...";
                sync.TextToDisplay.Configure = "Searching for updated FindLocation Interface files...";
                sync.TextToDisplay.Failure = "The update failed, check the log file for errors!";
                sync.TextToDisplay.Launch = "Re-loading the FindLocation Interface...";
                sync.TextToDisplay.Rollback = "Un-installing patch files due to an error...";

                // URL For sync patch server
                sync.SyncURL = SYNC_SERVER_URL;


                Update.UpdateQueryResults query = sync.QueryForUpdates();

                if (query.UpdateSize > 0)
                {
                    sync.PerformUpdate();
                    // The process ends with exit code 0 as soon as PerformUpdate returns, so
                    // nothing after this runs and no form is opened.
                    Environment.Exit(0);
                }
                else
                {
                    MessageBox.Show("No updates available at this time!", "Application Current");
                }
            }
            catch (Exception exception)
            {
                Program.DisplayExceptionMessage(exception, "Update Program");
            }

        }


        /// <summary>
        /// Shows one message box per exception, outermost first, then each InnerException in turn;
        /// a wrapped error from ConfigureObject gives two boxes, and a null argument shows none.
        /// </summary>
        public static void DisplayExceptionMessage(Exception ex, string functionName)
        {
            Exception exception = ex;
            while (exception != null)
            {
                StringBuilder exceptionMessage = new StringBuilder();

                exceptionMessage.Append("There was an error encountered in the " + functionName + " procedure");
                exceptionMessage.Append("\r\n\r\n");
                exceptionMessage.Append("The error information is as follows:");
                exceptionMessage.Append("\r\n\r\n");
                exceptionMessage.Append("Error Message:");
                exceptionMessage.Append("\r\n");
                exceptionMessage.Append(exception.Message);
                exceptionMessage.Append("\r\n\r\n");
                exceptionMessage.Append("Stack Trace:");
                exceptionMessage.Append("\r\n\r\n");
                exceptionMessage.Append(exception.StackTrace);
                MessageBox.Show(exceptionMessage.ToString(), "Exception Encountered!");
                if (exception.InnerException != null)
                {
                    exception = exception.InnerException;
                }
                else
                {
                    exception = null;
                }
            }
        }
    }

    /// <summary>
    /// Every constructor prefixes the fixed text, so new SettingsAccessException("x") has the
    /// message "Unable to access Settings file.  x".
    /// </summary>
    public class SettingsAccessException : DORRELIO.Enterprise.Core.Exceptions.DORRELIOApplicationException
    {
        private const string m_staticMessage = "Unable to access Settings file.  ";

        public SettingsAccessException()
            : base(m_staticMessage) { }
        public SettingsAccessException(string errorMessage)
            : base(m_staticMessage + errorMessage) { }
        public SettingsAccessException(System.Exception innerException)
            : base(m_staticMessage, innerException) { }
        public SettingsAccessException(string errorMessage, System.Exception innerException)
            : base(m_staticMessage + errorMessage, innerException) { }

    }

    /// <summary>
    /// Messages follow the same pattern as SettingsAccessException, with the location-results
    /// prefix before any given text.
    /// </summary>
    public class WritingLocationResultsException : DORRELIO.Enterprise.Core.Exceptions.DORRELIOApplicationException
    {
        private const string m_staticMessage = "Error writing the Location Results xml file.  ";

        public WritingLocationResultsException()
            : base(m_staticMessage) { }
        public WritingLocationResultsException(string errorMessage)
            : base(m_staticMessage + errorMessage) { }
        public WritingLocationResultsException(System.Exception innerException)
            : base(m_staticMessage, innerException) { }
        public WritingLocationResultsException(string errorMessage, System.Exception innerException)
            : base(m_staticMessage + errorMessage, innerException) { }

    }

}
