/*
 * Finds or builds a Revit room schedule with columns for level, name, number, area and an
 * include-in-daylighting flag, followed by sDA and ASE percentage and area columns.
 * GetOrCreateSchedule looks up an existing schedule by a name built from resources and creates one
 * if none is found. Inside one transaction it then adds the fields that GetRoomScheduleFields
 * returns, formats each by its slot in RoomScheduleFields, and groups the sDA and ASE columns
 * under headings and sub-headings. GetRoomScheduleFields takes parameter ids from the first room
 * in the document, through GetRoomScheduleFieldIds, and matches each schedulable field against
 * them. A failure while adding fields rolls back the transaction and yields null, while other
 * exceptions are logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ThresholdResults
{

    /// <summary>
    /// Extends ScheduleUtilBase, which supplies revitDocument and the lookup, creation and grouping
    /// helpers used here; this class decides which room parameters become columns and how they are
    /// formatted.
    /// </summary>
    public class DaylightingAutonomyScheduleUtil : ScheduleUtilBase
    {
        #region RoomScheduleFieldGuids
        /// <summary>
        /// Shared-parameter GUIDs for room parameters, read with get_Parameter(Guid) in
        /// GetRoomScheduleFieldIds.
        /// </summary>
        public static Guid perimeterRoomArea = new Guid("f782859d-5f72-42d9-ba40-0fcc021e04c6");
        public static Guid SDApercentWithin = new Guid("cea31bf2-fb33-4347-a47b-567cbd789c68");
        public static Guid SDAareaWithin = new Guid("7f1ba407-dc50-4fef-897b-058ba09642ff");
        public static Guid ASEpercentWithin = new Guid("015752c9-2d7a-4b39-b744-99da9332937a");
        public static Guid ASEareaWithin = new Guid("58ccf863-0858-4cba-882f-8e76fb01c6bf");
        #endregion

        /// <summary>
        /// Creates a new instance of the DaylightingAutonomyScheduleUtil class.
        /// </summary>
        /// <param name="document">The Document for which to create the DaylightingAutonomyScheduleUtil.</param>
        public DaylightingAutonomyScheduleUtil(Document document) : base(document)
        {
        }

        /// <summary>
        /// Gets or creates the sDA/ASE room schedule and adds its fields.
        /// </summary>
        /// <param name="clearSchedule">Passed on when looking up an existing schedule.</param>
        /// <returns>The View.</returns>
        public ViewSchedule GetOrCreateSchedule(bool clearSchedule)
        {
            // Stays null unless a schedule is found or created and then survives field setup; this
            // is the return value.
            ViewSchedule ViewDDS = null;
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);

            try
            {
                // Lookup and creation both use this one resource-built name, so a later call finds
                // the schedule made by an earlier one.
                string name = string.Format(Resources.SdaAseRoomScheduleName, Resources.ViewNamePrefix);
                
                // look for an existing schedule
                ViewDDS = GetLARSchedule(this.revitDocument, name, clearSchedule);
                // A null result from the lookup leads to creating a new schedule.
                if (ViewDDS == null)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "Creating new Room ViewSchedule.", 1);

                    // We didn't find a schedule so we need to create one            
                    ViewDDS = CreateRoomSchedule(name);
                    clearSchedule = true;
                }

                if (ViewDDS != null)
                {
                    // we got a schedule lets load the fields
                    using (Transaction t = new Transaction(this.revitDocument, Resources.AddFieldsToSchedule))
                    {
                        try
                        {
                            // Revit only allows field additions and format changes inside a
                            // started transaction, so all of them commit or roll back together.
                            t.Start();

                            // Lists every parameter the schedule could show; GetRoomScheduleFields
                            // picks the nine wanted ones out of it.
                            IList<SchedulableField> schedulableFields = ViewDDS.Definition.GetSchedulableFields();
                            RDALogger.LogMessage(RDALogger.MainLog, "SchedulableFields: " + schedulableFields.Count.ToString(), 1);

                            // The array is indexed by RoomScheduleFields, so the loop index
                            // doubles as the enum value used for formatting; slots whose parameter
                            // was not found are null.
                            SchedulableField[] schedulableRoomFields = GetRoomScheduleFields(schedulableFields);

                            int numberOfScheduleFields = schedulableRoomFields.Count();
                            RDALogger.LogMessage(RDALogger.MainLog, "Adding " + numberOfScheduleFields.ToString() + " fields to schedule.", 1);

                            // The project's area display settings, copied onto the sDA and ASE
                            // area columns so they match the document's other areas.
                            FormatOptions unitOptions = this.revitDocument.GetUnits().GetFormatOptions(UnitType.UT_Area);
                            for (int index = 0; index < numberOfScheduleFields; index++)
                            {
                                // Null slots are skipped, so a room parameter absent from the
                                // model just leaves its column out.
                                if (null != schedulableRoomFields[index])
                                {
                                    ScheduleField newScheduleField = ViewDDS.Definition.AddField(schedulableRoomFields[index]);

                                    // Format the fields
                                    if (index == (int)RoomScheduleFields.number || index == (int)RoomScheduleFields.area)
                                    {
                                        // Number and area columns get width 0.06 and the
                                        // daylighting flag 0.07; the sDA and ASE columns are set
                                        // to 0.05 further down.
                                        newScheduleField.GridColumnWidth = 0.06;
                                    }
                                    if (index == (int)RoomScheduleFields.includeInDaylighting)
                                    {
                                        newScheduleField.GridColumnWidth = 0.07;
                                    }


                                    // add alignment here
                                    if (index == (int)RoomScheduleFields.level || index == (int)RoomScheduleFields.name)
                                    {
                                        // Level and name align left, number and the daylighting
                                        // flag align centre, and all others align right; the
                                        // percentage columns are switched to centre again below.
                                        newScheduleField.HorizontalAlignment = ScheduleHorizontalAlignment.Left;
                                    }
                                    else if (index == (int)RoomScheduleFields.number || index == (int)RoomScheduleFields.includeInDaylighting)
                                    {
                                        newScheduleField.HorizontalAlignment = ScheduleHorizontalAlignment.Center;
                                    }
                                    else
                                    {
                                        newScheduleField.HorizontalAlignment = ScheduleHorizontalAlignment.Right;
                                    }

                                    // Slots 5 to 8 are the sDA and ASE result columns, which get
                                    // their own headings, widths and units.
                                    if (index >= (int)RoomScheduleFields.percentWithinSDA)
                                    {
                                        newScheduleField.GridColumnWidth = 0.05;

                                        FormatOptions formatOptions = newScheduleField.GetFormatOptions();
                                        // UseDefault must be false, or the project's default units
                                        // would override the display units set here.
                                        formatOptions.UseDefault = false;
                                        // columns 5 and 7 are the percentages
                                        // odd they are the percentages because they start at 5 
                                        if (index % 2 == 1)
                                        {
                                            newScheduleField.ColumnHeading =  Resources.Percent;
                                            newScheduleField.HorizontalAlignment = ScheduleHorizontalAlignment.Center;
                                            formatOptions.DisplayUnits = DisplayUnitType.DUT_PERCENTAGE;
                                        }
                                        else
                                        {
                                            newScheduleField.ColumnHeading =  Resources.Area;
                                            // columns 6 and 8 are the areas
                                            formatOptions.DisplayUnits = unitOptions.DisplayUnits;
                                            formatOptions.UnitSymbol = unitOptions.UnitSymbol;
                                        }
                                        // Trailing-zero suppression is set only when
                                        // CanSuppressTrailingZeros reports that the chosen units
                                        // permit it.
                                        if (formatOptions.CanSuppressTrailingZeros())
                                        {
                                            formatOptions.SuppressTrailingZeros = true;
                                        }

                                        // An accuracy of 1.0 rounds both percentages and areas to
                                        // whole display units.
                                        formatOptions.Accuracy = 1.0;
                                        // Changes to the options take effect only once they are
                                        // written back to the field.
                                        newScheduleField.SetFormatOptions(formatOptions);
                                    }
                                }
                            }

                            // group SDA stuff
                            GroupHeaders(ref ViewDDS, (int)RoomScheduleFields.percentWithinSDA, (int)RoomScheduleFields.areaWithinSDA, Resources.SDAScheduleHeading);

                            // group ASE stuff
                            GroupHeaders(ref ViewDDS, (int)RoomScheduleFields.percentWithinASE, (int)RoomScheduleFields.areaWithinASE, Resources.ASEScheduleHeading);

                            // Headings were grouped first over slots 5–6 (sDA) and 7–8 (ASE);
                            // sub-headings are then grouped over the same pairs, labelled within
                            // threshold and above threshold.
                            RDALogger.LogMessage(RDALogger.MainLog, "Grouping SDA Subheaders", 1);
                            GroupSubHeaders(ref ViewDDS, (int)RoomScheduleFields.percentWithinSDA, (int)RoomScheduleFields.areaWithinSDA, Resources.WithinThreshold);
                            GroupSubHeaders(ref ViewDDS, (int)RoomScheduleFields.percentWithinASE, (int)RoomScheduleFields.areaWithinASE, Resources.AboveThreshold);

                            // Committing makes the added fields and their formatting permanent in
                            // the document.
                            t.Commit();
                        }
                        catch (Exception innerE)
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "**Inner exception in " + MethodBase.GetCurrentMethod().Name, 1);
                            RDALogger.LogMessage(RDALogger.MainLog, string.Format(Resources.ExceptionLogMessage, innerE.Message), 1);
                            // Rolling back undoes every field added in this pass, and the null
                            // return tells the caller that no usable schedule was produced.
                            t.RollBack();
                            ViewDDS = null;
                        } // end exception handling
                    }
                }
                else
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "No Room ViewSchedule found or created.", 1);
                }
            }
            catch
            {
                // Errors outside the transaction, such as during lookup or creation, are only
                // logged, and whatever ViewDDS held at that point is returned.
                RDALogger.LogMessage(RDALogger.MainLog, "**Outer exception in " + MethodBase.GetCurrentMethod().Name, 1);
            }
            return ViewDDS;
        }

        /// <summary>
        /// Overrides ScheduleUtilBase's GetRoomScheduleFields, 
        /// filling the selected fields array in schedule order.
        /// </summary>
        /// <returns>SchedulableField[], the fields to be added to the View Schedule.</returns>
        protected override SchedulableField[] GetRoomScheduleFields(IList<SchedulableField> schedulableFields)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);
            // Nine slots, one for each RoomScheduleFields value, so each field lands at its column
            // position whatever order Revit lists the fields in.
            SchedulableField[] selectedRoomFields = new SchedulableField[9];
            ElementId includeDaylightingId, percentWithinSDAId, percentWithinASEId, areaWithinSDAId, areaWithinASEId, roomLevelId, roomNameId, roomAreaId, roomNumberId;
            // The ids come from the first room in the document; any parameter that room lacks
            // stays InvalidElementId.
            GetRoomScheduleFieldIds(out includeDaylightingId, out percentWithinSDAId, out areaWithinSDAId,
                                    out percentWithinASEId, out areaWithinASEId,
                                    out roomLevelId, out roomNameId, out roomAreaId, out roomNumberId);
            try
            {
                RDALogger.LogMessage(RDALogger.MainLog, "SchedulableFields: " + schedulableFields.Count.ToString(), 1);
                // Each field is tested against the ids in enum order and the first match wins; if
                // two schedulable fields share an id, the later one overwrites the slot.
                foreach (var field in schedulableFields)
                {
                    string name = field.GetName(revitDocument);

                    // fill Array with all fields in exact order
                    if (field.ParameterId == roomLevelId)
                        selectedRoomFields[(int)RoomScheduleFields.level] = field;
                    else if (field.ParameterId == roomNameId)
                        selectedRoomFields[(int)RoomScheduleFields.name] = field;
                    else if (field.ParameterId == roomNumberId)
                        selectedRoomFields[(int)RoomScheduleFields.number] = field;
                    else if (field.ParameterId == roomAreaId)
                        selectedRoomFields[(int)RoomScheduleFields.area] = field;
                    else if (field.ParameterId == includeDaylightingId)
                        selectedRoomFields[(int)RoomScheduleFields.includeInDaylighting] = field;
                    else if (field.ParameterId == percentWithinSDAId)
                        selectedRoomFields[(int)RoomScheduleFields.percentWithinSDA] = field;
                    else if (field.ParameterId == areaWithinSDAId)
                        selectedRoomFields[(int)RoomScheduleFields.areaWithinSDA] = field;
                    else if (field.ParameterId == percentWithinASEId)
                        selectedRoomFields[(int)RoomScheduleFields.percentWithinASE] = field;
                    else if (field.ParameterId == areaWithinASEId)
                        selectedRoomFields[(int)RoomScheduleFields.areaWithinASE] = field;

                }
            }
            catch
            {
                // On error the partly filled array is still returned, and GetOrCreateSchedule
                // skips its null slots.
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 1);
            }
            return selectedRoomFields;
        }

        /// <summary>
        /// Collects the necessary field IDs for the DaylightingAutonomy schedule.
        /// </summary>
        private void GetRoomScheduleFieldIds(out ElementId includeDaylightingId, 
                                             out ElementId percentWithinSDAId, out ElementId areaWithinSDAId,
                                             out ElementId percentWithinASEId, out ElementId areaWithinASEId,
                                             out ElementId roomLevelId, out ElementId roomNameId,
                                             out ElementId roomAreaId, out ElementId roomNumberId)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);
            // We need to go find the Room object and get the ids
            includeDaylightingId = ElementId.InvalidElementId;
            // Every out id starts as InvalidElementId, which is the value left when there are no
            // rooms or a parameter is absent.
            percentWithinSDAId = ElementId.InvalidElementId;
            areaWithinSDAId = ElementId.InvalidElementId;
            percentWithinASEId = ElementId.InvalidElementId;
            areaWithinASEId = ElementId.InvalidElementId;

            roomLevelId = ElementId.InvalidElementId;
            roomNameId = ElementId.InvalidElementId;
            roomAreaId = ElementId.InvalidElementId;
            roomNumberId = ElementId.InvalidElementId;

            // Collects every room in the document through RoomFilter, but only the first one is
            // inspected.
            FilteredElementCollector collector = new FilteredElementCollector(this.revitDocument);
            RoomFilter roomFilter = new RoomFilter();
            var rooms = collector.WherePasses(roomFilter).ToElements();

            // With no rooms every id stays InvalidElementId.
            if (rooms.Count > 0)
            {
                // get the first room
                Room sampleRoom = rooms.First() as Room;
                Parameter param;

                // get the schedule field info
                param = sampleRoom.get_Parameter(includeInDaylighting);
                if (null != param) includeDaylightingId = param.Id;

                // Shared parameters are fetched by GUID and the standard room columns by
                // BuiltInParameter; a null result means the room has no such parameter.
                param = sampleRoom.get_Parameter(SDApercentWithin);
                if (null != param) percentWithinSDAId = param.Id;

                param = sampleRoom.get_Parameter(SDAareaWithin);
                if (null != param) areaWithinSDAId = param.Id;

                param = sampleRoom.get_Parameter(ASEpercentWithin);
                if (null != param) percentWithinASEId = param.Id;

                param = sampleRoom.get_Parameter(ASEareaWithin);
                if (null != param) areaWithinASEId = param.Id;


                param = sampleRoom.get_Parameter(BuiltInParameter.ROOM_LEVEL_NAME);
                if (null != param) roomLevelId = param.Id;

                param = sampleRoom.get_Parameter(BuiltInParameter.ROOM_NAME);
                if (null != param) roomNameId = param.Id;

                param = sampleRoom.get_Parameter(BuiltInParameter.ROOM_NUMBER);
                if (null != param) roomNumberId = param.Id;

                param = sampleRoom.get_Parameter(BuiltInParameter.ROOM_AREA);
                if (null != param) roomAreaId = param.Id;
            }
        }

        #region room schedule fields enum
        /// <summary>
        /// The fields within the Room Schedule.
        /// </summary>
        private enum RoomScheduleFields
        {
            /// <summary>
            /// The order fixes both the array slot and the column order; percentages fall on the
            /// odd values 5 and 7 and areas on the even values 6 and 8, which the parity test in
            /// GetOrCreateSchedule relies on.
            /// </summary>
            level = 0,
            name,
            number,
            area,
            includeInDaylighting,
            percentWithinSDA,
            areaWithinSDA,
            percentWithinASE,
            areaWithinASE
        }
        #endregion

    }
}
