using System.Collections.Generic;
using System.Linq;

namespace CCManager
{
    /// <summary>
    /// Grid quality of an analysis. The names are stored in the model; both spellings in use
    /// (low/Low, high) are kept.
    /// </summary>
    public enum AnalysisQuality
    {
        Lowest,
        low,
        Low,
        Medium,
        Normal,
        high,
        SolarAccess,
        sDA,
        sDAinsight
    }

    /// <summary>Point spacing of the analysis grid for each quality.</summary>
    public static class AnalysisGridUtility
    {
        /// <summary>Spacing of the analysis grid, in inches.</summary>
        public static readonly Dictionary<AnalysisQuality, double> AnalysisGridDensityMap = new Dictionary<AnalysisQuality, double>
        {
            { AnalysisQuality.Lowest, 48 },
            { AnalysisQuality.low, 24 },
            { AnalysisQuality.Low, 24 },
            { AnalysisQuality.Medium, 12 },
            { AnalysisQuality.Normal, 12 },
            { AnalysisQuality.high, 6 },
            { AnalysisQuality.SolarAccess, 24 },
            { AnalysisQuality.sDA, 24 },
            { AnalysisQuality.sDAinsight, 24 }
        };

        /// <summary>
        /// Spacing at which results are sampled, in feet: the analysis grid's, so a finer result
        /// grid is thinned to it.
        /// </summary>
        public static readonly Dictionary<AnalysisQuality, double> SampledGridDensityMap =
            AnalysisGridDensityMap.ToDictionary(p => p.Key, p => p.Value / 12.0);
    }
}
