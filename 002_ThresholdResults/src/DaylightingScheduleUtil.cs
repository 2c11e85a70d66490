using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;

namespace ThresholdResults
{
    /// <summary>
    /// Room and level schedules of the threshold analyses (Custom, Daylight Factor, LEED): the
    /// within-threshold shares and averages per room and per level, headed by the run and its
    /// whole-building results.
    /// </summary>
    public class DaylightingScheduleUtil : ScheduleUtilBase
    {
        public DaylightingScheduleUtil(Document document) : base(document)
        {
        }

        public double MinThreshold { get; set; }
        public double MaxThreshold { get; set; }

        /// <summary>Rebuilds the room schedule. Other analysis types leave it alone.</summary>
        public bool UpdateDaylightingRoomSchedule(AnalysisRunInfoLive runJobsInfo, double percentWithin1, double percentWithin2, double percentWithins, double average1, double average2)
        {
            if (!IsThresholdAnalysis(runJobsInfo.AnalysisType))
            {
                return true;
            }
            string name = string.Format(Resources.ViewRoomScheduleName, Resources.ViewNamePrefix);
            return RebuildSchedule(name, BuiltInCategory.OST_Rooms, GetRoomScheduleFields,
                GetHeaderLines(runJobsInfo, percentWithin1, percentWithin2, percentWithins, average1, average2));
        }

        /// <summary>
        /// Rebuilds the level schedule, one row per level. Other analysis types write no level
        /// results, so they leave it alone.
        /// </summary>
        public bool UpdateDaylightingLevelSchedule(AnalysisRunInfoLive runJobsInfo, double percentWithin1, double percentWithin2, double percentWithins, double average1, double average2)
        {
            if (!IsThresholdAnalysis(runJobsInfo.AnalysisType))
            {
                return true;
            }
            string name = string.Format(Resources.ViewFloorScheduleName, Resources.ViewNamePrefix);
            return RebuildSchedule(name, BuiltInCategory.OST_Levels, GetLevelScheduleFields,
                GetHeaderLines(runJobsInfo, percentWithin1, percentWithin2, percentWithins, average1, average2));
        }

        protected override SchedulableField[] GetRoomScheduleFields(IList<SchedulableField> schedulableFields)
        {
            return GetRoomFields(schedulableFields, LAUtility.Resources.AMPercentWithin, LAUtility.Resources.PMPercentWithin,
                LAUtility.Resources.BothPercentWithin, LAUtility.Resources.AMAverage, LAUtility.Resources.PMAverage);
        }

        private SchedulableField[] GetLevelScheduleFields(IList<SchedulableField> schedulableFields)
        {
            Level level = new FilteredElementCollector(revitDocument).OfClass(typeof(Level)).FirstOrDefault() as Level;
            if (level == null)
            {
                return new SchedulableField[0];
            }
            return PickFields(schedulableFields, new[] { level.get_Parameter(BuiltInParameter.DATUM_TEXT) }.Concat(new[] {
                LAUtility.Resources.TotalFloorArea, LAUtility.Resources.FloorAreaIncluded, LAUtility.Resources.AMPercentWithin, LAUtility.Resources.PMPercentWithin,
                LAUtility.Resources.BothPercentWithin, LAUtility.Resources.AMAverage, LAUtility.Resources.PMAverage }.Select(n => level.LookupParameter(n))));
        }

        /// <summary>
        /// The run title, then the whole-building shares within the thresholds at each time and
        /// at both, the averages and the thresholds.
        /// </summary>
        private string[] GetHeaderLines(AnalysisRunInfoLive runJobsInfo, double percentWithin1, double percentWithin2, double percentWithins, double average1, double average2)
        {
            CultureInfo us = CultureInfo.CreateSpecificCulture("en-US");
            string resultsFormat = runJobsInfo.AnalysisType == AnalysisType.Custom ? Resources.CustomWholeBuildingResultsForSchedule
                : runJobsInfo.AnalysisType == AnalysisType.DaylightFactor ? Resources.DaylightFactorWholeBuildingResultsForSchedule : Resources.WholeBuildingResultsForSchedule;
            string results = string.Format(resultsFormat, percentWithin1.ToString("N0", us), percentWithin2.ToString("N0", us), percentWithins.ToString("N0", us),
                average1.ToString("N0", us), average2.ToString("N0", us), MinThreshold.ToString("N0", us), MaxThreshold.ToString("N0", us));
            string title = GetTitle(runJobsInfo.AnalysisType == AnalysisType.Custom ? Resources.CustomWholeBuildingNameLocnForSchedule : Resources.WholeBuildingNameLocnForSchedule, runJobsInfo);
            return new[] { title, results };
        }

        private static bool IsThresholdAnalysis(AnalysisType type)
        {
            return type == AnalysisType.Custom || type == AnalysisType.DaylightFactor || type == AnalysisType.LEED2009 || type == AnalysisType.LEEDv40;
        }
    }
}
