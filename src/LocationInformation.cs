/*
 * Holds one latitude/longitude pair and stores it as an XML file with a fixed name in a chosen
 * folder, or deletes that file. Save writes the object with XmlSerializer, which needs the public
 * parameterless constructor and the public read/write Latitude and Longitude properties. Each
 * overload without a folder argument passes the result of IO.GetExecutingDirectory(true) to the
 * overload that takes a folder.
 */
namespace DORRELIO.FindLocation
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using DORRELIO.Enterprise.Core.CommonTools;

    public class LocationInformation
    {
        #region Instance Variables
        private double _latitude;
        private double _longitude;
        /// <summary>
        /// Delete and Save both join this same name onto the folder, so they always address the
        /// same file.
        /// </summary>
        private const string FILENAME = "DORRELIO.LocationFound.xml";
        #endregion

        /// <summary>
        /// XmlSerializer in Save needs this parameterless constructor, which starts both
        /// coordinates at 0.
        /// </summary>
        public LocationInformation()
        {
            Clear();
        }

        public void Clear()
        {
            _latitude = 0;
            _longitude = 0;
        }

        #region Static Methods

        public static void Delete()
        {
            Delete(IO.GetExecutingDirectory(true));
        }

        public static void Delete(string pathToFile)
        {
            // The trailing backslash lets the file name be appended as a child, so "C:\Out"
            // becomes "C:\Out\DORRELIO.LocationFound.xml".
            if (!pathToFile.EndsWith(@"\"))
            {
                pathToFile += @"\";
            }

            FileInfo locationFile = new FileInfo(pathToFile + FILENAME);

            // When the file does not exist, Delete does nothing and raises no error.
            if (locationFile != null && locationFile.Exists)
            {
                locationFile.Delete();
            }
        }

        public static void Save(LocationInformation location)
        {
            Save(location, DORRELIO.Enterprise.Core.CommonTools.IO.GetExecutingDirectory(true));
        }

        /// <summary>
        /// A missing folder is created first. Any exception from building the path onward is
        /// rethrown as WritingLocationResultsException, with the cause kept as the inner exception.
        /// </summary>
        public static void Save(LocationInformation location, string pathToFile)
        {
            XmlSerializer xs;
            FileStream fs = null;

            try
            {
                string pathToLocateFile = string.Empty;

                if (!pathToFile.EndsWith(@"\"))
                {
                    pathToFile += @"\";
                }

                pathToLocateFile = pathToFile + FILENAME;

                // Create the folder if it doesn't exist.
                Directory.CreateDirectory(pathToFile);

                xs = new XmlSerializer(typeof(LocationInformation));
                // FileMode.Create replaces an existing file of the same name with the new content.
                fs = new FileStream(pathToLocateFile, FileMode.Create, FileAccess.Write);
                xs.Serialize(fs, location);
            }
            catch (Exception ex)
            {
                throw new WritingLocationResultsException("Error writing Settings to file.", ex);
            }
            finally
            {
                // fs is still null if the failure came before the stream opened. Otherwise the
                // stream is closed whether or not Serialize threw.
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }
        #endregion

        #region Properties

        public double Latitude
        {
            get { return _latitude; }
            set { _latitude = value; }
        }

        public double Longitude
        {
            get { return _longitude; }
            set { _longitude = value; }
        }

        #endregion
    }
}
