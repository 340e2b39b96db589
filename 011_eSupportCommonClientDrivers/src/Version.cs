using System;
using System.Collections.Generic;
using System.Text;

namespace eSupport.Common.Client.Drivers
{
    /// <summary>
    /// Used to compare versions and includes some utility functions
    /// </summary>
    public class Version : IComparable<Version>
    {
        /// <summary>
        ///     Used to make sure the version is a valid one.
        /// </summary>
        private const string VenderVersionRegex = @"^\d+\.\d+(\.\d+)*$";

        /// <summary>
        ///     a list of integers that contain each part of the driver version
        ///     first number is major version number so 3 of version 3.1.2.3
        ///     second number is minor version number so 1 of version 3.1.2.3
        ///     third number is the revision number so 2 of version 3.1.2.3
        ///     forth number is the build number so 3 of version 3.1.2.3
        /// </summary>
        public List<int> VersionParts { get; private set; }

        /// <summary>
        ///     The Major version number
        /// </summary>
        public int Major
        {
            get
            {
                // Parse always stores at least four parts, so index 0 is present.
                return VersionParts[0];
            }
        }

        /// <summary>
        ///     The Minor version number
        /// </summary>
        public int Minor
        {
            get
            {
                return VersionParts[1];
            }
        }

        /// <summary>
        ///     The revision number
        /// </summary>
        public int Revision
        {
            get
            {
                return VersionParts[2];
            }
        }

        /// <summary>
        ///     get the version as a string in the same format as the vendor would
        /// </summary>
        /// <returns>the version as a string</returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < VersionParts.Count; i++)
            {
                if (i < VersionParts.Count - 1)
                {
                    builder.Append(string.Format("{0}.", VersionParts[i]));
                }
                else
                {
                    builder.Append(VersionParts[i]);
                }
            }

            return builder.ToString();
        }
        /// <summary>
        ///     Initializes the new instance of Version
        /// </summary>
        /// <param name="version">version of this driver in a 0.0.0.0 format or as "InvalidVersion"</param>
        public Version(string version)
        {
            Parse(version);
        }

        /// <summary>
        /// Compares two versions with the greater in the left postion returns 1
        /// compares two versions with the greater in the right position returns -1
        /// equal versions return 0
        /// </summary>
        /// <param name="other"></param>
        /// <returns>1 if this version is greater, 0 if the versions are equal, and -1 if this version is less</returns>
        public int CompareTo(Version other)
        {
            // A part the shorter version lacks counts as 0.
            for (int i = 0; i < Math.Max(VersionParts.Count, other.VersionParts.Count); i++)
            {
                int part = i < VersionParts.Count ? VersionParts[i] : 0;
                int otherPart = i < other.VersionParts.Count ? other.VersionParts[i] : 0;
                if (part > otherPart)
                {
                    return 1;
                }
                else if (part < otherPart)
                {
                    return -1;
                }
            }

            return 0;
        }

        /// <summary>
        ///     Turns the string version into an integer list to make it easily comparable.
        /// </summary>
        /// <param name="version">the driver version to parse</param>
        private void Parse(string version)
        {
            VersionParts = new List<int>();

            if (version.Contains("."))
            {
                // Split keeps empty pieces, so "3..1" yields an empty middle piece that becomes 0.
                // More than four pieces are all kept.
                string[] pieces = version.Split('.');

                foreach (string v in pieces)
                {
                    // try to convert to an integer if the conversion fails add a 0.
                    VersionParts.Add(TryParseInt(v));
                }

                // the vendors version can be 2 or 3 numbers making it 1 or 2 less than the
                // maximum of 4 numbers. This pads the missing numbers with 0's
                for (int i = VersionParts.Count; i < 4; i++)
                {
                    // Padding to four parts means Major, Minor and Revision always have an index
                    // to read after construction.
                    VersionParts.Add(0);
                }
            }
            else
            {
                // if it doesn't contain a "." then add a list of only 0's
                VersionParts.AddRange(new int[4] { 0, 0, 0, 0 });
            }
        }

        /// <summary>
        ///     Tries to parse an integer and does not throw an exception on failure
        /// </summary>
        /// <param name="toParse">the string that should be converted to an integer</param>
        /// <returns>the integer version of the number, or 0 if the string could not be converted to an integer</returns>
        private int TryParseInt(string toParse)
        {
            int result;
            // A piece that overflows int, such as "99999999999", or that holds letters gives 0. A
            // leading sign or surrounding spaces still parse, so "-1" stays -1.
            if (!int.TryParse(toParse, out result))
            {
                return 0;
            }
            return result;
        }
    }
}
