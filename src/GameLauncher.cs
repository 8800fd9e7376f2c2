/*
 * Defines small value types for a launcher: two identical three-part version structs that parse
 * dotted strings, compare field by field and print back in dotted form, a struct wrapping
 * change-notes text with the same difference check, and an enum of launcher states. Each static
 * zero field is a default value; the types share no other state.
 */
using System;
using System.IO.Compression;
using System.Windows;


namespace GameLauncher
{
    /// <summary>Simple version class to make it easy to compare versions and see if an update is required.</summary>
    struct Version
    {
        public short major;
        public short minor;
        public short subMinor;

        internal static Version zero = new Version(0, 0, 0);

        internal Version(short _major, short _minor, short _subMinor)
        {
            major = _major;
            minor = _minor;
            subMinor = _subMinor;
        }
        /// <summary>
        /// Splits on dots and parses the first three parts as shorts, so "1.4.2" gives major 1,
        /// minor 4, subMinor 2; any parts after the third are ignored, and fewer than three parts
        /// or a non-numeric part throws.
        /// </summary>
        internal Version(string _version)
        {
            string[] versionStrings = _version.Split('.');
            major = short.Parse(versionStrings[0]);
            minor = short.Parse(versionStrings[1]);
            subMinor = short.Parse(versionStrings[2]);
        }
        /// <summary>
        /// Returns true once any one of the three fields differs, so 1.4.2 against 1.4.3 is
        /// different; it reports inequality only, not which version is newer.
        /// </summary>
        internal bool IsDifferentThan(Version _otherVersion)
        {
            if (major != _otherVersion.major)
                return true;
            else if (minor != _otherVersion.minor)
                return true;
            else if (subMinor != _otherVersion.subMinor)
                return true;
            else
                return false;
        }

        public override string ToString()
        {
            return $"{major}.{minor}.{subMinor}";
        }
    }

    struct OldVersion
    {
        public short major;
        public short minor;
        public short subMinor;

        internal static OldVersion zero = new OldVersion(0, 0, 0);

        internal OldVersion(short _major, short _minor, short _subMinor)
        {
            major = _major;
            minor = _minor;
            subMinor = _subMinor;
        }
        /// <summary>
        /// Parses exactly like the Version string constructor and throws on the same malformed
        /// input.
        /// </summary>
        internal OldVersion(string _version)
        {
            string[] versionStrings = _version.Split('.');
            major = short.Parse(versionStrings[0]);
            minor = short.Parse(versionStrings[1]);
            subMinor = short.Parse(versionStrings[2]);
        }
        internal bool IsDifferentThan(OldVersion _otherVersion)
        {
            if (major != _otherVersion.major)
                return true;
            else if (minor != _otherVersion.minor)
                return true;
            else if (subMinor != _otherVersion.subMinor)
                return true;
            else
                return false;
        }

        public override string ToString()
        {
            return $"{major}.{minor}.{subMinor}";
        }
    }
    struct Changes
    {
        public string changes;

        internal static Changes zero = new Changes("");

        internal Changes(string _changes)
        {
            changes = _changes;
        }
        /// <summary>
        /// String inequality here is ordinal, so notes differing only in letter case or whitespace
        /// count as different.
        /// </summary>
        internal bool IsDifferentThan(Changes _changesVersion)
        {
            if (changes != _changesVersion.changes)
                return true;
            else
                return false;
        }

        public override string ToString()
        {
            return $"{changes}";
        }
    }


    enum LauncherStatus
    {
        ready,
        failed,
        downloadingGame,
        downloadingUpdate,
        downloadingMinimap
    }
}
