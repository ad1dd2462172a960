/*
 * Checks the hidden /useTGIS pick by standing in for TGIS: Pick binds a UDP socket on the loopback
 * port that the saved settings point at, records each command the program sends, and answers pick
 * and convert requests. The test then checks the commands in their order and the XML file the
 * program writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using DORRELIO.ThinkGIS.TM4.Interop;
using Xunit;

namespace DORRELIO.FindLocation.Tests
{
    /// <summary>
    /// The hidden /useTGIS pick, with the test answering in TGIS's place on its loopback port, as a
    /// person's pick would have TGIS answer.
    /// </summary>
    public class TgisTests
    {
        [Fact]
        public void UseTGISCentresOnTheStartingPointAndWritesThePickedPointConverted()
        {
            // A fresh folder for each run keeps a location file from an earlier run from passing
            // the first check.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string map = Path.Combine(folder, "town.tma");
            File.WriteAllText(map, string.Empty);
            ApplicationSettings.Save(new ApplicationSettings
            {
                TMProgramLocation = "/bin/true", TM5MapFileLocation = map, XMLLocation = folder, TGISIP = "127.0.0.1", TGISPort = TM4Class.Port,
            });
            string file = Path.Combine(folder, "DORRELIO.LocationFound.xml");

            // A starting location that is not a number counts as none, so there is nothing to centre on.
            List<string> commands = Pick("1,0,0", "/useTGIS", "/centerOnXY", "/startingXY|east,north");
            Assert.StartsWith("PickMapPoint", commands[0]);
            // The first command being PickMapPoint shows that no FindXY was sent, since there was
            // no point to centre on.
            Assert.False(File.Exists(file));

            // On a machine whose locale uses a comma for decimals.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                commands = Pick("0,300,-100", "/useTGIS", "/centerOnXY", "/startingXY|-86.5264,39.1662");
            }
            finally
            {
                // Restored in finally, so a failed pick does not leave the German locale on this
                // thread for later tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // Under de-DE the starting point is still sent with dots, so the command does not
            // follow the thread's locale; commands[1] is the pick itself.
            Assert.Equal("FindXY -86.5264,39.1662,", commands[0]);
            // The second and third fields of the pick answer, 300 and -100, are passed on for
            // conversion.
            Assert.Equal("ConvertCoordinates 300,-100", commands[2]);
            XElement saved = XElement.Load(file);
            // The stub converts to "-86.523,39.164", so the first field is saved as Longitude and
            // the second as Latitude.
            Assert.Equal(39.164, (double)saved.Element("Latitude"));
            Assert.Equal(-86.523, (double)saved.Element("Longitude"));
        }

        /// <summary>Runs the hidden pick, answering the pick request with pickAnswer; returns the commands TGIS got.</summary>
        private static List<string> Pick(string pickAnswer, params string[] arguments)
        {
            List<string> commands = new List<string>();
            // Bound before RunMain starts, so no command sent during the run arrives before the
            // socket exists.
            using (UdpClient tgis = new UdpClient(new IPEndPoint(IPAddress.Loopback, TM4Class.Port)))
            {
                Thread answering = new Thread(delegate ()
                {
                    try
                    {
                        while (true)
                        {
                            IPEndPoint from = null;
                            string command = Encoding.ASCII.GetString(tgis.Receive(ref from));
                            commands.Add(command);
                            // Only PickMapPoint and ConvertCoordinates get a reply; other
                            // commands, such as FindXY, are recorded and left unanswered.
                            string answer = command.StartsWith("PickMapPoint") ? pickAnswer : command.StartsWith("ConvertCoordinates") ? "-86.523,39.164" : null;
                            if (answer != null)
                            {
                                // Sent back to the endpoint the command came from.
                                tgis.Send(Encoding.ASCII.GetBytes(answer), answer.Length, from);
                            }
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    catch (SocketException)
                    {
                    }
                });
                // Receive blocks, so the answers run on their own thread while RunMain holds this
                // one.
                answering.Start();
                ApplicationTests.RunMain(arguments);
            }
            // Leaving the using block disposes the client, which ends the blocked Receive with one
            // of the two caught exceptions, so the thread stops.
            return commands;
        }
    }
}
