using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using DORRELIO.Enterprise.Core.CommonTools;
using Xunit;

namespace DORRELIO.FindLocation.Tests
{
    /// <summary>Asking the sync server for updates (issue 6), against the server stand-in on loopback.</summary>
    public class UpdateTests
    {
        [Fact]
        public void CheckForUpdatesIsTrueOnlyWhenTheServerHasAFileThatDiffers()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(IO.GetExecutingDirectory(), "FindLocation.exe"), Path.Combine(folder, "FindLocation.exe"));
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            SyncServer.SyncServer server = new SyncServer.SyncServer(folder, "http://127.0.0.1:" + port + "/syncservice/");
            server.Start();
            try
            {
                // As /syncURL sets it.
                typeof(Program).GetField("SYNC_SERVER_URL", BindingFlags.NonPublic | BindingFlags.Static)
                    .SetValue(null, "http://127.0.0.1:" + port + "/syncservice/syncservice.asmx");
                Assert.False(Program.CheckForUpdates());

                File.WriteAllText(Path.Combine(folder, "notes.txt"), "release notes");
                Assert.True(Program.CheckForUpdates());
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
