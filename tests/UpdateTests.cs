using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using DORRELIO.Enterprise.Core.CommonTools;
using Xunit;

namespace DORRELIO.FindLocation.Tests
{
    /// <summary>Asking the sync server for updates, against the server stand-in on loopback.</summary>
    public class UpdateTests
    {
        [Fact]
        public void CheckForUpdatesIsTrueOnlyWhenTheServerHasAFileThatDiffers()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // The served folder starts with an identical copy of the executable, so the server's
            // list matches the program's own file.
            File.Copy(Path.Combine(IO.GetExecutingDirectory(), "FindLocation.exe"), Path.Combine(folder, "FindLocation.exe"));
            int port = FreePort();
            // HttpListener prefixes must end in a slash, and the listener then answers any path
            // beneath the prefix.
            SyncServer.SyncServer server = new SyncServer.SyncServer(folder, "http://127.0.0.1:" + port + "/syncservice/");
            server.Start();
            try
            {
                // As /syncURL sets it.
                typeof(Program).GetField("SYNC_SERVER_URL", BindingFlags.NonPublic | BindingFlags.Static)
                    .SetValue(null, "http://127.0.0.1:" + port + "/syncservice/syncservice.asmx");
                // Only the matching FindLocation.exe is served, so no update is expected.
                Assert.False(Program.CheckForUpdates());

                File.WriteAllText(Path.Combine(folder, "notes.txt"), "release notes");
                // notes.txt gives the server's list an entry that differs, which has to turn the
                // result to true.
                Assert.True(Program.CheckForUpdates());
            }
            finally
            {
                // Stopping the server in finally frees the port even when an assert fails.
                server.Stop();
            }
        }

        [Fact]
        public void AnUnreachableServerIsShownAsAnErrorByPerformUpdateAndTheUpdateMenu()
        {
            // FreePort has already released the port, so nothing answers at this URL and the
            // request has to fail.
            string syncUrl = "http://127.0.0.1:" + FreePort() + "/syncservice/syncservice.asmx";
            // The /syncURL|<url> argument sets the server address. Every box shown must carry the
            // same caption, because Captions joins the distinct ones.
            Assert.Equal("Exception Encountered!", Captions(() => ApplicationTests.RunMain("/performUpdate", "/syncURL|" + syncUrl)));

            using (wfFindLocation main = new wfFindLocation(false, true, false, false, 0, 0, false, string.Empty))
            {
                main.Show();
                // The update item in the Tools menu has to report a failure in the same way.
                Assert.Equal("Exception Encountered!", Captions(() => ApplicationTests.ClickTools(main, "btnUpdateApplication")));
                main.Close();
            }
        }

        /// <summary>Runs open, closing each message box it shows; returns their distinct captions.</summary>
        private static string Captions(Action open)
        {
            List<string> captions = new List<string>();
            ApplicationTests.OnDialog<Form>(open, box =>
            {
                // For a message box form, Text is its caption.
                captions.Add(box.Text);
                box.Close();
            });
            // For example, two boxes both titled "Exception Encountered!" give that text once,
            // while two different titles give "A, B".
            return string.Join(", ", captions.Distinct());
        }

        /// <summary>A loopback port on which nothing listens.</summary>
        private static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint
            // before the listener stops.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }
    }
}
