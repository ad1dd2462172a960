/*
 * Tests the GPS side of the program: the GPS-point-only mode writes the first fix that comes with
 * a 3D status, the receiver configuration dialog changes the unit only on OK, and SetGPSInterface
 * looks a receiver up by its ID. The first test writes NMEA sentences to gps.nmea in the executing
 * directory, a file it expects the NMEA unit to read. It also saves settings that name that unit's
 * ID.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DORRELIO.Enterprise.Core.CommonTools;
using DORRELIO.Enterprise.Core.Configuration;
using DORRELIO.Enterprise.Core.Configuration.Presentation.WindowsForms;
using DORRELIO.GPS.Core.Receivers;
using Xunit;

namespace DORRELIO.FindLocation.Tests
{
    /// <summary>Choosing the receiver and /getGPSPointOnly.</summary>
    public class GpsTests
    {
        [Fact]
        public void GetGPSPointOnlyWaitsForA3DStatusAndWritesThatFix()
        {
            // The first GGA fix is followed by a GSA sentence with fix type 2 (2D), so it has to
            // be skipped. The second fix, 4530.000 N and 12215.000 W, comes with type 3 and gives
            // 45 + 30/60 = 45.5 and -(122 + 15/60) = -122.25, the values asserted below.
            File.WriteAllText(Path.Combine(IO.GetExecutingDirectory(), "gps.nmea"),
                "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n" +
                "$GPGSA,A,2,04,05,,09,12,,,24,,,,,2.5,1.3,2.1*39\r\n" +
                "$GPGGA,123520,4530.000,N,12215.000,W,1,08,0.9,545.4,M,46.9,M,,*47\r\n" +
                "$GPGSA,A,3,04,05,,09,12,,,24,,,,,2.5,1.3,2.1*39\r\n");
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // The folder is not created here, so the file read below is only there if the program
            // creates it.
            ApplicationSettings.Save(new ApplicationSettings { GPSInterface = new NmeaGpsUnit().ID.ToString(), XMLLocation = folder, WriteXML = true });

            using (wfFindLocation form = new wfFindLocation(true, false, false, false, 0, 0, false, string.Empty))
            {
                form.Show();
            }

            // The file is read after the form has been disposed, so the fix has to be written by
            // then.
            XElement saved = XElement.Load(Path.Combine(folder, "DORRELIO.LocationFound.xml"));
            Assert.Equal(45.5, (double)saved.Element("Latitude"));
            Assert.Equal(-122.25, (double)saved.Element("Longitude"));
        }

        [Fact]
        public void ConfigureObjectTakesTheDialogsValuesOnlyOnOK()
        {
            NmeaGpsUnit unit = new NmeaGpsUnit();
            // The starting configuration is restored in finally, so the change made through OK
            // does not outlast the test.
            object before = unit.GetCurrentConfiguration();
            try
            {
                ApplicationTests.OnDialog<ConfigurationDialog>(() => Program.ConfigureObject(unit), dialog =>
                {
                    // Single() fails the test unless the dialog holds exactly one TextBox among
                    // its direct controls.
                    dialog.Controls.OfType<TextBox>().Single().Text = "/dev/null";
                    ((Button)dialog.Controls["btnCancel"]).PerformClick();
                });
                // Cancel has to leave the port as it was, even though the box was edited.
                Assert.Equal(Port(before), Port(unit.GetCurrentConfiguration()));

                ApplicationTests.OnDialog<ConfigurationDialog>(() => Program.ConfigureObject(unit), dialog =>
                {
                    dialog.Controls.OfType<TextBox>().Single().Text = "/dev/null";
                    ((Button)dialog.Controls["btnOK"]).PerformClick();
                });
                Assert.Equal("/dev/null", Port(unit.GetCurrentConfiguration()));
            }
            finally
            {
                unit.SetCurrentConfiguration(before);
            }
        }

        private static string Port(object configuration)
        {
            // The configuration is expected to be a DataProviderParameterTypeCollection whose
            // first entry is the port that the dialog edits.
            return ((DataProviderParameterTypeCollection)configuration)[0].Value;
        }

        [Fact]
        public void SetGPSInterfaceFindsTheReceiverInTheProgramFolderByItsId()
        {
            Assert.IsType<NmeaGpsUnit>(Program.SetGPSInterface(new NmeaGpsUnit().ID));
            // A random Guid matches no receiver, so the test expects null rather than an
            // exception.
            Assert.Null(Program.SetGPSInterface(Guid.NewGuid()));
        }
    }
}
