using System;
using System.Collections.Generic;
using System.Diagnostics;

using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;

using LAUtility;
using Result = LAUtility.Result;

namespace ThresholdResults {
    /// <summary>
    /// One instance serves one Revit document. Its caches (PlacedValidRooms, ElevationRooms, the
    /// level–floor maps) are filled on first read and never refreshed by the class itself, so rooms
    /// or floors added to the model after first use are not seen unless the property setters are
    /// used to clear or replace the cached values.
    /// </summary>
    public class ResultsDataUtil {

        #region Public Methods
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="document"></param>
        /// <param name="spdView"></param>
        public ResultsDataUtil(Document document, View3D spdView = null) {
            // The document is kept for every collector and GetElement call; the view may be null
            // here because InitResults and MapResultPointsToRoomsAndFloors overwrite _viewSpd with
            // the view they are given.
            _revitDocument = document;
            _viewSpd = spdView;
            // The level map starts empty rather than null so SetLevelResults and the level lookups
            // work before anything is loaded; the room and floor maps stay null until
            // MapResultPointsToRoomsAndFloors creates them.
            _levelResultsMap = new Dictionary<ElementId, IList<ResultPointBase>>();
        }

        #region Static Properties
        /// <summary>
        /// Backed by a static field, so a value set here applies to every instance; the default is
        /// 0.01 * 3650 = 36.5.
        /// </summary>
        public static double PercentOf3650Conversion {
            get { return ResultsDataUtil.percentOf3650Conversion; }
            set { ResultsDataUtil.percentOf3650Conversion = value; }
        }

        #endregion

        #region Non-Static Properties
        /// <summary>
        /// Distance in Revit internal units (feet). A result point whose projection lies closer
        /// than this to an edge of the room's bottom face or the floor's top face is left out of
        /// that room or floor; the default 0 turns the edge test off entirely.
        /// </summary>
        public double EdgeBuffer {
            get { return _edgeBuffer; }
            set { this._edgeBuffer = value; }
        }

        /// <summary>
        /// Stored in a static field like PercentOf3650Conversion, so setting it through any
        /// instance changes the value seen by all instances.
        /// </summary>
        public static double LuxConversion {
            get { return ResultsDataUtil.luxConversion; }
            set { ResultsDataUtil.luxConversion = value; }
        }

        /// <summary>
        /// Stays false until InitResults runs; it then records whether PlacedValidRooms held at
        /// least one room at that moment.
        /// </summary>
        public bool DoesModelHaveRooms {
            get { return doesModelHaveRooms; }
        }

        /// <summary>
        /// The setter swaps the whole dictionary, and LoadResultsFromStorage also replaces it with
        /// a new one, so a reference obtained from the getter earlier no longer reflects later
        /// loads.
        /// </summary>
        public Dictionary<ElementId, IList<ResultPointBase>> LevelResultsMap {
            get {
                return _levelResultsMap;
            }
            set {
                _levelResultsMap = value;
            }
        }
        /// <summary>
        /// Computed from PlacedValidRooms on the first read and cached; assigning null makes the
        /// next read recompute it, which is the way to pick up room changes made after the first
        /// read.
        /// </summary>
        public IEnumerable<RoomsWithElevation> ElevationRooms {
            get {
                if(_elevationRooms == null) {
                    _elevationRooms = GetRoomsWithElevation();
                }
                return _elevationRooms;
            }

            set {
                _elevationRooms = value;
            }
        }

        /// <summary>
        /// The first read collects rooms with no view and no level filter and with report set, so
        /// corrupt room geometry is logged once; the list is then reused, and phase filtering for a
        /// view is applied later by callers such as GetPlacedRoomsAtLevel.
        /// </summary>
        public ICollection<Element> PlacedValidRooms {
            get {

                if(_placedValidRooms == null) {
                    _placedValidRooms = ResultsDataUtil.GetPlacedValidRooms(_revitDocument, null, null, true);
                }
                return _placedValidRooms;
            }
            set {
                _placedValidRooms = value;
            }
        }

        #endregion

        #region AnalysisType Results
        /// <summary>
        /// Replaces any list already stored for the level; the list is stored as given, so later
        /// changes to it by the caller show up here too.
        /// </summary>
        public void SetLevelResults(IList<ResultPointBase> results, ElementId levelId) {
            _levelResultsMap[levelId] = results;
        }

        /// <summary>
        /// Given a Level Id gets the IList of ResultPoints
        /// </summary>
        /// <param name="levelId"></param>
        /// <returns></returns>
        public IList<ResultPointBase> GetLevelResultPoints(ElementId levelId) {
            // Returns null, not an empty list, for a level with no entry, so callers must check
            // for null.
            IList<ResultPointBase> levelResultPoints = null;
            if(_levelResultsMap.TryGetValue(levelId, out levelResultPoints)) {
                return levelResultPoints;
            }

            return null;
        }

        /// <summary>
        /// Given a Level Id gets the IList of ResultPoints for all the (View Visible) floors at that level.
        /// </summary>
        /// <param name="levelId"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        public IList<ResultPointBase> GetLevelFloorsResultPoints(ElementId levelId, View view) {
            // Collects the points of each visible floor on the level from floorResultsMap, so
            // MapResultPointsToRoomsAndFloors must have run first. The first floor's list is
            // returned as the same stored object; only when a second floor adds points is a new
            // concatenated list built. With no floor holding points the result is null.
            IList<ResultPointBase> resultPoints = null;
            // Linked models are not used when deciding which floors are visible.
            bool useLinked = false;
            IList<Floor> floors = GetFloorsAtLevel(levelId, view, useLinked);
            foreach(Floor floor in floors) {
                IList<ResultPointBase> floorResultPoints = GetFloorResultPoints(floor.Id);
                if(floorResultPoints != null) {
                    if(resultPoints == null) {
                        resultPoints = floorResultPoints;
                    } else {
                        resultPoints = resultPoints.Concat(floorResultPoints).ToList();
                    }
                }
            }

            return resultPoints;
        }

        /// <summary>
        /// Given a Room Id gets the IList of ResultPoints
        /// </summary>
        /// <param name="roomId"></param>
        /// <returns></returns>
        public IList<ResultPointBase> GetRoomResultPoints(ElementId roomId) {
            // roomResultsMap only holds rooms that received at least one point, so null here means
            // the room got no points in the last mapping run.
            IList<ResultPointBase> roomResultPoints = null;

            if(roomResultsMap.TryGetValue(roomId, out roomResultPoints)) {
                return roomResultPoints;
            }

            return null;
        }

        /// <summary>
        /// Given a Floor Id gets the IList of ResultPoints
        /// </summary>
        /// <param name="floorId"></param>
        /// <returns></returns>
        public IList<ResultPointBase> GetFloorResultPoints(ElementId floorId) {
            IList<ResultPointBase> floorResultPoints = null;

            // Same rule as for rooms: floorResultsMap holds only floors with at least one point,
            // so null means none.
            if(floorResultsMap.TryGetValue(floorId, out floorResultPoints)) {
                return floorResultPoints;
            }

            return null;
        }

        /// <summary>
        /// Not a pure query: it reloads _levelResultsMap from storage for the given type, dropping
        /// whatever level results were held before.
        /// </summary>
        public bool DoResultsExist(AnalysisType analysisType) {
            return LoadResultsFromStorage(analysisType);
        }

        /// <summary>
        /// True only for rooms that got at least one point in the last
        /// MapResultPointsToRoomsAndFloors run, because empty lists are removed before the map is
        /// filled.
        /// </summary>
        public bool DoesRoomHaveResults(ElementId roomId) {
            return roomResultsMap.ContainsKey(roomId);
        }


        #region Initial Results

        /// <summary>
        /// Use the Analysis Results to write Results to Rooms
        /// </summary>
        /// <param name="runJobsInfo">the analysis run</param>
        /// <param name="warnNoRoomPoints">true if no room received result points</param>
        /// <param name="viewSpd">the view used for the analysis</param>
        /// <param name="loadFromStorage">if true, load the level results from storage first</param>
        /// <param name="export">if true, export the point results to CSV</param>
        public void InitResults(AnalysisRunInfoLive runJobsInfo, out bool warnNoRoomPoints, View3D viewSpd, bool loadFromStorage = true, bool export = false) {
            // Runs the start-up sequence: optionally reload stored level points, note whether the
            // model has placed valid rooms, map points to rooms and floors (optionally exporting
            // CSV), and show a warning dialog when no room received or contained any point.
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name);
            RDALogger.LogMessage(RDALogger.MainLog, "- SavePointResultsLocal is " + export.ToString(), 0);

            // Stored before mapping so the floor visibility checks in GetFloorsAtLevel and the
            // phase filtering of included rooms use this view.
            _viewSpd = viewSpd;

            warnNoRoomPoints = false;

            // When loadFromStorage is false the caller must already have filled _levelResultsMap,
            // for example through SetLevelResults, or no level will have points to map.
            if(loadFromStorage) {
                LoadResultsFromStorage(runJobsInfo.AnalysisType);
            }

            // state if the model has any placed valid rooms
            doesModelHaveRooms = PlacedValidRooms.Any();

            // Get all rooms included in daylighting (with the appropriate queries)
            // and assign their results
            IEnumerable<RoomsWithElevation> roomsIncludedInDaylight = MapResultPointsToRoomsAndFloors(runJobsInfo, out warnNoRoomPoints, viewSpd, export);


            RDALogger.LogMessage(RDALogger.MainLog, "MapResultPointsToRoomsAndFloors() returned " + roomsIncludedInDaylight.Count().ToString() + " Rooms, warnNoRoomPoints is " + warnNoRoomPoints.ToString(), 1);

