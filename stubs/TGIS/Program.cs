// Stand-in for the TGIS map program (a host program, not rebuilt): "TGIS.exe <map file>" shows the map in
// the TM5Viewer stand-in and takes text commands over UDP on the loopback port TM4Class.Port:
// "FindXY lon,lat," centres the map there; "PickMapPoint mode,showPrompt,prompt" lets the user pick a
// point and answers "status,x,y" (status 0 when picked); "ConvertCoordinates x,y" answers "lon,lat".
using System;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using DORRELIO.ThinkGIS.TM4.Interop;
using DORRELIO.ThinkMap.TM5;

namespace TGIS
{
    static class Program
    {
        private static UdpClient _listener;
        private static TM5Viewer _viewer;
        private static Label _prompt;

        [STAThread]
        static void Main(string[] args)
        {
            _listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, TM4Class.Port));
            Application.EnableVisualStyles();
            _viewer = new TM5Viewer { Dock = DockStyle.Fill, BackColor = Color.Black, Map = new TMMap() };
            _viewer.Map.Load(args[0]);
            _prompt = new Label { Dock = DockStyle.Top, Height = 20 };
            Form form = new Form { Text = "TGIS - " + args[0], ClientSize = new Size(825, 523) };
            form.Controls.AddRange(new Control[] { _viewer, _prompt });
            form.Shown += delegate { _viewer.ZoomMax(); };
            form.HandleCreated += delegate
            {
                new System.Threading.Thread(delegate ()
                {
                    while (true)
                    {
                        IPEndPoint from = null;
                        string command = Encoding.ASCII.GetString(_listener.Receive(ref from));
                        form.BeginInvoke((MethodInvoker)delegate { Handle(command, from); });
                    }
                }) { IsBackground = true }.Start();
            };
            Application.Run(form);
        }

        private static void Handle(string command, IPEndPoint from)
        {
            int space = command.IndexOf(' ');
            string[] arguments = command.Substring(space + 1).Split(new[] { ',' }, 3);
            switch (command.Substring(0, space))
            {
                case "FindXY":
                    _viewer.ZoomTo(_viewer.Map.Projection.LatLonToMap(new LLPoint(Number(arguments[1]), Number(arguments[0]))));
                    break;
                case "PickMapPoint":
                    _prompt.Text = arguments[1] == bool.TrueString ? arguments[2] : string.Empty;
                    PickMPoint pick = new PickMPoint(_viewer, Cursors.Cross);
                    _viewer.DoProcess(pick);
                    _prompt.Text = string.Empty;
                    Answer(pick.Success ? string.Format(CultureInfo.InvariantCulture, "0,{0},{1}", pick.MPt.X, pick.MPt.Y) : "1,0,0", from);
                    break;
                case "ConvertCoordinates":
                    LLPoint point = _viewer.Map.Projection.MapToLatLon(new MPoint(Number(arguments[0]), Number(arguments[1])));
                    Answer(string.Format(CultureInfo.InvariantCulture, "{0},{1}", point.lon, point.lat), from);
                    break;
            }
        }

        private static void Answer(string text, IPEndPoint to)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            _listener.Send(bytes, bytes.Length, to);
        }

        private static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
