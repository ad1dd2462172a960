/*
 * Holds one address to be checked against a map: the house, direction, street, suffix and
 * community parts, plus the outcome of the check as Found, Approximated and the matched address
 * text. The constructor calls Clear first, so a new object always starts with no outcome. The
 * properties only store and return their fields, with no checks.
 */
using System;
using System.Windows.Forms;

using System.Xml.Serialization;

namespace DORRELIO.FindLocation
{
    /// <summary>
    /// Instances carry plain string and bool state through public read-write properties, so a whole
    /// address and its result can be passed around as one value.
    /// </summary>
    [Serializable()]
    public class AddressVerification
    {
        // members
        private string _house;
        private string _direction;
        private string _street;
        private string _suffix;
        private string _community;
        /// <summary>
        /// _found and _approximated are separate flags, so a caller reads both to tell an exact
        /// match from an approximate one.
        /// </summary>
        private bool _found;
        private bool _approximated;
        private string _addressFound;

        // constructed
        public AddressVerification(string house, string direction, string street, string suffix, string community)
        {
            // common
            Clear();
            // Clear has already set Found and Approximated to false and AddressFound to empty, and
            // only the five address parts are overwritten here; any of them may be null if the
            // caller passes null.
            _house = house;
            _direction = direction;
            _street = street;
            _suffix = suffix;
            _community = community;
        }

        /// <summary>
        /// Resets the address parts and the outcome together, so after Clear nothing from an
        /// earlier check remains; every string becomes empty rather than null.
        /// </summary>
        public void Clear()
        {
            _house = String.Empty;
            _direction = String.Empty;
            _street = String.Empty;
            _suffix = String.Empty;
            _community = string.Empty;
            _found = false;
            _approximated = false;
            _addressFound = String.Empty;
        }

        // House
        public string House
        {
            get
            {
                return _house;
            }
            set
            {
                _house = value;
            }
        }

        // Direction
        public string Direction
        {
            get
            {
                return _direction;
            }
            set
            {
                _direction = value;
            }
        }

        // Street
        public string Street
        {
            get
            {
                return _street;
            }
            set
            {
                _street = value;
            }
        }

        // Suffix
        public string Suffix
        {
            get
            {
                return _suffix;
            }
            set
            {
                _suffix = value;
            }
        }

        // Community
        public string Community
        {
            get
            {
                return _community;
            }
            set
            {
                _community = value;
            }
        }

        // Found
        public bool Found
        {
            get
            {
                return _found;
            }
            set
            {
                _found = value;
            }
        }

        // Approximated
        public bool Approximated
        {
            get
            {
                return _approximated;
            }
            set
            {
                _approximated = value;
            }
        }

        // Address Found On Community Map
        public string AddressFound
        {
            // Text of the address as matched on the map; it stays empty until set by whatever
            // performs the check.
            get
            {
                return _addressFound;
            }
            set
            {
                _addressFound = value;
            }
        }
    }
}
