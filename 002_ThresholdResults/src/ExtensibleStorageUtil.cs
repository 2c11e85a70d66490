/*
 * Reads, writes and migrates daylighting-analysis data kept in Revit extensible storage. That data
 * is threshold values, status and date on the project information element, per-level result points
 * on Level elements, floor job records, and a string dictionary of settings on DataStorage
 * elements. Schemas are found by fixed GUID and built on first use through
 * CreatePublicSchemaBuilder, which gives public read and vendor-only write access. The Convert
 * methods read fields under an older schema, delete that entity and write the same values under
 * the newer schema. The getters look only at the newer schemas, so conversion has to run first for
 * old data to be seen. Settings in the dictionary come in pending and final pairs, and
 * StorePendingAnalysisSettingsInFinal copies each pending value over its final one.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Reflection;

using CCManager;

namespace ThresholdResults
{
  /// <summary>
  /// Stateless static helpers; the only shared state is the set of static schema GUIDs below, which
  /// the public GUID properties can replace at run time.
  /// </summary>
  public class ExtensibleStorageUtil
  {
    /// <summary>
    /// Each GUID names one storage schema. Schema.Lookup with it returns null until a schema with
    /// that GUID has been built in this session or loaded from an open document, and the
    /// GetOrCreate methods rely on that null to decide whether to build it.
    /// </summary>
    private static Guid guidLEEDAnalysisResults = new Guid("B0608221-C3D5-4D49-9704-A2B56365396B");
    /// <summary>
    /// The V2 and V3 GUIDs name later layouts of the same data. The V1 results schema holds one
    /// illuminance per point; the V2 results schema holds two.
    /// </summary>
    private static Guid guidLEEDAnalysisResultsV2 = new Guid("CF9E3FB6-E767-44C6-BD1F-9D1FC3960ED7");
    private static Guid guidLEEDAnalysisResultsV3 = new Guid("1506ECCE-F79D-4845-A97C-4598A95B3355");
    private static Guid guidLEEDsDAAnalysisResults = new Guid("0EF78AF6-4FC6-4D1E-B28D-3E56A166AE8F");
    private static Guid guidLEEDAnalysisParams = new Guid("14491FC1-6D67-4403-A2DF-EE6AC4D53BF8");
    private static Guid guidLEEDAnalysisParamsV2 = new Guid("34B71737-B20E-4543-9B10-FC76B4E76E60");
    /// <summary>
    /// Old floor-record schema, read only by ConvertOldV1FloorJobInfo and never created here.
    /// </summary>
    private static Guid guidAnalysisFloorSchema = new Guid("F90C206D-6AC2-43D7-BE07-37BC3FE33D58");
    private static Guid guidAnalysisFloorSchemaV2 = new Guid("63F6C632-FB28-484C-BB76-B9DE32ED0A29");
    /// <summary>
    /// Level schemas wrap an array of result sub-entities plus a ResultsCurrent flag. Each version
    /// points at the matching results schema version through SetSubSchemaGUID.
    /// </summary>
    private static Guid guidLeedAnalysisResultsLevel = new Guid("387322BC-5685-4369-8C9D-C00E553E53F5");
    private static Guid guidLeedAnalysisResultsLevelV2 = new Guid("485B3E7B-826D-4FAF-BB13-765D5D747AEB");
    private static Guid guidLeedAnalysisResultsLevelV3 = new Guid("2137B259-E8D5-442D-AA12-93135B17E4CE");
    private static Guid guidLeedsDAAnalysisResultsLevel = new Guid("975CE5D8-DA06-4038-AFFC-490E335ED98A");
    /// <summary>
    /// Schema for the single RoomScheduleCurrent flag kept on the project information element.
    /// </summary>
    private static Guid guidRoomScheduleStatus = new Guid("FE0D717B-F9E2-493F-A123-1EC7A6AC2FF6");
    private static Guid guidRDAData = new Guid("ABD2C63C-038E-407A-901B-1FEE55B6B48F");
    private static Guid guidHourResults = new Guid("90DE685E-ED34-4EA8-8F45-7EBB937FE8D7");

    /// <summary>
    /// Despite its name, this property reads and writes the V2 results GUID. Setting it changes the
    /// schema that GetOrCreateLEEDAnalysisResultsSchemaV2 builds and the sub-schema the V2 level
    /// schema points at. That only takes effect if neither schema has been built yet in the
    /// session.
    /// </summary>
    public static Guid GuidLEEDAnalysisResults { get { return guidLEEDAnalysisResultsV2; } set { guidLEEDAnalysisResultsV2 = value; } }
    /// <summary>
    /// Maps to the V2 level GUID, so assigning it redirects every V2 level read and write made
    /// through GetOrCreateLeedAnalysisResultsLevelSchemaV2.
    /// </summary>
    public static Guid GuidLeedAnalysisResultsLevel { get { return guidLeedAnalysisResultsLevelV2; } set { guidLeedAnalysisResultsLevelV2 = value; } }
    public static Guid GuidLeedsDAAnalysisResultsLevel { get { return guidLeedsDAAnalysisResultsLevel; } set { guidLeedsDAAnalysisResultsLevel = value; } }

    /// <summary>
    /// Moves AnalysisId and ResultsInvalid from the old DaylightingAnalysisInfo schema to the
    /// current one on every DataStorage that carries the old entity. Returns true if at least one
    /// entity was moved, and false when the old schema is not loaded or nothing matched. It needs
    /// an open transaction because it deletes and sets entities.
    /// </summary>
    public static bool ConvertDaylightingAnalysisInfo(Document revitDoc)
    {
      bool status = false;
      Schema oldSchema = DaylightingAnalysisInfo.GetOldSchema();
      if (oldSchema != null)
      {
        FilteredElementCollector fec = new FilteredElementCollector(revitDoc);
        // OfClass narrows the search to DataStorage elements, so the cast below does not yield
        // null for elements that match the storage filter.
        fec.OfClass(typeof(DataStorage));
        ICollection<Element> elements = fec.WherePasses(new ExtensibleStorageFilter(oldSchema.GUID)).ToElements();

        foreach (Element element in elements)
        {
          DataStorage ds = element as DataStorage;
          Entity ent = ds.GetEntity(oldSchema);

          if (ent != null && ent.IsValid())
          {
            // Both values are read into locals before the old entity is deleted, because after
            // DeleteEntity they can no longer be read from this element.
            string resultsId = ent.Get<string>("AnalysisId");
            int invalid = ent.Get<int>("ResultsInvalid");

            ds.DeleteEntity(oldSchema);

            // An element can already carry a current-schema entity, for example one written by
            // SetAnalysisId. It is reused so that any of its other fields survive, and only the
            // two copied fields are overwritten.
            Entity newEntity = ds.GetEntity(DaylightingAnalysisInfo.GetSchema());
            if (newEntity == null || !newEntity.IsValid())
            {
              newEntity = new Entity(DaylightingAnalysisInfo.GetSchema());
            }
            newEntity.Set<string>("AnalysisId", resultsId);
            newEntity.Set<int>("ResultsInvalid", invalid);

            ds.SetEntity(newEntity);
            status = true;
          }
        }
      }

      return status;
    }

    /// <summary>
    /// Converts floor job records from either older layout into the current job layout. The V1
    /// layout is tried first, and the V2 layout only when V1 reports false, which happens only when
    /// the V1 schema is not loaded. The return value is the V1 result and newConversion is the V2
    /// result. Any failure, including one thrown by the inner converters, surfaces as a new
    /// Exception carrying only the AnalysisFloorConversionFailed resource text.
    /// </summary>
    public static bool ConvertOldFloorJobInfo(Document revitDoc, out bool newConversion)
    {
      bool status = false;
      newConversion = false;
      try
      {
        IList<FloorJobInfo> jobsInfo = new List<FloorJobInfo>();

        // V1 returns true whenever its schema is loaded, even if no element held a V1 entity. In
        // that case the V2 records are not read.
        status = ConvertOldV1FloorJobInfo(revitDoc, ref jobsInfo);
        if (!status)
        {
          newConversion = ConvertOldV2FloorJobInfo(revitDoc, ref jobsInfo);
        }

        // Nothing is written when no records were found, so an existing current job store is not
        // replaced by an empty list.
        if (jobsInfo.Count > 0)
        {
          SetFloorJobInfo(revitDoc, jobsInfo);
        }

      }
      catch 
      {
        throw new Exception(Resources.AnalysisFloorConversionFailed);
      }

      return status;
    }

    /// <summary>
    /// Collects floor records from any element carrying a V1 floor entity. The collector has no
    /// class filter, so any element type with that entity is read. Each record is added to jobs and
    /// the V1 entity is deleted from that element. Returns true as soon as the V1 schema is loaded,
    /// whether or not any element matched.
    /// </summary>
    public static bool ConvertOldV1FloorJobInfo(Document revitDoc, ref IList<FloorJobInfo> jobs)
    {
      bool status = false;
      try
      {
        Schema schema = Schema.Lookup(guidAnalysisFloorSchema);
        if (schema != null)
        {
          FilteredElementCollector fec = new FilteredElementCollector(revitDoc);
          // The ExtensibleStorageFilter is the collector's only filter. A FilteredElementCollector
          // needs at least one filter before it can be enumerated, and this one meets that.
          fec.WherePasses(new ExtensibleStorageFilter(schema.GUID));
          foreach (Element floor in fec.ToElements())
          {
            Entity ent = floor.GetEntity(schema);
            if (ent.IsValid())
            {
              bool pathProcessed = ent.Get<bool>("PathProcessed");
              string sdfPath = ent.Get<string>("SDFPath");
              // V1 stored no job id or scene json. Records get an empty job id, version 1 and
              // an empty scene json.
              FloorJobInfo floorJobInfo = new FloorJobInfo("", floor.Id, 1, "", sdfPath, pathProcessed);
              jobs.Add(floorJobInfo);
              // Deleting while enumerating is safe here because ToElements already produced a
              // separate list, and deleting an entity does not remove the element.
              floor.DeleteEntity(schema);
            }
          }

          status = true;
        }
      }
      catch
      {
        throw new Exception(Resources.AnalysisFloorConversionFailed);
      }

      return status;
    }

    /// <summary>
    /// Reads the V2 job layout: a FloorResults array of job sub-entities on a DataStorage element.
    /// Each record is appended to jobs with version 1 and an empty scene JSON. Returns true only
    /// when an old entity was found and the job sub-schema is loaded. The old entity is deleted
    /// from every matched DataStorage.
    /// </summary>
    public static bool ConvertOldV2FloorJobInfo(Document revitDoc, ref IList<FloorJobInfo> jobs)
    {
      bool status = false;
      try
      {
        Schema infoSchema = AnalaysisJobInfo.GetOldSchema();
        if (infoSchema != null)
        {
          DataStorage ds = null;
          FilteredElementCollector fec = new FilteredElementCollector(revitDoc);
          fec.OfClass(typeof(DataStorage));
          ICollection<Element> elements = fec.WherePasses(new ExtensibleStorageFilter(infoSchema.GUID)).ToElements();

          foreach (Element element in elements)
          {
            ds = element as DataStorage;

            if (ds != null)
            {
              Entity ent = ds.GetEntity(infoSchema);
              if (ent != null)
              {
                // The field-name constants on AnalaysisJobInfo belong to the job sub-schema, so
                // the records are read only when that schema is available.
                if (AnalaysisJobInfo.GetJobSchema() != null)
                {
                  status = true;
                  // Each element of FloorResults is one floor record. For example, a store with
                  // two floors produces two FloorJobInfo entries in the order they were stored.
                  IList<Entity> floors = ent.Get<IList<Entity>>("FloorResults");

                  for (int i = 0; i < floors.Count; i++)
                  {
                    Entity fEnt = floors[i];
                    ElementId floorId = fEnt.Get<ElementId>(AnalaysisJobInfo.FloorId);
                    string jobId = fEnt.Get<string>(AnalaysisJobInfo.JobId);
                    string path = fEnt.Get<string>(AnalaysisJobInfo.SDFPath);
                    bool pathProcessed = fEnt.Get<bool>(AnalaysisJobInfo.PathProcessed);
                    int version = 1;    // Legacy will always have to start at v1
                    string sceneJson = "";

                    FloorJobInfo floorJobInfo = new FloorJobInfo(jobId, floorId, version, sceneJson, path, pathProcessed);

                    jobs.Add(floorJobInfo);
                  }
                }
              }
              ds.DeleteEntity(infoSchema);
            }
          }
        }
      }
      catch
      {
        throw new Exception(Resources.AnalysisFloorConversionFailed);
      }

      return status;
    }

    /// <summary>
    /// Moves the threshold parameters from the old parameter schema on the project information
    /// element into the V2 parameter schema. The fields moved are DaylightStatus, AnalysisDate and
    /// both thresholds. Returns true only when an old entity existed and the new entity was
    /// written. Unlike the floor conversions, any exception is swallowed and reported as false.
    /// </summary>
    public static bool ConvertLEEDParameterSchema(Document revitDoc)
    {
      bool refreshIllFlag = false;

      try
      {
        Schema schema = Schema.Lookup(guidLEEDAnalysisParams);
        if (schema != null)
        {
          Entity ent = revitDoc.ProjectInformation.GetEntity(schema);
          // An entity whose Schema is null is the empty entity returned when the element holds
          // nothing for this schema, so there is nothing to convert.
          if (ent != null && ent.Schema != null)
          {
            int dayStatus = ent.Get<int>("DaylightStatus");

            Field minField = null;
            Field maxField = null;
            // The threshold Field objects are looked up from the schema rather than by name,
            // because Entity.Get with units needs a Field of that same schema.
            DaylightingResultsManager.GetThresholdFields(schema, out minField, out maxField);

            // The thresholds are read in footcandles and written back in footcandles below. That
            // keeps the stored value unchanged across the schema switch. For example, an internal
            // value equal to 30 fc is written as 30 fc.
            double minThreshold = ent.Get<double>(minField, DisplayUnitType.DUT_FOOTCANDLES);
            double maxThreshold = ent.Get<double>(maxField, DisplayUnitType.DUT_FOOTCANDLES);
            string analysisDate = string.Empty;

            // The field list is scanned instead of calling Get by name, so an old schema without
            // an AnalysisDate field leaves the date empty instead of failing.
            foreach (Field field in schema.ListFields())
            {
              if (field.FieldName.CompareTo("AnalysisDate") == 0)
              {
                analysisDate = ent.Get<string>(field);
                break;
              }
            }

            // remove the old schema and add a new schema
            revitDoc.ProjectInformation.DeleteEntity(schema);

            // The V2 schema is created if needed. Its field names (DaylightStatus, AnalysisDate
            // and the two thresholds) must match the strings used in this method.
            Schema newSchema = GetOrCreateLEEDParameterSchema();
            if (newSchema != null)
            {
              Entity newEnt = revitDoc.ProjectInformation.GetEntity(newSchema);
              if (newEnt == null || newEnt.Schema == null)
              {
                newEnt = new Entity(newSchema);
              }
              if (newEnt != null)
              {
                newEnt.Set<int>("DaylightStatus", dayStatus);
                newEnt.Set<string>("AnalysisDate", analysisDate);

                // The min and max fields are fetched again for the new schema, because a Field
                // obtained from the old schema cannot be used with an entity of another schema.
                DaylightingResultsManager.GetThresholdFields(newSchema, out minField, out maxField);

                newEnt.Set<double>(minField, minThreshold, DisplayUnitType.DUT_FOOTCANDLES);
                newEnt.Set<double>(maxField, maxThreshold, DisplayUnitType.DUT_FOOTCANDLES);

                revitDoc.ProjectInformation.SetEntity(newEnt);
                refreshIllFlag = true;
              }
            }
          }
        }
      }
      catch
      {
        refreshIllFlag = false;
      }

      return refreshIllFlag;
    }

    /// <summary>
    /// Upgrades every Level carrying a V1 level-results entity to the V2 level schema. Returns true
    /// when the V1 level schema is loaded, even if no level matched, and false when it is absent.
    /// Any exception becomes a new Exception with the ResultsConversionFailed resource text.
    /// </summary>
    public static bool ConvertAnalysisResultsIfNeeded(Document revitDoc)
    {
      bool status = false;
      try
      {
        // Get the legacy schema.
        Schema oldSchema = Schema.Lookup(guidLeedAnalysisResultsLevel);

        // Check if the current document has any elements with the legacy schema and if so, convert them.
        if (oldSchema != null)
        {
          ElementClassFilter filter = new ElementClassFilter(typeof(Level));

          // Get all levels
          IEnumerable<Element> fec = new FilteredElementCollector(revitDoc).WherePasses(filter);
          ICollection<ElementId> elementIds = new List<ElementId>();
          // Find all levels with the legacy schema.
          foreach (Element level in fec)
          {
            Entity ent = level.GetEntity(oldSchema);

            // A level without a V1 entity gets an invalid empty entity back, so IsValid separates
            // the levels that actually need converting.
            if (ent.IsValid())
            {
              elementIds.Add(level.Id);
            }
          }

          // Get named v2 schema.
          Schema newSchema = GetOrCreateLeedAnalysisResultsLevelSchemaV2();
          // The IDs are gathered first and converted afterwards, so the level entities are not
          // changed while the collector is being enumerated.
          UpgradeAnalysisResultEntities(revitDoc, elementIds, oldSchema, newSchema);

          status = true;
        }
      }
      catch (Exception)
      {
        throw new Exception(Resources.ResultsConversionFailed);
      }
      return status;
    }

    /// <summary>
    /// For each listed level, reads the V1 LevelResults array and rebuilds every point under the V2
    /// results schema. The point's single illuminance goes into the third field returned by
    /// GetResultPointFieldsV2, and the second field is set to zero. The V1 entity is then replaced
    /// by a V2 level entity marked current. For example, a V1 point at (10,5,3) ft with 25 fc
    /// becomes a V2 point at (10,5,3) ft with fields 0 fc and 25 fc.
    /// </summary>
    private static void UpgradeAnalysisResultEntities(Document document, ICollection<ElementId> input, Schema oldLevelSchema, Schema newLevelSchema)
    {
      foreach (ElementId eid in input)
      {
        Element level = document.GetElement(eid);
        Entity oldEnt = level.GetEntity(oldLevelSchema);
        IList<Entity> oldresults = oldEnt.Get<IList<Entity>>("LevelResults");

        IList<Entity> upgradedresults = new List<Entity>();

        // Both results schemas are created if needed, because their Field objects are needed for
        // the unit-aware reads and writes. This lookup is repeated for every level.
        Schema schema = GetOrCreateLEEDAnalysisResultsSchema();
        Field pointField = null;
        Field illField = null;
        DaylightingResultsManager.GetResultPointFields(schema, out pointField, out illField);

        Schema schemaV2 = GetOrCreateLEEDAnalysisResultsSchemaV2();
        Field pointFieldV2 = null;
        Field ill1FieldV2 = null;
        Field ill2FieldV2 = null;
        ResultsDataUtil.GetResultPointFieldsV2(schemaV2, out pointFieldV2, out ill1FieldV2, out ill2FieldV2);

        // If any of the five fields cannot be found, the copy loop is skipped. The level is still
        // rewritten with an empty LevelResults list and ResultsCurrent set to true.
        if (pointField != null && illField != null && pointFieldV2 != null && ill1FieldV2 != null && ill2FieldV2 != null)
        {
          for (int i = 0; i < oldresults.Count; ++i)
          {
            Entity ent = oldresults[i];
            // Location is read in decimal feet and illuminance in footcandles, matching the units
            // used for the writes, so the values are copied unchanged.
            XYZ location = ent.Get<XYZ>(pointField, DisplayUnitType.DUT_DECIMAL_FEET);
            double ill = ent.Get<double>(illField, DisplayUnitType.DUT_FOOTCANDLES);

            Entity upgradedResult = new Entity(schemaV2);
            upgradedResult.Set<XYZ>(pointFieldV2, location, DisplayUnitType.DUT_DECIMAL_FEET);
            upgradedResult.Set<double>(ill1FieldV2, 0.0, DisplayUnitType.DUT_FOOTCANDLES);
            upgradedResult.Set<double>(ill2FieldV2, ill, DisplayUnitType.DUT_FOOTCANDLES);

            upgradedresults.Add(upgradedResult);
          }
        }

        Entity namedEnt = new Entity(newLevelSchema);
        namedEnt.Set<IList<Entity>>("LevelResults", upgradedresults);
        // Converted results are marked current, so views that check ResultsCurrent treat the
        // migrated data as usable.
        namedEnt.Set<bool>("ResultsCurrent", true);

        // The old entity is deleted before the new one is set. Both go on the same element, and
        // each schema keeps its own entity there.
        level.DeleteEntity(oldLevelSchema);
        level.SetEntity(namedEnt);
      }
    }

    /// <summary>
    /// Marks the V2 level results of every Level in the document as not current. The return value
    /// reflects only exceptions from collecting the levels. The bool returned by
    /// InvalidateResultsAtLevel for each level is not checked.
    /// </summary>
    public static bool InvalidateResultsAll(Document revitDoc)
    {
      bool status = true;
      try
      {
        FilteredElementCollector col = new FilteredElementCollector(revitDoc);
        ICollection<Element> elements = col.OfClass(typeof(Level)).ToElements();

        foreach (Element element in elements)
        {
          Level level = element as Level;
          InvalidateResultsAtLevel(revitDoc, level);
        }
      }
      catch
      {
        status = false;
      }

      return status;
    }

    /// <summary>
    /// Writes the analysis date string into the V2 parameter entity on the project information
    /// element, creating the schema and entity if they do not exist yet. Returns false if no entity
    /// could be obtained or an exception was thrown.
    /// </summary>
    public static bool SetDaylightingAnalysisDate(Document revitDoc, string date)
    {
      bool status = true;

      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);

      try
      {
        Entity ent = GetOrCreateDaylightStatusEntity(revitDoc);
        if (ent != null)
        {
          ent.Set<string>("AnalysisDate", date);
          // SetEntity stores the whole entity, so the other fields already on an existing entity,
          // such as the thresholds and status, are written back unchanged.
          revitDoc.ProjectInformation.SetEntity(ent);
        }
        else
        {
          status = false;
        }

      }
      catch
      {
        status = false;
      }

      return status;
    }

    /// <summary>
    /// Reads the RoomScheduleCurrent flag from the project information element. Returns false when
    /// the schema is not loaded, when no entity is stored or when any exception is thrown. Nothing
    /// is created here.
    /// </summary>
    public static bool IsRoomScheduleStatusCurrent(Document revitDoc)
    {
      bool isCurrent = false;

      try
      {
        Schema schema = Schema.Lookup(guidRoomScheduleStatus);
        if (schema != null)
        {
          Entity ent = revitDoc.ProjectInformation.GetEntity(schema);
          if (ent != null && ent.Schema != null)
          {
            isCurrent =  ent.Get<bool>("RoomScheduleCurrent");
          }
        }
      }
      catch
      {
      }

      return isCurrent;
    }

    /// <summary>
    /// Creates the room schedule schema and entity as needed and stores the given flag on the
    /// project information element. Returns true only when the entity was written.
    /// </summary>
    public static bool SetRoomScheduleStatusIsCurrent(Document revitDoc, bool status)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- status: " + status.ToString(), 0);

      bool retVal = false;

      try
      {
        Entity ent = null;
        Schema schema = GetOrCreateLEEDRoomScheduleStatus();
        if (schema != null)
        {
          ent = revitDoc.ProjectInformation.GetEntity(schema);
          if (ent == null || ent.Schema == null)
          {
            ent = new Entity(schema);
          }
        }
        if (ent != null)
        {
          ent.Set<bool>("RoomScheduleCurrent", status);
          revitDoc.ProjectInformation.SetEntity(ent);
          retVal = true;
        }
        else
        {
          retVal = false;
        }
      }
      catch
      {
        retVal = false;
      }

      return retVal;
    }

    /// <summary>
    /// Returns the stored analysis date from the V2 parameter entity, or an empty string if the
    /// schema is not loaded, no entity exists or reading fails. It never creates the schema.
    /// </summary>
    public static string GetDaylightingAnalysisDate(Document revitDoc)
    {
      string date = "";

      try
      {
        Schema schema = Schema.Lookup(guidLEEDAnalysisParamsV2);
        if (schema != null)
        {
          Entity ent = revitDoc.ProjectInformation.GetEntity(schema);
          if (ent != null && ent.Schema != null)
          {
            date = ent.Get<string>("AnalysisDate");
          }
        }
      }
      catch
      {
      }

      return date;
    }

    /// <summary>
    /// Stores the integer status in the V2 parameter entity. The schema's own field documentation
    /// gives the codes: 0 unavailable, 1 pending, 2 ready, 3 out of date, 4 current. No range check
    /// is made here.
    /// </summary>
    public static bool SetDaylightingAnalysisStatus(Document revitDoc, int status)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- status: " + status.ToString(), 0);

      bool retStatus = true;
      try
      {
        Entity ent = GetOrCreateDaylightStatusEntity(revitDoc);
        if (ent != null)
        {
          ent.Set<int>("DaylightStatus", status);
          revitDoc.ProjectInformation.SetEntity(ent);
        }
        else
        {
          retStatus = false;
        }

      }
      catch
      {
        retStatus = false;
      }

      return retStatus;
    }

    /// <summary>
    /// Returns the stored status code. It returns 0 when the schema or entity is missing, which
    /// matches the unavailable code, and -1 when reading throws.
    /// </summary>
    public static int GetDaylightingAnalysisStatus(Document revitDoc)
    {
      int retValue = 0;

      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);

      try
      {
        Schema schema = Schema.Lookup(guidLEEDAnalysisParamsV2);
        if (schema != null)
        {
          Entity ent = revitDoc.ProjectInformation.GetEntity(schema);
          if (ent != null && ent.Schema != null)
          {
            retValue = ent.Get<int>("DaylightStatus");
          }
        }
      }
      catch
      {
        retValue = -1;
      }

      return retValue;
    }

    /// <summary>
    /// Sets ResultsCurrent to false on the level's V2 entity. When the level has no entity, a new
    /// one is created whose LevelResults array is empty by default. When it already has one, its
    /// existing result points are kept and only the flag changes.
    /// </summary>
    public static bool InvalidateResultsAtLevel(Document revitDoc, Level level)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);

      bool result = false;
      try
      {

        Schema schemaV2 = GetOrCreateLeedAnalysisResultsLevelSchemaV2();
        if(schemaV2 != null)
        {
          Entity ent = level.GetEntity(schemaV2);
          if (ent == null || ent.Schema == null)
          {
            ent = new Entity(schemaV2);
          }

          ent.Set<bool>("ResultsCurrent", false);
          level.SetEntity(ent);
          result = true;
        }
      }
      catch
      {
        result = false;
      }

      return result;
    }

    /// <summary>
    /// Reads the min and max thresholds from the V2 parameter entity in footcandles. Both outputs
    /// start at 10 and 500 divided by ResultsDataUtil.LuxConversion and keep those values when no
    /// entity is stored, which still returns true. A missing schema throws into the catch, so the
    /// result is false with the defaults still set.
    /// </summary>
    public static bool GetThresholdValues(Document revitDoc, out double minThreshold, out double maxThreshold)
    {
      bool status = true;
      minThreshold = 10 / ResultsDataUtil.LuxConversion;
      maxThreshold = 500 / ResultsDataUtil.LuxConversion;
      try
      {
        Schema schema = Schema.Lookup(guidLEEDAnalysisParamsV2);
        if (schema == null)
          throw new Exception("LEEDAnalysisParameters Schema not found");

        Field minField = null;
        Field maxField = null;
        DaylightingResultsManager.GetThresholdFields(schema, out minField, out maxField);

        Entity ent = revitDoc.ProjectInformation.GetEntity(schema);
        if (ent != null && ent.Schema != null)
        {
          minThreshold = ent.Get<double>(minField, DisplayUnitType.DUT_FOOTCANDLES);
          maxThreshold = ent.Get<double>(maxField, DisplayUnitType.DUT_FOOTCANDLES);
        }
      }
      catch
      {
        status = false;
      }

      return status;
    }

    /// <summary>
    /// Writes both thresholds in footcandles to the V2 parameter entity, creating the schema and
    /// entity on first use. The status, date and other fields already on an existing entity are
    /// kept. Returns false only on an exception.
    /// </summary>
    public static bool SetThresholdValues(Document revitDoc, double minThreshold, double maxThreshold)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- minThreshold: " + minThreshold.ToString("F0"), 0);

      bool status = true;
      try
      {
        Schema schema = GetOrCreateLEEDParameterSchema();
        if (schema != null)
        {
          Entity ent = revitDoc.ProjectInformation.GetEntity(schema);
          if (ent == null || ent.Schema == null)
          {
            ent = new Entity(schema);
          }

          Field minField = null;
          Field maxField = null;
          DaylightingResultsManager.GetThresholdFields(schema, out minField, out maxField);

          ent.Set<double>(minField, minThreshold, DisplayUnitType.DUT_FOOTCANDLES);
          ent.Set<double>(maxField, maxThreshold, DisplayUnitType.DUT_FOOTCANDLES);

          revitDoc.ProjectInformation.SetEntity(ent);
        }
      }
      catch
      {
        status = false;
      }

      return status;
    }

    /// <summary>
    /// Replaces the level's V2 level entity with one that has an empty LevelResults list and
    /// ResultsCurrent false, discarding all stored points. The results schema is created first so
    /// that the level schema's sub-schema exists.
    /// </summary>
    public static bool ClearLevelResults(Document revitDoc, Level level)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);

      bool status = true;

      try
      {
        Schema namedSchema = GetOrCreateLEEDAnalysisResultsSchemaV2();
        if (namedSchema != null)
        {
          IList<Entity> resultEntities = new List<Entity>();

          Entity namedEnt = new Entity(GetOrCreateLeedAnalysisResultsLevelSchemaV2());
          namedEnt.Set<IList<Entity>>("LevelResults", resultEntities);
          namedEnt.Set<bool>("ResultsCurrent", false);
          level.SetEntity(namedEnt);
        }
      }
      catch
      {
        status = false;
      }

      return status;
    }

    /// <summary>
    /// Converts a result set into V2 result entities and stores them on the level as its V2 level
    /// entity, marked current. Only items that are DaylightingResultPoint are kept and other types
    /// are skipped without notice. For example, a set of 5 items with 2 of another type stores 3
    /// points.
    /// </summary>
    public static bool SetLevelResults(Document revitDoc, Level level, IList<ResultPointBase> resultSet)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- resultSet count: " + resultSet.Count.ToString(), 0);

      bool status = true;
      try
      {
        Schema namedSchema = GetOrCreateLEEDAnalysisResultsSchemaV2();
        if (namedSchema != null)
        {
          IList<Entity> resultEntities = new List<Entity>();

          Field pointField = null;
          Field ill1Field = null;
          Field ill2Field = null;
          // If the field lookup fails, nothing is written and the method still returns true,
          // because only the missing-schema branch throws.
          ResultsDataUtil.GetResultPointFieldsV2(namedSchema, out pointField, out ill1Field, out ill2Field);

          if (pointField != null && ill1Field != null && ill2Field != null)
          {
            // convert our LEEDv4 results points to result entities
            for (int rpos = 0; rpos < resultSet.Count; ++rpos)
            {
              DaylightingResultPoint resultPoint = resultSet[rpos] as DaylightingResultPoint;
              if (resultPoint != null)
              {
                Entity resultEnt = new Entity(namedSchema);

                // Location is stored in decimal feet and the two illuminances in footcandles.
                // Readers must use the same units to get the values back unchanged.
                resultEnt.Set<XYZ>(pointField, resultPoint.Location, DisplayUnitType.DUT_DECIMAL_FEET);
                resultEnt.Set<double>(ill1Field, resultPoint.Illuminance1, DisplayUnitType.DUT_FOOTCANDLES);
                resultEnt.Set<double>(ill2Field, resultPoint.Illuminance2, DisplayUnitType.DUT_FOOTCANDLES);

                resultEntities.Add(resultEnt);
              }
            }

            Entity namedEnt = new Entity(GetOrCreateLeedAnalysisResultsLevelSchemaV2());
            namedEnt.Set<IList<Entity>>("LevelResults", resultEntities);
            namedEnt.Set<bool>("ResultsCurrent", true);
            // SetEntity replaces any previous V2 entity on the level, so each call stores exactly
            // the points passed in and never merges them with older ones.
            level.SetEntity(namedEnt);
          }
        }
        else
        {
          // This throw is caught just below, so the caller sees only a false return.
          throw new Exception("LEEDAnalysisResults Schema Fields not found");
        }
      }
      catch
      {
        status = false;
      }

      return status;
    }

    /// <summary>
    /// Stores the whole list of floor records as a FloorResults array on the job-info DataStorage,
    /// creating the DataStorage on first use. Each call replaces every earlier record, so callers
    /// pass the full list. The version and scene JSON of each FloorJobInfo are not stored, and
    /// GetFloorJobInfo rebuilds them as 1 and an empty string.
    /// </summary>
    public static bool SetFloorJobInfo(Document revitDoc, IList<FloorJobInfo> jobsInfo)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- jobsInfo count: " + jobsInfo.Count.ToString(), 0);

      bool status = true;
      try
      {
        DataStorage ds = GetFloorJobInfoStorage(revitDoc);
        if (ds == null)
        {
          ds = DataStorage.Create(revitDoc);
        }

        // The per-floor entities use the job sub-schema, while the outer entity uses
        // AnalaysisJobInfo.GetSchema. If the sub-schema is missing, nothing is written and the
        // method still returns true.
        Schema infoSchema = AnalaysisJobInfo.GetJobSchema();
        if (infoSchema != null)
        {
          IList<Entity> floors = new List<Entity>();

          for (int i = 0; i < jobsInfo.Count; i++)
          {
            FloorJobInfo jobInfo = jobsInfo[i];
            Entity fEnt = new Entity(infoSchema);
            fEnt.Set<ElementId>(AnalaysisJobInfo.FloorId, jobInfo.FloorId);
            fEnt.Set<string>(AnalaysisJobInfo.JobId, jobInfo.JobId);
            fEnt.Set<string>(AnalaysisJobInfo.SDFPath, jobInfo.JobPathInfo);
            fEnt.Set<bool>(AnalaysisJobInfo.PathProcessed, jobInfo.PathProcessed);
            floors.Add(fEnt);
          }

          Entity infoEnt = new Entity(AnalaysisJobInfo.GetSchema());
          infoEnt.Set<IList<Entity>>("FloorResults", floors);
          ds.SetEntity(infoEnt);
        }
      }
      catch
      {
        status = false;
      }

      return status;
    }

    /// <summary>
    /// Reads all floor records from the job-info DataStorage in stored order. It returns an empty
    /// list when no storage exists, when either schema is missing or when any read fails, because
    /// the catch swallows the exception.
    /// </summary>
    public static IList<FloorJobInfo> GetFloorJobInfo(Document revitDoc)
    {
      IList<FloorJobInfo> jobsInfo = new List<FloorJobInfo>();

      try
      {
        Schema infoSchema = AnalaysisJobInfo.GetSchema();
        if (infoSchema == null)
          throw new Exception("AnalaysisJobInfo Job Schema not found");

        DataStorage ds = GetFloorJobInfoStorage(revitDoc);        // None found ... either initial execution or pre-metering

        if (ds != null)
        {
          Entity ent = ds.GetEntity(infoSchema);
          if (ent != null)
          {
            if (AnalaysisJobInfo.GetJobSchema() == null)
              throw new Exception("AnalaysisJobInfo Schema not found");

            IList<Entity> floors = ent.Get<IList<Entity>>("FloorResults");
            
            for (int i = 0; i < floors.Count; i++)
            {
              Entity fEnt = floors[i];
              ElementId floorId = fEnt.Get<ElementId>(AnalaysisJobInfo.FloorId);
              string jobId = fEnt.Get<string>(AnalaysisJobInfo.JobId);
              string path = fEnt.Get<string>(AnalaysisJobInfo.SDFPath);
              bool pathProcessed = fEnt.Get<bool>(AnalaysisJobInfo.PathProcessed);
              // Version and scene json are not stored in the job layout, so every record read
              // back has version 1 and an empty scene json.
              int version = 1;
              string sceneJson = "";

              FloorJobInfo floorJobInfo = new FloorJobInfo(jobId, floorId, version, sceneJson, path, pathProcessed);

              jobsInfo.Add(floorJobInfo);
            }
          }
        }
      }
      catch
      {
      }

      return jobsInfo;
    }

    /// <summary>
    /// Stores the analysis id on the DaylightingAnalysisInfo entity, creating the DataStorage and
    /// entity if needed. The other field, ResultsInvalid, stays as it was on an existing entity.
    /// There is no try block, so Revit exceptions reach the caller.
    /// </summary>
    public static void SetAnalysisId(Document revitDoc, string resultsId)
    {
      DataStorage ds = GetRDAInfoStorage(revitDoc);
      if (ds == null)
      {
        ds = DataStorage.Create(revitDoc);
      }

      Entity ent = ds.GetEntity(DaylightingAnalysisInfo.GetSchema());
      if (ent == null || !ent.IsValid())
      {
        ent = new Entity(DaylightingAnalysisInfo.GetSchema());
      }
      ent.Set<string>("AnalysisId", resultsId);

      ds.SetEntity(ent);
    }

    /// <summary>
    /// Returns the stored analysis id, or an empty string when no DataStorage or valid entity
    /// exists.
    /// </summary>
    public static string GetAnalysisId(Document revitDoc)
    {
      string analysisId = string.Empty;
      DataStorage ds = GetRDAInfoStorage(revitDoc);
      if (ds != null)
      {
        Entity ent = ds.GetEntity(DaylightingAnalysisInfo.GetSchema());
        if (ent != null && ent.IsValid())
        {
          analysisId = ent.Get<string>("AnalysisId");
        }
      }

      return analysisId;
    }


    /// <summary>
    /// Stores the integer results-invalid value beside the analysis id on the same
    /// DaylightingAnalysisInfo entity, creating the storage and entity if needed. The AnalysisId
    /// field is kept.
    /// </summary>
    public static void SetResultsInvalid(Document RevitDoc, int resultsInvalid)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- resultsInvalid: " + resultsInvalid.ToString(), 0);

      DataStorage ds = GetRDAInfoStorage(RevitDoc);
      if (ds == null)
      {
        ds = DataStorage.Create(RevitDoc);
      }

      Entity ent = ds.GetEntity(DaylightingAnalysisInfo.GetSchema());
      if (ent == null || !ent.IsValid())
      {
        ent = new Entity(DaylightingAnalysisInfo.GetSchema());
      }
      ent.Set<int>("ResultsInvalid", resultsInvalid);

      ds.SetEntity(ent);
    }

    /// <summary>
    /// Returns the stored results-invalid value, or 0 when no storage or valid entity exists.
    /// </summary>
    public static int GetResultsInvalid(Document revitDoc)
    {
      int resultsInvalid = 0;
      DataStorage ds = GetRDAInfoStorage(revitDoc);
      if (ds != null)
      {
        Entity ent = ds.GetEntity(DaylightingAnalysisInfo.GetSchema());
        if (ent != null && ent.IsValid())
        {
          resultsInvalid = ent.Get<int>("ResultsInvalid");
        }
      }

      return resultsInvalid;
    }

    /// <summary>
    /// Finds or builds the V2 parameter schema. MinThreshold and MaxThreshold are given the
    /// illuminance unit type, which is what lets Get and Set be called with DUT_FOOTCANDLES.
    /// DaylightStatus and AnalysisDate are plain fields. The field names here are the literal
    /// strings read and written throughout this class.
    /// </summary>
    private static Schema GetOrCreateLEEDParameterSchema()
    {
      Schema schema = Schema.Lookup(guidLEEDAnalysisParamsV2);
      if (schema == null)
      {
        SchemaBuilder sb = CreatePublicSchemaBuilder(guidLEEDAnalysisParamsV2, "LEEDAnalysisParameters");

        FieldBuilder minField = sb.AddSimpleField("MinThreshold", typeof(double));
        minField.SetUnitType(UnitType.UT_Electrical_Illuminance);
        minField.SetDocumentation("The minimum threshold value for daylighting analysis.");

        FieldBuilder maxField = sb.AddSimpleField("MaxThreshold", typeof(double));
        maxField.SetUnitType(UnitType.UT_Electrical_Illuminance);
        maxField.SetDocumentation("The maximum threshold value for daylighting analysis.");

        FieldBuilder daylightingStatus = sb.AddSimpleField("DaylightStatus", typeof(int));
        daylightingStatus.SetDocumentation("This value indicates if the daylighting analysis results are unavailable (0), pending (1), ready (2) out of date (3) or current (4)");

        FieldBuilder date = sb.AddSimpleField("AnalysisDate", typeof(string));
        date.SetDocumentation("This value is a string representation of the date/time at which the analysis was actually run.");

        // Finish registers the schema for the session, so later Lookup calls with the same GUID
        // return it instead of building a second one.
        schema = sb.Finish();
      }

      return schema;
    }

    /// <summary>
    /// Builds the V1 level schema, whose LevelResults array holds entities of the V1 results
    /// schema. Entities put into that array must use the sub-schema named by SetSubSchemaGUID.
    /// </summary>
    private static Schema GetOrCreateLeedAnalysisResultsLevelSchema()
    {
      Schema schema = Schema.Lookup(guidLeedAnalysisResultsLevel);
      if (schema == null)
      {
        SchemaBuilder sb = CreatePublicSchemaBuilder(guidLeedAnalysisResultsLevel, "LEEDAnalysisResultsLevel");

        FieldBuilder lvlFB = sb.AddArrayField("LevelResults", typeof(Entity));
        lvlFB.SetSubSchemaGUID(guidLEEDAnalysisResults);
        lvlFB.SetDocumentation("Set of illuminance values/locations for a level");

        FieldBuilder statusFB = sb.AddSimpleField("ResultsCurrent", typeof(bool));
        statusFB.SetDocumentation("This value will be true if the daylighting analysis results are current for this level.");

        schema = sb.Finish();
      }
      return schema;
    }

    /// <summary>
    /// V2 level schema: the same field names as V1, but the array holds V2 results entities. The V1
    /// and V2 level schemas are told apart only by GUID.
    /// </summary>
    private static Schema GetOrCreateLeedAnalysisResultsLevelSchemaV2()
    {
      Schema schema = Schema.Lookup(guidLeedAnalysisResultsLevelV2);
      if (schema == null)
      {
        SchemaBuilder sb = CreatePublicSchemaBuilder(guidLeedAnalysisResultsLevelV2, "LEEDAnalysisResultsLevel");

        FieldBuilder lvlFB = sb.AddArrayField("LevelResults", typeof(Entity));
        lvlFB.SetSubSchemaGUID(guidLEEDAnalysisResultsV2);
        lvlFB.SetDocumentation("Set of illuminance values/locations for a level");

        FieldBuilder statusFB = sb.AddSimpleField("ResultsCurrent", typeof(bool));
        statusFB.SetDocumentation("This value will be true if the daylighting analysis results are current for this level.");

        schema = sb.Finish();
      }
      return schema;
    }

    /// <summary>
    /// V3 level schema, pointing at the V3 results GUID. No results schema is built under that GUID
    /// here.
    /// </summary>
    private static Schema GetOrCreateLeedAnalysisResultsLevelSchemaV3()
    {
      Schema schema = Schema.Lookup(guidLeedAnalysisResultsLevelV3);
      if (schema == null)
      {
        SchemaBuilder sb = CreatePublicSchemaBuilder(guidLeedAnalysisResultsLevelV3, "LEEDAnalysisResultsLevel");

        FieldBuilder lvlFB = sb.AddArrayField("LevelResults", typeof(Entity));
        lvlFB.SetSubSchemaGUID(guidLEEDAnalysisResultsV3);
        lvlFB.SetDocumentation("Set of results points for a level");

        FieldBuilder statusFB = sb.AddSimpleField("ResultsCurrent", typeof(bool));
        statusFB.SetDocumentation("This value will be true if the daylighting analysis results are current for this level.");

        schema = sb.Finish();
      }
      return schema;
    }

    /// <summary>
    /// Level schema for the GUID named sDA. Its array sub-schema is the sDA results GUID, and it
    /// has the same ResultsCurrent flag as the other level schemas.
    /// </summary>
    private static Schema GetOrCreateLeedsDAAnalysisResultsLevelSchema()
    {
      Schema schema = Schema.Lookup(guidLeedsDAAnalysisResultsLevel);
      if (schema == null)
      {
        SchemaBuilder sb = CreatePublicSchemaBuilder(guidLeedsDAAnalysisResultsLevel, "LEEDOption1AnalysisResultsLevel");

        FieldBuilder lvlFB = sb.AddArrayField("LevelResults", typeof(Entity));
        lvlFB.SetSubSchemaGUID(guidLEEDsDAAnalysisResults);
        lvlFB.SetDocumentation("Set of cumulative values/locations for a level");

        FieldBuilder statusFB = sb.AddSimpleField("ResultsCurrent", typeof(bool));
        statusFB.SetDocumentation("This value will be true if the daylighting analysis results are current for this level.");

        schema = sb.Finish();
      }
      return schema;
    }

    /// <summary>
    /// V1 results schema: a location in length units and one illuminance per point. It is built
    /// here so that the old V1 data can be read during an upgrade.
    /// </summary>
    private static Schema GetOrCreateLEEDAnalysisResultsSchema()
    {
      Schema schema = Schema.Lookup(guidLEEDAnalysisResults);
      if (schema == null)
      {
        SchemaBuilder sb = CreatePublicSchemaBuilder(guidLEEDAnalysisResults, "LEEDAnalysisResults");

        FieldBuilder pointFB = sb.AddSimpleField("Location", typeof(XYZ));
        pointFB.SetUnitType(UnitType.UT_Length);
        pointFB.SetDocumentation("The location of the illuminance value of a Daylighting analysis.");

        FieldBuilder illFB = sb.AddSimpleField("Illuminance", typeof(double));
        illFB.SetUnitType(UnitType.UT_Electrical_Illuminance);
        illFB.SetDocumentation("The illuminance value at a location.");

        schema = sb.Finish();
      }

      return schema;
    }

    /// <summary>
    /// V2 results schema: a location plus two illuminance fields.
    /// ResultsDataUtil.GetResultPointFieldsV2 returns them as the fields that SetLevelResults fills
    /// from Illuminance1 and Illuminance2.
    /// </summary>
    private static Schema GetOrCreateLEEDAnalysisResultsSchemaV2()
    {
      Schema schema = Schema.Lookup(guidLEEDAnalysisResultsV2);
      if (schema == null)
      {
        SchemaBuilder sb = CreatePublicSchemaBuilder(guidLEEDAnalysisResultsV2, "LEEDAnalysisResults");

        FieldBuilder pointFB = sb.AddSimpleField("Location", typeof(XYZ));
        pointFB.SetUnitType(UnitType.UT_Length);
        pointFB.SetDocumentation("The location of the illuminance value of a Daylighting analysis.");

        FieldBuilder illFB1 = sb.AddSimpleField("Illuminance9am", typeof(double));
        illFB1.SetUnitType(UnitType.UT_Electrical_Illuminance);
        illFB1.SetDocumentation("The illuminance value at a location at 9am.");

        FieldBuilder illFB2 = sb.AddSimpleField("Illuminance3pm", typeof(double));
        illFB2.SetUnitType(UnitType.UT_Electrical_Illuminance);
        illFB2.SetDocumentation("The illuminance value at a location at 3pm.");

        schema = sb.Finish();
      }

      return schema;
    }

    /// <summary>
    /// Builds the room-schedule status schema. Its single bool field is read by
    /// IsRoomScheduleStatusCurrent and written by SetRoomScheduleStatusIsCurrent.
    /// </summary>
    private static Schema GetOrCreateLEEDRoomScheduleStatus()
    {
      Schema roomScheduleSchema= Schema.Lookup(guidRoomScheduleStatus);
      if (roomScheduleSchema == null)
      {
        SchemaBuilder sb = CreatePublicSchemaBuilder(guidRoomScheduleStatus, "LEEDRoomScheduleStatus");
        FieldBuilder scheduleFB = sb.AddSimpleField("RoomScheduleCurrent", typeof(bool));
        scheduleFB.SetDocumentation("If false, need to regenerate RoomSchedule. Only applies if daylighting analysis status is already current.");

        roomScheduleSchema = sb.Finish();
      }

      return roomScheduleSchema;
    }

    /// <summary>
    /// Returns the project information element's existing V2 parameter entity, or a new unsaved
    /// one. Callers set fields on it and then call SetEntity to store it, and a new entity starts
    /// with default field values.
    /// </summary>
    private static Entity GetOrCreateDaylightStatusEntity(Document revitDoc)
    {
      Entity ent = null;

      Schema schema = GetOrCreateLEEDParameterSchema();
      if (schema != null)
      {
        ent = revitDoc.ProjectInformation.GetEntity(schema);
        if (ent == null || ent.Schema == null)
        {
          ent = new Entity(schema);
        }
      }

      return ent;
    }

    /// <summary>
    /// Returns the first DataStorage carrying a DaylightingAnalysisInfo entity. It returns null
    /// when there is none or when the schema lookup throws, which makes the callers create a new
    /// DataStorage.
    /// </summary>
    private static DataStorage GetRDAInfoStorage(Document revitDoc)
    {
      DataStorage ds = null;
      try
      {
        FilteredElementCollector fec = new FilteredElementCollector(revitDoc);
        fec.OfClass(typeof(DataStorage));
        fec.WherePasses(new ExtensibleStorageFilter(DaylightingAnalysisInfo.GetSchema().GUID));
        ds = fec.FirstElement() as DataStorage;
      }
      catch
      {
      }

      return ds;
    }

    /// <summary>
    /// Scans every DataStorage that passes the settings-schema filter and keeps the last one whose
    /// entity's schema GUID matches. If several exist, the later one in collector order wins, and a
    /// failure returns null.
    /// </summary>
    private static DataStorage GetRDADataStorage(Document revitDoc)
    {
      DataStorage ds = null;
      try
      {
        FilteredElementCollector fec = new FilteredElementCollector(revitDoc);
        fec.OfClass(typeof(DataStorage));
        fec.WherePasses(new ExtensibleStorageFilter(RDAExtensibleStorage.GetSchema().GUID));
        foreach (Element element in fec)
        {
          if (element.GetEntity(RDAExtensibleStorage.GetSchema()).SchemaGUID == RDAExtensibleStorage.GetSchema().GUID)
            ds = element as DataStorage;
        }
      }
      catch
      {
      }

      return ds;
    }

    /// <summary>
    /// Returns the first DataStorage with a current job-info entity, or null. SetFloorJobInfo then
    /// creates a new one and GetFloorJobInfo returns an empty list.
    /// </summary>
    private static DataStorage GetFloorJobInfoStorage(Document revitDoc)
    {
      DataStorage ds = null;
      try
      {
        FilteredElementCollector fec = new FilteredElementCollector(revitDoc);
        fec.OfClass(typeof(DataStorage));
        fec.WherePasses(new ExtensibleStorageFilter(AnalaysisJobInfo.GetSchema().GUID));
        ds = fec.FirstElement() as DataStorage;
      }
      catch
      {
      }

      return ds;
    }

    /// <summary>
    /// Returns the existing settings DataStorage or creates a new empty one. Creating one needs an
    /// open transaction.
    /// </summary>
    private static DataStorage GetOrCreateRDADataStorage(Document revitDoc)
    {
      DataStorage ds = GetRDADataStorage(revitDoc);
      if (ds == null)
      {
        ds = DataStorage.Create(revitDoc);
      }

      return ds;
    }

    /// <summary>
    /// Insert-or-overwrite on the settings dictionary. The ref is not needed for the change to be
    /// seen, because the dictionary object itself is modified.
    /// </summary>
    private static void SetAnalysisTime(ref IDictionary<string, string> rdaDataValue, string key, string value)
    {
      if (rdaDataValue.ContainsKey(key))
      {
        rdaDataValue[key] = value;
      }
      else
      {
        rdaDataValue.Add(key, value);
      }
    }

    /// <summary>
    /// Stores the bool as bool.ToString, which is "True" or "False". GetAnalysisTimeUserDefined
    /// parses that form back with bool.Parse.
    /// </summary>
    private static void SetAnalysisTimeUserDefined(ref IDictionary<string, string> rdaDataValue, string key, bool value)
    {
      if (rdaDataValue.ContainsKey(key))
      {
        rdaDataValue[key] = value.ToString();
      }
      else
      {
        rdaDataValue.Add(key, value.ToString());
      }
    }

    /// <summary>
    /// The double is stored with the current culture's default formatting and read back with
    /// double.Parse in the current culture. Values round-trip when both use the same culture.
    /// </summary>
    private static void SetSolarValue(ref IDictionary<string, string> rdaDataValue, string key, double value)
    {
      if (rdaDataValue.ContainsKey(key))
      {
        rdaDataValue[key] = value.ToString();
      }
      else
      {
        rdaDataValue.Add(key, value.ToString());
      }
    }

    /// <summary>
    /// Returns false and 0.0 when the key is missing or the text cannot be parsed, so callers can
    /// tell a stored zero from an absent value.
    /// </summary>
    private static bool GetSolarValue(IDictionary<string, string> rdaDataValue, string key, out double solarVal)
    {
      bool status = false;
      solarVal = 0.0;

      if (rdaDataValue.ContainsKey(key))
      {
        string val = rdaDataValue[key];
        try
        {
          solarVal = double.Parse(val);
          status = true;
        }
        catch { }
      }

      return status;
    }

    private static void SetAnalysisPlaneHeightValue(ref IDictionary<string, string> rdaDataValue, string key, double value)
    {
      if (rdaDataValue.ContainsKey(key))
      {
        rdaDataValue[key] = value.ToString();
      }
      else
      {
        rdaDataValue.Add(key, value.ToString());
      }
    }

    /// <summary>
    /// The output defaults to 32.0 whenever the key is missing or unparseable, and the method
    /// returns false in those cases.
    /// </summary>
    private static bool GetAnalysisPlaneHeightValue(IDictionary<string, string> rdaDataValue, string key, out double planeHeightVal)
    {
      bool status = false;
      planeHeightVal = 32.0;

      if (rdaDataValue.ContainsKey(key))
      {
        string val = rdaDataValue[key];
        try
        {
          planeHeightVal = double.Parse(val);
          status = true;
        }
        catch { }
      }

      return status;
    }

    /// <summary>
    /// Returns the stored text unchanged. It is false with an empty string only when the key is
    /// absent.
    /// </summary>
    private static bool GetAnalysisTime(IDictionary<string, string> rdaDataValue, string key, out string time)
    {
      bool status = false;
      time = "";

      if (rdaDataValue.ContainsKey(key))
      {
        string val = rdaDataValue[key];
        try
        {
          time = val;
          status = true;
        }
        catch { }
      }

      return status;
    }

    /// <summary>
    /// bool.Parse accepts "True" or "False" without regard to case. Any other text keeps the
    /// default false and returns false.
    /// </summary>
    private static bool GetAnalysisTimeUserDefined(IDictionary<string, string> rdaDataValue, string key, out bool userDefined)
    {
      bool status = false;
      userDefined = false;

      if (rdaDataValue.ContainsKey(key))
      {
        string val = rdaDataValue[key];
        try
        {
          userDefined = bool.Parse(val);
          status = true;
        }
        catch { }
      }

      return status;
    }

    /// <summary>
    /// Reads one value from the settings dictionary. It returns an empty string when the storage,
    /// the entity or the key is missing, and also when reading the dictionary field throws. The
    /// wrappers below treat an empty string as not set.
    /// </summary>
    public static string GetRDAExtStorageValue (Document revitDoc, string fieldName)
    {
      string retVal = "";

      DataStorage ds = GetRDADataStorage(revitDoc);

      if (ds != null)
      {
        Entity ent = ds.GetEntity(RDAExtensibleStorage.GetSchema());

        if (ent != null && ent.IsValid())
        {
          try
          {
          IDictionary<string, string> storedData = ent.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);

          if (storedData.ContainsKey(fieldName))
          {
            retVal = storedData[fieldName];
          }
          }
          catch
          {
            // support previous implementation
          }
        }
      }

      return retVal;
    }

    /// <summary>
    /// Read-modify-write of the whole settings dictionary. The stored dictionary is fetched, one
    /// key is inserted or overwritten, and the dictionary is set back and stored with SetEntity.
    /// Other keys are kept. It creates the DataStorage and entity if they are missing, and has no
    /// try block.
    /// </summary>
    public static void SetRDAExtStorageValue(Document revitDoc, string fieldName, string fieldValue)
    {
      DataStorage ds = GetOrCreateRDADataStorage(revitDoc);
      IDictionary<string, string> rdaDataValues = null;

      Entity ent = ds.GetEntity(RDAExtensibleStorage.GetSchema());
      if (ent == null || ent.Schema == null)
      {
        ent = new Entity(RDAExtensibleStorage.GetSchema());
      }
      if (ent != null && ent.IsValid())
      {
        rdaDataValues = ent.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
        // A null dictionary is replaced by a new one holding just this key. In the branch above,
        // keys that are already stored are kept.
        if (rdaDataValues != null)
        {
          if (rdaDataValues.ContainsKey(fieldName))
          {
            rdaDataValues[fieldName] = fieldValue;
          }
          else
          {
            rdaDataValues.Add(fieldName, fieldValue);
          }

          ent.Set<IDictionary<string, string>>(RDAExtensibleStorage.DataField, rdaDataValues);
        }
        else
        {
          rdaDataValues = new Dictionary<string, string>();
          rdaDataValues.Add(fieldName, fieldValue);
          ent.Set<IDictionary<string, string>>(RDAExtensibleStorage.DataField, rdaDataValues);
        }

        ds.SetEntity(ent);
      }
    }

    public static void SetQualityFlag(Document revitDoc, string quality)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- quality: " + quality, 0);
      // Writes the final quality value. It is the key that GetQualityFlag reads, and the one
      // StorePendingAnalysisSettingsInFinal fills from the pending value.
      SetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.AnalysisQualityFlag, quality);
    }

    /// <summary>
    /// Returns Medium when no quality string is stored; otherwise GetQualityFromString parses it.
    /// </summary>
    public static AnalysisQuality GetQualityFlag(Document revitDoc)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      AnalysisQuality aq = AnalysisQuality.Medium;

      string quality = GetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.AnalysisQualityFlag);
      if (quality.Length > 0)
      {
        aq = GetQualityFromString(quality);
      }

      return aq;
    }

    /// <summary>
    /// Maps a stored string to an AnalysisQuality with exact CompareTo matches. "low" and "high"
    /// are compared as literals, and the last three cases as the enum names. Any unmatched or empty
    /// string gives Medium. For example, "SolarAccess" gives SolarAccess and "Ultra" gives Medium.
    /// </summary>
    public static AnalysisQuality GetQualityFromString(string value)
    {
      AnalysisQuality aq = AnalysisQuality.Medium;
      if (value.Length > 0)
      {
        if (value.CompareTo("low") == 0)
        {
          aq = AnalysisQuality.Low;
        }
        else if (value.CompareTo("high") == 0)
        {
          aq = AnalysisQuality.Medium;
        }
        else if(value.CompareTo(AnalysisQuality.SolarAccess.ToString()) == 0)
        {
          aq = AnalysisQuality.SolarAccess;
        }
        else if (value.CompareTo(AnalysisQuality.sDA.ToString()) == 0)
        {
          aq = AnalysisQuality.sDA;
        }
        else if (value.CompareTo(AnalysisQuality.sDAinsight.ToString()) == 0)
        {
          aq = AnalysisQuality.sDAinsight;
        }

      }

      return aq;
    }

    /// <summary>
    /// Writes the pending quality string, which StorePendingAnalysisSettingsInFinal later copies to
    /// the final key.
    /// </summary>
    public static void SetPendingQualityFlag(Document revitDoc, string quality)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- quality: " + quality, 0);
      SetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.AnalysisQualityFlagPending, quality);
    }

    /// <summary>
    /// Reads the pending quality string and maps it in the same way, with Medium as the fallback.
    /// </summary>
    public static AnalysisQuality GetPendingQualityFlag(Document revitDoc)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      AnalysisQuality aq = AnalysisQuality.Medium;

      string quality = GetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.AnalysisQualityFlagPending);
      if (quality.Length > 0)
      {
        aq = GetQualityFromString(quality);
      }

      return aq;
    }

    public static void SetAnalysisType(Document revitDoc, string analysisType)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- analysisType: " + analysisType, 0);
      SetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.AnalysisType, analysisType);
    }

    /// <summary>
    /// Returns the stored analysis type string as is, or "None" when nothing is stored. Unlike
    /// GetPendingAnalysisType, it does not map the string to the enum.
    /// </summary>
    public static string GetAnalysisType(Document revitDoc)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      string at = "None";

      string type = GetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.AnalysisType);
      if (type.Length > 0)
      {
        at = type;
      }

      return at;
    }

    public static void SetPendingAnalysisType(Document revitDoc, string analysisType)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- analysisType: " + analysisType, 0);
      SetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.AnalysisTypePending, analysisType);
    }

    /// <summary>
    /// Maps the pending type string to AnalysisType by exact match with the enum names. An empty
    /// string gives None, and any other unmatched text gives LEED2009. For example, "LEEDv40" gives
    /// LEEDv40 and "Legacy" gives LEED2009.
    /// </summary>
    public static AnalysisType GetPendingAnalysisType(Document revitDoc)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      AnalysisType at = AnalysisType.None;

      string type = GetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.AnalysisTypePending);
      if (type.Length > 0)
      {
        if (type.CompareTo(AnalysisType.Custom.ToString()) == 0)
        {
          at = AnalysisType.Custom;
        }
        else if(type.CompareTo(AnalysisType.LEEDv40.ToString()) == 0)
        {
          at = AnalysisType.LEEDv40;
        }
        else if (type.CompareTo(AnalysisType.DaylightFactor.ToString()) == 0)
        {
          at = AnalysisType.DaylightFactor;
        }        
        else if (type.CompareTo(AnalysisType.sDA.ToString()) == 0)
        {
          at = AnalysisType.sDA;
        }
        else if (type.CompareTo(AnalysisType.sDAinsight.ToString()) == 0)
        {
          at = AnalysisType.sDAinsight;
        }
        else if (type.CompareTo(AnalysisType.SolarAccess.ToString()) == 0)
        {
          at = AnalysisType.SolarAccess;
        }
        else
        {
          at = AnalysisType.LEED2009;
        }
      }

      return at;
    }

    /// <summary>
    /// Pending thresholds are stored as text in the settings dictionary, formatted with the current
    /// culture's default formatting. The F0 format only affects the log line, not the stored value.
    /// </summary>
    public static void SetPendingThresholdValues(Document revitDoc, double minThreshold, double maxThreshold)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- minThreshold: " + minThreshold.ToString("F0"), 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- maxThreshold: " + maxThreshold.ToString("F0"), 0);

      SetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.MIN_THRESHOLD_Pending, minThreshold.ToString());
      SetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.MAX_THRESHOLD_Pending, maxThreshold.ToString());
    }

    /// <summary>
    /// Parses both pending thresholds separately. A missing key comes back as an empty string,
    /// which double.Parse rejects, so that threshold stays 0.0 and the result is false. Both parses
    /// are always tried.
    /// </summary>
    public static bool GetPendingThresholdValues(Document revitDoc, out double minThreshold, out double maxThreshold)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      minThreshold = maxThreshold = 0.0;
      bool status = true;

      string min = GetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.MIN_THRESHOLD_Pending);
      try
      {
        minThreshold = double.Parse(min);
      }
      catch
      {
        status = false;
      }

      string max = GetRDAExtStorageValue(revitDoc, RDAExtensibleStorage.MAX_THRESHOLD_Pending);
      try
      {
        maxThreshold = double.Parse(max);
      }
      catch
      {
        status = false;
      }

      return status;
    }

    /// <summary>
    /// Writes the final TIME1, TIME2 and user-defined keys into the settings dictionary in one
    /// SetEntity call, keeping the other keys.
    /// </summary>
    public static void SetAnalysisTimes(Document revitDoc, string time1, string time2, bool userDefined)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- time1: " + time1, 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- time2: " + time2, 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- userDefined: " + userDefined.ToString(), 0);

      DataStorage ds = GetOrCreateRDADataStorage(revitDoc);
      IDictionary<string, string> rdaDataValues = null;

      Entity ent = ds.GetEntity(RDAExtensibleStorage.GetSchema());
      if (ent == null || ent.Schema == null)
      {
        ent = new Entity(RDAExtensibleStorage.GetSchema());
      }
      if (ent != null && ent.IsValid())
      {
        rdaDataValues = ent.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
        if (rdaDataValues == null)
        {
          rdaDataValues = new Dictionary<string, string>();
        }

        // Three keys are updated in one dictionary before the single Set, so the entity is stored
        // once rather than once per key.
        if (rdaDataValues != null)
        {
          SetAnalysisTime(ref rdaDataValues, RDAExtensibleStorage.TIME1, time1);
          SetAnalysisTime(ref rdaDataValues, RDAExtensibleStorage.TIME2, time2);
          SetAnalysisTimeUserDefined(ref rdaDataValues, RDAExtensibleStorage.USER_DEFINED_TIMES, userDefined);
          ent.Set<IDictionary<string, string>>(RDAExtensibleStorage.DataField, rdaDataValues);
        }
        ds.SetEntity(ent);
      }
    }

    /// <summary>
    /// Reads the final time settings. The result is true if any one of the three keys is present,
    /// because the results are combined with OR. It is also true when no storage or entity exists,
    /// with empty times and false. It is false only when the dictionary read throws or all three
    /// keys are missing.
    /// </summary>
    public static bool GetAnalysisTimes(Document revitDoc, out string time1, out string time2, out bool userDefined)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);

      bool retVal = true;
      time1 = time2 = "";
      userDefined = false;

      DataStorage ds = GetRDADataStorage(revitDoc);

      if (ds != null)
      {
        Entity ent = ds.GetEntity(RDAExtensibleStorage.GetSchema());

        if (ent != null && ent.IsValid())
        {
          try
          {
            IDictionary<string, string> rdaDataValues = ent.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
            if (rdaDataValues != null)
            {
              // With the OR, storing only TIME1 = "9:00" returns true with time2 empty, so a true
              // result does not mean every value was found.
              retVal  = GetAnalysisTime(rdaDataValues, RDAExtensibleStorage.TIME1, out time1);
              retVal |= GetAnalysisTime(rdaDataValues, RDAExtensibleStorage.TIME2, out time2);
              retVal |= GetAnalysisTimeUserDefined(rdaDataValues, RDAExtensibleStorage.USER_DEFINED_TIMES, out userDefined);
            }
          }
          catch
          {
            retVal = false;
          }
        }
      }

      return retVal;
    }

    /// <summary>
    /// Writes the pending time keys in the same way as SetAnalysisTimes, so the final keys are not
    /// touched until StorePendingAnalysisSettingsInFinal runs.
    /// </summary>
    public static void SetPendingAnalysisTimes(Document revitDoc, string time1, string time2, bool userDefined)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- time1: " + time1, 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- time2: " + time2, 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- userDefined: " + userDefined.ToString(), 0);

      DataStorage ds = GetOrCreateRDADataStorage(revitDoc);
      IDictionary<string, string> rdaDataValues = null;

      Entity ent = ds.GetEntity(RDAExtensibleStorage.GetSchema());
      if (ent == null || ent.Schema == null)
      {
        ent = new Entity(RDAExtensibleStorage.GetSchema());
      }
      if (ent != null && ent.IsValid())
      {
        rdaDataValues = ent.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
        if (rdaDataValues == null)
        {
          rdaDataValues = new Dictionary<string, string>();
        }

        if (rdaDataValues != null)
        {
          SetAnalysisTime(ref rdaDataValues, RDAExtensibleStorage.TIME1_Pending, time1);
          SetAnalysisTime(ref rdaDataValues, RDAExtensibleStorage.TIME2_Pending, time2);
          SetAnalysisTimeUserDefined(ref rdaDataValues, RDAExtensibleStorage.USER_DEFINED_TIMES_Pending, userDefined);
          ent.Set<IDictionary<string, string>>(RDAExtensibleStorage.DataField, rdaDataValues);
        }
        ds.SetEntity(ent);
      }
    }

    /// <summary>
    /// Reads the pending time keys using the same OR rule: true if any of the three pending keys
    /// exists, and also true when no storage exists at all.
    /// </summary>
    public static bool GetPendingAnalysisTimes(Document revitDoc, out string time1, out string time2, out bool userDefined)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);

      bool retVal = true;
      time1 = time2 = "";
      userDefined = false;

      DataStorage ds = GetRDADataStorage(revitDoc);
      if (ds != null)
      {
        Entity ent = ds.GetEntity(RDAExtensibleStorage.GetSchema());

        if (ent != null && ent.IsValid())
        {
          try
          {
            IDictionary<string, string> rdaDataValues = ent.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
            if (rdaDataValues != null)
            {
              retVal = GetAnalysisTime(rdaDataValues, RDAExtensibleStorage.TIME1_Pending, out time1);
              retVal |= GetAnalysisTime(rdaDataValues, RDAExtensibleStorage.TIME2_Pending, out time2);
              retVal |= GetAnalysisTimeUserDefined(rdaDataValues, RDAExtensibleStorage.USER_DEFINED_TIMES_Pending, out userDefined);
            }
          }
          catch
          {
            retVal = false;
          }
        }
      }

      return retVal;
    }

    /// <summary>
    /// Stores the six morning and afternoon irradiance values as text under the final keys in one
    /// SetEntity call. The F0 log formatting does not affect the stored text.
    /// </summary>
    public static void SetSolarValues(Document revitDoc, double amGHI, double amDNI, double amDHI, double pmGHI, double pmDNI, double pmDHI)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- amGHI: " + amGHI.ToString("F0"), 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- amDNI: " + amDNI.ToString("F0"), 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- amDHI: " + amDHI.ToString("F0"), 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- pmGHI: " + pmGHI.ToString("F0"), 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- pmDNI: " + pmDNI.ToString("F0"), 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- pmDHI: " + pmDHI.ToString("F0"), 0);

      DataStorage ds = GetOrCreateRDADataStorage(revitDoc);
      IDictionary<string, string> rdaDataValues = null;

      Entity ent = ds.GetEntity(RDAExtensibleStorage.GetSchema());
      if (ent == null || ent.Schema == null)
      {
        ent = new Entity(RDAExtensibleStorage.GetSchema());
      }
      if (ent != null && ent.IsValid())
      {
        rdaDataValues = ent.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
        if (rdaDataValues == null)
        {
          rdaDataValues = new Dictionary<string, string>();
        }

        if (rdaDataValues != null)
        {
          SetSolarValue(ref rdaDataValues, RDAExtensibleStorage.AM_GHI, amGHI);
          SetSolarValue(ref rdaDataValues, RDAExtensibleStorage.AM_DNI, amDNI);
          SetSolarValue(ref rdaDataValues, RDAExtensibleStorage.AM_DHI, amDHI);
          SetSolarValue(ref rdaDataValues, RDAExtensibleStorage.PM_GHI, pmGHI);
          SetSolarValue(ref rdaDataValues, RDAExtensibleStorage.PM_DNI, pmDNI);
          SetSolarValue(ref rdaDataValues, RDAExtensibleStorage.PM_DHI, pmDHI);
          ent.Set<IDictionary<string, string>>(RDAExtensibleStorage.DataField, rdaDataValues);
        }
        ds.SetEntity(ent);
      }
    }

    /// <summary>
    /// Reads the six final solar values. The result is the OR of the six lookups, so it is true
    /// when any one parses, and also true with all zeros when no storage or entity exists. Values
    /// that are missing or fail to parse stay 0.0.
    /// </summary>
    public static bool GetSolarValues(Document revitDoc, out double amGHI, out double amDNI, out double amDHI,
                                      out double pmGHI, out double pmDNI, out double pmDHI)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);

      bool retVal = true;
      amGHI = amDNI = amDHI = 0.0;
      pmGHI = pmDNI = pmDHI = 0.0;

      DataStorage ds = GetRDADataStorage(revitDoc);

      if (ds != null)
      {
        Entity ent = ds.GetEntity(RDAExtensibleStorage.GetSchema());

        if (ent != null && ent.IsValid())
        {
          try
          {
            IDictionary<string, string> rdaDataValues = ent.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
            if (rdaDataValues != null)
            {
              retVal = GetSolarValue(rdaDataValues, RDAExtensibleStorage.AM_GHI, out amGHI);
              retVal |= GetSolarValue(rdaDataValues, RDAExtensibleStorage.AM_DNI, out amDNI);
              retVal |= GetSolarValue(rdaDataValues, RDAExtensibleStorage.AM_DHI, out amDHI);
              retVal |= GetSolarValue(rdaDataValues, RDAExtensibleStorage.PM_GHI, out pmGHI);
              retVal |= GetSolarValue(rdaDataValues, RDAExtensibleStorage.PM_DNI, out pmDNI);
              retVal |= GetSolarValue(rdaDataValues, RDAExtensibleStorage.PM_DHI, out pmDHI);
            }
          }
          catch
          {
            retVal = false;
          }
        }
      }

      return retVal;
    }

    /// <summary>
    /// Stores the six solar values under the pending keys. The final keys are updated later through
    /// StorePendingAnalysisSettingsInFinal.
    /// </summary>
    public static void SetPendingSolarValues(Document revitDoc, double amGHI, double amDNI, double amDHI, double pmGHI, double pmDNI, double pmDHI)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- amGHI: " + amGHI.ToString("F0"), 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- amDNI: " + amDNI.ToString("F0"), 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- amDHI: " + amDHI.ToString("F0"), 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- pmGHI: " + pmGHI.ToString("F0"), 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- pmDNI: " + pmDNI.ToString("F0"), 0);
      RDALogger.LogMessage(RDALogger.MainLog, "- pmDHI: " + pmDHI.ToString("F0"), 0);

      DataStorage ds = GetOrCreateRDADataStorage(revitDoc);
      IDictionary<string, string> rdaDataValues = null;

      Entity ent = ds.GetEntity(RDAExtensibleStorage.GetSchema());
      if (ent == null || ent.Schema == null)
      {
        ent = new Entity(RDAExtensibleStorage.GetSchema());
      }
      if (ent != null && ent.IsValid())
      {
        rdaDataValues = ent.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
        if (rdaDataValues == null)
        {
          rdaDataValues = new Dictionary<string, string>();
        }

        if (rdaDataValues != null)
        {
          SetSolarValue(ref rdaDataValues, RDAExtensibleStorage.AM_GHI_Pending, amGHI);
          SetSolarValue(ref rdaDataValues, RDAExtensibleStorage.AM_DNI_Pending, amDNI);
          SetSolarValue(ref rdaDataValues, RDAExtensibleStorage.AM_DHI_Pending, amDHI);
          SetSolarValue(ref rdaDataValues, RDAExtensibleStorage.PM_GHI_Pending, pmGHI);
          SetSolarValue(ref rdaDataValues, RDAExtensibleStorage.PM_DNI_Pending, pmDNI);
          SetSolarValue(ref rdaDataValues, RDAExtensibleStorage.PM_DHI_Pending, pmDHI);
          ent.Set<IDictionary<string, string>>(RDAExtensibleStorage.DataField, rdaDataValues);
        }
        ds.SetEntity(ent);
      }
    }

    /// <summary>
    /// Reads the pending solar values with the same rule as GetSolarValues. ghi1, dni1 and dhi1
    /// come from the AM keys, and ghi2, dni2 and dhi2 from the PM keys.
    /// </summary>
    public static bool GetPendingSolarValues(Document revitDoc, out double ghi1, out double dni1, out double dhi1,
                                             out double ghi2, out double dni2, out double dhi2)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);

      bool retVal = true;
      ghi1 = dni1 = dhi1 = 0.0;
      ghi2 = dni2 = dhi2 = 0.0;

      DataStorage ds = GetRDADataStorage(revitDoc);
      if (ds != null)
      {
        Entity ent = ds.GetEntity(RDAExtensibleStorage.GetSchema());

        if (ent != null && ent.IsValid())
        {
          try
          {
            IDictionary<string, string> rdaDataValues = ent.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
            if (rdaDataValues != null)
            {
              retVal = GetSolarValue(rdaDataValues, RDAExtensibleStorage.AM_GHI_Pending, out ghi1);
              retVal |= GetSolarValue(rdaDataValues, RDAExtensibleStorage.AM_DNI_Pending, out dni1);
              retVal |= GetSolarValue(rdaDataValues, RDAExtensibleStorage.AM_DHI_Pending, out dhi1);
              retVal |= GetSolarValue(rdaDataValues, RDAExtensibleStorage.PM_GHI_Pending, out ghi2);
              retVal |= GetSolarValue(rdaDataValues, RDAExtensibleStorage.PM_DNI_Pending, out dni2);
              retVal |= GetSolarValue(rdaDataValues, RDAExtensibleStorage.PM_DHI_Pending, out dhi2);
            }
          }
          catch
          {
            retVal = false;
          }
        }
      }

      return retVal;
    }

    /// <summary>
    /// Stores the final analysis plane height as text under one key. F2 applies to the log line
    /// only, so the stored text keeps full precision.
    /// </summary>
    public static void SetAnalysisPlaneHeight(Document revitDoc, double height)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name + ": " + height.ToString("F2"), 0);

      DataStorage ds = GetOrCreateRDADataStorage(revitDoc);
      IDictionary<string, string> rdaDataValues = null;

      Entity ent = ds.GetEntity(RDAExtensibleStorage.GetSchema());
      if (ent == null || ent.Schema == null)
      {
        ent = new Entity(RDAExtensibleStorage.GetSchema());
      }
      if (ent != null && ent.IsValid())
      {
        rdaDataValues = ent.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
        if (rdaDataValues == null)
        {
          rdaDataValues = new Dictionary<string, string>();
        }

        if (rdaDataValues != null)
        {
          SetAnalysisPlaneHeightValue(ref rdaDataValues, RDAExtensibleStorage.ANALYSIS_PLANE_HEIGHT, height);
          ent.Set<IDictionary<string, string>>(RDAExtensibleStorage.DataField, rdaDataValues);
        }
        ds.SetEntity(ent);
      }
    }

    /// <summary>
    /// Returns 32.0 and true when no storage or entity exists. When the dictionary exists but the
    /// key is missing or cannot be parsed, the helper returns false with 32.0.
    /// </summary>
    public static bool GetAnalysisPlaneHeight(Document revitDoc, out double height)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);

      bool retVal = true;
      height = 32.0;

      DataStorage ds = GetRDADataStorage(revitDoc);

      if (ds != null)
      {
        Entity ent = ds.GetEntity(RDAExtensibleStorage.GetSchema());

        if (ent != null && ent.IsValid())
        {
          try
          {
            IDictionary<string, string> rdaDataValues = ent.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
            if (rdaDataValues != null)
            {
              retVal = GetAnalysisPlaneHeightValue(rdaDataValues, RDAExtensibleStorage.ANALYSIS_PLANE_HEIGHT, out height);
            }
          }
          catch
          {
            retVal = false;
          }
        }
      }

      return retVal;
    }

    /// <summary>
    /// Stores the pending plane height under its own key. The final height stays as it is until it
    /// is copied.
    /// </summary>
    public static void SetPendingAnalysisPlaneHeight(Document revitDoc, double height)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name + ": " + height.ToString("F2"), 0);

      DataStorage ds = GetOrCreateRDADataStorage(revitDoc);
      IDictionary<string, string> rdaDataValues = null;

      Entity ent = ds.GetEntity(RDAExtensibleStorage.GetSchema());
      if (ent == null || ent.Schema == null)
      {
        ent = new Entity(RDAExtensibleStorage.GetSchema());
      }
      if (ent != null && ent.IsValid())
      {
        rdaDataValues = ent.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
        if (rdaDataValues == null)
        {
          rdaDataValues = new Dictionary<string, string>();
        }

        if (rdaDataValues != null)
        {
          SetAnalysisPlaneHeightValue(ref rdaDataValues, RDAExtensibleStorage.ANALYSIS_PLANE_HEIGHT_Pending, height);
          ent.Set<IDictionary<string, string>>(RDAExtensibleStorage.DataField, rdaDataValues);
        }
        ds.SetEntity(ent);
      }
    }

    /// <summary>
    /// The output starts at 0.0, but once a dictionary is found the helper resets it to 32.0 when
    /// the pending key is missing. Only a missing storage or entity leaves 0.0, with a true result.
    /// </summary>
    public static bool GetPendingAnalysisPlaneHeight(Document revitDoc, out double height)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);

      bool retVal = true;
      height = 0.0;

      DataStorage ds = GetRDADataStorage(revitDoc);

      if (ds != null)
      {
        Entity ent = ds.GetEntity(RDAExtensibleStorage.GetSchema());

        if (ent != null && ent.IsValid())
        {
          try
          {
            IDictionary<string, string> rdaDataValues = ent.Get<IDictionary<string, string>>(RDAExtensibleStorage.DataField);
            if (rdaDataValues != null)
            {
              retVal = GetAnalysisPlaneHeightValue(rdaDataValues, RDAExtensibleStorage.ANALYSIS_PLANE_HEIGHT_Pending, out height);
            }
          }
          catch
          {
            retVal = false;
          }
        }
      }

      return retVal;
    }

    /// <summary>
    /// Copies each pending setting to its final slot. Quality and type are always copied, falling
    /// back to Medium and None. Solar values, times, plane height and thresholds are copied only
    /// when their pending getter returns true, and a false getter makes the overall result false
    /// without stopping the other copies.
    /// </summary>
    public static bool StorePendingAnalysisSettingsInFinal(Document revitDoc)
    {
      RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);

      bool status = true;

      try
      {
        AnalysisQuality qual = GetPendingQualityFlag(revitDoc);
        // The quality is written back as the enum name from ToString, not as the raw pending text.
        SetQualityFlag(revitDoc, qual.ToString());
        AnalysisType type = GetPendingAnalysisType(revitDoc);
        // The pending text is turned into the enum and written back as the enum name, so unknown
        // pending text is stored as "LEED2009" and empty text as "None".
        SetAnalysisType(revitDoc, type.ToString());

        double amGHI, amDNI, amDHI, pmGHI, pmDNI, pmDHI;
        if (GetPendingSolarValues(revitDoc, out amGHI, out amDNI, out amDHI, out pmGHI, out pmDNI, out pmDHI))
        {
          SetSolarValues(revitDoc, amGHI, amDNI, amDHI, pmGHI, pmDNI, pmDHI);
        }
        else
        {
          status = false;
        }

        string time1, time2;
        bool userTime;
        if (GetPendingAnalysisTimes(revitDoc, out time1, out time2, out userTime))
        {
          SetAnalysisTimes(revitDoc, time1, time2, userTime);
        }
        else
        {
          status = false;
        }

        double planeHeight;
        if (GetPendingAnalysisPlaneHeight(revitDoc, out planeHeight))
        {
          SetAnalysisPlaneHeight(revitDoc, planeHeight);
        }
        else
        {
          status = false;
        }

        double minThreshold, maxThreshold;
        if (GetPendingThresholdValues(revitDoc, out minThreshold, out maxThreshold))
        {
          // Pending thresholds live in the settings dictionary, but the final ones go into the V2
          // parameter entity on the project information element, where GetThresholdValues reads
          // them.
          SetThresholdValues(revitDoc, minThreshold, maxThreshold);
        }
        else
        {
          status = false;
        }

      }
      catch
      {
        status = false;
      }

      return status;
    }

    /// <summary>
    /// Starts a schema with public read access and vendor-only write access. Under vendor access,
    /// only an add-in whose manifest vendor id matches the id set here can write entities of the
    /// schema. The caller adds the fields and calls Finish.
    /// </summary>
    public static SchemaBuilder CreatePublicSchemaBuilder(Guid guid, string schemaName)
    {
      SchemaBuilder sb = new SchemaBuilder(guid);

      sb.SetReadAccessLevel(AccessLevel.Public);
      sb.SetWriteAccessLevel(AccessLevel.Vendor);
      sb.SetVendorId("ADSK");
      sb.SetSchemaName(schemaName);

      return sb;
    }
  }
}
