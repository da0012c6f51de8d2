/*
 * Reads operating-system details from the WMI class Win32_OperatingSystem and exposes them through
 * static members. A dump method runs its own query and writes each non-null property as a
 * "Name;Value" line to a file. The other members share lazily filled static fields: the first
 * getter or GetPropertyValue call that finds the initialization flag unset runs
 * RetrieveOsVersionInfo. That method caches the first returned management object and copies
 * selected properties into the fields. The IsGreaterThan properties compare the cached Version
 * with fixed Windows versions by major and minor number only.
 */
using System;
using System.Management;
using System.Collections.Generic;

namespace de.dordato.util
{
    public static class OsInfo
    {
        /// <summary>
        /// Prints all properties of WMI Class Win32_OperatingSystem to a file
        /// </summary>
        /// <param name="filename"> The complete path for writing the file, i.e. C:\temp\bla.txt </param>
        public static void PrintAllPropertiesOfWin32_OperatingSystem(string filename)
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
            // This query is independent of the cached object, so the dump neither reads nor
            // changes the shared state below.
            ManagementObjectCollection searcherOsDetails = searcher.Get();
            List<string> lines = new List<string>();
            // Every returned instance is walked, so if the query yields several objects their
            // lines are simply appended one after another.
            foreach (ManagementObject os in searcherOsDetails)
            {
                foreach (PropertyData item in os.Properties)
                {
                    // Properties whose value is null are dropped rather than written as an empty
                    // entry, so the file can have fewer lines than the class has properties.
                    if (item != null && item.Name != null && item.Value != null)
                    {
                        lines.Add(item.Name + ";" + item.Value?.ToString());
                    }
                }
            }
            // Each entry becomes one line of the form name, semicolon, value, for example
            // "Caption;" followed by the caption text.
            IO.WriteTextFile(filename, lines);
        }

        // WMI CLASS WIN32_OPERATINGSYSTEM
        private static bool _initialized = false;
        /// <summary>
        /// Holds the first Win32_OperatingSystem instance after a successful query;
        /// GetPropertyValue reads arbitrary properties from it later without querying again.
        /// </summary>
        private static ManagementObject _osDetails = null;

        // versions
        private static readonly System.Version VersionWin10 = new System.Version(10, 0, 10240);
        private static readonly System.Version VersionWin81 = new System.Version(6, 3, 9600);
        private static readonly System.Version VersionWin80 = new System.Version(6, 2, 9200);
        private static readonly System.Version VersionWin7 = new System.Version(6, 1, 7600);
        private static readonly System.Version VersionWinVista = new System.Version(6, 0, 6001);
        private static readonly System.Version VersionWinXp64 = new System.Version(5, 2, 3790);
        private static readonly System.Version VersionWinXp = new System.Version(5, 1, 2600);

        // characteristic informations
        private static string _caption = "";
        private static string _servicePack = "";
        private static ushort _servicePackMinor = 0;
        private static ushort _servicePackMajor = 0;
        private static string _serialNumber = "";
        private static string _osArchitecture = "";
        /// <summary>
        /// Parsed from the WMI "Version" string, so for "6.3.9600" it holds Major 6, Minor 3 and
        /// Build 9600.
        /// </summary>
        private static System.Version _version = null;
        private static uint _language = 0;



        public static string GetPropertyValue(string propertyName)
        {
            // Triggers the same lazy query as the property getters; if that query fails, its
            // exception propagates to the caller here.
            if (!_initialized)
            {
                RetrieveOsVersionInfo();
            }
            object value = null;
            if (_osDetails != null)
            {
                try
                {
                    // An unknown property name makes WMI throw a ManagementException, which is
                    // turned into a fixed message string instead of reaching the caller.
                    value = _osDetails.GetPropertyValue(propertyName);
                }
                catch (ManagementException)
                {
                    value = "Porperty not found";
                }
            }

            // A property that exists but holds null comes back as an empty string, the same result
            // as when no object is cached.
            return value != null ? value.ToString() : "";
        }



