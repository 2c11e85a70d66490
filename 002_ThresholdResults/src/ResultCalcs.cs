using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ThresholdResults
{
    /// <summary>
    /// The pass/fail rules applied to the points of one room or floor. Percentages are 0 to 100
    /// of the points, each point standing for the same area.
    /// </summary>
    public static class ResultCalcs
    {
        /// <summary>Scales the ASE illuminance threshold before the hours above it are counted.</summary>
        public static double aSEIllThreshFactor = 1.0;

        /// <summary>
        /// Shares of the points below, within (min to max, both included) and above the
        /// thresholds at each of the two times; "s" are the shares below at either time, within
        /// at both and above at either. Where automated shades control glare, values above the
        /// maximum count as within. A positive dfSky turns the values into percentages of that
        /// sky's value. The averages are those of the values at each time.
        /// </summary>
        public static void GetThresholdResults(IList<ResultPointBase> points, bool automatedShades, double minThreshold, double maxThreshold,
            out double percentBelow1, out double percentWithin1, out double percentAbove1,
            out double percentBelow2, out double percentWithin2, out double percentAbove2,
            out double percentBelows, out double percentWithins, out double percentAboves,
            out double average1, out double average2, double dfSky)
        {
            percentBelow1 = percentWithin1 = percentAbove1 = percentBelow2 = percentWithin2 = percentAbove2 = 0;
            percentBelows = percentWithins = percentAboves = average1 = average2 = 0;
            List<DaylightingResultPoint> daylightPoints = points.OfType<DaylightingResultPoint>().ToList();
            if (daylightPoints.Count == 0)
            {
                return;
            }
            double scale = dfSky > 0 ? 100.0 / dfSky : 1.0;
            double share = 100.0 / daylightPoints.Count;
            foreach (DaylightingResultPoint point in daylightPoints)
            {
                double value1 = point.Illuminance1 * scale;
                double value2 = point.Illuminance2 * scale;
                bool below1 = value1 < minThreshold, below2 = value2 < minThreshold;
                bool above1 = !automatedShades && value1 > maxThreshold, above2 = !automatedShades && value2 > maxThreshold;
                percentBelow1 += below1 ? share : 0;
                percentAbove1 += above1 ? share : 0;
                percentWithin1 += !below1 && !above1 ? share : 0;
                percentBelow2 += below2 ? share : 0;
                percentAbove2 += above2 ? share : 0;
                percentWithin2 += !below2 && !above2 ? share : 0;
                percentBelows += below1 || below2 ? share : 0;
                percentAboves += above1 || above2 ? share : 0;
                percentWithins += !below1 && !above1 && !below2 && !above2 ? share : 0;
                average1 += value1 / daylightPoints.Count;
                average2 += value2 / daylightPoints.Count;
            }
        }

        /// <summary>
        /// A room has an hour of direct sun when any of its points has it: the hours of its points
        /// are ORed. False when the room has no points.
        /// </summary>
        public static bool GetSolarAccessRoomThresholdResults(IList<ResultPointBase> points, out int numHoursPassed)
        {
            numHoursPassed = 0;
            List<AggregateResultPoint> solarPoints = points == null ? new List<AggregateResultPoint>() : points.OfType<AggregateResultPoint>().ToList();
            if (solarPoints.Count == 0)
            {
                return false;
            }
            int hours = solarPoints.Max(p => p.PassingHours.Length);
            BitArray passHours = new BitArray(hours);
            foreach (AggregateResultPoint point in solarPoints)
            {
                passHours.Or(new BitArray(point.PassingHours) { Length = hours });
            }
            numHoursPassed = AggregateResultPoint.GetNumberOfPassingHours(passHours);
            return true;
        }

        /// <summary>
        /// Shares of a room's points passing sDA, failing ASE, and passing both (sDA passed and
        /// ASE not failed); each point keeps whether it passes both. False when the room has no
        /// points.
        /// </summary>
        public static bool GetSDARoomThresholdResults(IList<ResultPointBase> points, out int percentSdaPassing, out int percentAseFailing, out int percentBothPassing, SDAResultSettings settings)
        {
            percentSdaPassing = percentAseFailing = percentBothPassing = 0;
            List<AggregateSDAResultPoint> sdaPoints = points == null ? new List<AggregateSDAResultPoint>() : points.OfType<AggregateSDAResultPoint>().ToList();
            if (sdaPoints.Count == 0)
            {
                return false;
            }
            int sdaPass = 0, aseFail = 0, bothPass = 0;
            foreach (AggregateSDAResultPoint point in sdaPoints)
            {
                point.InitSettings(settings);
                point.PassesBoth = point.PassesSDA && point.PassesASE;
                sdaPass += point.PassesSDA ? 1 : 0;
                aseFail += point.PassesASE ? 0 : 1;
                bothPass += point.PassesBoth ? 1 : 0;
            }
            percentSdaPassing = (int)System.Math.Round(100.0 * sdaPass / sdaPoints.Count);
            percentAseFailing = (int)System.Math.Round(100.0 * aseFail / sdaPoints.Count);
            percentBothPassing = (int)System.Math.Round(100.0 * bothPass / sdaPoints.Count);
            return true;
        }
    }
}
