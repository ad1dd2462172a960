// Stand-in for the maker's DORRELIO.ThinkMap.TM5 map engine (a renderer, not rebuilt): a map file of
// address points in a plain text format of its own (README), its projection, and an address finder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace DORRELIO.ThinkMap.TM5
{
    /// <summary>A point in map metres east (X) and north (Y) of the map's origin; empty until set.</summary>
    public class MPoint
    {
        private bool _set;

        public MPoint()
        {
        }

        public MPoint(double x, double y)
        {
            X = x;
            Y = y;
            _set = true;
        }

        public double X { get; private set; }
        public double Y { get; private set; }

        public bool IsEmpty()
        {
            return !_set;
        }
    }

    /// <summary>A point in degrees.</summary>
    public class LLPoint
    {
        public double lat;
        public double lon;

        public LLPoint()
        {
        }

        public LLPoint(double lat, double lon)
        {
            this.lat = lat;
            this.lon = lon;
        }
    }

    /// <summary>A local equirectangular projection around the map's origin.</summary>
    public class TMProjection
    {
        private const double MetresPerDegreeLat = 6371000 * Math.PI / 180;
        private readonly LLPoint _origin;

        internal TMProjection(LLPoint origin)
        {
            _origin = origin;
        }

        private double MetresPerDegreeLon
        {
            get { return MetresPerDegreeLat * Math.Cos(_origin.lat * Math.PI / 180); }
        }

        public LLPoint MapToLatLon(MPoint point)
        {
            return new LLPoint(_origin.lat + point.Y / MetresPerDegreeLat, _origin.lon + point.X / MetresPerDegreeLon);
        }

        public MPoint LatLonToMap(LLPoint point)
        {
            return new MPoint((point.lon - _origin.lon) * MetresPerDegreeLon, (point.lat - _origin.lat) * MetresPerDegreeLat);
        }
    }

    /// <summary>One address point of the map.</summary>
    internal class AddressPoint
    {
        public string House, Direction, Street, Suffix, Community;
        public MPoint Location;

        /// <summary>The address as text, e.g. "12 N MAIN ST, SPRINGFIELD".</summary>
        public string Text(bool withHouse)
        {
            List<string> parts = new List<string> { withHouse ? House : string.Empty, Direction, Street, Suffix };
            return string.Join(" ", parts.FindAll(part => part != string.Empty).ToArray()) + ", " + Community;
        }
    }

    /// <summary>
    /// A map file: a line "ORIGIN lat,lon", then a line a point "house,direction,street,suffix,community,x,y".
    /// Blank lines and lines starting with # are skipped.
    /// </summary>
    public class TMMap
    {
        internal readonly List<AddressPoint> Points = new List<AddressPoint>();

        /// <summary>Raised after a map is loaded.</summary>
        internal event EventHandler Loaded;

        public TMProjection Projection { get; private set; }

        /// <summary>Throws on a missing or malformed file.</summary>
        public void Load(string path)
        {
            TMProjection projection = null;
            List<AddressPoint> points = new List<AddressPoint>();
            foreach (string text in File.ReadAllLines(path))
            {
                string line = text.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("ORIGIN ", StringComparison.OrdinalIgnoreCase))
                {
                    string[] origin = line.Substring(7).Split(',');
                    projection = new TMProjection(new LLPoint(Number(origin[0]), Number(origin[1])));
                    continue;
                }
                string[] fields = line.Split(',');
                if (fields.Length != 7)
                {
                    throw new FormatException("Map line has not 7 fields: " + line);
                }
                points.Add(new AddressPoint
                {
                    House = fields[0].Trim(),
                    Direction = fields[1].Trim(),
                    Street = fields[2].Trim(),
                    Suffix = fields[3].Trim(),
                    Community = fields[4].Trim(),
                    Location = new MPoint(Number(fields[5]), Number(fields[6])),
                });
            }
            if (projection == null)
            {
                throw new FormatException("Map file has no ORIGIN line: " + path);
            }
            Projection = projection;
            Points.Clear();
            Points.AddRange(points);
            if (Loaded != null)
            {
                Loaded(this, EventArgs.Empty);
            }
        }

        private static double Number(string text)
        {
            return double.Parse(text.Trim(), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Finds addresses among the map's points.</summary>
    public class AddressFinder
    {
        private const int LocationApproximated = 0x4;
        private const int DirectionAssumed = 0x8;
        private const int StreetSuffixAssumed = 0x40;
        private readonly TMMap _map;

        /// <summary>The viewer and the flag are not used by this stand-in.</summary>
        public AddressFinder(TMMap map, TM5Viewer viewer, bool showOnViewer)
        {
            _map = map;
        }

        /// <summary>The address text of the last match, empty when nothing matched.</summary>
        public string LastFind { get; private set; }

        /// <summary>The last find's bits: 0x4 approximated, 0x8 direction assumed, 0x40 suffix assumed.</summary>
        public int LastFindFlags { get; private set; }

        public MPoint Find(string street)
        {
            return Find(street, string.Empty);
        }

        public MPoint Find(string street, string community)
        {
            return Find(null, string.Empty, string.Empty, street, community);
        }

        /// <summary>
        /// The exact house, else the nearest house number on the street (approximated). An empty
        /// direction or suffix takes the map's; an empty community matches any.
        /// </summary>
        public MPoint Find(string house, string suffix, string direction, string street, string community)
        {
            LastFind = string.Empty;
            LastFindFlags = 0;
            AddressPoint best = null;
            foreach (AddressPoint point in _map.Points)
            {
                if (!Same(point.Street, street) || (!string.IsNullOrEmpty(community) && !Same(point.Community, community))
                    || (!string.IsNullOrEmpty(direction) && !Same(point.Direction, direction))
                    || (!string.IsNullOrEmpty(suffix) && !Same(point.Suffix, suffix)))
                {
                    continue;
                }
                if (best == null || (house != null && !Same(best.House, house)
                    && (Same(point.House, house) || Distance(point.House, house) < Distance(best.House, house))))
                {
                    best = point;
                }
            }
            if (best == null)
            {
                return new MPoint();
            }
            if (house != null)
            {
                if (!Same(best.House, house))
                {
                    LastFindFlags |= LocationApproximated;
                }
                if (string.IsNullOrEmpty(direction) && best.Direction != string.Empty)
                {
                    LastFindFlags |= DirectionAssumed;
                }
                if (string.IsNullOrEmpty(suffix) && best.Suffix != string.Empty)
                {
                    LastFindFlags |= StreetSuffixAssumed;
                }
            }
            LastFind = best.Text(house != null);
            return best.Location;
        }

        private static bool Same(string mapValue, string value)
        {
            return string.Equals(mapValue, (value ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static long Distance(string mapHouse, string house)
        {
            long mapNumber, number;
            long.TryParse(mapHouse, out mapNumber);
            long.TryParse(house, out number);
            return Math.Abs(mapNumber - number);
        }
    }
}
