// Stand-in for the maker's DORRELIO.GPS.Core library (not to be had): the receiver interface and its events.
using System;
using DORRELIO.Enterprise.Core.Configuration;
using DORRELIO.GPS.Core.Events;
using DORRELIO.GPS.Core.Objects;

namespace DORRELIO.GPS.Core
{
    /// <summary>The receiver's fix mode, as NMEA's GSA sentence gives it (1, 2 or 3).</summary>
    public enum GPSStatus
    {
        NO_FIX = 1,
        MODE_2D = 2,
        MODE_3D = 3,
    }
}

namespace DORRELIO.GPS.Core.Objects
{
    /// <summary>A position in degrees.</summary>
    public class LocationFix
    {
        public LocationFix(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>The altitude is not kept: nothing reads it.</summary>
        public LocationFix(double latitude, double longitude, double altitude)
            : this(latitude, longitude)
        {
        }

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
    }
}

namespace DORRELIO.GPS.Core.Events
{
    public delegate void PositionReceievedEventHandler(PositionReceivedEventArguments e);
    public delegate void StatusChangedEventHandler(StatusChangedEventArguments e);

    public class PositionReceivedEventArguments : EventArgs
    {
        public PositionReceivedEventArguments(LocationFix location)
        {
            Location = location;
        }

        public LocationFix Location { get; private set; }
    }

    public class StatusChangedEventArguments : EventArgs
    {
        public StatusChangedEventArguments(GPSStatus currentStatus)
        {
            CurrentStatus = currentStatus;
        }

        public GPSStatus CurrentStatus { get; private set; }
    }

    /// <summary>Named by FindLocation's unused raw data handler only.</summary>
    public class DataReceivedEventArguments : EventArgs
    {
    }
}

namespace DORRELIO.GPS.Core.Interfaces
{
    /// <summary>A GPS receiver, found by FindLocation in the DLLs of its folder.</summary>
    public interface IGPSUnit : IConfigurable
    {
        Guid ID { get; }
        void Initialize();
        void Open();
        void Close();
        event PositionReceievedEventHandler PositionReceived;
        event StatusChangedEventHandler StatusChanged;
    }
}
