/*
 * Tests the map features against small text map files written by each test: address verification
 * from an XML list, the Choose by Map prompt, and picking a point in the map viewer started
 * through RunMain with /centerOnXY. Each map file starts with an ORIGIN line, followed by rows
 * that the tests expect the program's map loader to read. The constructor writes town.tma and
 * saves settings that point at it, so every test starts from that map.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace DORRELIO.FindLocation.Tests
{
    /// <summary>Choose by Map, the hidden map pick and /verifyAddress against a map file.</summary>
    public class MapTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own temporary folder
        /// and map.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public MapTests()
        {
            Directory.CreateDirectory(_folder);
            string map = Path.Combine(_folder, "town.tma");
            File.WriteAllText(map, "ORIGIN 39.1653,-86.5264\n10,N,MAIN,ST,BLOOMINGTON,0,0\n20,N,MAIN,ST,BLOOMINGTON,0,100\n" +
                "30,N,MAIN,ST,BLOOMINGTON,0,200\n5,,KIRKWOOD,AVE,BLOOMINGTON,-150,50\n101,E,3RD,ST,ELLETTSVILLE,300,-100\n");
            SaveSettings(map);
        }

        /// <summary>Settings that use this map and write into the test's folder.</summary>
        private void SaveSettings(string map)
        {
            ApplicationSettings.Save(new ApplicationSettings { TM5MapFileLocation = map, TMProgramLocation = "/bin/true", XMLLocation = _folder });
        }

        /// <summary>
        /// The list gets one Address element per row of five fields, with empty Found, Approximated
        /// and AddressFound elements for the program to fill. The method returns the path where the
        /// results are expected: the list's name with _RESULTS appended, in the same folder.
        /// </summary>
        private string Verify(string root, params string[][] rows)
        {
            string list = Path.Combine(_folder, "list.xml");
            new XElement(root, rows.Select(row => new XElement("Address",
                new XElement("House", row[0]), new XElement("Direction", row[1]), new XElement("Street", row[2]),
                new XElement("Suffix", row[3]), new XElement("Community", row[4]),
                new XElement("Found"), new XElement("Approximated"), new XElement("AddressFound")))).Save(list);
            // The last two arguments switch on verification of this list. Show does the work, so
            // the results are in place once the using ends.
            using (wfFindLocation form = new wfFindLocation(false, false, false, false, 0, 0, true, list))
            {
                form.Show();
            }
            return Path.Combine(_folder, "list_RESULTS.xml");
        }

        [Fact]
        public void VerifyAddressWritesFoundApproximatedAndTheAddressFoundForEveryRow()
        {
            string results = Verify("AddressesToVerify",
                new[] { "20", "N", "Main", "ST", "Bloomington" },
                new[] { "24", "", "MAIN", "", "BLOOMINGTON" },
                new[] { "1", "", "Nowhere", "RD", "BLOOMINGTON" },
                new[] { "101", "E", "3rd", "ST", "XXX" },
                new[] { "", "", "Kirkwood", "", "Bloomington" });

            // Casting a missing element to string gives null, so a row with no AddressFound would
            // compare as null, not as an empty string.
            string[][] rows = XElement.Load(results).Elements("Address")
                .Select(row => new[] { (string)row.Element("Found"), (string)row.Element("Approximated"), (string)row.Element("AddressFound") }).ToArray();
            // Matching ignores case, so "Main" and "Bloomington" find the upper-case map row.
            Assert.Equal(new[] { "True", "False", "20 N MAIN ST, BLOOMINGTON" }, rows[0]);
            // House 24 is not on the map, where the MAIN rows are 10, 20 and 30. The expected
            // result is the 20 row, with its direction and suffix filled in and Approximated set
            // to True.
            Assert.Equal(new[] { "True", "True", "20 N MAIN ST, BLOOMINGTON" }, rows[1]);
            // An unknown street gives False for both flags and an empty AddressFound.
            Assert.Equal(new[] { "False", "False", "" }, rows[2]);
            // A community the map lacks does not stop the match. The map's ELLETTSVILLE is
            // reported and Approximated stays False.
            Assert.Equal(new[] { "True", "False", "101 E 3RD ST, ELLETTSVILLE" }, rows[3]);
            // With no house number, only street, suffix and community are reported, with no number
            // in front.
            Assert.Equal(new[] { "True", "False", "KIRKWOOD AVE, BLOOMINGTON" }, rows[4]);
        }

        [Fact]
        public void TheMapPickWritesThePointPickedOnTheChosenMapAndNothingWhenCancelled()
        {
            string file = Path.Combine(_folder, "DORRELIO.LocationFound.xml");
            string munich = Path.Combine(_folder, "munich.tma");
            File.WriteAllText(munich, "ORIGIN 48.1351,11.582\n1,,MARIENPLATZ,,MUENCHEN,0,0\n2,,MARIENPLATZ,,MUENCHEN,50,20\n");

            // A cancelled map prompt leaves no map, so Choose by Map picks nothing.
            SaveSettings("NotSet");
            using (wfFindLocation main = new wfFindLocation(false, true, false, false, 0, 0, false, string.Empty))
            {
                main.Show();
                // Closing the first new form, the map prompt, at once acts as cancelling it.
                ApplicationTests.OnDialog<Form>(() => ((ToolStrip)main.Controls["mnuMainMenu"]).Items["btnChooseByMap"].PerformClick(), dialog => dialog.Close());
                Assert.Null(main.LocationFound);
                main.Close();
            }
            // Restores the town map for the viewer runs below, because the NotSet save replaced
            // it.
            SaveSettings(Path.Combine(_folder, "town.tma"));

            // Centring is asked for with no starting location, so there is nothing to centre on.
            ApplicationTests.OnDialog<wfMapViewer>(() => ApplicationTests.RunMain("/centerOnXY"), viewer => Pick(viewer, MouseButtons.Right));
            // Picking with the right button is expected to end the pick without a point, so no
            // location file may exist.
            Assert.False(File.Exists(file));

            ApplicationTests.OnDialog<wfMapViewer>(() => ApplicationTests.RunMain("/centerOnXY"), viewer =>
            {
                // The nested OnDialog takes its snapshot while the viewer is open, so it handles
                // only the map chooser. The path goes into whichever control has focus, which is
                // expected to be the path box.
                ApplicationTests.OnDialog<Form>(() => ((ToolStrip)viewer.Controls["tlsMainMenu"]).Items["btnChooseMap"].PerformClick(), dialog =>
                {
                    dialog.ActiveControl.Text = munich;
                    ((Button)dialog.AcceptButton).PerformClick();
                });
                // The pick runs after the munich map has loaded, so the point comes from that map.
                Pick(viewer, MouseButtons.Left);
            });
            XElement saved = XElement.Load(file);
            // Assert.Equal with a precision of 4 rounds both values to four decimal places before
            // comparing them.
            Assert.Equal(48.1352, (double)saved.Element("Latitude"), 4);
            Assert.Equal(11.5823, (double)saved.Element("Longitude"), 4);
            // A map chosen in the viewer is expected to become the saved map setting.
            Assert.Equal(munich, ApplicationSettings.Load().TM5MapFileLocation);
        }

        /// <summary>Clicks Choose Point, then, once the pick waits, the button in the middle of the map.</summary>
        private static void Pick(wfMapViewer viewer, MouseButtons button)
        {
            Control map = viewer.Controls["vTM5"];
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // The cross cursor is the sign that the pick is waiting for a click. Until it
                // appears, the timer keeps polling.
                if (map.Cursor == Cursors.Cross)
                {
                    // Disposing the timer first makes sure the click is sent only once.
                    timer.Dispose();
                    // OnMouseDown is protected, so it is called by reflection, with the click at
                    // the centre of the control.
                    typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(map, new object[] { new MouseEventArgs(button, 1, map.Width / 2, map.Height / 2, 0) });
                }
            };
            // The timer starts before Choose Point is clicked, because that click is expected not
            // to return until the pick has been answered.
            timer.Start();
            ((ToolStrip)viewer.Controls["tlsMainMenu"]).Items["btnChoosePoint"].PerformClick();
        }

        [Fact]
        public void AFileThatIsNotAnAddressListGivesNoResults()
        {
            // The root element is Addresses, not AddressesToVerify, so no results file is expected
            // at all.
            Assert.False(File.Exists(Verify("Addresses", new[] { "20", "N", "Main", "ST", "Bloomington" })));
        }
    }
}
