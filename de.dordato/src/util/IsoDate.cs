using System;
using System.Globalization;

namespace de.dordato.util
{
    /// <summary>
    /// A point in time written in ISO form: ToString gives "yyyy-MM-dd HH:mm:ss.fff" and
    /// getIsoDate the date alone ("yyyy-MM-dd").
    /// </summary>
    [Serializable]
    public class IsoDate
    {
        /// <summary>
        /// Accepted by the string constructor: the ToString form (also without milliseconds or
        /// without time) and the compact form of dated file names such as 20240131T235959.
        /// </summary>
        private static readonly string[] saFormats = new string[] {
            "yyyy-MM-dd HH:mm:ss.fff",
            "yyyy-MM-dd HH:mm:ss",
            "yyyy-MM-dd",
            "yyyyMMddTHHmmss",
            "yyyyMMdd"
        };

        private DateTime dtDateTime;

        /// <summary>
        /// Now.
        /// </summary>
        public IsoDate()
        {
            dtDateTime = DateTime.Now;
        }

        /// <summary>
        /// Throws a FormatException when sIsoDate has none of the accepted forms.
        /// </summary>
        public IsoDate(string sIsoDate)
        {
            dtDateTime = DateTime.ParseExact(sIsoDate.Trim(), saFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        public DateTime DateTime
        {
            get { return dtDateTime; }
        }

        /// <summary>
        /// The date part only, e.g. "2024-01-31".
        /// </summary>
        public string getIsoDate()
        {
            return dtDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return dtDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }
}
