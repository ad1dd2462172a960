// Stand-in for the sync update server (not to be had): "SyncServer.exe <folder> <url prefix>" serves, on
// loopback, the list of the files in <folder> (a line each: name, size and checksum, tab separated) at
// the prefix's URLs, and a file's bytes for "?file=<name>", until it is stopped.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using DORRELIO.Enterprise.Sync.ApplicationUpdate;

namespace SyncServer
{
    public class SyncServer
    {
        private readonly string _folder;
        private readonly HttpListener _listener = new HttpListener();

        public SyncServer(string folder, string urlPrefix)
        {
            _folder = folder;
            _listener.Prefixes.Add(urlPrefix);
        }

        static void Main(string[] args)
        {
            new SyncServer(args[0], args[1]).Start();
            Console.WriteLine("Serving " + args[0] + " at " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(delegate ()
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        Answer(_listener.GetContext());
                    }
                    catch (HttpListenerException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            string name = context.Request.QueryString["file"];
            byte[] body;
            if (name == null)
            {
                StringBuilder list = new StringBuilder();
                foreach (string file in Directory.GetFiles(_folder))
                {
                    byte[] bytes = File.ReadAllBytes(file);
                    list.Append(Path.GetFileName(file) + "\t" + bytes.Length + "\t" + Update.Checksum(bytes) + "\n");
                }
                body = Encoding.UTF8.GetBytes(list.ToString());
            }
            else if (File.Exists(Path.Combine(_folder, Path.GetFileName(name))))
            {
                body = File.ReadAllBytes(Path.Combine(_folder, Path.GetFileName(name)));
            }
            else
            {
                context.Response.StatusCode = 404;
                body = new byte[0];
            }
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
