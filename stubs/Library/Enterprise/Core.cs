// Stand-in for the maker's DORRELIO.Enterprise.Core library (not to be had): the members FindLocation calls.
using System;

namespace DORRELIO.Enterprise.Core.CommonTools
{
    /// <summary>File system helpers.</summary>
    public static class IO
    {
        /// <summary>The folder of the program's assemblies, without a trailing separator.</summary>
        public static string GetExecutingDirectory()
        {
            return GetExecutingDirectory(false);
        }

        /// <summary>The folder of the program's assemblies, with a trailing separator when asked.</summary>
        public static string GetExecutingDirectory(bool withTrailingSeparator)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar);
            return withTrailingSeparator ? folder + System.IO.Path.DirectorySeparatorChar : folder;
        }
    }
}

namespace DORRELIO.Enterprise.Core.Exceptions
{
    /// <summary>Base of the application's own exceptions.</summary>
    public class DORRELIOApplicationException : ApplicationException
    {
        public DORRELIOApplicationException(string message)
            : base(message) { }
        public DORRELIOApplicationException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
