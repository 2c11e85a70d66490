using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ThresholdResults
{
    /// <summary>
    /// Shared work of the results schedules: finding, creating and clearing them by name, picking
    /// their fields from a sample element's parameters, grouping column headings and writing the
    /// header lines. Each method opens its own transaction.
    /// </summary>
    public abstract class ScheduleUtilBase
    {
        /// <summary>Shared parameter that includes a room in daylighting (Resources.DaylightingText).</summary>
        protected static Guid includeInDaylighting = new Guid("6b0e4a64-8c52-4d1a-9d2e-3f7c1b5a9e10");

        protected Document revitDocument;
        protected ResultsDataUtil dataUtil;

        protected ScheduleUtilBase(Document document)
        {
            revitDocument = document;
        }

        public ResultsDataUtil DataUtil
        {
            set { dataUtil = value; }
        }

        /// <summary>The schedule of that name, or null; clearing deletes it so the caller builds it anew.</summary>
        protected ViewSchedule GetLARSchedule(Document doc, string name, bool clear)
        {
            ViewSchedule schedule = new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>().FirstOrDefault(s => s.Name == name);
            if (schedule != null && clear)
            {
                using (Transaction t = new Transaction(doc, Resources.CreateLARSchedule))
                {
                    t.Start();
                    doc.Delete(schedule.Id);
                    t.Commit();
                }
                schedule = null;
            }
            return schedule;
        }

        protected ViewSchedule CreateRoomSchedule(string name)
        {
            return CreateSchedule(name, BuiltInCategory.OST_Rooms);
        }

        protected ViewSchedule CreateSchedule(string name, BuiltInCategory category)
        {
            ViewSchedule schedule;
            using (Transaction t = new Transaction(revitDocument, Resources.CreateLARSchedule))
            {
                t.Start();
                schedule = ViewSchedule.CreateSchedule(revitDocument, new ElementId(category));
                schedule.Name = name;
                t.Commit();
            }
            return schedule;
        }

        /// <summary>Puts a caption over the column headings from firstField to lastField.</summary>
        protected void GroupHeaders(ref ViewSchedule schedule, int firstField, int lastField, string caption)
        {
            schedule.GroupHeaders(0, firstField, 0, lastField, caption);
        }

        /// <summary>Puts a caption over those column headings, under a caption set by GroupHeaders.</summary>
        protected void GroupSubHeaders(ref ViewSchedule schedule, int firstField, int lastField, string caption)
        {
            schedule.GroupHeaders(1, firstField, 1, lastField, caption);
        }

        protected abstract SchedulableField[] GetRoomScheduleFields(IList<SchedulableField> schedulableFields);

        /// <summary>
        /// The fields for a sample room's level, name, number, area and inclusion in daylighting,
        /// then for its parameters of the given names. Parameters the room lacks are left out.
        /// </summary>
        protected SchedulableField[] GetRoomFields(IList<SchedulableField> schedulableFields, params string[] parameterNames)
        {
            Room room = new FilteredElementCollector(revitDocument).WherePasses(new RoomFilter()).FirstOrDefault() as Room;
            if (room == null)
            {
                return new SchedulableField[0];
            }
            List<Parameter> parameters = new List<Parameter> { room.get_Parameter(BuiltInParameter.ROOM_LEVEL_ID), room.get_Parameter(BuiltInParameter.ROOM_NAME),
                room.get_Parameter(BuiltInParameter.ROOM_NUMBER), room.get_Parameter(BuiltInParameter.ROOM_AREA), room.get_Parameter(includeInDaylighting) };
            parameters.AddRange(parameterNames.Select(n => room.LookupParameter(n)));
            return PickFields(schedulableFields, parameters);
        }

        /// <summary>The schedulable field of each parameter, in the parameters' order.</summary>
        protected static SchedulableField[] PickFields(IList<SchedulableField> schedulableFields, IEnumerable<Parameter> parameters)
        {
            return parameters.Where(p => p != null).Select(p => schedulableFields.FirstOrDefault(f => f.ParameterId == p.Id)).Where(f => f != null).ToArray();
        }

        /// <summary>
        /// Builds the named schedule anew: the fields picked for it, and the header lines in the
        /// rows under its title. A failure is logged and gives false.
        /// </summary>
        protected bool RebuildSchedule(string name, BuiltInCategory category, Func<IList<SchedulableField>, SchedulableField[]> getFields, params string[] headerLines)
        {
            try
            {
                RebuildScheduleIn(name, category, getFields, headerLines);
                return true;
            }
            catch (Exception ex)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name + " for " + name, 1);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(Resources.ExceptionLogMessage, ex.Message), 1);
                return false;
            }
        }

        private void RebuildScheduleIn(string name, BuiltInCategory category, Func<IList<SchedulableField>, SchedulableField[]> getFields, string[] headerLines)
        {
            ViewSchedule schedule = GetLARSchedule(revitDocument, name, true) ?? CreateSchedule(name, category);
            using (Transaction t = new Transaction(revitDocument, Resources.AddFieldsToSchedule))
            {
                t.Start();
                foreach (SchedulableField field in getFields(schedule.Definition.GetSchedulableFields()))
                {
                    schedule.Definition.AddField(field);
                }
                TableSectionData sectionData = schedule.GetTableData().GetSectionData(SectionType.Header);
                for (int i = 0; i < headerLines.Length; i++)
                {
                    int row = sectionData.FirstRowNumber + 1 + i;
                    if (sectionData.NumberOfRows <= 1 + i)
                    {
                        sectionData.InsertRow(row);
                    }
                    sectionData.SetCellText(row, sectionData.FirstColumnNumber, headerLines[i]);
                }
                t.Commit();
            }
            schedule.RefreshData();
        }

        /// <summary>The run's title for a schedule header: run name and place with weather station.</summary>
        protected static string GetTitle(string format, AnalysisRunInfoLive runJobsInfo)
        {
            string runObjective = string.IsNullOrEmpty(runJobsInfo.UserRunName) ? runJobsInfo.UserRunName : runJobsInfo.UserRunName + ":  ";
            return string.Format(format, runObjective, runJobsInfo.PlaceNameOnSubmit + " - " + runJobsInfo.WeatherStationOnSubmit);
        }

        /// <summary>Deletes the room schedules left under earlier names; opens a transaction unless in one.</summary>
        public static void NukeOldRoomSchedules(Document doc, bool inTransaction)
        {
            NukeSchedules(doc, inTransaction, Resources.DeleteOldRoomSchedule, Resources.LEED2009RoomScheduleName0, Resources.LEED2009RoomScheduleName1,
                Resources.SdaAseRoomScheduleName0, Resources.SdaAseRoomScheduleName1, Resources.SolarAccessRoomScheduleName0, Resources.SolarAccessRoomScheduleName1,
                Resources.ViewRoomScheduleName0, Resources.ViewRoomScheduleName1);
        }

        /// <summary>Deletes the floor schedules left under earlier names; opens a transaction unless in one.</summary>
        public static void NukeOldFloorSchedules(Document doc, bool inTransaction)
        {
            NukeSchedules(doc, inTransaction, Resources.DeleteOldFloorSchedule, Resources.LEED2009FloorScheduleName0, Resources.LEED2009FloorScheduleName1,
                Resources.SdaAseFloorScheduleName0, Resources.SdaAseFloorScheduleName1, Resources.SolarAccessFloorScheduleName0, Resources.SolarAccessFloorScheduleName1,
                Resources.ViewFloorScheduleName0, Resources.ViewFloorScheduleName1);
        }

        private static void NukeSchedules(Document doc, bool inTransaction, string transactionName, params string[] oldNames)
        {
            List<ElementId> oldIds = new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Where(s => oldNames.Contains(s.Name)).Select(s => s.Id).ToList();
            if (oldIds.Count == 0)
            {
                return;
            }
            Transaction t = inTransaction ? null : new Transaction(doc, transactionName);
            t?.Start();
            foreach (ElementId id in oldIds)
            {
                doc.Delete(id);
            }
            t?.Commit();
        }
    }
}
