using System.Collections.Generic;
using System.Globalization;
using Autodesk.Revit.DB;

namespace ThresholdResults
{
    /// <summary>
    /// The room schedule of a solar-access run: each room's hours of direct sun and whether it
    /// meets the minimum, headed by the run and the share of rooms passing.
    /// </summary>
    public class SolarAccessScheduleUtil : ScheduleUtilBase
    {
        private int minimumHours;

        public SolarAccessScheduleUtil(Document document, int minHours) : base(document)
        {
            minimumHours = minHours;
        }

        public bool UpdateSolarAccessRoomSchedule(AnalysisRunInfoLive runJobsInfo, double percentPassing)
        {
            string name = string.Format(Resources.SolarAccessRoomScheduleName, Resources.ViewNamePrefix);
            string title = GetTitle(Resources.SolarAccessNameLocnForSchedule, runJobsInfo);
            string results = string.Format(Resources.SolarAccessWholeBuildingForSchedule,
                percentPassing.ToString("N0", CultureInfo.CreateSpecificCulture("en-US")), minimumHours);
            return RebuildSchedule(name, BuiltInCategory.OST_Rooms, GetRoomScheduleFields, title, results);
        }

        protected override SchedulableField[] GetRoomScheduleFields(IList<SchedulableField> schedulableFields)
        {
            return GetRoomFields(schedulableFields, Resources.RoomHoursAboveSolarAccess, LAUtility.Resources.RoomPassedSolarAccess);
        }
    }
}
