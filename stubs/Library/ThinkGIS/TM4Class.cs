// Stand-in for the maker's DORRELIO.ThinkGIS.TM4.Interop library (not to be had): asks the running TGIS
// program (here the TGIS stand-in, stubs/TGIS) over UDP on the loopback port TM4Class.Port.
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace DORRELIO.ThinkGIS.TM4.Interop
{
    public class TM4Class
    {
        /// <summary>The loopback UDP port on which the TGIS stand-in listens for its commands.</summary>
        public const int Port = 47411;

        public class dllFunctions
        {
            public enum CoordinateConversionTypes
            {
                TMZoneToLongLat,
            }

            /// <summary>0 when the last call succeeded.</summary>
            public int FunctionStatus { get; private set; }
            public double X { get; private set; }
            public double Y { get; private set; }
            public double XLongitude { get; private set; }
            public double YLatitude { get; private set; }

            /// <summary>Asks TGIS to have the user pick a point; waits for the answer "status,x,y".</summary>
            public void PickMapPoint(int mode, bool showPrompt, string prompt)
            {
                // Under X11 the control whose click called this keeps the pointer grabbed while
                // it waits, so no click could reach TGIS; Windows lets it go once the button is up.
                foreach (Form form in Application.OpenForms)
                {
                    ReleaseCapture(form);
                }
                string[] answer = Ask("PickMapPoint " + mode + "," + showPrompt + "," + prompt, 0);
                FunctionStatus = answer == null ? 1 : int.Parse(answer[0], CultureInfo.InvariantCulture);
                if (FunctionStatus == 0)
                {
                    X = double.Parse(answer[1], CultureInfo.InvariantCulture);
                    Y = double.Parse(answer[2], CultureInfo.InvariantCulture);
                }
            }

            /// <summary>Asks TGIS for the longitude and latitude of a map point ("lon,lat"); heights are not used.</summary>
            public void ConvertCoordinates(CoordinateConversionTypes type, double x, double y, double heightX, double heightY)
            {
                string[] answer = Ask(string.Format(CultureInfo.InvariantCulture, "ConvertCoordinates {0},{1}", x, y), 5000);
                FunctionStatus = answer == null ? 1 : 0;
                if (answer != null)
                {
                    XLongitude = double.Parse(answer[0], CultureInfo.InvariantCulture);
                    YLatitude = double.Parse(answer[1], CultureInfo.InvariantCulture);
                }
            }

            private static void ReleaseCapture(Control control)
            {
                control.Capture = false;
                foreach (Control child in control.Controls)
                {
                    ReleaseCapture(child);
                }
            }

            /// <summary>Sends one command and returns the answer's comma separated fields, or null when no TGIS answers.</summary>
            private static string[] Ask(string command, int timeout)
            {
                using (UdpClient client = new UdpClient())
                {
                    try
                    {
                        client.Connect(IPAddress.Loopback, Port);
                        client.Client.ReceiveTimeout = timeout;
                        byte[] bytes = Encoding.ASCII.GetBytes(command);
                        client.Send(bytes, bytes.Length);
                        IPEndPoint from = null;
                        return Encoding.ASCII.GetString(client.Receive(ref from)).Split(',');
                    }
                    catch (SocketException)
                    {
                        return null;
                    }
                }
            }
        }
    }
}
