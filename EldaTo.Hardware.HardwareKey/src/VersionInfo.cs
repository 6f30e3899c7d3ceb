/*
 * Holds a four-part version that is parsed from and printed as "Major.Minor.Build.Revision".
 * Versions are ordered field by field, from Major down to Revision.
 */
using System;

namespace EldaTo.Hardware.HardwareKey
{
    public class VersionInfo: IComparable
    {
        public VersionInfo(string Version)
        {
            try
            {
                string[] v = Version.Split('.');
                Major = Int32.Parse(v[0]);
                Minor = Int32.Parse(v[1]);
                Build = Int32.Parse(v[2]);
                Revision = Int32.Parse(v[3]);
            }
            catch
            {
                Major = 0;
                Minor = 0;
                Build = 0;
                Revision = 0;
            }
        }

        public VersionInfo(Int32 Major, Int32 Minor, Int32 Build, Int32 Revision)
        {
            this.Major = Major;
            this.Minor = Minor;
            this.Build = Build;
            this.Revision = Revision;
        }

        public Int32 Major { get; set; }
        public Int32 Minor { get; set; }
        public Int32 Build { get; set; }
        public Int32 Revision { get; set; }

        public override string ToString()
        {
            return String.Format("{0}.{1}.{2}.{3}", Major, Minor, Build, Revision);
        }

        public int CompareTo(object obj)
        {
            if (obj is VersionInfo)
            {
                VersionInfo other = (VersionInfo)obj;
                if (Major != other.Major)
                    return Major.CompareTo(other.Major);
                if (Minor != other.Minor)
                    return Minor.CompareTo(other.Minor);
                if (Build != other.Build)
                    return Build.CompareTo(other.Build);
                return Revision.CompareTo(other.Revision);
            }
            throw new ArgumentException("object is not a VersionInfo");
        }
    }
}