            // The dialog text starts with the standard message and is replaced per analysis type;
            // for the LEED-style types it depends on whether the model has no placed valid rooms
            // at all or has rooms of which none is included in daylighting. Any type not listed
            // keeps the standard text.
            if(warnNoRoomPoints) {
                RDALogger.LogMessage(RDALogger.MainLog, "No rooms defined.", 1);
                TaskDialog dialog = new TaskDialog(Resources.Title);
                dialog.TitleAutoPrefix = false;
                dialog.MainInstruction = Resources.WarnNoRoomsTitle;
                dialog.MainContent = Resources.WarnNoRoomsStdTypes;
                switch(runJobsInfo.AnalysisType) {
                case AnalysisType.sDA:
                case AnalysisType.sDAinsight:
                dialog.MainContent = Resources.WarnNoRoomsDaTypes;
                break;
                case AnalysisType.SolarAccess:
                dialog.MainContent = Resources.WarnNoRoomsSaTypes;
                break;
                case AnalysisType.Custom:
                case AnalysisType.DaylightFactor:
                case AnalysisType.LEED2009:
                case AnalysisType.LEEDv40:
                if(PlacedValidRooms.Count == 0) {
                    dialog.MainContent = Resources.WarnNoRoomsStdTypes;
                } else {
                    dialog.MainContent = Resources.WarnNoInclRoomsStdTypes;
                }
                break;
                }
                dialog.Show();
            }
        }

        /// <summary>
        /// Clears the Daylighting results by Clearing the ExtensibleStorage in added Level elements
        /// </summary>
        /// <returns></returns>  
        public bool ClearResultsFromStorage() {
            // Clears the stored points on every Level in the document, whether or not it is in
            // _levelResultsMap, and leaves the in-memory map untouched. An exception returns
            // false, and levels cleared before the failure stay cleared.
            bool bResult = false;
            try {
                FilteredElementCollector collector = new FilteredElementCollector(_revitDocument);
                var elements = collector.OfClass(typeof(Level)).ToElements();
                foreach(Level level in elements) {
                    ExtensibleStorageUtil.ClearLevelResults(this._revitDocument, level);
                }
                bResult = true;
            }
            catch {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Saves Daylighting results to the ExtensibleStorage in added Level elements
        /// </summary>
        /// <returns>Returns true if successful</returns>
        public bool SaveResultsToStorage() {
            // Writes each level's point list to that Level's storage; keys that do not resolve to
            // a Level are skipped. An exception returns false, but levels written before it keep
            // their new data.
            bool bResult = false;

            try {
                foreach(var result in _levelResultsMap) {
                    Level level = this._revitDocument.GetElement(result.Key) as Level;
                    if(level != null) {
                        ExtensibleStorageUtil.SetLevelResults(this._revitDocument, level, result.Value);
                    }
                }

                bResult = true;
            }
            catch {
            }

            return bResult;
        }

        /// <summary>
        /// Clears the aggregate results of the given analysis type
        /// </summary>
        /// <param name="analysisType"></param>
        public bool ClearAggregateResults(AnalysisType analysisType) {
            // Any exception from LARDataAccess is turned into false instead of reaching the
            // caller.
            bool bResult = false;

            try {
                bResult = LARDataAccess.ClearAggregateResults(this._revitDocument, analysisType);
            }
            catch {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Saves the aggregate results of each Level for the given analysis type
        /// </summary>
        /// <returns>Returns true if successful</returns>
        public bool SaveAggregateResultsToStorage(AnalysisType analysisType) {
            // Same pattern as SaveResultsToStorage but through aggregate storage tagged with the
            // analysis type; a failure part-way leaves earlier levels written and returns false.
            bool bResult = false;

            try {
                foreach(var result in _levelResultsMap) {
                    Level level = this._revitDocument.GetElement(result.Key) as Level;
                    if(level != null) {
                        LARDataAccess.SetAggregateLevelResult(this._revitDocument, level.Id, analysisType, result.Value);
                    }
                }

                bResult = true;
            }
            catch {
            }

            return bResult;
        }

        /// <summary>
        /// Retrieve results stored from an analysis
        /// </summary>
        /// <returns></returns>
        public bool LoadResultsFromStorage(AnalysisType analysisType = AnalysisType.None) {
            // The map is replaced at the start, so earlier results are gone even when nothing is
            // found. With a specific type each level gets that type's points; with None every
            // AnalysisType value is tried in the enum's declared order and the first non-empty
            // list per level is kept, so different levels can end up holding points of different
            // types.
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name);
            _levelResultsMap = new Dictionary<ElementId, IList<ResultPointBase>>();

            bool foundResults = false;

            FilteredElementCollector collector = new FilteredElementCollector(_revitDocument);
            var elements = collector.OfClass(typeof(Level)).ToElements();
            foreach(Level level in elements) {

                // Compares the enum's numeric values: any type declared with a value above None
                // takes the single-type path, and everything else tries all types.
                if(analysisType > AnalysisType.None) {
                    IList<ResultPointBase> results = GetLevelPointsFromStorage(analysisType, level);
                    // Only non-empty lists are stored, which MapResultPointsToRoomsAndFloors
                    // relies on when it takes Min and Max of the points' Z values.
                    if(results.Count > 0) {
                        _levelResultsMap[level.Id] = results;
                        foundResults = true;
                    }
                } else {
                    foreach(AnalysisType type in Enum.GetValues(typeof(AnalysisType))) {

                        // In the all-types branch a failure for one type is ignored and the next
                        // type is tried; the single-type branch above has no such guard.
                        try {

                            IList<ResultPointBase> results = GetLevelPointsFromStorage(type, level);
                            if(results.Count > 0) {
                                _levelResultsMap[level.Id] = results;
                                foundResults = true;

                                // we've found results so get out of the loop
                                break;
                            }
                        }
                        catch {
                        }
                    }
                }
            }

            return foundResults;
        }
        #endregion


        /// <summary>
        /// Finds the three fields by exact, case-sensitive name; any field not present stays null,
        /// and the caller reads points only when all three were found. If two fields shared a name,
        /// the last one in the list would win.
        /// </summary>
        public static void GetResultPointFieldsV2(Schema schema, out Field location, out Field illuminanceAM, out Field illuminancePM) {
            IList<Field> fields = schema.ListFields();
            location = null;
            illuminanceAM = null;
            illuminancePM = null;

            foreach(Field field in fields) {
                if(field.FieldName.CompareTo("Location") == 0) {
                    location = field;
                } else if(field.FieldName.CompareTo("Illuminance9am") == 0) {
                    illuminanceAM = field;
                } else if(field.FieldName.CompareTo("Illuminance3pm") == 0) {
                    illuminancePM = field;
                }
            }
        }

        /// <summary>
        /// Two storage routes: every type other than SolarAccess, sDA and sDAinsight is read from
        /// the level's own entity, whose "LevelResults" list holds one sub-entity per point with a
        /// location and two illuminance values; the three aggregate types are read through
        /// LARDataAccess. In the first route any exception is swallowed, so the caller gets the
        /// points read before the failure, possibly none.
        /// </summary>
        public IList<ResultPointBase> GetLevelPointsFromStorage(AnalysisType analysisType, Level level) {
            IList<ResultPointBase> results = new List<ResultPointBase>();
            // Get the Schema

            if(analysisType != AnalysisType.SolarAccess && analysisType != AnalysisType.sDA && analysisType != AnalysisType.sDAinsight) {
                try {
                    Schema schemaLevel = Schema.Lookup(ExtensibleStorageUtil.GuidLeedAnalysisResultsLevel);
                    if(schemaLevel == null) {
                        // This exception is caught a few lines below, so a missing schema just
                        // yields an empty list.
                        throw new Exception("LEEDAnalysisResultsLevel Schema not found");
                    }

                    Entity entityLevel = level.GetEntity(schemaLevel);
                    if(entityLevel != null) {
                        Schema schemaResult = Schema.Lookup(ExtensibleStorageUtil.GuidLEEDAnalysisResults);
                        if(schemaResult == null) {
                            throw new Exception("LEEDAnalysisResults Schema not found");
                        }

                        Field location;
                        Field illuminanceAM;
                        Field illuminancePM;
                        ResultsDataUtil.GetResultPointFieldsV2(schemaResult, out location, out illuminanceAM, out illuminancePM);

                        if((location != null) && (illuminanceAM != null) && (illuminancePM != null)) {
                            // The sub-entity list is read by field name from the level schema; its
                            // order becomes the order of the returned points.
                            IList<Entity> entities = entityLevel.Get<IList<Entity>>("LevelResults");

                            for(int i = 0; i < entities.Count; i++) {
                                Entity entityLeedResults = entities[i];

                                // Get Location
                                // Get Illuminance AM
                                // Get Illuminance PM       
                                XYZ xyzLocation = entityLeedResults.Get<XYZ>(location, DisplayUnitType.DUT_DECIMAL_FEET);
                                // Passing a display unit makes the API convert the stored value,
                                // so locations come back in decimal feet and both illuminances in
                                // lux.
                                double illuminance1 = entityLeedResults.Get<double>(illuminanceAM, DisplayUnitType.DUT_LUX);
                                double illuminance2 = entityLeedResults.Get<double>(illuminancePM, DisplayUnitType.DUT_LUX);

                                // The first illuminance comes from the 9am field and the second
                                // from the 3pm field, matching the AM and PM naming used in the
                                // room and floor statistics.
                                DaylightingResultPoint result = new DaylightingResultPoint(xyzLocation, illuminance1, illuminance2);
                                results.Add(result);
                            }
                        }
                    }
                }
                catch {
                }
            } else {
                // For aggregate types no exception is caught here, so a failure inside
                // LARDataAccess reaches the caller.
                results = LARDataAccess.GetAggregateLevelResults(_revitDocument, level.Id, analysisType);
            }

            return results;
        }

        // Utility to turn a date time string into certain formats
        public static string GetDateTimeStringFormatted(string time1, bool clearSky, string skyType = "Perez", bool includeLux = true) {
            // The input must match "yyyy-MM-dd H:mm:ss" exactly; otherwise the catch returns an
            // empty string. The hour is written with "htt" and lower-cased, so hour 15 gives "3pm"
            // and hour 9 gives "9am"; month 6, day 9 gives "6/9". Formatting uses the current
            // culture, so in a culture without AM/PM designators the suffix is empty.
            string timeFormatted = "";
            try {
                DateTime resultTime = DateTime.ParseExact(time1, "yyyy-MM-dd H:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                string hr = resultTime.ToString("htt").ToLower();
                string dt = resultTime.ToString("M/d");
                if(includeLux) {
                    if(clearSky) {
                        timeFormatted = string.Format(Resources.IlluminanceDate, dt, hr);
                    } else {
                        // A sky type other than "Perez" is appended directly after the formatted
                        // text with no separator added here.
                        if(string.Compare(skyType, "Perez") == 0) {
                            timeFormatted = string.Format(Resources.IlluminanceDateUserDef, dt, hr);
                        } else {
                            timeFormatted = string.Format(Resources.IlluminanceDateUserDef, dt, hr) + skyType;
                        }
                    }
                } else {
                    timeFormatted = string.Format("{0} {1}", dt, hr);
                }
            }
            catch {
            }

            return timeFormatted;
        }

        // Utility to turn a date time string into certain formats
        public static string GetTimeStringFormatted(string time1, bool clearSky, bool includeLux = true) {
            // The variable first holds the hour text and is then replaced by the full label built
            // from it; unlike GetDateTimeStringFormatted there is no sky type, so non-clear skies
            // always use the user-defined label.
            string timeFormatted = "";
            try {
                DateTime resultTime = DateTime.ParseExact(time1, "yyyy-MM-dd H:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                timeFormatted = resultTime.ToString("htt").ToLower();
                string dt = resultTime.ToString("M/d");
                if(includeLux) {
                    if(clearSky) {
                        timeFormatted = string.Format(Resources.IlluminanceDate, dt, timeFormatted);
                    } else {
                        timeFormatted = string.Format(Resources.IlluminanceDateUserDef, dt, timeFormatted);
                    }
                } else {
                    timeFormatted = string.Format("{0} {1}", dt, timeFormatted);
                }
            }
            catch {
            }

            return timeFormatted;
        }

        // Utility to turn a date time string into certain formats
        public static string GetDateStringFormatted(string time, bool shortForm) {
            // The short form gives month/day without padding; the long form uses the culture's
            // full month name and a two-digit day, so month 6, day 9 becomes the month's name
            // followed by "09".
            string timeFormatted = "";
            try {
                DateTime resultTime = DateTime.ParseExact(time, "yyyy-MM-dd H:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                if(shortForm) {
                    timeFormatted = resultTime.ToString("M/d");
                } else {
                    timeFormatted = resultTime.ToString("MMMM dd");
                }
            }
            catch {
            }

            return timeFormatted;
        }

        // Utility to turn a date time string into certain formats
        public static string GetHourStringFormatted(string time) {
            // Returns only the lower-cased hour, such as "3pm", or an empty string when the text
            // does not parse.
            string timeFormatted = "";
            try {
                DateTime resultTime = DateTime.ParseExact(time, "yyyy-MM-dd H:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                timeFormatted = resultTime.ToString("htt").ToLower();
            }
            catch {
            }

            return timeFormatted;
        }

        /// <summary>
        /// Given the analysis result map 
        /// Get all the levels present in the document
        /// minus the keys of the map (which contains the level which
        /// has results)
        /// </summary>
        /// <param name="orRooms">if true, also leave out levels without rooms</param>
        /// <returns></returns>
        public ICollection<ElementId> GetLevelIdsWithoutResults(bool orRooms = true) {

            // Starts from every Level and removes those that have results; with orRooms it also
            // removes levels that have no rooms at all. Example: L1 has results, L2 has rooms but
            // no results, L3 has neither: orRooms true gives [L2], false gives [L2, L3]. If the
            // map were null every level would be returned.
            FilteredElementCollector collector = new FilteredElementCollector(_revitDocument);
            ICollection<ElementId> elementIds = collector.OfClass(typeof(Level)).ToElementIds();
            ICollection<ElementId> levelsWithoutResults = new List<ElementId>(elementIds);

            FilteredElementCollector collectorRoom = new FilteredElementCollector(_revitDocument);
            RoomFilter roomFilter = new RoomFilter();
            // RoomFilter also returns unplaced rooms, so a level whose only rooms are unplaced
            // still counts as having rooms.
            ICollection<Element> rooms = collectorRoom.WherePasses(roomFilter).ToElements();

            if(_levelResultsMap != null) {
                foreach(ElementId levelId in elementIds) {
                    if(_levelResultsMap.ContainsKey(levelId)) {
                        if(levelsWithoutResults.Contains(levelId)) {
                            levelsWithoutResults.Remove(levelId);
                        }
                    } else {
                        if(orRooms && rooms.Where(r => r.LevelId == levelId).ToList().Count == 0) {
                            levelsWithoutResults.Remove(levelId);
                        }
                    }
                }
            }

            return levelsWithoutResults;
        }

        /// <summary>
        /// Given the analysis result map 
        /// Get all the levels present in the document
        /// where the keys of the map (which contains the level which
        /// has results) match the levels of rooms with results
        /// </summary>
        /// <param name="excludeLevelsWithoutRooms"></param>
        /// <returns></returns>
        public ICollection<ElementId> GetLevelIdsWithResults(bool excludeLevelsWithoutRooms = false) {

            // Returns, in collector order, the Levels that have an entry in _levelResultsMap; keys
            // that are not Levels in this document are ignored. With excludeLevelsWithoutRooms, a
            // level is kept only if ElevationRooms, which holds placed valid rooms only, has a
            // room on it.
            ICollection<ElementId> levelsWithResults = new List<ElementId>();

            if(_levelResultsMap != null) {

                FilteredElementCollector collector = new FilteredElementCollector(_revitDocument);
                ICollection<ElementId> elementIds = collector.OfClass(typeof(Level)).ToElementIds();
                foreach(ElementId levelId in elementIds) {
                    if(_levelResultsMap.ContainsKey(levelId)) {
                        bool include = true;
                        if(excludeLevelsWithoutRooms) {
                            if(ElevationRooms.Where(e => e.room.LevelId.IntegerValue == levelId.IntegerValue).Select(e => e.room.Id).Count() == 0) {
                                include = false;
                            }
                        }
                        if(include) {
                            levelsWithResults.Add(levelId);
                        }
                    }
                }
            }

            return levelsWithResults;
        }

        /// <summary>
        /// Returns the floor's own LevelId when it has one; the map fallback can only be reached
        /// after GetFloorsAtLevel has built floorLevelMap.
        /// </summary>
        public ElementId GetFloorLevel(Floor floor) {
            ElementId levelId = floor.LevelId;
            // MapLevelsAndFloors fills floorLevelMap only for floors with a valid LevelId, so a
            // floor without a level that is not in the map keeps InvalidElementId.
            if(levelId == ElementId.InvalidElementId && floorLevelMap != null && floorLevelMap.ContainsKey(floor.Id)) {
                levelId = floorLevelMap[floor.Id];
            }
            return levelId;
        }

        /// <summary>
        /// The two maps are built on the first call and then reused, so floors added to the model
        /// later are not listed. Ids that no longer resolve to a Floor are skipped, a level with no
        /// floors gives an empty list, and with a view only floors that ViewUtil reports as visible
        /// are kept.
        /// </summary>
        public IList<Floor> GetFloorsAtLevel(ElementId levelId, View view = null, bool useLinked = false) {

            if(levelFloorMap == null || floorLevelMap == null) {
                MapLevelsAndFloors();
            }

            IList<Floor> floors = new List<Floor>();

            IList<ElementId> floorIds = null;
            if(levelFloorMap.TryGetValue(levelId, out floorIds)) {
                foreach(ElementId floorId in floorIds) {
                    Floor floor = _revitDocument.GetElement(floorId) as Floor;
                    if(floor != null) {
                        if(null == view) {
                            floors.Add(floor);
                        } else {
                            if(ViewUtil.IsFloorVisibleInView(floor, view, useLinked)) {
                                floors.Add(floor);
                            }
                        }
                    }
                }
            }

            return floors;

        }

        public Int32 GetNumFloorsAtLevel(ElementId levelId, View view = null, bool useLinked = false) {
            // Unlike GetFloorsAtLevel this queries the document afresh on every call instead of
            // using the cached maps.
            FilteredElementCollector collectorFloors = new FilteredElementCollector(_revitDocument);
            IList<Element> allFloors = collectorFloors.OfClass(typeof(Floor)).ToElements().Where(f => f.LevelId == levelId).ToList();


            if(useLinked) {
                FilteredElementCollector collectorLinks = new FilteredElementCollector(_revitDocument);
                foreach(Element elem in collectorLinks.OfCategory(BuiltInCategory.OST_RvtLinks)) {
                    if(elem is RevitLinkInstance) {
                        try {
                            Document linkedDoc = ((RevitLinkInstance)elem).GetLinkDocument();
                            if(linkedDoc != null && linkedDoc.IsLinked) {
                                FilteredElementCollector collectorLinkedDoc = new FilteredElementCollector(linkedDoc);
                            }
                        }
                        catch {
                        }
                    }
                }
            }

            // The count covers floors of this document whose LevelId equals levelId; with a view,
            // only those that ViewUtil reports as visible are counted, and useLinked is passed on
            // to that check.
            int count = 0;
            if(null == view) {
                return allFloors.Count;
            } else {
                foreach(Element floor in allFloors) {
                    if(ViewUtil.IsFloorVisibleInView(floor, view, useLinked)) {
                        ++count;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Throws, with a message meant for the user, when a level-based floor belongs to the
        /// design option that is currently active and that option is secondary. Floors in the main
        /// model, in primary options, or in secondary options that are not active pass.
        /// </summary>
        public static void CheckAnyFloorsActiveSecondaryDesignOption(Document doc) {
            FilteredElementCollector collectorFloors = new FilteredElementCollector(doc);
            foreach(Floor floor in collectorFloors.OfClass(typeof(Floor)).ToElements()) {
                if(floor.LevelId != ElementId.InvalidElementId && floor.DesignOption != null && !floor.DesignOption.IsPrimary) {
                    ElementId activeDesignOptionId = DesignOption.GetActiveDesignOptionId(doc);
                    // An invalid or null active id means no design option is active, so the floor
                    // is not rejected.
                    if(null != activeDesignOptionId && activeDesignOptionId != ElementId.InvalidElementId &&
                        activeDesignOptionId.IntegerValue == floor.DesignOption.Id.IntegerValue &&
                        !(doc.GetElement(activeDesignOptionId) as DesignOption).IsPrimary) {
                        throw new System.Exception("Unable to support Floors in an Active Secondary Design Option.  In Manage > Design Options, please make the Design Option primary, or change the Active Design Option, or select the Main Model.");
                    }
                }
            }
        }

        /// <summary>
        /// Builds two inverse maps in one pass, for example floors F1 and F2 on L1 give
        /// levelFloorMap[L1] = [F1, F2] and floorLevelMap[F1] = floorLevelMap[F2] = L1. Floors
        /// without a level appear in neither map, so GetFloorsAtLevel never returns them.
        /// </summary>
        void MapLevelsAndFloors() {
            levelFloorMap = new Dictionary<ElementId, IList<ElementId>>();
            floorLevelMap = new Dictionary<ElementId, ElementId>();
            FilteredElementCollector collectorFloors = new FilteredElementCollector(_revitDocument);
            foreach(Floor floor in collectorFloors.OfClass(typeof(Floor)).ToElements()) {
                if(floor.LevelId != ElementId.InvalidElementId) {
                    floorLevelMap.Add(floor.Id, floor.LevelId);
                    IList<ElementId> floorsAtLevel = null;
                    if(!levelFloorMap.TryGetValue(floor.LevelId, out floorsAtLevel)) {
                        floorsAtLevel = new List<ElementId>();
                    }
                    floorsAtLevel.Add(floor.Id);
                    levelFloorMap[floor.LevelId] = floorsAtLevel;
                }
            }
        }
        /// <summary>
        /// Tests each top face of the floor; a face onto which the point projects counts as
        /// containing it, unless the buffer check finds the point too close to that face's edges.
        /// The value from the last top face that accepts a projection decides the result, and
        /// buffer set to false skips the edge test for this call.
        /// </summary>
        public bool IsPointInFloorBounds(XYZ pt, Floor floor, bool buffer = true) {

            bool bPointIsInFloorBoundary = false;

            // 3D Model:
            // 1) Extrusion/Model In Place: should be able to just do floor.FindFace() and if found, it is found.  floor.FindFace() does not work in 2021 without Extrusions
            // 2) Levels: we need to get all Faces of the Floor, and check if the point is within (2D geom and project)            
            Face faceFloor = null; // assign floor top face 
            foreach(Reference floorFaceFound in HostObjectUtils.GetTopFaces(floor)) {
                faceFloor = _revitDocument.GetElement(floorFaceFound).GetGeometryObjectFromReference(floorFaceFound) as Face;
                if(faceFloor != null) {

                    IntersectionResult result = faceFloor.Project(pt);
                    if(result != null) {
                        if(result.UVPoint != null) {
                            bool pointNearFaceEdges = false;
                            if(buffer && EdgeBuffer > 0) {
                                pointNearFaceEdges = IsPointWithinDistOfFaceEdges(faceFloor, pt);
                            }
                            // A successful projection means inside, unless the point lies near an
                            // edge, in which case it is treated as outside.
                            bPointIsInFloorBoundary = pointNearFaceEdges ? false : true;
                        }
                    }
                }
            }

            return bPointIsInFloorBoundary;
        }

        /// <summary>
        /// Projects the point onto the face and measures the distance from that projected point to
        /// every edge curve of every loop, returning true as soon as one is below EdgeBuffer.
        /// Example: EdgeBuffer 1.0 and a projected point 0.5 from a boundary edge gives true. A
        /// null face or a point that does not project gives false.
        /// </summary>
        public bool IsPointWithinDistOfFaceEdges(Face face, XYZ pt) {
            IntersectionResult projection = (face != null) ? face.Project(pt) : null;
            if(projection != null) {
                XYZ facePt = projection.XYZPoint;
                foreach(CurveLoop curveLoop in face.GetEdgesAsCurveLoops()) {
                    foreach(Curve curve in curveLoop) {
                        if(curve.Distance(facePt) < EdgeBuffer) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the bottom face of the room's geometry; any successful projection counts as inside,
        /// and no UV range or edge test is applied.
        /// </summary>
        public bool IsPointInRoomFaceBounds(XYZ pt, Room room) {
            bool bPointIsInRoomBoundary = false;

            Face faceRoom = ViewUtil.GetBottomFaceOfRoom(room);
            if(faceRoom != null) {
                IntersectionResult result = faceRoom.Project(pt);
                if(result != null) {
                    if(result.UVPoint != null) {
                        bPointIsInRoomBoundary = true;   //skip the UV check
                    }
                }
            }

            return bPointIsInRoomBoundary;
        }

        /// <summary>
        /// The result depends only on Room.IsPointInRoom for the given point; a null room gives
        /// false.
        /// </summary>
        private bool IsPointInRoom(ElementId levelId, Room room, XYZ resultPt, double planeHeightInFeet) {
            bool bPointIsInRoom = false;

            if(room != null) {
                // Do a more complicated check to ensure that the point fits within the boundary of room.
                if(room.IsPointInRoom(resultPt)) {
                    bPointIsInRoom = true;
                }
            }

            return bPointIsInRoom;
        }
        /// <summary>
        /// Get set of Rooms that are to contribute to this analysis:
        /// - Check that the Room is included in daylighting, as set in the Room Properties per room
        /// - Check that the Room is valid in the View phase, if rooms exist in that phase
        /// </summary>
        /// <param name="view">Check that the Room is valid in the phase of the View</param>
        /// <returns></returns>
        private ICollection<RoomsWithElevation> GetRoomsIncludedInDaylighting(View view = null) {
            // Filters ElevationRooms down to rooms flagged as included in daylighting. Phase
            // filtering is used only when the view's phase has at least one room; if the view is
            // null or its phase has no rooms, every included room is kept whatever its phase.
            ICollection<RoomsWithElevation> roomsIncludedInDaylighting = new List<RoomsWithElevation>();

            bool usingPhaseFiltering = false;
            ElementId phaseId = ((view != null)) ? ViewUtil.GetPhaseIdForView(view) : ElementId.InvalidElementId;
            // Counts come from ElevationRooms, so only placed valid rooms decide whether the
            // view's phase has rooms.
            Dictionary<ElementId, int> phaseRoomsCount = GetPhaseRoomCount();
            if((phaseRoomsCount.Any()) && (phaseId != ElementId.InvalidElementId) && (phaseRoomsCount.ContainsKey(phaseId))) {
                usingPhaseFiltering = true;
            }

            foreach(RoomsWithElevation elevationRoom in ElevationRooms) {
                Room room = elevationRoom.room;

                if(SharedParamUtil.IsRoomIncludedInDaylighting(room)) {
                    if(!usingPhaseFiltering) {
                        roomsIncludedInDaylighting.Add(elevationRoom);
                    } else {
                        if(ViewUtil.IsRoomValidInPhase(phaseId, room)) {
                            roomsIncludedInDaylighting.Add(elevationRoom);
                        }
                    }
                }
            }

            RDALogger.LogMessage(RDALogger.MainLog, "- " + roomsIncludedInDaylighting.Count.ToString() + " RoomIncludedInDaylighting in doc", 1);
            return roomsIncludedInDaylighting;
        }

        /// <summary>
        /// Counts ElevationRooms per value of the room's phase parameter, for example three rooms
        /// in phase A and one in phase B give {A: 3, B: 1}.
        /// </summary>
        public Dictionary<ElementId, int> GetPhaseRoomCount() {
            var phaseRoomCount = new Dictionary<ElementId, int>();
            foreach(RoomsWithElevation roomWithElevation in ElevationRooms) {
                ElementId phId = ModelUtil.GetParameterAsId(roomWithElevation.room, BuiltInParameter.ROOM_PHASE);
                if(phaseRoomCount.ContainsKey(phId)) {
                    phaseRoomCount[phId]++;
                } else {
                    phaseRoomCount[phId] = 1;
                }
            }
            return phaseRoomCount;
        }

        /// <summary>
        /// Same count but over a fresh GetPlacedValidRooms call on the given document, which also
        /// writes its summary lines to the log each time.
        /// </summary>
        public static Dictionary<ElementId, int> GetPhaseRoomCount(Document doc) {
            var phaseRoomCount = new Dictionary<ElementId, int>();
            ICollection<Element> pVRooms = GetPlacedValidRooms(doc);
            foreach(Room room in pVRooms) {
                ElementId phId = ModelUtil.GetParameterAsId(room, BuiltInParameter.ROOM_PHASE);
                if(phaseRoomCount.ContainsKey(phId)) {
                    phaseRoomCount[phId]++;
                } else {
                    phaseRoomCount[phId] = 1;
                }
            }
            return phaseRoomCount;
        }


        /// <summary>
        /// Get all rooms present in the document
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static ICollection<Element> GetAllRooms(Document document) {
            // RoomFilter returns every room element, placed or not.
            FilteredElementCollector collector = new FilteredElementCollector(document);
            RoomFilter roomFilter = new RoomFilter();
            return collector.WherePasses(roomFilter).ToElements();
        }

        /// <summary>
        /// Get all placed rooms in the document
        /// Rooms that are placed have an area of > 0
        /// Unplaced rooms have an area of 0
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static ICollection<Element> GetPlacedRooms(Document document) {
            // An unplaced room has an area of zero, so the Area > 0 test removes it; no geometry
            // or phase check is made here.
            ICollection<Element> placedRooms = new List<Element>();
            var allRooms = GetAllRooms(document);
            foreach(Room room in allRooms) {
                if(room.Area > 0) {
                    placedRooms.Add(room);
                }
            }

            return placedRooms;
        }


        /// <summary>
        /// A placed valid room is a room with placed geometry in the document and valid in the phase of the passed view
        /// A placed room has an area > 0
        /// </summary>
        /// <param name="document"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        public static ICollection<Element> GetPlacedValidRooms(Document document, View view = null, List<int> levelIds = null, bool report = false) {
            // A room is kept when its area is positive, its level's integer id is in levelIds (or
            // levelIds is null), ViewUtil finds Z extents for its closed shell, and, with a view,
            // it is valid in the view's phase. Rooms failing only the geometry test are logged and
            // counted as corrupt when report is set; the summary lines are logged on every call.
            ICollection<Element> placedValidRooms = new List<Element>();

            double zmin, zmax;
            int corruptCount = 0;
            var allRooms = GetAllRooms(document);

            foreach(Room room in allRooms) {
                if(room.Area > 0) {
                    if((levelIds == null) || (levelIds.Contains(room.LevelId.IntegerValue))) {
                        if(ViewUtil.GetGeometryExtents(room.ClosedShell, out zmin, out zmax)) {
                            if(null == view) {
                                placedValidRooms.Add(room);
                            } else if(ViewUtil.IsRoomValidInPhase(ViewUtil.GetPhaseIdForView(view), room)) {
                                placedValidRooms.Add(room);
                            }
                        } else if(report) {
                            RDALogger.LogMessage(RDALogger.MainLog, "- " + room.Name + ", Id " + room.Id.ToString() + " geometry is corrupt", 3);
                            ++corruptCount;
                        }
                    }
                }
            }
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name);
            RDALogger.LogMessage(RDALogger.MainLog, "- View Phase check is " + (view != null).ToString(), 1);
            RDALogger.LogMessage(RDALogger.MainLog, "- " + allRooms.Count.ToString() + " Rooms in doc", 1);
            RDALogger.LogMessage(RDALogger.MainLog, "  (" + placedValidRooms.Count.ToString() + " Valid Placed Rooms)", 1);
            RDALogger.LogMessage(RDALogger.MainLog, "  (" + corruptCount.ToString() + " Corrupt Rooms)", 1);

            return placedValidRooms;
        }

        public ICollection<ElementId> GetPlacedRoomIdsAtLevel(ElementId levelId, View view = null) {

            return GetPlacedRoomsAtLevel(levelId, view).Select(r => r.Id).ToList();
        }

        /// <summary>
        /// Gets the placed valid Rooms on the Level, filtered by the phase of the view if given
        /// </summary>
        /// <param name="levelId"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        public IList<Room> GetPlacedRoomsAtLevel(ElementId levelId, View view = null) {
            // Starts from the cached PlacedValidRooms, which were collected without a view, and
            // applies the view's phase here when a view is given.
            List<Room> rooms = null;
            if(null == view) {
                rooms = PlacedValidRooms.Where(r => r.LevelId == levelId).Cast<Room>().ToList();
            } else {
                ElementId phaseId = ViewUtil.GetPhaseIdForView(view);
                List<Room> validRooms = new List<Room>();
                foreach(Room room in PlacedValidRooms.Where(r => r.LevelId == levelId).Cast<Room>()) {
                    if(ViewUtil.IsRoomValidInPhase(phaseId, room)) {
                        validRooms.Add(room);
                    }
                }
                rooms = validRooms;
            }

            return rooms;
        }

        public ICollection<ElementId> GetRoomIdsAtLevelElevation(ElementId levelId, View view = null) {

            return GetRoomsAtLevelElevation(levelId, view).Select(r => r.Id).ToList();
        }

        /// <summary>
        /// Gets the placed valid Rooms whose Location Point lies near the Level elevation
        /// </summary>
        /// <param name="levelId"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        public IList<Room> GetRoomsAtLevelElevation(ElementId levelId, View view = null) {

            IList<Room> rooms = new List<Room>();
            // Rooms count as being at the level when their Location point is within 3 feet of the
            // level's elevation, either above or below. Example: level at 10.0 keeps a room whose
            // point is at 11.5 and drops one at 13.5. The room's location is assumed to be a
            // LocationPoint.
            double levelZ = (_revitDocument.GetElement(levelId) as Level).Elevation;

            foreach(Element element in PlacedValidRooms) {
                if(element is Room) {
                    Room room = element as Room;

                    // Note, this checks elevations of the Location Point, prehaps we need to check Level
                    double pointZ = (room.Location as LocationPoint).Point.Z;

                    // For whatever reason, when using Level-Based Rooms, the Location Point is not on the Level it's associated to
                    // So we need to compare the absolute value of Z since a small offset is okay
                    if(Math.Abs(pointZ - levelZ) < 3) {
                        if(null == view) {
                            rooms.Add(room);
                        } else {
                            if(ViewUtil.IsRoomValidInPhase(ViewUtil.GetPhaseIdForView(view), room)) {
                                rooms.Add(room);
                            }
                        }
                    }
                }
            }

            return rooms;
        }

        /// <summary>
        /// Get Rooms that intersect with the respective Level (so that rooms can fall between levels via elevation properties)        
        /// Note that Results are read at a particular level, and so should be placed in a Map that assigns to Levels
        /// We instead want to write the Level Results to Rooms.  
        /// So we need to map the read Level Results back to these Rooms in a Level based on the Room elevation ranges.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<RoomsWithElevation> GetRoomsWithElevation() {
            // Takes each placed valid room's lowest and highest horizontal planar face heights
            // from its closed shell as the room's vertical span. Example: a room with a bottom
            // face at 0 and a top face at 10 gets zmin 0 and zmax 10.
            // MapResultPointsToRoomsAndFloors compares these spans with the Z range of each
            // level's points.
            List<RoomsWithElevation> roomsWithElevation = new List<RoomsWithElevation>();

            // Note that we're getting elevations from the Room Geometry
            // It is also possible to use the Level Id and Offset properties - those should be equivalent to the geometry
            // 
            // Note that a Room may be on more than one Level

            foreach(Element element in PlacedValidRooms) {
                if(element is Room) {
                    Room room = element as Room;
                    bool bHasRoomGeo = false;
                    double rzmin = Double.MaxValue;
                    double rzmax = Double.MinValue;

                    GeometryElement geoelement = room.ClosedShell;
                    if(geoelement != null) {
                        foreach(GeometryObject geomObj in geoelement) {
                            Solid geomSolid = geomObj as Solid;

                            if(geomSolid != null) {
                                foreach(Face geomRoomFace in geomSolid.Faces) {
                                    if(geomRoomFace is PlanarFace) {
                                        PlanarFace geomPlanarRoomFace = geomRoomFace as PlanarFace;
                                        // A normal within 0.01 of straight up or straight down
                                        // marks a horizontal face; the face origin lies on its
                                        // plane, so its Z is the face's height.
                                        if(Math.Abs(geomPlanarRoomFace.FaceNormal.Z - 1) < 0.01 ||
                                            Math.Abs(geomPlanarRoomFace.FaceNormal.Z + 1) < 0.01) {
                                            if(geomPlanarRoomFace.Origin.Z < rzmin) {
                                                rzmin = geomPlanarRoomFace.Origin.Z;
                                            }
                                            if(geomPlanarRoomFace.Origin.Z > rzmax) {
                                                rzmax = geomPlanarRoomFace.Origin.Z;
                                            }
                                            bHasRoomGeo = true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The phase is stored alongside the span so it can be read later without going
                    // back to the room's parameters.
                    ElementId phId = ModelUtil.GetParameterAsId(room, BuiltInParameter.ROOM_PHASE);
                    if(bHasRoomGeo) {
                        roomsWithElevation.Add(new RoomsWithElevation(room, rzmin, rzmax, phId));
                    } else {
                        // Some rooms have Result Points, but are no longer placed or valid
                        roomsWithElevation.Add(new RoomsWithElevation(room, Double.MinValue, Double.MaxValue, phId));
                        RDALogger.LogMessage(RDALogger.MainLog, "* Adding ElevationRoom without found geometry: [" + room.Id.ToString() + "]", 1);
                    }
                }
            }

            return roomsWithElevation;
        }

        /// <summary>
        /// A value type, so copies taken from ElevationRooms or from query results are independent;
        /// zmin and zmax are in feet, and a room without horizontal faces carries the full double
        /// range so it overlaps every level.
        /// </summary>
        public struct RoomsWithElevation {
            public Autodesk.Revit.DB.Architecture.Room room;
            public double zmax;
            public double zmin;
            public ElementId phId;

            public RoomsWithElevation(Autodesk.Revit.DB.Architecture.Room rm, double zmn, double zmx, ElementId pid) {
                room = rm;
                zmax = zmx;
                zmin = zmn;
                phId = pid;
            }
        }

        /// <summary>
        /// Both branches sort from highest to lowest; top chooses the room's upper face height as
        /// the key, otherwise the lower face height is used.
        /// </summary>
        public IEnumerable<RoomsWithElevation> OrderRoomsByElevation(bool top = false, bool descending = false) {
            if(!top) {
                return ElevationRooms.OrderByDescending(rm => rm.zmin);
            } else {
                return ElevationRooms.OrderByDescending(rm => rm.zmax);
            }
        }

        /// <summary>
        /// Match Results Points to Rooms and Floors based on their Z, Room.IsPointInRoom() and the Floor top faces, and stores them per room and floor.
        /// </summary>
        /// <param name="runJobsInfo"></param>
        /// <returns></returns>
        public IEnumerable<RoomsWithElevation> MapResultPointsToRoomsAndFloors(AnalysisRunInfoLive runJobsInfo, out bool warnNoRoomPoints, View3D viewSpd, bool export = false) {
            // For every level with points, finds included rooms whose vertical span overlaps the
            // points' Z range and the level's floors visible in the view, then gives each point to
            // at most one room and at most one floor. Empty lists are dropped before the room and
            // floor maps are filled, CSV export is optional, and the returned collection holds all
            // included rooms, whether or not they got points.
            _viewSpd = viewSpd;
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name);
            Stopwatch swTotal = new Stopwatch();
            Stopwatch swOnLevel = new Stopwatch();
            Stopwatch swExport = new Stopwatch();
            Stopwatch swSaveStorage = new Stopwatch();

            // Both maps are rebuilt from scratch on every call, so results from an earlier run do
            // not carry over.
            roomResultsMap = new Dictionary<ElementId, IList<ResultPointBase>>();
            floorResultsMap = new Dictionary<ElementId, IList<ResultPointBase>>();

            Dictionary<ElementId, IList<ResultPointBase>> tempRoomResultsMap = new Dictionary<ElementId, IList<ResultPointBase>>();
            Dictionary<ElementId, IList<ResultPointBase>> tempFloorResultsMap = new Dictionary<ElementId, IList<ResultPointBase>>();

            // Iterate over Levels and Find the Rooms within the bounds of each Level Elevation
            FilteredElementCollector collectorLevels = new FilteredElementCollector(_revitDocument);
            IList<Element> levels = collectorLevels.OfClass(typeof(Level)).ToElements();
            // Only a provisional value; it is recomputed at the end, so callers should read it
            // only after the method returns.
            warnNoRoomPoints = true;
            bool warnPointsOnOurLevels = false;
            swTotal.Reset();
            swTotal.Start();

            var roomsInDaylight = GetRoomsIncludedInDaylighting(this._viewSpd);
            // Every included room gets an empty list up front because the assignment step adds to
            // tempRoomResultsMap by key, and rooms are only ever taken from this same collection.
            foreach(var room in roomsInDaylight) {
                tempRoomResultsMap[room.room.Id] = new List<ResultPointBase>();
            }

            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name + " for " + levels.Count.ToString() + " Levels", 1);
            RDALogger.LogMessage(RDALogger.MainLog, "- Export is " + export.ToString(), 1);
            swExport.Reset();
            swSaveStorage.Reset();
            foreach(Level level in levels) {
                IList<ResultPointBase> levelResults = null;
                // Levels without an entry in _levelResultsMap are skipped and only logged.
                _levelResultsMap.TryGetValue(level.Id, out levelResults);
                if(levelResults != null) {
                    swOnLevel.Reset();
                    swOnLevel.Start();
                    double resultsElMin = Double.MaxValue;
                    double resultsElMax = Double.MinValue;

                    // Min and Max need at least one point, so an empty list stored for a level
                    // would throw here.
                    var elevations = from result in levelResults
                                     select result.Location.Z;
                    resultsElMin = elevations.Min();
                    resultsElMax = elevations.Max();

                    RDALogger.LogMessage(RDALogger.MainLog, "Working on Level [" + level.Name + "]", 2);
                    RDALogger.LogMessage(RDALogger.MainLog, "- " + levelResults.Count.ToString() + " Points", 2);
                    RDALogger.LogMessage(RDALogger.MainLog, "- Point Z-range " + resultsElMin.ToString("F2") + " to " + resultsElMax.ToString("F2"), 2);

                    RDALogger.LogMessage(RDALogger.MainLog, "- " + roomsInDaylight.Count().ToString() + " Total Daylighting Rooms", 2);
                    // use result points in Level range and don't worry about whether room is or isn't on a Level
                    List<RoomsWithElevation> roomsIntersectingWithResultsPointsZ = roomsInDaylight.Where(x => x.zmin <= resultsElMax && x.zmax >= resultsElMin).ToList();

                    // A room joins this level's candidates when its span overlaps the points' Z
                    // range. Example: points between 3.0 and 3.5 match a room spanning 0 to 10 but
                    // not one spanning 12 to 22, whatever level either room is on.
                    List<RoomsWithElevation> roomsOnLevelWithResultsPointsZ = new List<RoomsWithElevation>();
                    roomsOnLevelWithResultsPointsZ.AddRange(roomsIntersectingWithResultsPointsZ.Where(r => r.room.LevelId == level.Id));
                    int roomsOnLevel = roomsOnLevelWithResultsPointsZ.Count();
                    RDALogger.LogMessage(RDALogger.MainLog, "  (" + roomsOnLevelWithResultsPointsZ.Count.ToString() + " Daylighting Rooms spanning Point Z-range on Level)", 2);
                    // Rooms on this level are placed ahead of overlapping rooms from other levels,
                    // so with the break below a point inside both goes to the room on this level.
                    roomsOnLevelWithResultsPointsZ.AddRange(roomsIntersectingWithResultsPointsZ.Where(r => r.room.LevelId != level.Id));
                    RDALogger.LogMessage(RDALogger.MainLog, "  (" + (roomsOnLevelWithResultsPointsZ.Count - roomsOnLevel).ToString() + " Daylighting Rooms spanning Point Z-range not on Level)", 2);

                    // Floors come from the cached level map and are filtered by visibility in the
                    // analysis view.
                    IList<Floor> floorsOnLevel = GetFloorsAtLevel(level.Id, _viewSpd);
                    foreach(Floor floor in floorsOnLevel) {
                        // Each floor's list is created fresh when its level is processed;
                        // floorLevelMap gives each floor one level, so no list is reset after it
                        // has been filled.
                        tempFloorResultsMap[floor.Id] = new List<ResultPointBase>();
                    }
                    RDALogger.LogMessage(RDALogger.MainLog, "- " + floorsOnLevel.Count.ToString() + " Floors", 2);

                    // intersections
                    foreach(ResultPointBase levelResult in levelResults) {
                        // Room Analysis
                        foreach(RoomsWithElevation room in roomsOnLevelWithResultsPointsZ) {              
                            // Room.IsPointInRoom tests the room's 3D volume, so the point's height
                            // matters, not just its plan position.
                            if(room.room.IsPointInRoom(levelResult.Location)) {
                                // Set as soon as a point lies inside any room, even if the edge
                                // buffer then rejects it, so the final warning is not raised for a
                                // model whose rooms are only excluded by the buffer.
                                warnPointsOnOurLevels = true;
                                bool pointNearRoomEdges = false;
                                if(EdgeBuffer > 0) {
                                    // The buffer is measured against the room's bottom face, so
                                    // points near walls on that face are kept out of the room's
                                    // list.
                                    pointNearRoomEdges = IsPointWithinDistOfFaceEdges(ViewUtil.GetBottomFaceOfRoom(room.room), levelResult.Location);
                                }
                                if(!pointNearRoomEdges) {
                                    tempRoomResultsMap[room.room.Id].Add(levelResult);
                                    // The first room that accepts the point keeps it; a point
                                    // rejected by the buffer in one room is still tested against
                                    // the remaining rooms.
                                    break;  // no need to check other rooms
                                }
                            }
                        }
                        // end room loop

                        // Floor Analysis
                        foreach(Floor floor in floorsOnLevel) {
                            // Floor assignment is independent of room assignment, so one point can
                            // be in both a room list and a floor list; the first floor that
                            // accepts it wins.
                            if(IsPointInFloorBounds(levelResult.Location, floor)) {
                                tempFloorResultsMap[floor.Id].Add(levelResult);
                                break;
                            }
                        }
                        // end floor loop
                    } // end results loop

                    swOnLevel.Stop();
                    RDALogger.LogMessage(RDALogger.MainLog, "- " + (swOnLevel.ElapsedMilliseconds / 1000.0).ToString("F2") + "s for Level", 2);
                    swOnLevel.Reset();
                } else {
                    RDALogger.LogMessage(RDALogger.MainLog, "No results for Level [" + level.Name + "]", 2);
                }
            } // end level foreach look

            // purge empty results lists
            foreach(var keyIdList in tempRoomResultsMap.Where(x => x.Value.Count > 0).ToList()) {
                // Only non-empty lists are copied, which is why GetRoomResultPoints returns null
                // and DoesRoomHaveResults returns false for rooms that got no points.
                roomResultsMap.Add(keyIdList.Key, keyIdList.Value);
            }
            foreach(var keyIdList in tempFloorResultsMap.Where(x => x.Value.Count > 0).ToList()) {
                floorResultsMap.Add(keyIdList.Key, keyIdList.Value);
            }

            swTotal.Stop();
            RDALogger.LogMessage(RDALogger.MainLog, "- " + (swTotal.ElapsedMilliseconds / 1000.0).ToString("F2") + "s for all Levels", 1);


            swTotal.Reset();

            // Export runs after the final maps are filled, so the CSV reflects exactly the points
            // kept in the room and floor maps; the same Custom-or-DaylightFactor flag is passed to
            // both ExportUtil calls.
            if(export) {
                RDALogger.LogMessage(RDALogger.MainLog, "Running export of points to CSV", 1);
                swTotal.Start();
                // now, do a bunch of loops - sort and write
                List<List<string>> totalCsvLines = new List<List<string>>();
                List<List<string>> csvRoomLines = new List<List<string>>();
                List<List<string>> csvFloorLines = new List<List<string>>();

                foreach(Level level in levels) {
                    IList<Floor> floorsOnLevel = GetFloorsAtLevel(level.Id, _viewSpd);
                    // Every included room is passed for every level, not only rooms on that level,
                    // together with the level itself and its visible floors.
                    IEnumerable<Room> roomsOnLevel = roomsInDaylight.Select(d => d.room);
                    ExportUtil.AddResultsToLists(level, floorsOnLevel, roomsOnLevel, roomResultsMap, floorResultsMap, runJobsInfo.AnalysisType == AnalysisType.Custom || runJobsInfo.AnalysisType == AnalysisType.DaylightFactor, ref totalCsvLines, ref csvRoomLines, ref csvFloorLines);
                }
                // A run name set by the user takes priority; otherwise the display name of the
                // analysis type is used.
                string filename = string.IsNullOrEmpty(runJobsInfo.UserRunName) ? AnalysisUtil.AnalysisTypeDisplayNameMap[runJobsInfo.AnalysisType] : runJobsInfo.UserRunName;
                // Colons and slashes are replaced with underscores so the timestamp can be used
                // inside a file name.
                string datestring = runJobsInfo.GetAnalysisTimeStamp().Replace(":", "_").Replace("/", "_");
                ExportUtil.WriteListsToCsv(filename, datestring, runJobsInfo.AnalysisType == AnalysisType.Custom  || runJobsInfo.AnalysisType == AnalysisType.DaylightFactor, totalCsvLines, csvRoomLines, csvFloorLines);

                swTotal.Stop();
                RDALogger.LogMessage(RDALogger.MainLog, "- " + (swTotal.ElapsedMilliseconds / 1000.0).ToString("F2") + "s to write export csv data", 1);
                swTotal.Reset();
            }

            // The warning is raised only when no room got a point and no point was even inside a
            // room; for instance, a run where every in-room point was rejected by the buffer gives
            // false.
            warnNoRoomPoints = (roomResultsMap.Count == 0 && !warnPointsOnOurLevels);

            // Returns all included rooms, so its count can be larger than the number of rooms with
            // points.
            return roomsInDaylight;
        }

        /// <summary>
        /// RESULTS BY ROOM (NO FLOORS)
        /// Analyzes results with room data and populates map with information about rooms.
        /// </summary>
        /// <returns>true if successful</returns>
        public bool CalcRoomResults(AnalysisRunInfoLive runJobsInfo) {
            // Clears RoomResults and then calls the per-room calculation that matches the analysis
            // type. A type with no case, such as None, leaves RoomResults empty and returns false.
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name);
            Stopwatch sw = new Stopwatch();
            sw.Reset();
            sw.Start();
            bool bResult = false;

            runJobsInfo.RoomResults.Clear();

            switch(runJobsInfo.AnalysisType) {
            case AnalysisType.Custom:
            case AnalysisType.DaylightFactor:
            case AnalysisType.LEED2009:
            case AnalysisType.LEEDv40:
            bResult = CalcLeedRoomData(runJobsInfo);
            break;
            case AnalysisType.SolarAccess:
            bResult = CalcSolarAccessRoomData(runJobsInfo);
            break;
            case AnalysisType.sDA:
            case AnalysisType.sDAinsight:
            bResult = CalcSDARoomData(runJobsInfo);
            break;
            }

            sw.Stop();
            RDALogger.LogMessage(RDALogger.MainLog, "- " + (sw.ElapsedMilliseconds / 1000.0).ToString("F2") + "s for CalcRoomResults()", 1);
            sw.Reset();

            return bResult;
        }

        /// <summary>
        /// CALCULATE WHOLE BUILDING RESULTS
        /// Analyzes Level, Floor and Rooms aand populates whole building results
        /// </summary>
        public void CalcWholeBuildingResults(AnalysisRunInfoLive runJobsInfo) {
            // Clears WholeBuildingResults first. The LEED-style path needs its order: floor
            // figures first, then level figures, which use FloorResults when the model has no
            // placed rooms and RoomResults otherwise, then the building figures, which weight the
            // level figures by area.
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name);
            Stopwatch sw = new Stopwatch();
            sw.Reset();
            sw.Start();

            runJobsInfo.WholeBuildingResults.Clear();

            switch(runJobsInfo.AnalysisType) {
            case AnalysisType.Custom:
            case AnalysisType.DaylightFactor:
            case AnalysisType.LEED2009:
            case AnalysisType.LEEDv40:
            CalcLeedFloorData(runJobsInfo);

            CalcLeedLevelData(runJobsInfo);

            CalcLeedWholeBuildingResults(runJobsInfo);
            break;
            case AnalysisType.SolarAccess:
            CalcSolarAccessWholeBuildingResults(runJobsInfo);
            break;
            case AnalysisType.sDA:
            case AnalysisType.sDAinsight:
            CalcSdaAseWholeBuildingResults(runJobsInfo);
            break;
            }

            sw.Stop();
            RDALogger.LogMessage(RDALogger.MainLog, "- " + (sw.ElapsedMilliseconds / 1000.0).ToString("F2") + "s for CalcWholeBuildingResults()", 1);
            sw.Reset();
        }

        /// <summary>
        /// Walks levels that have results and the placed rooms on each, skips rooms not included in
        /// daylighting or without points, and stores eleven statistics per room under its integer
        /// id. Any exception stops the loop and returns false, leaving the rooms already written in
        /// RoomResults.
        /// </summary>
        private bool CalcLeedRoomData(AnalysisRunInfoLive runJobsInfo) {
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name);
            bool bResult = true;
            try {

                ICollection<ElementId> levelIdsWithResults = GetLevelIdsWithResults(excludeLevelsWithoutRooms: false);
                RDALogger.LogMessage(RDALogger.MainLog, "- " + levelIdsWithResults.Count.ToString() + " Levels with Results");
                foreach(ElementId levelId in levelIdsWithResults) {
                    ICollection<ElementId> roomIdsAtLevel = GetPlacedRoomIdsAtLevel(levelId);
                    RDALogger.LogMessage(RDALogger.MainLog, "- " + roomIdsAtLevel.Count.ToString() + " Rooms at Level to check for Results", 1);
                    foreach(ElementId roomId in roomIdsAtLevel) {
                        Room room = _revitDocument.GetElement(roomId) as Room;
                        if(room != null) {
                            if(!SharedParamUtil.IsRoomIncludedInDaylighting(room)) {
                                continue;
                            }
                            double illuminancelevel1 = 0, illuminancelevel2 = 0, percentBelow1 = 0, percentWithin1 = 0, percentAbove1 = 0, percentBelow2 = 0, percentWithin2 = 0, percentAbove2 = 0, percentBelows = 0, percentWithins = 0, percentAboves = 0;
                            IList<ResultPointBase> roomResults = GetRoomResultPoints(room.Id);
                            if(roomResults != null && roomResults.Count > 0) {
                                // The automated-shades setting of the room and the run's min and
                                // max thresholds feed the calculation; the last argument is -1
                                // here for every type, while CalcLeedFloorData passes 100 for
                                // DaylightFactor.
                                ResultCalcs.GetThresholdResults(roomResults, SharedParamUtil.GetAutomatedShades(room), runJobsInfo.MinThreshold, runJobsInfo.MaxThreshold, out percentBelow1, out percentWithin1, out percentAbove1, out percentBelow2, out percentWithin2, out percentAbove2, out percentBelows, out percentWithins, out percentAboves, out illuminancelevel1, out illuminancelevel2, -1);

                                Dictionary<string, double> resultMap = new Dictionary<string, double>();
                                resultMap[LAUtility.Resources.AMPercentBelow] = percentBelow1;
                                resultMap[LAUtility.Resources.AMPercentWithin] = percentWithin1;
                                resultMap[LAUtility.Resources.AMPercentAbove] = percentAbove1;
                                resultMap[LAUtility.Resources.PMPercentBelow] = percentBelow2;
                                resultMap[LAUtility.Resources.PMPercentWithin] = percentWithin2;
                                resultMap[LAUtility.Resources.PMPercentAbove] = percentAbove2;
                                resultMap[LAUtility.Resources.EitherPercentBelow] = percentBelows;
                                resultMap[LAUtility.Resources.BothPercentWithin] = percentWithins;
                                resultMap[LAUtility.Resources.EitherPercentAbove] = percentAboves;
                                resultMap[LAUtility.Resources.AMAverage] = illuminancelevel1;
                                resultMap[LAUtility.Resources.PMAverage] = illuminancelevel2;

                                runJobsInfo.RoomResults[room.Id.IntegerValue] = resultMap;
                            }
                        }
                    }
                }
            }
            catch {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Stores one value per room, the number of direct-light hours, only when ResultCalcs
        /// reports success; the room's point list may be null when it received no points.
        /// </summary>
        private bool CalcSolarAccessRoomData(AnalysisRunInfoLive runJobsInfo) {
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name);
            bool bResult = true;

            try {
                ICollection<ElementId> levelIdsWithResults = GetLevelIdsWithResults(excludeLevelsWithoutRooms: false);
                RDALogger.LogMessage(RDALogger.MainLog, "- " + levelIdsWithResults.Count.ToString() + " Levels with Results");
                foreach(ElementId levelId in levelIdsWithResults) {
                    ICollection<ElementId> roomIdsAtLevel = GetPlacedRoomIdsAtLevel(levelId);
                    RDALogger.LogMessage(RDALogger.MainLog, "- " + roomIdsAtLevel.Count.ToString() + " Rooms at Level to check for Results", 1);
                    foreach(ElementId roomId in roomIdsAtLevel) {
                        Room room = _revitDocument.GetElement(roomId) as Room;
                        if(room != null) {
                            if(!SharedParamUtil.IsRoomIncludedInDaylighting(room)) {
                                continue;
                            }
                            int numHoursDirectLight = -1;
                            if(ResultCalcs.GetSolarAccessRoomThresholdResults(GetRoomResultPoints(room.Id), out numHoursDirectLight)) {

                                // Store the number of hours of direct light for the room
                                Dictionary<string, double> resultMap = new Dictionary<string, double>();
                                resultMap[LAUtility.Resources.RoomHoursValAboveSolarAccess] = numHoursDirectLight;

                                runJobsInfo.RoomResults[room.Id.IntegerValue] = resultMap;
                            }
                        }
                    }
                }
            }
            catch {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Stores the three room percentages (both passing, sDA passing, ASE failing), converted
        /// from int to double, only when ResultCalcs reports success; the settings are built once
        /// from the run's thresholds and shared by all rooms.
        /// </summary>
        private bool CalcSDARoomData(AnalysisRunInfoLive runJobsInfo) {
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name);
            bool bResult = true;
            SDAResultSettings settings = new SDAResultSettings(runJobsInfo.SDAPctHrThresh, runJobsInfo.ASENumHrThresh, runJobsInfo.ASEArPctThresh, 3650);

            try {
                ICollection<ElementId> levelIdsWithResults = GetLevelIdsWithResults(excludeLevelsWithoutRooms: false);
                RDALogger.LogMessage(RDALogger.MainLog, "- " + levelIdsWithResults.Count.ToString() + " Levels with Results");
                foreach(ElementId levelId in levelIdsWithResults) {
                    ICollection<ElementId> roomIdsAtLevel = GetPlacedRoomIdsAtLevel(levelId);
                    RDALogger.LogMessage(RDALogger.MainLog, "- " + roomIdsAtLevel.Count.ToString() + " Rooms at Level to check for Results", 1);
                    foreach(ElementId roomId in roomIdsAtLevel) {
                        Room room = _revitDocument.GetElement(roomId) as Room;
                        if(room != null) {
                            if(!SharedParamUtil.IsRoomIncludedInDaylighting(room)) {
                                continue;
                            }
                            int percentSdaPassing = -1;
                            int percentAseFailing = -1;
                            int percentBothPassing = -1;
                            if(ResultCalcs.GetSDARoomThresholdResults(GetRoomResultPoints(room.Id), out percentSdaPassing, out percentAseFailing, out percentBothPassing, settings)) {
                                Dictionary<string, double> resultMap = new Dictionary<string, double>();
                                resultMap[LAUtility.Resources.RoomPercentValBothPass] = percentBothPassing;
                                resultMap[LAUtility.Resources.RoomPercentValSDAPass] = percentSdaPassing;
                                resultMap[LAUtility.Resources.RoomPercentValASEFail] = percentAseFailing;

                                runJobsInfo.RoomResults[room.Id.IntegerValue] = resultMap;
                            }
                        }
                    }
                }
            }
            catch {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Clears FloorResults and stores eleven statistics for every floor in the document that
        /// has points in the run's ResultsDataMgr, which is the manager whose maps are read here.
        /// An exception stops the loop and returns false, keeping the floors already written.
        /// </summary>
        public bool CalcLeedFloorData(AnalysisRunInfoLive runJobsInfo) {
            bool bResult = true;

            runJobsInfo.FloorResults.Clear();

            try {
                // Floors are not tied to Levels in the Model in Place scenario
                // But since we may have gotten the results for some of our own Levels, we just include all the Floors

                // INTERSECTIONS
                FilteredElementCollector collectorFloors = new FilteredElementCollector(_revitDocument);
                foreach(Floor floor in collectorFloors.OfClass(typeof(Floor)).ToElements()) {
                    double illuminanceLevel1 = 0, percentBelow1 = 0, percentWithin1 = 0, percentAbove1 = 0, illuminanceLevel2 = 0, percentBelow2 = 0, percentWithin2 = 0, percentAbove2 = 0, percentBelows = 0, percentWithins = 0, percentAboves = 0;

                    // DaylightFactor runs pass 100 to the threshold calculation; every other type
                    // passes -1.
                    double daylightFactorSkyValue = (runJobsInfo.AnalysisType == AnalysisType.DaylightFactor ? 100 : -1);
                    IList<ResultPointBase> floorResults = runJobsInfo.ResultsDataMgr.GetFloorResultPoints(floor.Id);
                    if(floorResults != null && floorResults.Count > 0) {
                        ResultCalcs.GetThresholdResults(floorResults, false, runJobsInfo.MinThreshold, runJobsInfo.MaxThreshold, out percentBelow1, out percentWithin1, out percentAbove1, out percentBelow2, out percentWithin2, out percentAbove2, out percentBelows, out percentWithins, out percentAboves, out illuminanceLevel1, out illuminanceLevel2, daylightFactorSkyValue);

                        Dictionary<string, double> resultMap = new Dictionary<string, double>();
                        resultMap[LAUtility.Resources.AMPercentBelow] = percentBelow1;
                        resultMap[LAUtility.Resources.AMPercentWithin] = percentWithin1;
                        resultMap[LAUtility.Resources.AMPercentAbove] = percentAbove1;
                        resultMap[LAUtility.Resources.PMPercentBelow] = percentBelow2;
                        resultMap[LAUtility.Resources.PMPercentWithin] = percentWithin2;
                        resultMap[LAUtility.Resources.PMPercentAbove] = percentAbove2;
                        resultMap[LAUtility.Resources.EitherPercentBelow] = percentBelows;
                        resultMap[LAUtility.Resources.BothPercentWithin] = percentWithins;
                        resultMap[LAUtility.Resources.EitherPercentAbove] = percentAboves;
                        resultMap[LAUtility.Resources.AMAverage] = illuminanceLevel1;
                        resultMap[LAUtility.Resources.PMAverage] = illuminanceLevel2;

                        runJobsInfo.FloorResults[floor.Id.IntegerValue] = resultMap;
                    }
                }
            }
            catch {
                bResult = false;
            }

            return bResult;
        }


        /// <summary>
        /// A level gets an entry only when it has at least one floor visible in the analysis view.
        /// Its figures are area-weighted from floor results when the run's manager has no placed
        /// valid rooms at all, and from room results for the placed rooms on the level otherwise;
        /// both paths add the included and total areas to the entry.
        /// </summary>
        public bool CalcLeedLevelData(AnalysisRunInfoLive runJobsInfo) {
            bool bResult = true;

            runJobsInfo.LevelResults.Clear();

            try {
                FilteredElementCollector collector = new FilteredElementCollector(_revitDocument);
                IList<Element> elements = collector.OfClass(typeof(Level)).ToElements();
                foreach(Level level in elements) {
                    double illuminanceLevel1 = 0, percentBelow1 = 0, percentWithin1 = 0, percentAbove1 = 0, illuminanceLevel2 = 0, percentBelow2 = 0, percentWithin2 = 0, percentAbove2 = 0, percentBelows = 0, percentWithins = 0, percentAboves = 0, totalFloorArea = 0, includedFloorArea = 0;

                    // goal is to collect floors of Input Mesh Type in the Design Option
                    IList<Floor> floorsOnLevel = runJobsInfo.ResultsDataMgr.GetFloorsAtLevel(level.Id, _viewSpd);
                    if(floorsOnLevel.Count > 0) {
                        if(!runJobsInfo.ResultsDataMgr.PlacedValidRooms.Any()) {
                            GetLevelThresholdResultsByFloor(runJobsInfo, floorsOnLevel, out percentBelow1, out percentWithin1, out percentAbove1, out percentBelow2, out percentWithin2, out percentAbove2, out percentBelows, out percentWithins, out percentAboves, out illuminanceLevel1, out illuminanceLevel2, out includedFloorArea, out totalFloorArea);
                        } else {
                            IList<Room> roomsOnLevel = runJobsInfo.ResultsDataMgr.GetPlacedRoomsAtLevel(level.Id);
                            GetLevelThresholdResultsByRoom(runJobsInfo, roomsOnLevel, out percentBelow1, out percentWithin1, out percentAbove1, out percentBelow2, out percentWithin2, out percentAbove2, out percentBelows, out percentWithins, out percentAboves, out illuminanceLevel1, out illuminanceLevel2, out includedFloorArea, out totalFloorArea);
                        }

                        Dictionary<string, double> resultMap = new Dictionary<string, double>();
                        resultMap[LAUtility.Resources.AMPercentBelow] = percentBelow1;
                        resultMap[LAUtility.Resources.AMPercentWithin] = percentWithin1;
                        resultMap[LAUtility.Resources.AMPercentAbove] = percentAbove1;
                        resultMap[LAUtility.Resources.PMPercentBelow] = percentBelow2;
                        resultMap[LAUtility.Resources.PMPercentWithin] = percentWithin2;
                        resultMap[LAUtility.Resources.PMPercentAbove] = percentAbove2;
                        resultMap[LAUtility.Resources.EitherPercentBelow] = percentBelows;
                        resultMap[LAUtility.Resources.BothPercentWithin] = percentWithins;
                        resultMap[LAUtility.Resources.EitherPercentAbove] = percentAboves;
                        resultMap[LAUtility.Resources.FloorAreaIncluded] = includedFloorArea;
                        resultMap[LAUtility.Resources.TotalFloorArea] = totalFloorArea;
                        resultMap[LAUtility.Resources.AMAverage] = illuminanceLevel1;
                        resultMap[LAUtility.Resources.PMAverage] = illuminanceLevel2;

                        runJobsInfo.LevelResults[level.Id.IntegerValue] = resultMap;
                    }
                }
            }
            catch {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Area-weighted mean of the floors' stored percentages and averages. Example: floor A of
        /// area 100 with AMPercentWithin 80 and floor B of area 300 with 40 give (8000 + 12000) /
        /// 400 = 50. A floor without a FloorResults entry still adds its area to the total, so it
        /// counts as 0 in every figure.
        /// </summary>
        private bool GetLevelThresholdResultsByFloor(AnalysisRunInfoLive runJobsInfo, IList<Floor> floors, out double percentBelow1, out double percentWithin1, out double percentAbove1, out double percentBelow2, out double percentWithin2, out double percentAbove2, out double percentBelows, out double percentWithins, out double percentAboves, out double average1, out double average2, out double daylightingArea, out double totalFloorArea) {
            bool bResult = false;

            // Level of information:
            // 1) per level % Point results with each point above, within and below threshold
            // 2) per level % Floor Area
            // 3) per level average point results

            percentBelow1 = 0;
            percentWithin1 = 0;
            percentAbove1 = 0;
            percentBelow2 = 0;
            percentWithin2 = 0;
            percentAbove2 = 0;
            percentBelows = 0;
            percentWithins = 0;
            percentAboves = 0;
            average1 = 0;
            average2 = 0;
            daylightingArea = 0;
            totalFloorArea = 0;

            double totalBelow1 = 0;
            double totalWithin1 = 0;
            double totalAbove1 = 0;
            double totalBelow2 = 0;
            double totalWithin2 = 0;
            double totalAbove2 = 0;
            double totalBelows = 0;
            double totalWithins = 0;
            double totalAboves = 0;
            double totalAvg1 = 0;
            double totalAvg2 = 0;

            foreach(Floor floor in floors) {
                double floorArea = SharedParamUtil.GetFloorArea(floor);
                totalFloorArea += floorArea;

                Dictionary<string, double> resultMap = null;
                if(runJobsInfo.FloorResults.TryGetValue(floor.Id.IntegerValue, out resultMap)) {

                    totalBelow1 += TryGetDictDouble(resultMap, LAUtility.Resources.AMPercentBelow) * floorArea;
                    totalWithin1 += TryGetDictDouble(resultMap, LAUtility.Resources.AMPercentWithin) * floorArea;
                    totalAbove1 += TryGetDictDouble(resultMap, LAUtility.Resources.AMPercentAbove) * floorArea;
                    totalBelow2 += TryGetDictDouble(resultMap, LAUtility.Resources.PMPercentBelow) * floorArea;
                    totalWithin2 += TryGetDictDouble(resultMap, LAUtility.Resources.PMPercentWithin) * floorArea;
                    totalAbove2 += TryGetDictDouble(resultMap, LAUtility.Resources.PMPercentAbove) * floorArea;
                    totalBelows += TryGetDictDouble(resultMap, LAUtility.Resources.EitherPercentBelow) * floorArea;
                    totalWithins += TryGetDictDouble(resultMap, LAUtility.Resources.BothPercentWithin) * floorArea;
                    totalAboves += TryGetDictDouble(resultMap, LAUtility.Resources.EitherPercentAbove) * floorArea;
                    totalAvg1 += TryGetDictDouble(resultMap, LAUtility.Resources.AMAverage) * floorArea;
                    totalAvg2 += TryGetDictDouble(resultMap, LAUtility.Resources.PMAverage) * floorArea;
                }
            }

            // With total area at or below 0.01 all outputs stay 0 and false is returned; otherwise
            // the included area is set to the whole floor area.
            if(totalFloorArea > 0.01) {
                percentAbove1 = totalAbove1 / totalFloorArea;
                percentBelow1 = totalBelow1 / totalFloorArea;
                percentWithin1 = totalWithin1 / totalFloorArea;
                percentAbove2 = totalAbove2 / totalFloorArea;
                percentBelow2 = totalBelow2 / totalFloorArea;
                percentWithin2 = totalWithin2 / totalFloorArea;
                percentAboves = totalAboves / totalFloorArea;
                percentBelows = totalBelows / totalFloorArea;
                percentWithins = totalWithins / totalFloorArea;
                average1 = totalAvg1 / totalFloorArea;
                average2 = totalAvg2 / totalFloorArea;
                daylightingArea = totalFloorArea;

                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Area-weighted mean over rooms that have both a RoomResults entry and mapped points; only
        /// those rooms' areas form the divisor, while totalFloorArea sums all rooms passed in.
        /// Example: rooms of 200 at 60% and 100 at 90% give (12000 + 9000) / 300 = 70; a third room
        /// of 100 without results changes only totalFloorArea to 400. Always returns true.
        /// </summary>
        private bool GetLevelThresholdResultsByRoom(AnalysisRunInfoLive runJobsInfo, IList<Room> rooms, out double percentBelow1, out double percentWithin1, out double percentAbove1, out double percentBelow2, out double percentWithin2, out double percentAbove2, out double percentBelows, out double percentWithins, out double percentAboves, out double average1, out double average2, out double daylightingArea, out double totalFloorArea) {
            bool bResult = true;

            // Level of information:
            // 1) per level % Point results with each point above, within and below threshold
            // 2) per level % Floor Area
            // 3) per level average point results

            percentBelow1 = 0;
            percentWithin1 = 0;
            percentAbove1 = 0;
            percentBelow2 = 0;
            percentWithin2 = 0;
            percentAbove2 = 0;
            percentBelows = 0;
            percentWithins = 0;
            percentAboves = 0;
            average1 = 0;
            average2 = 0;
            daylightingArea = 0;
            totalFloorArea = 0;

            double totalBelow1 = 0;
            double totalWithin1 = 0;
            double totalAbove1 = 0;
            double totalBelow2 = 0;
            double totalWithin2 = 0;
            double totalAbove2 = 0;
            double totalBelows = 0;
            double totalWithins = 0;
            double totalAboves = 0;
            double totalAvg1 = 0;
            double totalAvg2 = 0;

            foreach(Room room in rooms) {
                double floorArea = room.Area;
                totalFloorArea += floorArea;

                Dictionary<string, double> resultMap = null;
                if(runJobsInfo.RoomResults.TryGetValue(room.Id.IntegerValue, out resultMap)) {
                    // A RoomResults entry without mapped points is skipped, so the statistics stay
                    // in step with the current point mapping.
                    if(!runJobsInfo.ResultsDataMgr.DoesRoomHaveResults(room.Id)) {
                        continue;
                    }

                    daylightingArea += floorArea;

                    totalBelow1 += TryGetDictDouble(resultMap, LAUtility.Resources.AMPercentBelow) * floorArea;
                    totalWithin1 += TryGetDictDouble(resultMap, LAUtility.Resources.AMPercentWithin) * floorArea;
                    totalAbove1 += TryGetDictDouble(resultMap, LAUtility.Resources.AMPercentAbove) * floorArea;
                    totalBelow2 += TryGetDictDouble(resultMap, LAUtility.Resources.PMPercentBelow) * floorArea;
                    totalWithin2 += TryGetDictDouble(resultMap, LAUtility.Resources.PMPercentWithin) * floorArea;
                    totalAbove2 += TryGetDictDouble(resultMap, LAUtility.Resources.PMPercentAbove) * floorArea;
                    totalBelows += TryGetDictDouble(resultMap, LAUtility.Resources.EitherPercentBelow) * floorArea;
                    totalWithins += TryGetDictDouble(resultMap, LAUtility.Resources.BothPercentWithin) * floorArea;
                    totalAboves += TryGetDictDouble(resultMap, LAUtility.Resources.EitherPercentAbove) * floorArea;
                    totalAvg1 += TryGetDictDouble(resultMap, LAUtility.Resources.AMAverage) * floorArea;
                    totalAvg2 += TryGetDictDouble(resultMap, LAUtility.Resources.PMAverage) * floorArea;
                }
            }

            // The percentages and averages are divided by the area of rooms with results only.
            if(daylightingArea > 0.01) {
                percentAbove1 = totalAbove1 / daylightingArea;
                percentBelow1 = totalBelow1 / daylightingArea;
                percentWithin1 = totalWithin1 / daylightingArea;
                percentAbove2 = totalAbove2 / daylightingArea;
                percentBelow2 = totalBelow2 / daylightingArea;
                percentWithin2 = totalWithin2 / daylightingArea;
                percentAboves = totalAboves / daylightingArea;
                percentBelows = totalBelows / daylightingArea;
                percentWithins = totalWithins / daylightingArea;
                average1 = totalAvg1 / daylightingArea;
                average2 = totalAvg2 / daylightingArea;
            }

            return bResult;
        }


        /// <summary>
        /// A missing key gives 0, so a statistic absent from a map adds nothing to the weighted
        /// totals; the dictionary itself must not be null.
        /// </summary>
        public static double TryGetDictDouble(Dictionary<string, double> dict, string key) {
            double dbl = 0.0;
            if(!dict.TryGetValue(key, out dbl))
                return 0;

            return dbl;
        }

        /// <summary>
        /// Weights each level's stored figures by that level's FloorAreaIncluded; levels without a
        /// LevelResults entry or with no included area are skipped. When no area is counted nothing
        /// is written, so WholeBuildingResults stays empty after CalcWholeBuildingResults has
        /// cleared it.
        /// </summary>
        public void CalcLeedWholeBuildingResults(AnalysisRunInfoLive runJobsInfo) {
            double floorAreaTotal = 0;

            double totalBelow1 = 0;
            double totalWithin1 = 0;
            double totalAbove1 = 0;
            double totalBelow2 = 0;
            double totalWithin2 = 0;
            double totalAbove2 = 0;
            double totalBelows = 0;
            double totalWithins = 0;
            double totalAboves = 0;
            double totalAvg1 = 0;
            double totalAvg2 = 0;

            ICollection<ElementId> levelIdsWithResults = GetLevelIdsWithResults(excludeLevelsWithoutRooms: false);
            foreach(ElementId levelId in levelIdsWithResults) {
                Level level = _revitDocument.GetElement(levelId) as Level;
                Dictionary<string, double> resultMap = null;
                double floorArea = 0;
                if(runJobsInfo.LevelResults.TryGetValue(level.Id.IntegerValue, out resultMap) && resultMap.TryGetValue(LAUtility.Resources.FloorAreaIncluded, out floorArea) && floorArea > 0) {
                    totalBelow1 += TryGetDictDouble(resultMap, LAUtility.Resources.AMPercentBelow) * floorArea;
                    totalWithin1 += TryGetDictDouble(resultMap, LAUtility.Resources.AMPercentWithin) * floorArea;
                    totalAbove1 += TryGetDictDouble(resultMap, LAUtility.Resources.AMPercentAbove) * floorArea;
                    totalBelow2 += TryGetDictDouble(resultMap, LAUtility.Resources.PMPercentBelow) * floorArea;
                    totalWithin2 += TryGetDictDouble(resultMap, LAUtility.Resources.PMPercentWithin) * floorArea;
                    totalAbove2 += TryGetDictDouble(resultMap, LAUtility.Resources.PMPercentAbove) * floorArea;
                    totalBelows += TryGetDictDouble(resultMap, LAUtility.Resources.EitherPercentBelow) * floorArea;
                    totalWithins += TryGetDictDouble(resultMap, LAUtility.Resources.BothPercentWithin) * floorArea;
                    totalAboves += TryGetDictDouble(resultMap, LAUtility.Resources.EitherPercentAbove) * floorArea;
                    totalAvg1 += TryGetDictDouble(resultMap, LAUtility.Resources.AMAverage) * floorArea;
                    totalAvg2 += TryGetDictDouble(resultMap, LAUtility.Resources.PMAverage) * floorArea;

                    // The area joins the divisor only once the running AM totals are non-zero.
                    // Since the totals are cumulative, every level after the first one with a
                    // non-zero AM value counts, while levels before it whose AM values are all
                    // zero add to neither side.
                    if(Math.Abs(totalBelow1) > 0 || Math.Abs(totalWithin1) > 0 || Math.Abs(totalAbove1) > 0)
                    {
                        floorAreaTotal += floorArea;
                    }
                }
            }

            if(floorAreaTotal > 0) {
                runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumPercentBelowTime1] = totalBelow1 / floorAreaTotal;
                runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumPercentWithinTime1] = totalWithin1 / floorAreaTotal;
                runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumPercentAboveTime1] = totalAbove1 / floorAreaTotal;
                runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumPercentBelowTime2] = totalBelow2 / floorAreaTotal;
                runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumPercentWithinTime2] = totalWithin2 / floorAreaTotal;
                runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumPercentAboveTime2] = totalAbove2 / floorAreaTotal;
                runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumPercentBelowTimes] = totalBelows / floorAreaTotal;
                runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumPercentWithinTimes] = totalWithins / floorAreaTotal;
                runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumPercentAboveTimes] = totalAboves / floorAreaTotal;
                runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumAverageTime1] = totalAvg1 / floorAreaTotal;
                runJobsInfo.WholeBuildingResults[AnalysisInfo.IllumAverageTime2] = totalAvg2 / floorAreaTotal;
            }
        }

        /// <summary>
        /// Combines per-room sDA and ASE percentages into building figures over included rooms that
        /// have RoomResults. Example with 2-point and 3-point thresholds of 55 and 75 and an ASE
        /// limit of 10: a room of 200 at 80% sDA and 5% ASE plus a room of 100 at 60% sDA and 20%
        /// ASE give SDA2 100%, SDA3 66.7%, rooms failing ASE 33.3%, passing both 53.3%, passing sDA
        /// 73.3%, failing ASE while passing sDA 20%.
        /// </summary>
        public void CalcSdaAseWholeBuildingResults(AnalysisRunInfoLive runJobsInfo) {

            int areaPercentFailingAse = runJobsInfo.ASEArPctThresh;
            int pct2PtThresh = runJobsInfo.SDA2PtThresh;
            int pct3PtThresh = runJobsInfo.SDA3PtThresh;
            int countAseFail = 0;
            int countAsePass = 0;
            int countRooms = 0;
            double totalArea = 0;
            double areaPassingSda = 0;
            double areaFailingAse = 0;
            double area2PtTotal = 0;
            double area3PtTotal = 0;
            double areaPassingBoth = 0;
            double areaFailingAseAndPassingSda = 0;
            double areaRoomsFailingAse = 0;

            ICollection<RoomsWithElevation> roomsInDaylight = GetRoomsIncludedInDaylighting(this._viewSpd);

            foreach(RoomsWithElevation elevationRoom in roomsInDaylight) {
                Room room = elevationRoom.room;
                Dictionary<string, double> resultMap;
                if(runJobsInfo.RoomResults.TryGetValue(room.Id.IntegerValue, out resultMap)) {

                    totalArea += room.Area;
                    ++countRooms;

                    double percentSdaPassing = TryGetDictDouble(resultMap, LAUtility.Resources.RoomPercentValSDAPass);
                    double percentAseFailing = TryGetDictDouble(resultMap, LAUtility.Resources.RoomPercentValASEFail);

                    // Room percentages are turned into covered area. For example, 80% sDA in a
                    // room of 500 adds 400 to areaPassingSda.
                    areaPassingSda += (percentSdaPassing / 100.0) * room.Area;
                    areaFailingAse += (percentAseFailing / 100.0) * room.Area;

                    // A room's whole area counts toward the 2-point figure at or above that
                    // threshold; the 3-point test is nested inside, so a room counts toward 3
                    // points only if it also reached the 2-point threshold.
                    if(percentSdaPassing >= pct2PtThresh) {
                        area2PtTotal += room.Area;
                        if(percentSdaPassing >= pct3PtThresh) {
                            area3PtTotal += room.Area;
                        }
                    }

                    // ASE passes when the failing percentage is at or below the limit; only then
                    // does the room's sDA-covered area count toward passing both.
                    if(percentAseFailing <= areaPercentFailingAse) {
                        areaPassingBoth += (percentSdaPassing / 100.0) * room.Area;
                        ++countAsePass;
                    } else {
                        areaFailingAseAndPassingSda += (percentSdaPassing / 100.0) * room.Area;
                        areaRoomsFailingAse += room.Area;
                        ++countAseFail;
                    }
                }
            }

            // Every figure is a percentage of the total area of rooms with results; with no such
            // area nothing is written and a log line records it.
            if(totalArea > 0) {
                runJobsInfo.WholeBuildingResults[AnalysisInfo.DAPercentAreaRoomsSDA2] = (area2PtTotal / totalArea) * 100.0;
                runJobsInfo.WholeBuildingResults[AnalysisInfo.DAPercentAreaRoomsSDA3] = (area3PtTotal / totalArea) * 100.0;
                runJobsInfo.WholeBuildingResults[AnalysisInfo.DAPercentAreaRoomsFailingASE] = (areaRoomsFailingAse / totalArea) * 100.0;
                runJobsInfo.WholeBuildingResults[AnalysisInfo.DAPercentBuildingAreaPassingBoth] = (areaPassingBoth / totalArea) * 100.0;
                runJobsInfo.WholeBuildingResults[AnalysisInfo.DAPercentBuildingAreaPassingSDA] = (areaPassingSda / totalArea) * 100.0;
                runJobsInfo.WholeBuildingResults[AnalysisInfo.DAPercentBuildingAreaFailingASE] = (areaFailingAse / totalArea) * 100.0;
                runJobsInfo.WholeBuildingResults[AnalysisInfo.DAPercentBldgAreaFailingAsePassingSda] = (areaFailingAseAndPassingSda / totalArea) * 100.0;
            } else {
                RDALogger.LogMessage(RDALogger.MainLog, "No Room area Included in " + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Percentages are taken over included rooms that have results, since each room without an
        /// entry lowers the divisor. Example: 4 included rooms, one without results, leaves 3; 2 of
        /// them meeting the minimum hours give 66.7% passing, and 1 at zero hours gives 33.3% at
        /// zero.
        /// </summary>
        public void CalcSolarAccessWholeBuildingResults(AnalysisRunInfoLive runJobsInfo) {
            int solarAccessYesCount = 0;
            int atZero = 0;

            ICollection<RoomsWithElevation> roomsInDaylight = GetRoomsIncludedInDaylighting(this._viewSpd);
            int numPlacedRooms = roomsInDaylight.Count();

            foreach(RoomsWithElevation elevationRoom in roomsInDaylight) {
                Room room = elevationRoom.room;
                Dictionary<string, double> resultMap;
                if(runJobsInfo.RoomResults.TryGetValue(room.Id.IntegerValue, out resultMap)) {
                    // The stored hours are converted back to int, rounding to the nearest integer,
                    // before the comparisons.
                    int directHrs = Convert.ToInt32(TryGetDictDouble(resultMap, LAUtility.Resources.RoomHoursValAboveSolarAccess));
                    if(directHrs >= runJobsInfo.SolarAccessMinimumNmHours) {
                        solarAccessYesCount++;
                    }

                    if(directHrs == 0) {
                        atZero++;
                    }
                } else {
                    --numPlacedRooms;
                }
            }

            if(numPlacedRooms > 0) {
                runJobsInfo.WholeBuildingResults[AnalysisInfo.SolarAccessPercentPassing] = (double)solarAccessYesCount / numPlacedRooms * 100.0;
                runJobsInfo.WholeBuildingResults[AnalysisInfo.SolarAccessPercentAtZero] = (double)atZero / numPlacedRooms * 100.0;
            }
        }

        /// <summary>
        /// Builds one RefObject per floor id with its category, name and level, plus one RefSurface
        /// per top face whose PolyLoops follow the face's edge loops. Each loop lists the start
        /// point of every edge and then the end point of the last edge, so a loop of 4 edges yields
        /// 5 points with the first corner repeated at the end.
        /// </summary>
        public List<RefObject> GetFloorDataForXML(IList<ElementId> floorIds) {
            List<RefObject> refObjects = new List<RefObject>();
            foreach(ElementId floorId in floorIds) {
                RefObject refObject = new RefObject();
                refObject.ObjectId = floorId.IntegerValue.ToString();
                Floor floor = _revitDocument.GetElement(floorId) as Floor;
                refObject.ObjectType = floor.Category.Name;
                refObject.ObjectName = floor.Name;
                refObject.LevelId = floor.LevelId.IntegerValue.ToString();

                Level level = _revitDocument.GetElement(floor.LevelId) as Level;
                refObject.LevelName = level.Name;

                List<RefSurface> refSurfaces = new List<RefSurface>();

                foreach(Reference floorFaceFound in HostObjectUtils.GetTopFaces(floor)) {
                    Face floorFace = _revitDocument.GetElement(floorFaceFound).GetGeometryObjectFromReference(floorFaceFound) as Face;
                    if(floorFace != null) {

                        List<PolyLoop> polyLoops = new List<PolyLoop>();
                        foreach(EdgeArray curveLoop in floorFace.EdgeLoops) {
                            List<CartesianPoint> cartesians = new List<CartesianPoint>();
                            for(int i = 0; i < curveLoop.Size; i++) {
                                // The edge is turned into a curve oriented along the face's loop,
                                // so consecutive start points run around the loop in order.
                                Curve curve = curveLoop[i].AsCurveFollowingFace(floorFace);
                                CartesianPoint cartesian = new CartesianPoint(curve.GetEndPoint(0).X, curve.GetEndPoint(0).Y, curve.GetEndPoint(0).Z);
                                cartesians.Add(cartesian);

                                if(i == curveLoop.Size - 1) {
                                    cartesian = new CartesianPoint(curve.GetEndPoint(1).X, curve.GetEndPoint(1).Y, curve.GetEndPoint(1).Z);
                                    cartesians.Add(cartesian);
                                }
                            }
                            polyLoops.Add(new PolyLoop(cartesians));
                        }
                        refSurfaces.Add(new RefSurface(polyLoops));
                    }
                }
                refObject.RefSurfaces = refSurfaces;

                refObjects.Add(refObject);
            }

            return refObjects;
        }

        /// <summary>
        /// SAVE RESULT SETTINGS FOR XML
        /// </summary>
        public void SaveResultSettingsForXML(AnalysisRunInfoLive runJobsInfo) {
            // Runs only when the run data holds exactly one AnalysisResult. The first switch
            // copies the thresholds that apply to the type, with fixed 75 and 90 percent
            // thresholds for the LEED-style and DaylightFactor types; the second sets the display
            // result type, and DaylightFactor, having no case there, keeps whatever ResultType it
            // had.
            if(runJobsInfo.AnalysisRunData != null && runJobsInfo.AnalysisRunData.AnalysisResults.Count == 1) {
                AnalysisResult analysisResult = runJobsInfo.AnalysisRunData.AnalysisResults[0];

                switch(runJobsInfo.AnalysisType) {
                case AnalysisType.Custom:
                case AnalysisType.LEED2009:
                case AnalysisType.LEEDv40:
                analysisResult.MinIllumThreshold = runJobsInfo.MinThreshold;
                analysisResult.MaxIllumThreshold = runJobsInfo.MaxThreshold;
                analysisResult.Percent1ptThreshold = 75;
                analysisResult.Percent2ptThreshold = 90;
                break;
                case AnalysisType.DaylightFactor:
                analysisResult.MinIllumThreshold = runJobsInfo.MinThreshold;
                analysisResult.MaxIllumThreshold = runJobsInfo.MaxThreshold;
                analysisResult.Percent1ptThreshold = 75;
                analysisResult.Percent2ptThreshold = 90;
                break;
                case AnalysisType.SolarAccess:
                analysisResult.MinSolarAccessHours = runJobsInfo.SolarAccessMinimumNmHours;
                analysisResult.DirectSolarIllumThreshold = runJobsInfo.SolarAccessIllumThreshold;
                break;
                case AnalysisType.sDA:
                case AnalysisType.sDAinsight:
                analysisResult.SdaIllumThreshold = runJobsInfo.SDAIllumThresh;
                analysisResult.AseIllumThreshold = runJobsInfo.ASEIllumThresh;
                analysisResult.SdaHrsThreshold = runJobsInfo.SDAPctHrThresh;
                analysisResult.AseHrsThreshold = runJobsInfo.ASENumHrThresh;
                analysisResult.Percent2ptThreshold = runJobsInfo.SDA2PtThresh;
                analysisResult.Percent3ptThreshold = runJobsInfo.SDA3PtThresh;
                analysisResult.PercentAseFailThreshold = runJobsInfo.ASEArPctThresh;
                break;
                }

                switch(runJobsInfo.AnalysisType) {
                case AnalysisType.Custom:
                analysisResult.ResultType = Resources.AnalysisTypeForDisplayCustom;
                break;
                case AnalysisType.LEED2009:
                analysisResult.ResultType = Resources.AnalysisTypeForDisplayLEED2009;
                break;
                case AnalysisType.LEEDv40:
                analysisResult.ResultType = Resources.AnalysisTypeForDisplayLEEDv40o2;
                break;
                case AnalysisType.SolarAccess:
                analysisResult.ResultType = Resources.AnalysisTypeForDisplaySolarAccess;
                break;
                case AnalysisType.sDA:
                analysisResult.ResultType = Resources.AnalysisTypeForDisplayLEEDv40o1;
                break;
                case AnalysisType.sDAinsight:
                analysisResult.ResultType = Resources.AnalysisTypeForDisplaySDAforInsight;
                break;
                }
            }
        }

        /// <summary>
        /// SAVE RESULTS BY LEVEL FOR XML (MAP TYPES 8-12)
        /// </summary>
        public void SaveLevelPointResultsForXML(AnalysisRunInfoLive runJobsInfo) {
            // Adds one BuildingLevel per Level in _levelResultsMap with every stored point and the
            // level's statistics, then appends the whole-building figures. It appends to the
            // existing lists, so a second call duplicates levels and building results; the room
            // and floor writers rely on these BuildingLevels already being present.
            if(runJobsInfo.AnalysisRunData != null && runJobsInfo.AnalysisRunData.AnalysisResults.Count == 1) {
                AnalysisResult analysisResult = runJobsInfo.AnalysisRunData.AnalysisResults[0];

                List<BuildingLevel> buildingLevelList = analysisResult.BuildingLevels;
                foreach(var keyValuePair in this._levelResultsMap) {
                    Level level = _revitDocument.GetElement(keyValuePair.Key) as Level;
                    if(level != null) {
                        BuildingLevel buildingLevel = new BuildingLevel();
                        // The id is written as the element's integer value in text form, which the
                        // room and floor writers parse back with int.TryParse.
                        buildingLevel.Id = level.Id.ToString();
                        buildingLevel.Name = level.Name;
                        buildingLevel.Elevation = level.Elevation;

                        IList<ResultPointBase> results = keyValuePair.Value;
                        for(int i = 0; i < results.Count; ++i) {
                            ResultPointBase baseRoomPt = results[i];

                            // Each point is converted according to the run's analysis type, so the
                            // points stored for the level must be of the class GetPointResult
                            // expects for that type.
                            PointResult pr = GetPointResult(runJobsInfo.AnalysisType, baseRoomPt);

                            buildingLevel.PointResults.Add(pr);
                        }

                        Dictionary<string, double> levelCellResults;
                        if(runJobsInfo.LevelResults.TryGetValue(level.Id.IntegerValue, out levelCellResults)) {
                            foreach(KeyValuePair<string, double> kvp in levelCellResults) {
                                Result result = new Result(kvp.Key, kvp.Value);
                                buildingLevel.LevelResults.Add(result);
                            }
                        }

                        buildingLevelList.Add(buildingLevel);
                    }
                }

                foreach(var keyValuePair in runJobsInfo.WholeBuildingResults) {
                    Result result = new Result(keyValuePair.Key, keyValuePair.Value);
                    analysisResult.BuildingResults.Add(result);
                }
            }
        }

        public void SaveLevelRoomResultsForXML(AnalysisRunInfoLive runJobsInfo) {
            if(runJobsInfo.AnalysisRunData != null && runJobsInfo.AnalysisRunData.AnalysisResults.Count == 1) {
                // For each BuildingLevel whose id parses as an integer, adds every placed valid
                // room on that level, including rooms not included in daylighting, with their
                // flags, area, mapped points and RoomResults statistics.
                foreach(BuildingLevel buildingLevel in runJobsInfo.AnalysisRunData.AnalysisResults[0].BuildingLevels) {
                    int intVal = -1;
                    if(int.TryParse(buildingLevel.Id, out intVal)) {
                        ElementId levelId = new ElementId(intVal);
                        foreach(ElementId roomId in GetPlacedRoomIdsAtLevel(levelId)) {
                            Room room = _revitDocument.GetElement(roomId) as Room;
                            if(room != null) {
                                RoomObject roomObject = new RoomObject();
                                roomObject.Id = room.Id.ToString();
                                roomObject.Name = room.Name;
                                roomObject.IncludeInDaylighting = SharedParamUtil.IsRoomIncludedInDaylighting(room);
                                roomObject.AutomatedShades = SharedParamUtil.GetAutomatedShades(room);
                                roomObject.RoomArea = room.Area;

                                IList<ResultPointBase> roomCellData = runJobsInfo.ResultsDataMgr.GetRoomResultPoints(roomId);
                                if(roomCellData != null && roomCellData.Count > 0) {
                                    for(int i = 0; i < roomCellData.Count; ++i) {
                                        ResultPointBase baseRoomPt = roomCellData[i];

                                        PointResult pr = GetPointResult(runJobsInfo.AnalysisType, baseRoomPt);

                                        roomObject.PointResults.Add(pr);
                                    }
                                }

                                Dictionary<string, double> roomResults;
                                if(runJobsInfo.RoomResults.TryGetValue(roomId.IntegerValue, out roomResults)) {
                                    foreach(KeyValuePair<string, double> kvp in roomResults) {
                                        Result result = new Result(kvp.Key, kvp.Value);
                                        roomObject.Results.Add(result);
                                    }
                                }

                                buildingLevel.Rooms.Add(roomObject);
                            }
                        }
                    }
                }
            }
        }

        public void SaveLevelFloorResultsForXML(AnalysisRunInfoLive runJobsInfo) {
            if(runJobsInfo.AnalysisRunData != null && runJobsInfo.AnalysisRunData.AnalysisResults.Count == 1) {
                // Same walk as the room writer, but over the level's floors visible in the
                // analysis view, adding each floor's mapped points and FloorResults statistics.
                foreach(BuildingLevel buildingLevel in runJobsInfo.AnalysisRunData.AnalysisResults[0].BuildingLevels) {
                    int intVal = -1;
                    if(int.TryParse(buildingLevel.Id, out intVal)) {
                        ElementId levelId = new ElementId(intVal);
                        foreach(Floor floor in GetFloorsAtLevel(levelId, _viewSpd)) {
                            if(floor != null) {
                                LevelRefObject levelRefObject = new LevelRefObject();
                                levelRefObject.Id = floor.Id.ToString();

                                IList<ResultPointBase> floorCellData = runJobsInfo.ResultsDataMgr.GetFloorResultPoints(floor.Id);
                                if(floorCellData != null && floorCellData.Count > 0) {
                                    for(int i = 0; i < floorCellData.Count; ++i) {
                                        ResultPointBase baseRoomPt = floorCellData[i];

                                        PointResult pr = GetPointResult(runJobsInfo.AnalysisType, baseRoomPt);

                                        levelRefObject.PointResults.Add(pr);
                                    }
                                }

                                Dictionary<string, double> floorResults;
                                if(runJobsInfo.FloorResults.TryGetValue(floor.Id.IntegerValue, out floorResults)) {
                                    foreach(KeyValuePair<string, double> kvp in floorResults) {
                                        Result result = new Result(kvp.Key, kvp.Value);
                                        levelRefObject.Results.Add(result);
                                    }
                                }

                                buildingLevel.LevelRefObjects.Add(levelRefObject);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a PointResult at the point's location and adds values by type: two lux
        /// illuminances for Custom and LEED types, the same two fields labelled as percentages for
        /// DaylightFactor, direct-sun hours for SolarAccess, and sDA and ASE hours for every other
        /// type. The point must be of the matching subclass for the SolarAccess and default cases.
        /// </summary>
        private static PointResult GetPointResult(AnalysisType analysisType, ResultPointBase baseRoomPt) {
            PointResult pr = new PointResult(baseRoomPt.Location.X, baseRoomPt.Location.Y, baseRoomPt.Location.Z);

            switch(analysisType) {
            case AnalysisType.Custom:
            case AnalysisType.LEED2009:
            case AnalysisType.LEEDv40:
            DaylightingResultPoint point = baseRoomPt as DaylightingResultPoint;

            if(point != null) {
                Result resIlluminance1 = new Result();
                resIlluminance1.Name = LAUtility.Resources.Illuminance1;
                resIlluminance1.Description = LAUtility.Resources.Illuminance1Desc;
                resIlluminance1.Unit = LAUtility.Resources.LUX;
                resIlluminance1.Value = point.Illuminance1;
                pr.Values.Add(resIlluminance1);

                Result resIlluminance2 = new Result();
                resIlluminance2.Name = LAUtility.Resources.Illuminance2;
                resIlluminance2.Description = LAUtility.Resources.Illuminance2Desc;
                resIlluminance2.Unit = LAUtility.Resources.LUX;
                resIlluminance2.Value = point.Illuminance2;
                pr.Values.Add(resIlluminance2);
            }

            break;
            case AnalysisType.DaylightFactor:
            DaylightingResultPoint point2 = baseRoomPt as DaylightingResultPoint;

            if(point2 != null) {
                Result resDaylight1 = new Result();
                resDaylight1.Name = LAUtility.Resources.DaylightFactor1;
                resDaylight1.Description = LAUtility.Resources.DaylightFactor1Desc;
                resDaylight1.Unit = LAUtility.Resources.Percent;
                resDaylight1.Value = point2.Illuminance1;
                pr.Values.Add(resDaylight1);

                Result resDaylight2 = new Result();
                resDaylight2.Name = LAUtility.Resources.DaylightFactor2;
                resDaylight2.Description = LAUtility.Resources.DaylightFactor2Desc;
                resDaylight2.Unit = LAUtility.Resources.Percent;
                resDaylight2.Value = point2.Illuminance2;
                pr.Values.Add(resDaylight2);
            }

            break;
            case AnalysisType.SolarAccess:
            AggregateResultPoint aggPoint = baseRoomPt as AggregateResultPoint;

            Result resDirectSun = new Result();
            resDirectSun.Name = LAUtility.Resources.DirectSunHours;
            resDirectSun.Description = LAUtility.Resources.DirectSunHoursDesc;
            resDirectSun.Unit = LAUtility.Resources.Hours;
            resDirectSun.Value = aggPoint.HoursAboveThreshold;
            pr.Values.Add(resDirectSun);
            break;
            default:
            AggregateSDAResultPoint aggSdaAsePoint = baseRoomPt as AggregateSDAResultPoint;

            Result resSda = new Result();
            resSda.Name = LAUtility.Resources.SDAHours;
            resSda.Description = LAUtility.Resources.SDAHoursDesc;
            resSda.Unit = LAUtility.Resources.Hours;
            resSda.Value = aggSdaAsePoint.HoursAboveSDAThreshold;
            pr.Values.Add(resSda);

            Result resAse = new Result();
            resAse.Name = LAUtility.Resources.ASEHours;
            resAse.Description = LAUtility.Resources.ASEHoursDesc;
            resAse.Unit = LAUtility.Resources.Hours;
            resAse.Value = aggSdaAsePoint.HoursAboveASEThreshold;
            pr.Values.Add(resAse);
            break;
            }

            return pr;
        }
        #endregion

        #region Send Results to Excel
        /// <summary>
        /// Creates a COM instance from the class id and casts it to the Excel application
        /// interface, shows it, adds a workbook and a worksheet, writes a header row, then writes
        /// each level's points from row 2 onward in collector order. Any exception returns false,
        /// and Excel may stay open holding whatever was written.
        /// </summary>
        public bool SendResultsToExcel(string time1, string time2, bool userDefinedTimes) {
            bool returnValue = false;
            try {
                Microsoft.Office.Interop.Excel.Application excelApplication = (Microsoft.Office.Interop.Excel.Application)System.Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                if(excelApplication == null) {
                    throw new Exception(Resources.ExcelFail);
                }
                excelApplication.Visible = true;

                excelApplication.Workbooks.Add(System.Reflection.Missing.Value);
                Microsoft.Office.Interop.Excel.Worksheet worksheet = excelApplication.Worksheets.Add(System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value) as Microsoft.Office.Interop.Excel.Worksheet;

                worksheet.Cells[1, 1] = Resources.Location;
                // The column headers come from the two times, with clear-sky labels when the times
                // are not user-defined.
                worksheet.Cells[1, 2] = GetDateTimeStringFormatted(time1, !userDefinedTimes, "Perez", true);
                worksheet.Cells[1, 3] = GetDateTimeStringFormatted(time2, !userDefinedTimes, "Perez", true);

                // Formatting covers A1 to Z1 and is applied before any data is written, so the
                // auto-fit widths reflect the header text only.
                Microsoft.Office.Interop.Excel.Range worksheetHeader = worksheet.get_Range("A1", "Z1"); //entire header
                worksheetHeader.Font.Bold = true;
                worksheetHeader.EntireColumn.AutoFit();

                int row = 2;
                FilteredElementCollector collector = new FilteredElementCollector(_revitDocument);
                IList<Element> levels = collector.OfClass(typeof(Level)).ToElements();
                foreach(Level level in levels) {
                    IList<ResultPointBase> levelResults = null;
                    _levelResultsMap.TryGetValue(level.Id, out levelResults);
                    if(levelResults != null) {
                        // ExportLevelResults returns the next free row, so levels follow one
                        // another without gaps.
                        row = ExportLevelResults(levelResults, worksheet, row);
                    }
                }
                returnValue = true;
            }
            catch {
            }

            return returnValue;
        }

        /// <summary>
        /// Writes one row per point: the location as text and the two illuminances. Example:
        /// starting at row 2 with 3 points fills rows 2 to 4 and returns 5. The loop casts every
        /// point to DaylightingResultPoint, so any other point class throws, and SendResultsToExcel
        /// catches it.
        /// </summary>
        private static int ExportLevelResults(IList<ResultPointBase> results, Microsoft.Office.Interop.Excel.Worksheet worksheet, int row) {
            foreach(DaylightingResultPoint daylightPoint in results) {
                worksheet.Cells[row, 1] = daylightPoint.Location.ToString();
                worksheet.Cells[row, 2] = daylightPoint.Illuminance1;
                worksheet.Cells[row, 3] = daylightPoint.Illuminance2;
                ++row;
            }

            return row;
        }
        #endregion

        #endregion

        #region Private Attributes
        private Document _revitDocument;
        private bool doesModelHaveRooms;
        private View3D _viewSpd;
        /// <summary>
        /// Built together with floorLevelMap by MapLevelsAndFloors on the first GetFloorsAtLevel
        /// call; both stay null until then.
        /// </summary>
        private Dictionary<ElementId, IList<ElementId>> levelFloorMap;
        private Dictionary<ElementId, ElementId> floorLevelMap;
        /// <summary>
        /// Keyed by Level id; filled by SetLevelResults or LoadResultsFromStorage and read by the
        /// mapping, storage, XML and Excel methods.
        /// </summary>
        private Dictionary<ElementId, IList<ResultPointBase>> _levelResultsMap;
        /// <summary>
        /// Created by MapResultPointsToRoomsAndFloors and holding only rooms with at least one
        /// point; the room lookups need that method to have run first.
        /// </summary>
        private Dictionary<ElementId, IList<ResultPointBase>> roomResultsMap;
        /// <summary>
        /// Same lifecycle as roomResultsMap, keyed by floor id.
        /// </summary>
        private Dictionary<ElementId, IList<ResultPointBase>> floorResultsMap;
        /// <summary>
        /// Lazy caches behind ElevationRooms and PlacedValidRooms; null means not yet computed.
        /// </summary>
        private IEnumerable<RoomsWithElevation> _elevationRooms = null;
        private ICollection<Element> _placedValidRooms = null;

        private double _edgeBuffer = 0.0;

        private static double luxConversion = 0.0929; //(1 lux = 0.092903 footcandle); user enter footcandles; we must report lux
        private static double percentOf3650Conversion = 0.01 * 3650.0; //just a record

        #endregion

        /// <summary>
        /// The constructor argument 4 is only an initial capacity; the dictionary can hold any
        /// number of entries.
        /// </summary>
        public Dictionary<AnalysisType, int> AnalysisTypeThreshold = new Dictionary<AnalysisType, int>(4);

    }
}
