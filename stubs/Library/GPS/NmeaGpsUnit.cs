// Stand-in for a GPS receiver (a device): reads NMEA 0183 sentences from a serial device or a file.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using DORRELIO.Enterprise.Core.CommonTools;
using DORRELIO.Enterprise.Core.Configuration;
using DORRELIO.GPS.Core.Events;
using DORRELIO.GPS.Core.Interfaces;
using DORRELIO.GPS.Core.Objects;

namespace DORRELIO.GPS.Core.Receivers
{
    /// <summary>
    /// Raises PositionReceived for each $GPGGA sentence and StatusChanged for each $GPGSA sentence
    /// read from its port. At the end of a plain file it waits for more lines until closed.
    /// </summary>
    public class NmeaGpsUnit : IGPSUnit
    {
        private const string PORT = "Port";
        // Shared by every instance, since FindLocation creates a new one at each scan.
        private static string _port = Path.Combine(IO.GetExecutingDirectory(), "gps.nmea");
        private StreamReader _reader;
        private volatile bool _open;

        public event PositionReceievedEventHandler PositionReceived;
        public event StatusChangedEventHandler StatusChanged;

        public Guid ID
        {
            get { return new Guid("3c1f9a52-7d4e-4b8a-9e61-0a5d2f7c8b13"); }
        }

        public object GetCurrentConfiguration()
        {
            DataProviderParameterTypeCollection parameters = new DataProviderParameterTypeCollection();
            parameters.Add(new DataProviderParameterType(PORT, _port));
            return parameters;
        }

        public void SetCurrentConfiguration(object configuration)
        {
            _port = ((DataProviderParameterTypeCollection)configuration)[PORT].Value;
        }

        /// <summary>Throws when the port can't be opened.</summary>
        public void Initialize()
        {
            File.OpenRead(_port).Close();
        }

        public void Open()
        {
            _reader = new StreamReader(new FileStream(_port, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            _open = true;
            Thread reader = new Thread(Read);
            reader.IsBackground = true;
            reader.Start();
        }

        public void Close()
        {
            _open = false;
        }

        private void Read()
        {
            using (StreamReader reader = _reader)
            {
                while (_open)
                {
                    string line = reader.ReadLine();
                    if (line == null)
                    {
                        Thread.Sleep(200);
                    }
                    else
                    {
                        Handle(line.Split('*')[0].Split(','));
                    }
                }
            }
        }

        private void Handle(string[] fields)
        {
            if (fields[0] == "$GPGGA" && fields.Length > 5 && fields[2] != string.Empty && fields[4] != string.Empty && PositionReceived != null)
            {
                double latitude = Degrees(fields[2], 2, fields[3] == "S");
                double longitude = Degrees(fields[4], 3, fields[5] == "W");
                PositionReceived(new PositionReceivedEventArguments(new LocationFix(latitude, longitude)));
            }
            else if (fields[0] == "$GPGSA" && fields.Length > 2 && StatusChanged != null)
            {
                StatusChanged(new StatusChangedEventArguments((GPSStatus)int.Parse(fields[2], CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>ddmm.mmmm (or dddmm.mmmm) to signed degrees.</summary>
        private static double Degrees(string value, int degreeDigits, bool negative)
        {
            double degrees = double.Parse(value.Substring(0, degreeDigits), CultureInfo.InvariantCulture)
                + double.Parse(value.Substring(degreeDigits), CultureInfo.InvariantCulture) / 60;
            return negative ? -degrees : degrees;
        }

        public override string ToString()
        {
            return "NMEA GPS receiver (" + _port + ")";
        }
    }
}
