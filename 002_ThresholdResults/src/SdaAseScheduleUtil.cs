/*
 * Builds and fills a Revit room schedule of sDA and ASE daylighting results. GetOrCreateSchedule
 * finds or creates the schedule by name. When the schedule is new, or a rebuild is asked for, it
 * adds columns inside its own transaction. GetRoomScheduleFieldIds reads parameter ids from the
 * first room in the document, and GetRoomScheduleFields matches them against the schedulable
 * fields into an array indexed by RoomScheduleFields. The loop then adds those columns in enum
 * order, groups headers and adds level filters. UpdateSdaAseRoomSchedule runs that rebuild,
 * refreshes the data, then writes a title and metric summary into the header section in a second
 * transaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace ThresholdResults
{
    /// <summary>
    /// Schedule utility specific to sDA and ASE schedules
    /// </summary>
    public class SdaAseScheduleUtil : ScheduleUtilBase
    {
        #region Constants

        /// <summary>
        /// Shared parameter GUIDs looked up on a room in GetRoomScheduleFieldIds; each one maps to
        /// a single RoomScheduleFields slot. The three percentVal ones are found and matched but
        /// never become visible columns.
        /// </summary>
        public static Guid percentValSDAPass = new Guid("823bf047-a0e9-4110-9bd5-d6f769dbfe21");
        public static Guid percentSDAPass = new Guid("2b01dd79-0d2a-4770-80f1-e9e23f310acb");
        public static Guid pointsSDA = new Guid("06a7ce2d-7f9f-4377-a2cb-fd4973e8875e");
        public static Guid percentValASEFail = new Guid("8ffd66f0-5796-43c6-95c3-f1b60497f032");
        public static Guid percentASEFail = new Guid("3b21b1b8-de8a-4590-bbbf-ec8f11eb94a2");
        public static Guid failedASE = new Guid("81b69bd5-ee0f-40c8-8430-22f2ef0ae354");
        public static Guid percentValBothPass = new Guid("69068a30-0f58-4785-88e4-2bf2bbebe4ae");
        public static Guid percentBothPass = new Guid("f3f6af27-5f0c-4e8d-99fe-30a7802ca732");
        public static Guid pointsBoth = new Guid("f735fa02-5f60-46bb-9d62-378a6193312f");
        #endregion Constants

        #region Enums

        /// <summary>
        /// The order of these members fixes both the slot in the field array and the order in which
        /// columns are added, so GetOrCreateSchedule and GetRoomScheduleFields compare loop indices
        /// and array indices against these values. Reordering members changes column order and the
        /// header groupings, which are passed as ranges of these values.
        /// </summary>
        public enum RoomScheduleFields
        {
            /// <summary>
            /// Starting at zero makes each member's value equal to its array index, from 0 for
            /// level up to 13 for percentValBothPass.
            /// </summary>
            level = 0,
            name,
            number,
            area,
            includeInDaylighting,
            percentSDAPass,
            pointsSDA,
            percentASEFail,
            failedASE,
            percentBothPass,
            pointsBoth,
            /// <summary>
            /// The three percentVal members are last, so skipping them when columns are added does
            /// not shift the position of any earlier column.
            /// </summary>
            percentValSDAPass,
            percentValASEFail,
            percentValBothPass

        }

        #endregion Enums

        #region Properties

        /// <summary>
        /// Threshold values copied from the run info at construction.
        /// </summary>
        protected int sDA3PtThreshold;
        protected int sDA2PtThreshold;
        protected int aSEFailThreshold;

        #endregion Properties

        #region Constructor
        /// <summary>
        /// runJobsInfo must be non-null; its sDA 3-point and 2-point thresholds and its ASE area
        /// percent threshold are copied here, and the document goes to the base class for later
        /// lookups.
        /// </summary>
        public SdaAseScheduleUtil(Document document, AnalysisRunInfoLive runJobsInfo) : base(document)
        {
            this.sDA3PtThreshold = runJobsInfo.SDA3PtThresh;
            this.sDA2PtThreshold = runJobsInfo.SDA2PtThresh;
            this.aSEFailThreshold = runJobsInfo.ASEArPctThresh;
        }

        #endregion Constructor
        #region Methods
        /// <summary>
        /// Gets the Room schedule. It creates it if doesn't exist; clears it out if desired. Only call this
        /// in a transaction!
        /// </summary>
        /// <param name="runJobsInfo"></param>
        /// <param name="clearSchedule"></param>
        /// <returns></returns>
        public ViewSchedule GetOrCreateSchedule(AnalysisRunInfoLive runJobsInfo, bool clearSchedule)
        {
            // Stays null if lookup and creation both fail; the outer catch returns whatever value
            // it held when the exception occurred.
            ViewSchedule roomSchedule = null;

            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, StackInsert.None);

            try
            {
                // The name is a resource format string with the view name prefix inserted, so
                // later runs look up the same schedule by the same name.
                string roomScheduleName = string.Format(Properties.Resources.SdaAseRoomScheduleName,
                    Properties.Resources.ViewNamePrefix);

                // Create the fields and filters only if told to or if we have to, i.e., if schedule doesn't exist.
                roomSchedule = GetLARSchedule(revitDocument, roomScheduleName, clearSchedule);

                // A null result means no schedule came back under that name, so one is created
                // here.
                if (roomSchedule == null)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "Creating new Room ViewSchedule.", StackInsert.After);
                    roomSchedule = this.CreateRoomSchedule(roomScheduleName);
                    clearSchedule = true;    // If we created a schedule, clear it out. Needed for updates.
                }

                // Columns, groupings and filters are only rebuilt when the schedule was just
                // created or clearSchedule was passed true; otherwise the existing layout is
                // returned unchanged.
                if (roomSchedule != null && clearSchedule)
                {
                    // Field setup runs in its own transaction; any exception inside it rolls the
                    // transaction back and makes the method return null.
                    using (Transaction t = new Transaction(revitDocument, Properties.Resources.AddFieldsToSchedule))
                    {
                        try
                        {
                            t.Start();

                            IList<SchedulableField> schedulableFields = roomSchedule.Definition.GetSchedulableFields();
                            RDALogger.LogMessage(RDALogger.MainLog, "SchedulableFields: " + schedulableFields.Count.ToString(), StackInsert.After);

                            // Slots for parameters that were not found stay null and are skipped
                            // below, so a model whose rooms lack the shared parameters yields a
                            // schedule with only the built-in columns.
                            SchedulableField[] fieldArray = this.GetRoomScheduleFields(schedulableFields);
                            // Stays at id 0 unless a level column whose name equals the Level
                            // resource string is added; the level filters below are built on this
                            // id.
                            ScheduleFieldId levelFieldId = new ScheduleFieldId(0);   // Initialize to something
                            int arraySize = fieldArray.Count<SchedulableField>();
                            RDALogger.LogMessage(RDALogger.MainLog, "Adding " + arraySize.ToString() + " fields to schedule.", StackInsert.After);

                            FormatOptions formatOptions = revitDocument.GetUnits().GetFormatOptions(UnitType.UT_Area);

                            // i is compared with RoomScheduleFields values, so each array index
                            // stands for the enum member of the same value.
                            for (int i = 0; i < arraySize; i++)
                            {
                                if (null != fieldArray[i])
                                {
                                    // These are the percentVal fields of
                                    // RoomScheduleFields. They stay in the field array so the
                                    // lookup can find them, but they are never added as columns.
                                    if (i == (int)RoomScheduleFields.percentValASEFail || i == (int)RoomScheduleFields.percentValSDAPass || i == (int)RoomScheduleFields.percentValBothPass)
                                    {
                                        continue; // Skip the percentVal fields. We just needed them to calc and drive conditional formatting. 
                                    }

                                    // Columns are added in enum order, so the schedule's column
                                    // order follows RoomScheduleFields, minus any null slots.
                                    ScheduleField newField = roomSchedule.Definition.AddField(fieldArray[i]);

                                    // Column widths for number and area, and for
                                    // includeInDaylighting. Widths are in feet, the Revit internal
                                    // length unit.
                                    if (i == (int)RoomScheduleFields.number || i == (int)RoomScheduleFields.area)
                                    { newField.GridColumnWidth = 0.06; }

                                    if (i == (int)RoomScheduleFields.includeInDaylighting)
                                    { newField.GridColumnWidth = 0.07; }

                                    // Level and name are left aligned, and the level column's id
                                    // is kept for the filters further down.
                                    if (i == (int)RoomScheduleFields.level || i == (int)RoomScheduleFields.name)
                                    {
                                        newField.HorizontalAlignment = ScheduleHorizontalAlignment.Left;
                                        // The match is by the displayed field name against a
                                        // resource string, so a level field with a different name
                                        // leaves levelFieldId at 0.
                                        if (newField.GetName().CompareTo(Properties.Resources.Level) == 0)
                                        {
                                            levelFieldId = newField.FieldId;
                                        }
                                    }
                                    else if (i == (int)RoomScheduleFields.number || i == (int)RoomScheduleFields.includeInDaylighting || i == (int)RoomScheduleFields.pointsSDA || i == (int)RoomScheduleFields.pointsBoth || i == (int)RoomScheduleFields.failedASE)
                                    {
                                        // Number, daylighting flag, both points columns and the
                                        // failedASE column are centered. The points columns get a
                                        // shared Points heading and failedASE gets the pass
                                        // heading in place of the parameter name.
                                        newField.HorizontalAlignment = ScheduleHorizontalAlignment.Center;

                                        if (i == (int)RoomScheduleFields.pointsSDA || i == (int)RoomScheduleFields.pointsBoth)
                                        {
                                            newField.ColumnHeading = Properties.Resources.ScheduleHeadingPoints;
                                        }
                                        else if (i == (int)RoomScheduleFields.failedASE)
                                        {
                                            newField.ColumnHeading = Properties.Resources.SchedulePassHeading;
                                        }
                                    }
                                    else
                                    {
                                        // The remaining columns, area and the three displayed
                                        // percent columns, are centered. The percent ones are
                                        // renamed to the shared Percent heading, leaving the group
                                        // header above them to carry the metric name.
                                        newField.HorizontalAlignment = ScheduleHorizontalAlignment.Center;

                                        if (i == (int)RoomScheduleFields.percentSDAPass || i == (int)RoomScheduleFields.percentASEFail || i == (int)RoomScheduleFields.percentBothPass)
                                        {
                                            newField.ColumnHeading = Properties.Resources.Percent;
                                            newField.HorizontalAlignment = ScheduleHorizontalAlignment.Center;
                                        }
                                    }
                                }
                            }

                            // Add header groupings
                            GroupHeaders(ref roomSchedule, (int)RoomScheduleFields.percentSDAPass, (int)RoomScheduleFields.pointsSDA,
                               Properties.Resources.SDAScheduleHeading);
                            // Each group spans a percent column and the column after it:
                            // percentSDAPass (5) to pointsSDA (6) under the sDA heading,
                            // percentASEFail (7) to failedASE (8) under ASE, and percentBothPass
                            // (9) to pointsBoth (10) under the combined heading.
                            GroupHeaders(ref roomSchedule, (int)RoomScheduleFields.percentASEFail, (int)RoomScheduleFields.failedASE,
                               Properties.Resources.ASEScheduleHeading);
                            GroupHeaders(ref roomSchedule, (int)RoomScheduleFields.percentBothPass, (int)RoomScheduleFields.pointsBoth,
                               Properties.Resources.sDAASEScheduleHeading);

                            // Now do the filters by level.
                            try
                            {
                                // Level filters are added only when dataUtil is set; the level ids
                                // themselves come from the run's results data manager.
                                if (this.dataUtil != null)
                                {
                                    // Each returned level gets a NotEqual filter on the level
                                    // column, so rooms on levels without results are left out of
                                    // the schedule.
                                    ICollection<ElementId> levelIds = runJobsInfo.ResultsDataMgr.GetLevelIdsWithoutResults(true);

                                    if (levelIds.Count<ElementId>() > 0)
                                    {
                                        // Could be more than 8 levels without results, but schedules have limit of 8 filters. So "take" first 8 if more exist.
                                        if (levelIds.Count<ElementId>() > 8)
                                        {
                                            RDALogger.LogMessage(RDALogger.MainLog, string.Format("{0} levelIds without results. Clipping level filter to 8 items", levelIds.Count<ElementId>()), StackInsert.After);
                                        }

                                        // Take(8) limits the loop, and the GetFilterCount check
                                        // also stops adding once the schedule already holds eight
                                        // filters. For example, ten levels without results give
                                        // eight filters, and rooms on the other two levels still
                                        // show.
                                        foreach (ElementId levelId in levelIds.Take<ElementId>(8))
                                        {
                                            Element anElement = this.revitDocument.GetElement(levelId);
                                            ScheduleFilter levelFilter = new ScheduleFilter(levelFieldId, ScheduleFilterType.NotEqual, levelId);

                                            // When the definition cannot be filtered, each level
                                            // is passed over without logging.
                                            if (roomSchedule.Definition.CanFilter() && roomSchedule.Definition.GetFilterCount() < 8)
                                            {
                                                roomSchedule.Definition.AddFilter(levelFilter);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    RDALogger.LogMessage(RDALogger.MainLog, "No results to create Room filter in " + System.Reflection.MethodBase.GetCurrentMethod().Name, StackInsert.After);
                                }
                            }
                            catch (Exception ex1)
                            {
                                // A filter failure is logged and swallowed here, so the
                                // transaction still commits the columns and groupings without
                                // filters.
                                RDALogger.LogMessage(RDALogger.MainLog, "**Inner2 Filter exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name, StackInsert.After);
                                RDALogger.LogMessage(RDALogger.MainLog, string.Format(Properties.Resources.ExceptionLogMessage, ex1.Message), StackInsert.After);
                            }

                            t.Commit();
                        }
                        catch (Exception ex2)
                        {
                            // Any other failure in field setup undoes the whole transaction, and
                            // roomSchedule is set to null so the caller sees the failure.
                            RDALogger.LogMessage(RDALogger.MainLog, "**Inner exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name, StackInsert.After);
                            RDALogger.LogMessage(RDALogger.MainLog, string.Format(Properties.Resources.ExceptionLogMessage, ex2.Message), StackInsert.After);
                            t.RollBack();
                            roomSchedule = null;
                        }
                    }
                }
                else
                {
                    // Reached when the schedule is returned without rebuilding, or when creation
                    // gave null; the null-conditional keeps the log call from throwing in that
                    // case.
                    RDALogger.LogMessage(RDALogger.MainLog, "Existing schedule null or we're not clearing the schedule: " + roomSchedule?.Name, StackInsert.After);
                }
            }
            catch
            {
                // Errors outside the field transaction, such as during lookup or creation, are
                // logged without the exception text and do not propagate.
                RDALogger.LogMessage(RDALogger.MainLog, "**Outer exception in " + System.Reflection.MethodBase.GetCurrentMethod().Name, StackInsert.After);
            }

            return roomSchedule;
        }

        /// <summary>
        /// Overridden from ScheduleUtilBase because they have relationship between levels and rooms
        /// that can affect the scheduleFilters
        /// </summary>
        /// <param name="schedulableFields"></param>
        /// <returns></returns>
        protected override SchedulableField[] GetRoomScheduleFields(IList<SchedulableField> schedulableFields)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, StackInsert.None);

            #region Initialize IDs
            // One slot per RoomScheduleFields member (14 in all), indexed by the member's value.
            int arraySize = Enum.GetValues(typeof(RoomScheduleFields)).Length;
            SchedulableField[] resultArray = new SchedulableField[arraySize];

            // Any id not found on the first room comes back as InvalidElementId.
            GetRoomScheduleFieldIds(out ElementId includeDaylightingId,
                out ElementId percentValSDAPassId,
                out ElementId percentSDAPassId,
                out ElementId pointsSDAId,
                out ElementId percentValASEFailId,
                out ElementId percentASEFailId,
                out ElementId passedASEId,
                out ElementId percentValBothPassId,
                out ElementId percentBothPassId,
                out ElementId pointsBothId,
                out ElementId roomLevelId,
                out ElementId roomNameId,
                out ElementId roomAreaId,
                out ElementId roomNumberId);
            #endregion   // Initialize IDs

            try
            {
                RDALogger.LogMessage(RDALogger.MainLog, "SchedulableFields: " + schedulableFields.Count.ToString(), StackInsert.After);

                // Each schedulable field is matched by parameter id, and the first matching branch
                // wins. A later field with the same id overwrites the earlier one in its slot.
                // Fields matching none of the ids are ignored.
                foreach (SchedulableField field in schedulableFields)
                {
                    string fieldName = field.GetName(this.revitDocument);

                    if (field.ParameterId == roomLevelId)
                    {
                        resultArray[(int)RoomScheduleFields.level] = field;
                    }
                    else if (field.ParameterId == roomNameId)
                    {
                        resultArray[(int)RoomScheduleFields.name] = field;
                    }
                    else if (field.ParameterId == roomNumberId)
                    {
                        resultArray[(int)RoomScheduleFields.number] = field;
                    }
                    else if (field.ParameterId == roomAreaId)
                    {
                        resultArray[(int)RoomScheduleFields.area] = field;
                    }
                    else if (field.ParameterId == includeDaylightingId)
                    {
                        resultArray[(int)RoomScheduleFields.includeInDaylighting] = field;
                    }
                    else if (field.ParameterId == percentValSDAPassId)
                    {
                        resultArray[(int)RoomScheduleFields.percentValSDAPass] = field;
                    }
                    else if (field.ParameterId == percentSDAPassId)
                    {
                        resultArray[(int)RoomScheduleFields.percentSDAPass] = field;
                    }
                    else if (field.ParameterId == pointsSDAId)
                    {
                        resultArray[(int)RoomScheduleFields.pointsSDA] = field;
                    }
                    else if (field.ParameterId == percentValASEFailId)
                    {
                        resultArray[(int)RoomScheduleFields.percentValASEFail] = field;
                    }
                    else if (field.ParameterId == percentASEFailId)
                    {
                        resultArray[(int)RoomScheduleFields.percentASEFail] = field;
                    }
                    else if (field.ParameterId == passedASEId)
                    {
                        // The failedASE slot is filled from the id looked up with the failedASE
                        // GUID, which comes back under the name passedASEId.
                        resultArray[(int)RoomScheduleFields.failedASE] = field;
                    }
                    else if (field.ParameterId == percentValBothPassId)
                    {
                        resultArray[(int)RoomScheduleFields.percentValBothPass] = field;
                    }
                    else if (field.ParameterId == percentBothPassId)
                    {
                        resultArray[(int)RoomScheduleFields.percentBothPass] = field;
                    }
                    else if (field.ParameterId == pointsBothId)
                    {
                        resultArray[(int)RoomScheduleFields.pointsBoth] = field;
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the partly filled array is still returned, so the caller gets
                // whatever slots were set before it.
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in: " + System.Reflection.MethodBase.GetCurrentMethod().Name, StackInsert.After);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(Properties.Resources.ExceptionLogMessage, ex.Message), StackInsert.After);
            }

            return resultArray;
        }

        /// <summary>
        /// Get the parameter ids for a Room. Adapted from GetParameterValue
        /// </summary>
        /// <param name="includeDaylightingId"></param>
        /// <param name="percentValSDAPassId"></param>
        /// <param name="percentSDAPassId"></param>
        /// <param name="pointsSDAId"></param>
        /// <param name="percentValASEFailId"></param>
        /// <param name="percentASEFailId"></param>
        /// <param name="passedASEId"></param>
        /// <param name="percentValBothPassId"></param>
        /// <param name="percentBothPassId"></param>
        /// <param name="pointsBothId"></param>
        /// <param name="roomLevelId"></param>
        /// <param name="roomNameId"></param>
        /// <param name="roomAreaId"></param>
        /// <param name="roomNumberId"></param>
        private void GetRoomScheduleFieldIds(
            out ElementId includeDaylightingId,
            out ElementId percentValSDAPassId,
            out ElementId percentSDAPassId,
            out ElementId pointsSDAId,
            out ElementId percentValASEFailId,
            out ElementId percentASEFailId,
            out ElementId passedASEId,
            out ElementId percentValBothPassId,
            out ElementId percentBothPassId,
            out ElementId pointsBothId,
            out ElementId roomLevelId,
            out ElementId roomNameId,
            out ElementId roomAreaId,
            out ElementId roomNumberId)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, StackInsert.None);

            // Every id starts invalid, so each out value is defined even when there are no rooms
            // or a parameter is missing.
            includeDaylightingId = ElementId.InvalidElementId;
            percentValSDAPassId = ElementId.InvalidElementId;
            percentSDAPassId = ElementId.InvalidElementId;
            pointsSDAId = ElementId.InvalidElementId;
            percentValASEFailId = ElementId.InvalidElementId;
            percentASEFailId = ElementId.InvalidElementId;
            passedASEId = ElementId.InvalidElementId;
            percentValBothPassId = ElementId.InvalidElementId;
            percentBothPassId = ElementId.InvalidElementId;
            pointsBothId = ElementId.InvalidElementId;
            roomLevelId = ElementId.InvalidElementId;
            roomNameId = ElementId.InvalidElementId;
            roomAreaId = ElementId.InvalidElementId;
            roomNumberId = ElementId.InvalidElementId;

            // Get the parameters from the first room
            FilteredElementCollector collector = new FilteredElementCollector(revitDocument);
            RoomFilter filter = new RoomFilter();
            // All rooms are collected but only the first is read. The ids found on it are used for
            // the whole schedule, which relies on every room carrying the same parameters.
            ICollection<Element> roomElems = collector.WherePasses(filter).ToElements();

            // With no rooms, every id stays invalid and GetRoomScheduleFields fills no slots.
            if (roomElems.Count > 0)
            {
                Room aRoom = roomElems.First<Element>() as Room;

                // Each lookup keeps InvalidElementId when get_Parameter returns null, meaning the
                // room does not carry that parameter.
                Parameter parameter = aRoom.get_Parameter(includeInDaylighting);
                if (parameter != null)
                {
                    includeDaylightingId = parameter.Id;
                }

                parameter = aRoom.get_Parameter(percentValSDAPass);
                if (parameter != null)
                {
                    percentValSDAPassId = parameter.Id;
                }

                parameter = aRoom.get_Parameter(percentSDAPass);
                if (parameter != null)
                {
                    percentSDAPassId = parameter.Id;
                }

                parameter = aRoom.get_Parameter(pointsSDA);
                if (parameter != null)
                {
                    pointsSDAId = parameter.Id;
                }

                parameter = aRoom.get_Parameter(percentValASEFail);
                if (parameter != null)
                {
                    percentValASEFailId = parameter.Id;
                }

                parameter = aRoom.get_Parameter(percentASEFail);
                if (parameter != null)
                {
                    percentASEFailId = parameter.Id;
                }

                parameter = aRoom.get_Parameter(failedASE);
                if (parameter != null)
                {
                    passedASEId = parameter.Id;
                }

                parameter = aRoom.get_Parameter(percentValBothPass);
                if (parameter != null)
                {
                    percentValBothPassId = parameter.Id;
                }

                parameter = aRoom.get_Parameter(percentBothPass);
                if (parameter != null)
                {
                    percentBothPassId = parameter.Id;
                }

                parameter = aRoom.get_Parameter(pointsBoth);
                if (parameter != null)
                {
                    pointsBothId = parameter.Id;
                }

                // The four built-in room parameters are looked up by BuiltInParameter rather than
                // by GUID.
                parameter = aRoom.get_Parameter(BuiltInParameter.ROOM_LEVEL_ID);
                if (parameter != null)
                {
                    roomLevelId = parameter.Id;
                }

                parameter = aRoom.get_Parameter(BuiltInParameter.ROOM_NAME);
                if (parameter != null)
                {
                    roomNameId = parameter.Id;
                }

                parameter = aRoom.get_Parameter(BuiltInParameter.ROOM_NUMBER);
                if (parameter != null)
                {
                    roomNumberId = parameter.Id;
                }

                parameter = aRoom.get_Parameter(BuiltInParameter.ROOM_AREA);
                if (parameter != null)
                {
                    roomAreaId = parameter.Id;
                }
            }
        }

        /// <summary>
        /// Update the schedule after results have generated
        /// </summary>
        /// <param name="runJobsInfo"></param>
        /// <param name="percentPassed"></param>
        /// <returns></returns>
        public bool UpdateSdaAseRoomSchedule(AnalysisRunInfoLive runJobsInfo, double percentPassed)
        {
            // Starts true and turns false if the schedule could not be obtained or anything
            // throws; exceptions are not rethrown to the caller.
            bool result = true;

            try
            {
                // Passing true forces columns, groupings and filters to be rebuilt on every
                // update, so the level filters follow the latest results.
                ViewSchedule schedule = this.GetOrCreateSchedule(runJobsInfo, true);
                if (schedule != null)
                {
                    // The data is refreshed before the header update, so the rows are reloaded
                    // from the rooms' current parameter values.
                    schedule.RefreshData();
                    // percentPassed goes through unchanged to the header, where it picks the sDA
                    // points and is shown as the pass percentage.
                    this.UpdateScheduleHeader(schedule, runJobsInfo, percentPassed);
                }
                else
                {
                    result = false;
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Insert Daylighting metric information into transaction
        /// </summary>
        /// <param name="schedule"></param>
        /// <param name="runJobsInfo"></param>
        /// <param name="percentPassed"></param>
        private void UpdateScheduleHeader(ViewSchedule schedule, AnalysisRunInfoLive runJobsInfo, double percentPassed)
        {
            // Header text is written in its own transaction, separate from the one that added
            // fields.
            TableData tableData = schedule.GetTableData();

            using (Transaction t = new Transaction(revitDocument, Properties.Resources.UpdateThresholdResults))
            {
                t.Start();

                TableSectionData sectionData = tableData.GetSectionData(SectionType.Header);
                // Text goes in the row after the section's first row, at its first column; nRows
                // is a row index, not a count.
                int nRows = sectionData.FirstRowNumber + 1;
                int nColumns = sectionData.FirstColumnNumber;

                // Rows are inserted only when the header is too short. Repeated updates therefore
                // overwrite the same three rows instead of adding more.
                if (sectionData.NumberOfRows <= 1)
                {
                    sectionData.InsertRow(nRows);
                }

                // Formatted with no decimals and en-US grouping whatever the user's culture. For
                // example, 57.6 becomes "58" and 1234 becomes "1,234".
                string sDAPassPercentAsStr = percentPassed.ToString("N0", CultureInfo.CreateSpecificCulture("en-US"));
                string title = string.Empty;
                string subHeading = string.Empty;
                string subHeading3 = string.Empty;

                // Only sDA and sDAinsight runs fill the header; for other types the transaction
                // commits with at most the one inserted empty row.
                if ((runJobsInfo.AnalysisType == AnalysisType.sDA) || (runJobsInfo.AnalysisType == AnalysisType.sDAinsight))
                {
                    string runObjective = runJobsInfo.UserRunName;
                    // A non-empty run name gets a colon and two spaces appended, so "Run A"
                    // becomes "Run A:  "; a null or empty name is left as it is.
                    runObjective = String.IsNullOrEmpty(runObjective) ? runObjective : runObjective + ":  ";
                    string locationString = runJobsInfo.PlaceNameOnSubmit;
                    char[] separators = new char[] { ',' };
                    // A location of the form "lat,lon" is reformatted to two decimals, so
                    // "12.3456,-45.6789" becomes "12.35, -45.68". Any other number of commas, or a
                    // part that fails to parse, keeps the text as submitted. Parsing and
                    // formatting here use the current culture.
                    string[] locnArray = locationString.Split(separators);

                    if (locnArray.Count() == 2)
                    {
                        if (Double.TryParse(locnArray[0], out double lat)
                          && Double.TryParse(locnArray[1], out double lon))
                        {
                            locationString = lat.ToString("F2") + ", " + lon.ToString("F2");
                        }
                    }

                    // Get the weatherfile name
                    string weatherfileName = runJobsInfo.WeatherStationOnSubmit;
                    // Is this SdaAseInsightName or SdaAseName?
                    if (runJobsInfo.AnalysisType == AnalysisType.sDAinsight)
                    {
                        // The title is the run name plus location and weather station, using the
                        // insight or the standard format string depending on analysis type.
                        title = string.Format(Properties.Resources.SdaAseInsightNameLocnForSchedule,
                          runObjective, locationString + " - " + weatherfileName);
                    }
                    else
                    {
                        title = string.Format(Properties.Resources.SdaAseNameLocnForSchedule,
                          runObjective, locationString + " - " + weatherfileName);
                    }

                    sectionData.SetCellText(nRows, nColumns, title);

                    // start second row
                    if (sectionData.NumberOfRows <= 2)
                    {
                        sectionData.InsertRow(nRows + 1);
                    }

                    string twoPointVal;
                    // Points come from comparing percentPassed with the two thresholds, and
                    // reaching a threshold exactly counts. With SDA2PtThresh 55 and SDA3PtThresh
                    // 75, 80 gives "3", 60 gives "2" and 40 gives "0".
                    if (percentPassed >= runJobsInfo.SDA2PtThresh)
                    {
                        if (percentPassed >= runJobsInfo.SDA3PtThresh)
                        {
                            twoPointVal = "3";
                        }
                        else
                        {
                            twoPointVal = "2";
                        }
                    }
                    else
                    {
                        twoPointVal = "0";
                    }

                    subHeading = string.Format(Properties.Resources.SdaAseScheduleSubHeading2, twoPointVal, sDAPassPercentAsStr);

                    // AltPointsUse appends a marker to the second row and also selects the
                    // alternate format string for the third row.
                    if (runJobsInfo.AltPointsUse)
                    {
                        subHeading += " (alt method)";
                    }

                    // There should always be a second row, so we're OK. 
                    sectionData.SetCellText(nRows + 1, nColumns, subHeading);

                    // start third row
                    if (sectionData.NumberOfRows <= 3)
                    {
                        sectionData.InsertRow(nRows + 2);
                    }

                    // The third row lists the run's sDA and ASE thresholds; which values show, and
                    // where, depends on the format string chosen.
                    subHeading3 = string.Format(runJobsInfo.AltPointsUse ? Properties.Resources.SdaAseScheduleSubHeading3alt : Properties.Resources.SdaAseScheduleSubHeading3,
                        runJobsInfo.SDA2PtThresh, runJobsInfo.SDAIllumThresh.ToString(), runJobsInfo.SDAPctHrThresh.ToString(),
                        runJobsInfo.ASEIllumThresh.ToString(), runJobsInfo.ASENumHrThresh.ToString(), runJobsInfo.ASEArPctThresh);

                    // There should always be a third row, so we're OK. 
                    sectionData.SetCellText(nRows + 2, nColumns, subHeading3);

                }

                // Commits the header text. An exception before this point leaves the transaction
                // uncommitted and propagates to UpdateSdaAseRoomSchedule, which then returns
                // false.
                t.Commit();
            }
        }
        #endregion Methods
    }
}
