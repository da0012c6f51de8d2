using System;

namespace de.dordato.util
{
    /// <summary>
    /// Running statistics of a series of values: count, sum, mean, minimum, maximum and standard
    /// deviation. All of them read 0 while no value was added.
    /// </summary>
    public class StatisticalValue
    {
        private int nCount = 0;
        private double dSum = 0;
        private double dMean = 0;
        // Sum of squared deviations from the mean (Welford), kept for the standard deviation.
        private double dSumSquaredDeviations = 0;
        private double dMin = 0;
        private double dMax = 0;
        private object lockObject = new object();

        public void AddValue(double dValue)
        {
            lock (lockObject)
            {
                nCount++;
                dSum += dValue;
                if (nCount == 1)
                {
                    dMin = dValue;
                    dMax = dValue;
                }
                else
                {
                    if (dValue < dMin) dMin = dValue;
                    if (dValue > dMax) dMax = dValue;
                }
                double dDelta = dValue - dMean;
                dMean += dDelta / nCount;
                dSumSquaredDeviations += dDelta * (dValue - dMean);
            }
        }

        public void Clear()
        {
            lock (lockObject)
            {
                nCount = 0;
                dSum = 0;
                dMean = 0;
                dSumSquaredDeviations = 0;
                dMin = 0;
                dMax = 0;
            }
        }

        public int Count
        {
            get { return nCount; }
        }

        public double Sum
        {
            get { return dSum; }
        }

        public double MeanValue
        {
            get { return dMean; }
        }

        public double Min
        {
            get { return dMin; }
        }

        public double Max
        {
            get { return dMax; }
        }

        /// <summary>
        /// Population standard deviation of the values added so far; 0 for fewer than two values.
        /// </summary>
        public double StdDeviation
        {
            get
            {
                lock (lockObject)
                {
                    if (nCount < 2)
                    {
                        return 0;
                    }
                    return Math.Sqrt(dSumSquaredDeviations / nCount);
                }
            }
        }
    }
}