        /// <summary>
        /// Retrieves OS info through the management object 
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa394239(v=vs.85).aspx
        /// </summary>
        private static void RetrieveOsVersionInfo()
        {
            try
            {
                ManagementObjectSearcher searcherOsDetails = new ManagementObjectSearcher("select * from Win32_OperatingSystem");
                ManagementObjectCollection managementObjectCollection = searcherOsDetails.Get();
                using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = managementObjectCollection.GetEnumerator())
                {
                    // Only the first instance from the enumeration is kept.
                    if (enumerator.MoveNext())
                        _osDetails = (ManagementObject)enumerator.Current;
                }

                if (_osDetails != null)
                {
                    // Any property that comes back null makes ToString throw here. The catch below
                    // turns that exception into an ArgumentException, and _initialized stays
                    // false.
                    _caption = _osDetails["Caption"].ToString().Trim();
                    string version = _osDetails["Version"].ToString();
                    _version = new System.Version(version);    // major.minor.build

                    // problem: class Win32_OperatingSystem provides no property 'MajorVersion' to get the version
                    // resulting in a NullReferenceException when running on Win XP
                    // Solution: check if major version is smaller than 6 ==> WinXP, otherwise ==> get architecture
                    if (_version.Major < 6)
                    {
                        // Versions below 6 take this branch without reading OSArchitecture, so for
                        // "5.1.2600" the architecture becomes "n.a.".
                        _osArchitecture = "n.a.";
                    }
                    else
                    {
                        // The DataWidth property has been superseded by the OSArchitecture property, starting with Windows Vista
                        _osArchitecture = _osDetails["OSArchitecture"].ToString();
                    }

                    object cSDVersion = _osDetails["CSDVersion"];
                    // CSDVersion may be null when no service pack is installed, so it is checked
                    // instead of converted directly.
                    _servicePack = cSDVersion != null ? cSDVersion.ToString() : "";
                    // TryParse leaves the field at 0 when the text cannot be parsed, and the
                    // return value is ignored.
                    ushort.TryParse(_osDetails["ServicePackMajorVersion"].ToString(), out _servicePackMajor);
                    ushort.TryParse(_osDetails["ServicePackMinorVersion"].ToString(), out _servicePackMinor);
                    uint.TryParse(_osDetails["OSLanguage"].ToString(), out _language);
                    _serialNumber = _osDetails["SerialNumber"].ToString();
                }
                else
                {
                    // These fallback values are assigned just before the throw, but the flag is
                    // not set, so the next getter call queries WMI again instead of returning
                    // them.
                    _caption = "Query failed: ManagementObject is null";
                    _version = new System.Version("99.99.9999");
                    _osArchitecture = "Query failed: ManagementObject is null";
                    _servicePack = "Query failed: ManagementObject is null";
                    _serialNumber = "Query failed: ManagementObject is null";
                    throw new NullReferenceException("de.dordato.itil.OsInfo.RetrieveOsVersionInfo: query failed: managementObject is null");
                }
            }
            catch (Exception exception)
            {
                // Every failure in the block, including the NullReferenceException thrown above,
                // reaches callers as an ArgumentException with the original as its inner
                // exception.
                throw new ArgumentException("Parsing OsInfo: property not found", exception);
            }

