/*
 * Keeps the program's settings as XML in one file beside the program's assemblies. Load and Save
 * each build an XmlSerializer for this type and open that file through a FileStream, which the
 * finally block closes. Any exception in between, such as a missing file or malformed XML, is
 * rethrown as a SettingsAccessException that carries the original as its inner exception.
 */
namespace DORRELIO.FindLocation
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using DORRELIO.Enterprise.Core.CommonTools;

    /// <summary>
    /// The program's settings, saved with XmlSerializer to one file in the program's folder. Only
    /// the public read/write properties are written.
    /// </summary>
    public class ApplicationSettings
    {
        #region Instance Variables
        /// <summary>
        /// The string fields start as empty strings, so a new object, or a loaded file that lacks
        /// an element, gives "" rather than null.
        /// </summary>
        private string _gpsInterface = string.Empty;
        private string _tm5MapFileLocation = string.Empty;
        private string _tmProgramLocation = string.Empty;
        private string _xmlLocation = string.Empty;
        private string _tgisIP = string.Empty;
        private bool _writeXML;
        private int _tgisPort;
        /// <summary>
        /// A const is not serialized, so the file name is never written into the XML.
        /// </summary>
        private const string FILENAME = "DORRELIO.FindLocation.Settings.xml";
        #endregion

        #region Static Methods

        /// <summary>
        /// Throws a SettingsAccessException when there is no settings file or it can't be read.
        /// </summary>
        public static ApplicationSettings Load()
        {
            FileStream fs = null;

            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(ApplicationSettings));
                // FileMode.Open throws when the file does not exist, and the catch below turns
                // that into a SettingsAccessException.
                fs = new FileStream(Path.Combine(IO.GetExecutingDirectory(), FILENAME), FileMode.Open, FileAccess.Read);
                return (ApplicationSettings)xs.Deserialize(fs);
            }
            catch (Exception ex)
            {
                throw new SettingsAccessException("Error reading Settings from file.", ex);
            }
            finally
            {
                // fs stays null when the failure comes before the stream opens, so this check
                // keeps the finally block from throwing and hiding the wrapped exception.
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        public static void Save(ApplicationSettings settings)
        {
            FileStream fs = null;

            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(ApplicationSettings));
                // FileMode.Create truncates an existing file first, so an exception during
                // Serialize can leave a partly written file that Load then cannot read.
                fs = new FileStream(Path.Combine(IO.GetExecutingDirectory(), FILENAME), FileMode.Create, FileAccess.Write);
                xs.Serialize(fs, settings);
            }
            catch (Exception ex)
            {
                throw new SettingsAccessException("Error writing Settings to file.", ex);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// The chosen GPS receiver's ID, as a Guid's text.
        /// </summary>
        public string GPSInterface
        {
            get { return _gpsInterface; }
            set { _gpsInterface = value; }
        }

        public string TM5MapFileLocation
        {
            get { return _tm5MapFileLocation; }
            set { _tm5MapFileLocation = value; }
        }

        public string TMProgramLocation
        {
            get { return _tmProgramLocation; }
            set { _tmProgramLocation = value; }
        }

        public string XMLLocation
        {
            get { return _xmlLocation; }
            set { _xmlLocation = value; }
        }

        public string TGISIP
        {
            get { return _tgisIP; }
            set { _tgisIP = value; }
        }

        public bool WriteXML
        {
            get { return _writeXML; }
            set { _writeXML = value; }
        }

        /// <summary>
        /// Without a TGISPort element in the file, this stays at 0.
        /// </summary>
        public int TGISPort
        {
            get { return _tgisPort; }
            set { _tgisPort = value; }
        }

        #endregion
    }
}
