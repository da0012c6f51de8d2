using System;
using System.Collections;

namespace de.dordato.util
{
    /// <summary> Manages a list of StopWatches, identified by a key.
    /// When creating a StopWatch with Stopwatch theStopWatches["LateBinding"], the key can be used, to access the StopWatch later.
    /// </summary>
    [Serializable]
    public class StopWatches
    {
        /// <summary>  returns an instance of class StopWatches
        /// </summary>
        public static StopWatches Instance
        {
            [System.Diagnostics.DebuggerStepThrough]
            get {return _StopWatches;}
        }

        /// <summary>  Reset StopWatch this[id]   
        /// </summary>
        public void Reset(string id) 
        {
            StopWatch theStopWatch=this[id];
            theStopWatch.Reset();
        }

        /// <summary>  For all statictical values with key "id.*": Clear()
        /// </summary>
        public void Clear(string id)
        {
            string[] stContributingKeys    =StatisticalValues.Instance.Keys;
            foreach (string stKey in stContributingKeys)
            {
                // Matches keys of "id.*", and the total entry stored under the bare id is cleared too.
                if (stKey==id || stKey.StartsWith(id+".")) {StatisticalValues.Instance[stKey].Clear();}
            }
        }

        /// <summary>  after GetElapsedMillisecondsAndRestart() of StopWatch this[id], this time span is added to the statistical values on 
        /// StatisticalValue[(string)(id+"."+LapName)]   
        /// </summary>
        public void LogLapTimeSpan(string id, string lapName) 
        {
            StopWatch theStopWatch=this[id];
            // The lap value is the time since the last restart, and the watch restarts here, so
            // consecutive calls log back-to-back intervals.
            StatisticalValues.Instance[(string)(id+"."+lapName)].AddValue(theStopWatch.GetElapsedMillisecondsAndRestart());
        }

        /// <summary>  after ElapsedMilliseconds of StopWatch this[id], this time is added to the statistical values on 
        /// StatisticalValue[(string)(id+"."+LapName)]   
        /// </summary>
        public void LogLapTime(string id, string lapName) 
        {
            StopWatch theStopWatch=this[id];
            // Unlike LogLapTimeSpan, the watch is not restarted, so repeated calls log growing
            // cumulative times.
            StatisticalValues.Instance[(string)(id+"."+lapName)].AddValue(theStopWatch.ElapsedMilliseconds);
        }

        /// <summary>  after MillisecondsSinceCreation of StopWatch this[id], this time is added to the statistical values on 
        /// StatisticalValue[id] and then Reset();  
        /// </summary>
        public void LogTotalTime(string id) 
        {
            StopWatch   theStopWatch    =this[id];
            // Logs time since creation, not ElapsedMilliseconds; the total goes under the bare id,
            // next to the "id.lap" entries.
            StatisticalValues.Instance[id].AddValue(theStopWatch.MillisecondsSinceCreation);
            theStopWatch.Reset();
        }

        /// <summary>  returns the StopWatch identified by id, creating it if needed  
        /// </summary>
        public StopWatch this[string id] 
        {
            get 
            {
                // Hashtable returns null for a missing key instead of throwing, so any unknown id
                // silently creates a new watch.
                StopWatch theStopWatch=(StopWatch)htStopWatches[id];
                if (theStopWatch==null) {theStopWatch=new StopWatch(); htStopWatches[id]=theStopWatch;}
                return theStopWatch;
            }
        }

        /// <summary>  returns the keys for the Stopwatches  
        /// </summary>
        public string[] Keys    
        {
            get 
            {
                // Copies the keys, so callers may iterate the array while new watches are being
                // added.
                string[]    returnValue =new string[htStopWatches.Count];
                htStopWatches.Keys.CopyTo(returnValue,0);
                return returnValue;
            }
        }



        Hashtable           htStopWatches   = new Hashtable();
        /// <summary>
        /// Created once with the class; every caller shares this single table of watches.
        /// </summary>
        static StopWatches  _StopWatches    = new StopWatches();
    }
}
