using System.Collections.Generic;

namespace de.dordato.util
{
    /// <summary>
    /// The application-wide table of StatisticalValue objects, identified by a key. Reading an
    /// unknown key creates its entry.
    /// </summary>
    public class StatisticalValues
    {
        private static StatisticalValues _StatisticalValues = new StatisticalValues();

        private Dictionary<string, StatisticalValue> htValues = new Dictionary<string, StatisticalValue>();

        public static StatisticalValues Instance
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _StatisticalValues; }
        }

        public StatisticalValue this[string id]
        {
            get
            {
                lock (htValues)
                {
                    StatisticalValue value;
                    if (!htValues.TryGetValue(id, out value))
                    {
                        value = new StatisticalValue();
                        htValues[id] = value;
                    }
                    return value;
                }
            }
        }

        /// <summary>
        /// A copy of the keys, so callers may walk it while entries are being added.
        /// </summary>
        public string[] Keys
        {
            get
            {
                lock (htValues)
                {
                    string[] saKeys = new string[htValues.Count];
                    htValues.Keys.CopyTo(saKeys, 0);
                    return saKeys;
                }
            }
        }

        /// <summary>
        /// Clears the values of every entry. The entries stay, so objects that hold a
        /// StatisticalValue keep adding to the listed one.
        /// </summary>
        public void Clear()
        {
            lock (htValues)
            {
                foreach (StatisticalValue value in htValues.Values)
                {
                    value.Clear();
                }
            }
        }
    }
}
