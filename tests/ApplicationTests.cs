/*
 * Tests the program's settings round trip, the location result file and the Setup dialog, and
 * holds helpers the other test classes share. ClickTools presses an item in the main window's
 * Tools menu. RunMain calls the program's non-public static Main through reflection and then
 * releases its named mutex. OnDialog runs an action that opens a modal form while a Windows Forms
 * timer finds the new form and handles it. The tests that use the settings file beside the test
 * assembly first save or delete it, rather than depend on what another test left there.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using DORRELIO.Enterprise.Core.CommonTools;
using DORRELIO.ThinkGIS.TM4.Interop;
using Xunit;

namespace DORRELIO.FindLocation.Tests
{
    /// <summary>The settings file, the location file and the Setup dialog.</summary>
    public class ApplicationTests
    {
        /// <summary>
        /// The test below deletes this file and then overwrites it, and it expects Load to fail
        /// both times, so the path has to be the file ApplicationSettings reads.
        /// </summary>
        private static readonly string SettingsFile = Path.Combine(IO.GetExecutingDirectory(), "DORRELIO.FindLocation.Settings.xml");

        [Fact]
        public void SettingsAreSavedAndLoadedBack()
        {
            // A random GPSInterface keeps a value left by an earlier run from matching by chance.
            ApplicationSettings settings = new ApplicationSettings
            {
                GPSInterface = Guid.NewGuid().ToString(), TM5MapFileLocation = "/maps/a.tma", TMProgramLocation = "/bin/tgis.exe",
                XMLLocation = "/out", TGISIP = "127.0.0.1", WriteXML = true, TGISPort = TM4Class.Port,
            };
            // Save is static and Load takes no instance, so every property set above has to
            // survive being written to the file and read back.
            ApplicationSettings.Save(settings);
            ApplicationSettings loaded = ApplicationSettings.Load();

            Assert.Equal(settings.GPSInterface, loaded.GPSInterface);
            Assert.Equal("/maps/a.tma", loaded.TM5MapFileLocation);
            Assert.Equal("/bin/tgis.exe", loaded.TMProgramLocation);
            Assert.Equal("/out", loaded.XMLLocation);
            Assert.Equal("127.0.0.1", loaded.TGISIP);
            Assert.True(loaded.WriteXML);
            Assert.Equal(TM4Class.Port, loaded.TGISPort);
        }

        [Fact]
        public void MissingOrUnreadableSettingsThrowAndTheMainWindowCreatesTheDefaults()
        {
            // File.Delete does not throw when the file is already absent, so this step works
            // whatever earlier tests left.
            File.Delete(SettingsFile);
            Assert.Throws<SettingsAccessException>(() => ApplicationSettings.Load());
            // A file that exists but is not XML has to give the same SettingsAccessException, not
            // an XML parse error.
            File.WriteAllText(SettingsFile, "not xml");
            Assert.Throws<SettingsAccessException>(() => ApplicationSettings.Load());

            // The main window is only constructed and disposed, never shown. The test still
            // expects that to replace the unreadable file with defaults.
            using (new wfFindLocation(false, true, false, false, 0, 0, false, string.Empty))
            {
            }
            ApplicationSettings defaults = ApplicationSettings.Load();
            Assert.True(defaults.WriteXML);
            // The default output folder is expected to be the executing directory, the same folder
            // that holds the settings file.
            Assert.Equal(IO.GetExecutingDirectory(), defaults.XMLLocation);
            Assert.Equal("NotSet", defaults.TM5MapFileLocation);
        }

        [Fact]
        public void LocationFileIsWrittenDeletedAndAFailedWriteIsWrapped()
        {
            // This folder does not exist yet, so the file loaded below only appears if Save
            // creates the folder.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string file = Path.Combine(folder, "DORRELIO.LocationFound.xml");
            LocationInformation.Save(new LocationInformation { Latitude = 45.5, Longitude = -122.25 }, folder);

            XElement saved = XElement.Load(file);
            // The expected text uses a dot as the decimal separator, so the saved values must not
            // depend on the current culture.
            Assert.Equal("45.5", saved.Element("Latitude").Value);
            Assert.Equal("-122.25", saved.Element("Longitude").Value);

            // Delete has to remove only the file, because the folder is used again below.
            LocationInformation.Delete(folder);
            Assert.False(File.Exists(file));

            // A file where the folder should be makes the write fail.
            File.WriteAllText(Path.Combine(folder, "blocked"), string.Empty);
            // An empty LocationInformation is enough here because the failure comes from the path.
            // The exception has to arrive wrapped as WritingLocationResultsException.
            Assert.Throws<WritingLocationResultsException>(() => LocationInformation.Save(new LocationInformation(), Path.Combine(folder, "blocked")));
        }

        [Fact]
        public void SetupSaveStoresTheTypedValuesAndCancelChangesNothing()
        {
            // Known starting values let the dialog's IP box be checked against "old".
            ApplicationSettings.Save(new ApplicationSettings { TGISIP = "old", TGISPort = 1, XMLLocation = IO.GetExecutingDirectory() });
            using (wfFindLocation main = new wfFindLocation(false, true, false, false, 0, 0, false, string.Empty))
            {
                main.Show();
                // ClickTools does not return until the modal Setup dialog closes, so the asserts
                // and edits run inside the timer tick while the dialog is open.
                OnDialog<wfConfigureApplication>(() => ClickTools(main, "btnSetup"), dialog =>
                {
                    Assert.Equal("old", dialog.Controls["txtTGISIP"].Text);
                    dialog.Controls["txtProgramFileLocation"].Text = "/opt/tgis/TGIS.exe";
                    dialog.Controls["txtTMMapFileLocation"].Text = "/maps/town.tma";
                    dialog.Controls["txtXMLFileLocation"].Text = "/tmp/out";
                    dialog.Controls["txtTGISIP"].Text = "127.0.0.1";
                    dialog.Controls["txtTGISPort"].Text = "not a port";
                    // The port text cannot be parsed, so Save's FormatException comes out of
                    // PerformClick. The dialog must stay open so the corrected port can be saved
                    // in the same session.
                    Assert.Throws<FormatException>(() => ((Button)dialog.Controls["btnSave"]).PerformClick());
                    Assert.True(dialog.Visible);
                    dialog.Controls["txtTGISPort"].Text = TM4Class.Port.ToString();
                    ((Button)dialog.Controls["btnSave"]).PerformClick();
                });
                // Load reads the file after the dialog has closed, so these values show what
                // btnSave wrote, not what the boxes held.
                ApplicationSettings saved = ApplicationSettings.Load();
                Assert.Equal("/opt/tgis/TGIS.exe", saved.TMProgramLocation);
                Assert.Equal("/maps/town.tma", saved.TM5MapFileLocation);
                Assert.Equal("/tmp/out", saved.XMLLocation);
                Assert.Equal("127.0.0.1", saved.TGISIP);
                Assert.Equal(TM4Class.Port, saved.TGISPort);

                OnDialog<wfConfigureApplication>(() => ClickTools(main, "btnSetup"), dialog =>
                {
                    // A Save that fails on the port writes nothing, so Cancel still gives back the input.
                    dialog.Controls["txtTGISIP"].Text = "10.1.1.1";
                    // An empty port fails to parse in the same way as text does.
                    dialog.Controls["txtTGISPort"].Text = string.Empty;
                    Assert.Throws<FormatException>(() => ((Button)dialog.Controls["btnSave"]).PerformClick());
                    ((Button)dialog.Controls["btnCancel"]).PerformClick();
                });
                Assert.Equal("127.0.0.1", ApplicationSettings.Load().TGISIP);
                main.Close();
            }
        }

        internal static void ClickTools(wfFindLocation main, string toolsItem)
        {
            // Tools is a split button on the main menu strip, and both it and the item are found
            // by control name. Renaming mnuMainMenu, mnuTools or the item breaks every caller.
            ToolStripSplitButton tools = (ToolStripSplitButton)((ToolStrip)main.Controls["mnuMainMenu"]).Items["mnuTools"];
            tools.DropDownItems[toolsItem].PerformClick();
        }

        /// <summary>Starts the program as its command line does, with these arguments.</summary>
        internal static void RunMain(params string[] arguments)
        {
            try
            {
                // Main is static and not public, so it is found by reflection. Invoke wraps any
                // exception Main throws in a TargetInvocationException.
                typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { arguments });
            }
            finally
            {
                // The program's mutex is let go, as the end of its process would.
                using (System.Threading.Mutex mutex = System.Threading.Mutex.OpenExisting("FindLocation"))
                {
                    // ReleaseMutex throws unless the calling thread owns the mutex. This relies on
                    // Main having taken it on this same thread, which Invoke's synchronous call
                    // allows.
                    mutex.ReleaseMutex();
                }
                // Objects left by this run are collected and finalized before the next step
                // starts.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>Runs open and runs act on each dialog of type T that opens while it runs.</summary>
        internal static void OnDialog<T>(Action open, Action<T> act) where T : Form
        {
            // An exception from act is caught inside the tick and kept here. It is rethrown after
            // open returns, so it fails the test from this method rather than escaping through the
            // dialog's message loop.
            Exception failure = null;
            // Forms already open are recorded, so only forms that appear later count as new.
            // Adding each handled form to this list makes sure it is handled only once.
            List<Form> seen = Application.OpenForms.Cast<Form>().ToList();
            // A Windows Forms timer ticks on the UI thread, so it keeps firing through the modal
            // dialog's message loop while open() is blocked. It polls for a new dialog every 100
            // ms.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // When T is Form, any newly opened form matches.
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(form => !seen.Contains(form));
                if (dialog == null)
                {
                    return;
                }
                seen.Add(dialog);
                try
                {
                    act(dialog);
                }
                catch (Exception ex)
                {
                    failure = ex;
                    // Closing the dialog after a failure lets the blocked open() call return, so
                    // the exception can be rethrown.
                    dialog.Close();
                }
            };
            timer.Start();
            open();
            // The timer runs until open() returns, so it also handles any later new dialogs of
            // type T, such as a second message box.
            timer.Dispose();
            if (failure != null)
            {
                throw failure;
            }
        }
    }
}