            // Set only after every field was filled without an exception, which makes later
            // getters skip the query.
            _initialized = true;
        }

        /// <summary>
        /// Every getter below follows the same pattern: query WMI on first use, then return the
        /// cached field. A failed query therefore surfaces as an exception from whichever getter
        /// ran first.
        /// </summary>
        public static string Caption
        {
            get
            {
                if (!_initialized)
                {
                    RetrieveOsVersionInfo();
                }
                return _caption;
            }

            private set
            {
                _caption = value;
            }
        }

        public static string ServicePack
        {
            get
            {
                if (!_initialized)
                {
                    RetrieveOsVersionInfo();
                }
                return _servicePack;
            }

            private set
            {
                _servicePack = value;
            }
        }
        public static ushort ServicePackMinor
        {
            get
            {
                if (!_initialized)
                {
                    RetrieveOsVersionInfo();
                }
                return _servicePackMinor;
            }

            private set
            {
                _servicePackMinor = value;
            }
        }

        public static ushort ServicePackMajor
        {
            get
            {
                if (!_initialized)
                {
                    RetrieveOsVersionInfo();
                }
                return _servicePackMajor;
            }

            private set
            {
                _servicePackMajor = value;
            }
        }

        public static string SerialNumber
        {
            get
            {
                if (!_initialized)
                {
                    RetrieveOsVersionInfo();
                }
                return _serialNumber;
            }

            private set
            {
                _serialNumber = value;
            }
        }

        public static string OsArchitecture
        {
            get
            {
                if (!_initialized)
                {
                    RetrieveOsVersionInfo();
                }
                return _osArchitecture;
            }

            private set
            {
                _osArchitecture = value;
            }
        }

        /// <summary>
        /// Holds null only until the first successful query; after a failure the getter throws
        /// instead of returning null.
        /// </summary>
        public static System.Version Version
        {
            get
            {
                if (!_initialized)
                {
                    RetrieveOsVersionInfo();
                }
                return _version;
            }

            private set
            {
                _version = value;
            }
        }

        public static uint Language
        {
            get
            {
                if (!_initialized)
                {
                    RetrieveOsVersionInfo();
                }
                return _language;
            }

            private set
            {
                _language = value;
            }
        }

        /// <summary>
        /// True for any release after 5.1. For example, 5.2.3790 gives 5 == 5 and 2 &gt; 1, so the
        /// result is true.
        /// </summary>
        public static bool IsGreaterThanWinXp
        {
            get
            {
                if (!_initialized)
                {
                    RetrieveOsVersionInfo();
                }
                return _version.Major > VersionWinXp.Major ||
                       _version.Major == VersionWinXp.Major && _version.Minor > VersionWinXp.Minor;
            }
        }

        /// <summary>
        /// Compares against 6.0, so 6.0 itself returns false and 6.1 returns true.
        /// </summary>
        public static bool IsGreaterThanWinVista
        {
            get
            {
                if (!_initialized)
                {
                    RetrieveOsVersionInfo();
                }
                return _version.Major > VersionWinVista.Major ||
                       _version.Major == VersionWinVista.Major && _version.Minor > VersionWinVista.Minor;
            }
        }

        /// <summary>
        /// Build numbers are ignored, so every 6.1 build counts as equal to the reference and
        /// returns false.
        /// </summary>
        public static bool IsGreaterThanWin7
        {
            get
            {
                if (!_initialized)
                {
                    RetrieveOsVersionInfo();
                }
                return _version.Major > VersionWin7.Major ||
                       _version.Major == VersionWin7.Major && _version.Minor > VersionWin7.Minor;
            }
        }

        /// <summary>
        /// With version 6.3.9600, 6 == 6 and 3 &gt; 2, so the result is true.
        /// </summary>
        public static bool IsGreaterThanWin80
        {
            get
            {
                if (!_initialized)
                {
                    RetrieveOsVersionInfo();
                }
                return _version.Major > VersionWin80.Major ||
                       _version.Major == VersionWin80.Major && _version.Minor > VersionWin80.Minor;
            }
        }


        /// <summary>
        /// For 6.3.9600 the minor numbers are equal (3 &gt; 3 is false), so the result is false.
        /// For 10.0.x, 10 &gt; 6, so the result is true.
        /// </summary>
        public static bool IsGreaterThanWin81
        {
            get
            {
                if (!_initialized)
                {
                    RetrieveOsVersionInfo();
                }
                return _version.Major > VersionWin81.Major ||
                       _version.Major == VersionWin81.Major && _version.Minor > VersionWin81.Minor;
            }
        }
    }
}
