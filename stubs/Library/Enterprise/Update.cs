// Stand-in for the maker's DORRELIO.Enterprise.Sync.ApplicationUpdate client (not to be had): asks a sync
// server (here the stand-in stubs/SyncServer) over HTTP for its files and copies the changed ones.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace DORRELIO.Enterprise.Sync.ApplicationUpdate
{
    public class Update
    {
        public Update()
        {
            TextToDisplay = new DisplayText();
        }

        public string ApplicationToRun { get; set; }
        public string SyncUpdateName { get; set; }
        public string OutputFolder { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string SyncURL { get; set; }
        public bool Stealth { get; set; }
        public bool UseOpacity { get; set; }
        public DisplayText TextToDisplay { get; private set; }

        /// <summary>Sets UpdateSize to the total size of the server's files that OutputFolder lacks or holds otherwise.</summary>
        public UpdateQueryResults QueryForUpdates()
        {
            UpdateQueryResults results = new UpdateQueryResults();
            foreach (string[] file in ChangedFiles())
            {
                results.UpdateSize += long.Parse(file[1]);
            }
            return results;
        }

        /// <summary>Downloads the changed files into OutputFolder.</summary>
        public void PerformUpdate()
        {
            foreach (string[] file in ChangedFiles())
            {
                string target = Path.Combine(OutputFolder, file[0]);
                byte[] bytes;
                using (WebClient client = Client())
                {
                    bytes = client.DownloadData(SyncURL + "?file=" + Uri.EscapeDataString(file[0]));
                }
                // A new file replaces the old one, so a running program keeps its loaded copy.
                File.WriteAllBytes(target + ".update", bytes);
                File.Delete(target);
                File.Move(target + ".update", target);
            }
        }

        /// <summary>The server's list lines "name\tsize\tchecksum" whose file differs in OutputFolder.</summary>
        private List<string[]> ChangedFiles()
        {
            List<string[]> changed = new List<string[]>();
            string list;
            using (WebClient client = Client())
            {
                list = client.DownloadString(SyncURL);
            }
            foreach (string line in list.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] file = line.Split('\t');
                string local = Path.Combine(OutputFolder, file[0]);
                if (!File.Exists(local) || Checksum(File.ReadAllBytes(local)) != file[2])
                {
                    changed.Add(file);
                }
            }
            return changed;
        }

        private WebClient Client()
        {
            WebClient client = new WebClient();
            client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + Password));
            return client;
        }

        /// <summary>The checksum the server lists: SHA-256 as Base64.</summary>
        public static string Checksum(byte[] bytes)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(bytes));
            }
        }

        public class UpdateQueryResults
        {
            public long UpdateSize { get; set; }
        }

        /// <summary>Texts a sync client shows while it works; this stand-in shows none.</summary>
        public class DisplayText
        {
            public string Download { get; set; }
            public string Connect { get; set; }
            public string Commit { get; set; }
            public string Configure { get; set; }
            public string Failure { get; set; }
            public string Launch { get; set; }
            public string Rollback { get; set; }
        }
    }
}
