using System;
using System.Diagnostics;

namespace de.dordato.util
{
    /// <summary>
    /// Measures milliseconds since its creation (or the last Reset) and, separately, since the
    /// last restart of the running lap.
    /// </summary>
    [Serializable]
    public class StopWatch
    {
        private long nCreationTimestamp;
        private long nLapStartTimestamp;

        public StopWatch()
        {
            Reset();
        }

        /// <summary>
        /// Starts over: both the creation time and the lap start become now.
        /// </summary>
        public void Reset()
        {
            nCreationTimestamp = Stopwatch.GetTimestamp();
            nLapStartTimestamp = nCreationTimestamp;
        }

        /// <summary>
        /// Milliseconds since the lap was last restarted (or since creation or Reset).
        /// </summary>
        public double ElapsedMilliseconds
        {
            get { return ToMilliseconds(Stopwatch.GetTimestamp() - nLapStartTimestamp); }
        }

        /// <summary>
        /// Milliseconds since creation or the last Reset; restarting a lap does not change it.
        /// </summary>
        public double MillisecondsSinceCreation
        {
            get { return ToMilliseconds(Stopwatch.GetTimestamp() - nCreationTimestamp); }
        }

        /// <summary>
        /// Returns the milliseconds of the running lap and starts the next one, so consecutive
        /// calls give back-to-back intervals.
        /// </summary>
        public double GetElapsedMillisecondsAndRestart()
        {
            long nNow = Stopwatch.GetTimestamp();
            double dElapsed = ToMilliseconds(nNow - nLapStartTimestamp);
            nLapStartTimestamp = nNow;
            return dElapsed;
        }

        private static double ToMilliseconds(long nTicks)
        {
            return nTicks * 1000.0 / Stopwatch.Frequency;
        }
    }
}
