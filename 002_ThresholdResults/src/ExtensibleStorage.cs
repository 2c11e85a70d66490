namespace ThresholdResults
{
  using Autodesk.Revit.DB;
  using Autodesk.Revit.DB.ExtensibleStorage;
  using System;

  /// <summary>
  /// Holds one floor's analysis job record, mirroring the fields of the job sub-schema plus the
  /// scene json. Version -1 and empty strings mean the value was never set from storage.
  /// </summary>
  public class FloorJobInfo
  {
    private ElementId floorId = ElementId.InvalidElementId;
    private string jobId = string.Empty;
    private string jobPathInfo = string.Empty;
    private bool pathProcessed = false;
    private int version = -1;
    private string sceneJson = string.Empty;
    private string framesJson = string.Empty;
    private JobStatus status;

    /// <summary>
    /// Full constructor used when a stored job entry is read back; the two-argument constructor
    /// leaves version at -1 and the path unprocessed.
    /// </summary>
    public FloorJobInfo(string id, ElementId floor, int ver, string json, string pathinfo, bool processed)
    {
      this.jobId = id;
      this.floorId = floor;
      this.version = ver;
      this.pathProcessed = processed;
      this.sceneJson = json; // Added in v2.2.
      this.jobPathInfo = pathinfo;
    }

    public FloorJobInfo(string id, ElementId floor)
    {
      this.jobId = id;
      this.floorId = floor;
    }

    public string JobId
    {
      get { return this.jobId; }
      set { this.jobId = value; }
    }

    public ElementId FloorId
    {
      get { return this.floorId; }
      set { this.floorId = value; }
    }

    public string JobPathInfo
    {
      get { return this.jobPathInfo; }
      set { this.jobPathInfo = value; }
    }

    public bool PathProcessed
    {
      get { return this.pathProcessed; }
      set { this.pathProcessed = value; }
    }

    public int Version
    {
      get { return this.version; }
      set { this.version = value; }
    }

    public string SceneJson
    {
      get { return this.sceneJson; }
      set { this.sceneJson = value; }
    }

    public JobStatus Status
    {
      get { return status; }
      set { status = value; }
    }
  }

  /// <summary>
  /// Buffers timestamped messages in memory and writes them to a text file under a folder named
  /// after the document. MainLog and ProcLog are shared instances; every static helper returns
  /// false when given a null logger.
  /// </summary>
  public class RDALogger
  {
    public static RDALogger MainLog;
    public static RDALogger ProcLog;
    public static class LogType { public const int Info = 1, Warning = 1, Error = 1; } // logged as an indent, under the method's line
    private System.Text.StringBuilder logMessages;
    private string logDocName = "UNDEFINED";
    private string pathFile;
    private MainProcessType mainProcess;
    private bool append = false;

    public RDALogger()
    {
      this.logMessages = new System.Text.StringBuilder();
      this.pathFile = string.Empty;
      this.mainProcess = MainProcessType.Default;
    }

    public string LogDocName
    {
      get { return this.logDocName; }
      set { this.logDocName = value; }
    }

    public MainProcessType MainProcess
    {
      get { return this.mainProcess; }
      set { this.mainProcess = value; }
    }

    public string LogFilePath
    {
      get { return this.pathFile; }
      set { this.pathFile = value; }
    }

    /// <summary>
    /// Returns true without logging when the name already matches, so the assembly, Revit version
    /// and language header is written only once per document name change. A null logger returns
    /// false.
    /// </summary>
    public static bool SetLogDocName(RDALogger log, Document doc)
    {
      bool ret = false;
      if (log == null)
      {
        return ret;
      }

      // Unsaved documents have an empty PathName, which yields an empty name and puts logs
      // straight into the default folder.
      string docName = System.IO.Path.GetFileNameWithoutExtension(doc.PathName);
      if (log.LogDocName.CompareTo(docName) == 0)
      {
        return true;
      }

      log.LogDocName = docName;

      System.Reflection.AssemblyName DAVer = System.Reflection.Assembly.GetExecutingAssembly().GetName();
      RDALogger.LogMessage(log, DAVer.Name + ": " + DAVer.Version.ToString());
      Autodesk.Revit.ApplicationServices.Application app = doc.Application;
      RDALogger.LogMessage(log, app.VersionName + ":  " + app.VersionBuild);
      RDALogger.LogMessage(log, "Language: " + app.Language.ToString());

      return true;
    }

    private void Clear()
    {
      logMessages.Clear();
      // IdleProcesses survives a clear so repeated idle saves keep appending to the same hourly
      // file; any other process drops back to Default, which blocks saving until a new main
      // process is set.
      mainProcess = (MainProcessType.IdleProcesses == mainProcess) ? 
        MainProcessType.IdleProcesses : MainProcessType.Default;
    }

    public static bool LogMessage(RDALogger log, string newMessage, int indent = 0)
    {
      if (log == null)
      {
        return false;
      }

      log.LogMessage(newMessage, indent);
      return true;
    }

    /// <summary>
    /// Always returns false; callers read the result through pathFile. A non-append save gets a
    /// unique GUID suffix so it never overwrites an earlier log.
    /// </summary>
    private bool SetLogFileName(bool append = false)
    {
      bool ret = false;

      string strDateTime = "";
      if (append == false)
      {
        strDateTime = "_" + Guid.NewGuid().ToString();
      }
      else
      {
        // Append mode names the file by date and 12-hour clock hour, for example
        // IdleProcesses_2024_0305_hour02.txt, so all idle messages within one hour share a file.
        // Because "hh" is 12-hour, 2 AM and 2 PM map to the same file.
        strDateTime = "_" + (Convert.ToDateTime(DateTime.Now).ToString("yyyy_MMdd") + "_hour" + Convert.ToDateTime(DateTime.Now).ToString("hh"));
      }

      string folder = System.IO.Path.Combine(LAUtility.LARInfoFileMgr.GetDefaultLAPath(), logDocName);
      pathFile = System.IO.Path.Combine(folder, mainProcess.ToString() + strDateTime + ".txt");

      return ret;
    }

    private void LogMessage(string newMessage, int indent = 0)
    {
      // Each indent level adds four spaces, so indent 2 gives eight spaces after the timestamp.
      string tabs = new string(' ', indent * 4);
      logMessages.AppendLine(string.Format("{0}:{1} {2}", DateTime.Now.ToString("M/d/yyyy hh:mm:ss tt"), tabs, newMessage));
    }

    /// <summary>
    /// A non-Default proc starts a new main process section before saving; Default saves under
    /// whatever process is already stored. Only IdleProcesses saves append to an existing file.
    /// </summary>
    public static bool SaveLogFile(RDALogger log, MainProcessType proc = MainProcessType.Default)
    {
      if (log == null)
      {
        return false;
      }

      // Specify a new main process.
      if (proc != MainProcessType.Default)
      {
        SetMainProcess(log, proc);
      }

      // Use the stored main process.
      proc = (proc == MainProcessType.Default) ? log.MainProcess : proc;

      // Append any outside messages to the Idle Processes main process log.
      bool append = (proc == MainProcessType.IdleProcesses);

      // Save the log file.
      bool ret = log.SaveLogFile(append);

      return ret;
    }

    private bool SaveLogFile(bool append = false)
    {
      bool ret = false;

      // Default and ViewList logs are never written to disk, and their buffer is not cleared.
      if ((mainProcess == MainProcessType.Default) || (mainProcess == MainProcessType.ViewList))
      {
        return ret;
      }

      try
      {
        // Ignore log if there are no important messages recorded.
        if (logMessages != null)
        {
          // The buffer ends with a newline, so the split adds one empty trailing element. The
          // threshold of more than 4 elements means at least four real lines, which skips a log
          // holding only the SetMainProcess header.
          string[] lines = logMessages.ToString().Split(
              new string[] { System.Environment.NewLine }, StringSplitOptions.None);
          int numLines = lines.Length;

          if ((logMessages != null) && (numLines > 4))
          {
            SetLogFileName(append);

            string directory = System.IO.Path.GetDirectoryName(pathFile);
            if (!System.IO.Directory.Exists(directory))
            {
              System.IO.Directory.CreateDirectory(directory);
            }

            // Append only when the file already exists; otherwise a new file is created either
            // way.
            append = (System.IO.File.Exists(pathFile) && append);

            System.IO.StreamWriter file = new System.IO.StreamWriter(pathFile, append);
            file.WriteLine(logMessages.ToString());
            file.Close();
            // The buffer is cleared only after a successful write. Any IO failure returns false
            // and keeps the messages for the next attempt.
            Clear();
            ret = true;
          }
        }
      }
      catch
      {
        ret = false;
      }

      return ret;
    }

    /// <summary>
    /// Writes a blank line and a start banner, then switches the process. The banner lines count
    /// toward the four-line minimum needed for a save.
    /// </summary>
    public static bool SetMainProcess(RDALogger log, MainProcessType proc)
    {
      if (log == null)
      {
        return false;
      }

      // This flag is set but SaveLogFile derives its own append value from the process type.
      log.append = (proc == MainProcessType.IdleProcesses) ? true : false;
      log.LogMessage("");
      log.LogMessage("---- Start Main Process " + proc.ToString() + " ----");
      log.MainProcess = proc;
      return true;
    }
  }

  /// <summary>
  /// Threshold settings for one analysis run. The sunlight-access defaults are 3 hours at 4000
  /// illuminance when the caller omits them.
  /// </summary>
  public struct AnalysisSettings
  {
    public AnalysisType type;
    public CCManager.AnalysisQuality quality;
    public string timeStamp;
    public int saIlluminance;
    public int saHours;
    public int sdaIlluminance;
    public int sdaPercentage;
    public int aseIlluminance;
    public int aseNumHours;
    public int asePctArea;

    public AnalysisSettings(
      AnalysisType t,
      CCManager.AnalysisQuality q,
      string time,
      int iSda,
      int pSda,
      int iAse,
      int nAse,
      int aAse,
      int hSA = 3,
      int iSA = 4000)
    {
      this.type = t;
      this.quality = q;
      this.timeStamp = time;
      this.saHours = hSA;
      this.saIlluminance = iSA;
      this.sdaIlluminance = iSda;
      this.sdaPercentage = pSda;
      this.aseIlluminance = iAse;
      this.asePctArea = aAse;
      this.aseNumHours = nAse;
    }

  } // Ends AnalysisSettings

  // This is the previous format for the extensible storage used in the analysis settings schema.
  // This class is used  to convert old files to the current format.
  public static class DaylightingAnalysisInfo
  {
    private static readonly Guid oldSchemaGuid = new Guid("8966F285-23AB-4718-A3D3-0F66E63A5A12");

    /// <summary>
    /// Returns null when the old schema is not loaded in the session, meaning no legacy data needs
    /// conversion.
    /// </summary>
    public static Schema GetOldSchema()
    {
      return Schema.Lookup(oldSchemaGuid);
    }


    private static readonly Guid schemaGuid = new Guid("5D9588EE-E6C7-4C96-87DC-DF2A5FBE6613");
    /// <summary>
    /// Lookup first, because building a schema whose GUID is already registered in the session
    /// fails. The field names and types are fixed once stored in models, so changing them needs a
    /// new GUID.
    /// </summary>
    public static Schema GetSchema()
    {
      Schema schema = Schema.Lookup(schemaGuid);

      if (schema == null)
      {
        SchemaBuilder schemaBuilder = new SchemaBuilder(schemaGuid);
        schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
        // Writes are restricted to the ADSK vendor, so only an add-in registered with that vendor
        // id can modify entities of this schema.
        schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
        schemaBuilder.SetVendorId("ADSK");
        schemaBuilder.SetSchemaName("DaylightingAnalysisInfo");

        schemaBuilder.AddSimpleField("ResultsInvalid", typeof(int));
        schemaBuilder.AddSimpleField("AnalysisId", typeof(string));

        schema = schemaBuilder.Finish();
      }

      return schema;
    }
  }

  // This holds the extensible storage for the Rhino DLLa geometry elements.
  public static class RDAExtensibleStorage
  {
    private static readonly Guid schemaGuid = new Guid("8C8C6C72-B67A-453F-B280-90114E56AF0D");
    public static string DataField = "RDAData";
    public static string AnalysisQualityFlag = "qualityflag";
    public static string AnalysisType = "analysisType";
    public static string AM_GHI = "amGHI";
    public static string AM_DNI = "amDNI";
    public static string AM_DHI = "amDHI";
    public static string PM_GHI = "pmGHI";
    public static string PM_DNI = "pmDNI";
    public static string PM_DHI = "pmDHI";
    public static string TIME1 = "time1";
    public static string TIME2 = "time2";
    public static string USER_DEFINED_TIMES = "userDefinedTimes";
    public static string ANALYSIS_PLANE_HEIGHT = "analysisPlaneHeight";

    // These Pending fields are used in the Engine while running an overwrite command so that the
    // results saved to the model can remember the original settings.
    public static string AnalysisQualityFlagPending = "qualityflag_Pending";
    public static string AnalysisTypePending = "analysisType_Pending";
    public static string AM_GHI_Pending = "amGHI_Pending";
    public static string AM_DNI_Pending = "amDNI_Pending";
    public static string AM_DHI_Pending = "amDHI_Pending";
    public static string PM_GHI_Pending = "pmGHI_Pending";
    public static string PM_DNI_Pending = "pmDNI_Pending";
    public static string PM_DHI_Pending = "pmDHI_Pending";
    public static string TIME1_Pending = "time1_Pending";
    public static string TIME2_Pending = "time2_Pending";
    public static string USER_DEFINED_TIMES_Pending = "userDefinedTimes_Pending";
    public static string ANALYSIS_PLANE_HEIGHT_Pending = "analysisPlaneHeight_Pending";
    public static string MIN_THRESHOLD_Pending = "minThreshold_Pending";
    public static string MAX_THRESHOLD_Pending = "maxThreshold_Pending";

    /// <summary>
    /// Every setting lives as a string pair in one map under DataField. The constant key names
    /// above are part of the stored format and must not be renamed. The _Pending keys hold settings
    /// for an overwrite run separately from the saved ones.
    /// </summary>
    public static Schema GetSchema()
    {
      Schema schema = Schema.Lookup(schemaGuid);

      if (schema == null)
      {
        SchemaBuilder schemaBuilder = new SchemaBuilder(schemaGuid);
        schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
        schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
        schemaBuilder.SetVendorId("ADSK");
        schemaBuilder.SetSchemaName("RDAExtensibleStorage");
        schemaBuilder.AddMapField(RDAExtensibleStorage.DataField, typeof(string), typeof(string)).SetDocumentation("Map to store various fields for RDA.");
        schema = schemaBuilder.Finish();
      }

      return schema;
    }
  } // Ends RDAExtensibleStorage

  // This schema is for saving the mapping of floor element id to the job id.
  public static class AnalaysisJobInfo
  {
    private static readonly Guid oldSchemaGuid = new Guid("2E692E61-FB46-47A3-8FF2-9607DC704D04");
    private static readonly Guid subSchemaGuid = new Guid("9542CA9D-4F29-4E30-8020-CA1CA9816CC9");
    private static readonly Guid schemaGuid = new Guid("63F6C632-FB28-484C-BB76-B9DE32ED0A29");
    public static string FloorId = "FloorId";
    public static string JobId = "JobId";
    public static string SDFPath = "SDFPath";
    public static string PathProcessed = "PathProcessed";

    /// <summary>
    /// These keys are not fields of the job sub-schema built below. Because a stored schema cannot
    /// gain fields under the same GUID, entities written with it will not carry them.
    /// </summary>
    public static string Version = "Version";  // New in v2.2  Used to keep track of each Floor's version number in the extensible storage
    public static string SceneJson = "SceneJson";  // New in v2.2  Used to save the json file string in the extensible storage
    public static string FramesJson = "FramesJson";  // New in v2.8 To hold the json string for the dynamic file of where the sun beam is at the different times.

    public static Schema GetOldSchema()
    {
      return Schema.Lookup(oldSchemaGuid);
    }

    public static Schema GetOldJobSchema()
    {
      return Schema.Lookup(subSchemaGuid);
    }

    /// <summary>
    /// The FloorResults array stores entities of the job sub-schema. GetJobSchema must therefore be
    /// able to build or find subSchemaGuid whenever entities are written into this array.
    /// </summary>
    public static Schema GetSchema()
    {
      Schema schema = Schema.Lookup(schemaGuid);

      if (schema == null)
      {
        SchemaBuilder schemaBuilder = new SchemaBuilder(schemaGuid);
        schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
        schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
        schemaBuilder.SetVendorId("ADSK");
        schemaBuilder.SetSchemaName("AnalaysisJobInfo");

        FieldBuilder fieldBuilder = schemaBuilder.AddArrayField(
          "FloorResults", typeof(Entity));
        fieldBuilder.SetSubSchemaGUID(subSchemaGuid);
        fieldBuilder.SetDocumentation("Set of analysis jobs for a floor.");

        schema = schemaBuilder.Finish();
      }
      return schema;
    }

    // This is the sub schema that defines the job info for each floor
    // within an analysis.
    public static Schema GetJobSchema()
    {
      Schema jobSchema = Schema.Lookup(subSchemaGuid);

      if (jobSchema == null)
      {
        SchemaBuilder jobSchemaBuilder = new SchemaBuilder(subSchemaGuid);

        jobSchemaBuilder.SetReadAccessLevel(AccessLevel.Public);
        jobSchemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
        jobSchemaBuilder.SetVendorId("ADSK");
        jobSchemaBuilder.SetSchemaName("AnalaysisJobInfo");

        FieldBuilder fieldBuilder;

        fieldBuilder = jobSchemaBuilder.AddSimpleField(AnalaysisJobInfo.FloorId, typeof(ElementId));
        fieldBuilder.SetDocumentation("The Id of the Floor for the analysis job.");

        fieldBuilder = jobSchemaBuilder.AddSimpleField(AnalaysisJobInfo.JobId, typeof(string));
        fieldBuilder.SetDocumentation("The Id of the analysis job from RaaS.");

        fieldBuilder = jobSchemaBuilder.AddSimpleField(AnalaysisJobInfo.SDFPath, typeof(string));
        fieldBuilder.SetDocumentation("The path to the sdf file for this floor.");

        fieldBuilder = jobSchemaBuilder.AddSimpleField(AnalaysisJobInfo.PathProcessed, typeof(bool));
        fieldBuilder.SetDocumentation("This value indicates if the sdf file stored has been processed and put into extensible storage");

        jobSchema = jobSchemaBuilder.Finish();
      }

      return jobSchema;
    }

  } // Ends AnalaysisJobInfo

  public static class ResultPoint
  {
    private static readonly Guid schemaGuid = new Guid("12D0F00C-CC93-4C10-BF1E-A5FC2FC8FC1F");
    public static string DataField = "PointData";  // Useful for specs to find am, pm
    public static string Location = "Location";
    public static string DirectSunHours = "DirectSunHours";
    public static string ASEHours = "ASEHours";
    public static string sDAHours = "sDAHours";
    public static string TotalHours = "TotalHours";
    public static string Environ1_Iluuminance = "Environ1_Iluuminance";
    public static string Environ2_Iluuminance = "Environ2_Iluuminance";

    /// <summary>
    /// Location uses the length unit type, so it must be set and read with a display unit in Revit
    /// API versions that require one for such fields. All other per-point values are strings in the
    /// DataField map.
    /// </summary>
    public static Schema GetSchema()
    {
      Schema schema = Schema.Lookup(schemaGuid);

      if (schema == null)
      {
        SchemaBuilder schemaBuilder = ExtensibleStorageUtil.CreatePublicSchemaBuilder(schemaGuid, "ResultPoint");

        FieldBuilder fieldBuilder = schemaBuilder.AddSimpleField(ResultPoint.Location, typeof(XYZ));
        fieldBuilder.SetUnitType(UnitType.UT_Length);
        fieldBuilder.SetDocumentation("The location of the result values of a Daylighting analysis.");

        // Store misc fields in map (why so many tuple fields?)
        schemaBuilder.AddMapField(ResultPoint.DataField, typeof(string), typeof(string)).SetDocumentation("Map to store various fields for this result point.");

        schema = schemaBuilder.Finish();
      }

      return schema;
    }
  } // Ends ResultPoint

  // This is part of the Daylighting Metrics Extensible storage.  It holds the result points
  // of one level.
  public static class LevelResults
  {
    private static readonly Guid schemaGuid = new Guid("A258481A-5E4B-4BC2-B4D3-0334E0596FD0");
    public static string DataField = "LevelData";
    public static string Results = "Results";
    public static string LevelId = "LevelId";  // Corresponds to the Floor Id who created this results.

    /// <summary>
    /// ResultPoint.GetSchema is called first so the sub-schema exists before its GUID is linked to
    /// the Results array.
    /// </summary>
    public static Schema GetSchema()
    {
      Schema schema = Schema.Lookup(schemaGuid);

      if (schema == null)
      {
        SchemaBuilder schemaBuilder = ExtensibleStorageUtil.CreatePublicSchemaBuilder(schemaGuid, "LevelResults");
        FieldBuilder fieldBuilder = schemaBuilder.AddSimpleField(LevelResults.LevelId, typeof(ElementId));
        fieldBuilder.SetDocumentation("The id of the level for these results.");

        Guid guid = ResultPoint.GetSchema().GUID;
        FieldBuilder arrayFieldBuilder = schemaBuilder.AddArrayField(LevelResults.Results, typeof(Entity));
        arrayFieldBuilder.SetSubSchemaGUID(guid);
        arrayFieldBuilder.SetDocumentation("Set of result points for a level.");

        // Store misc fields in map (why so many tuple fields?)
        schemaBuilder.AddMapField(LevelResults.DataField, typeof(string), typeof(string)).SetDocumentation("Map to store various fields for this level.");

        schema = schemaBuilder.Finish();
      }

      return schema;
    }
  } // Ends LevelResults

  // This is the extensible storage defining the environment of an analysis.
  public static class EnvironmentInfo
  {
    private static readonly Guid schemaGuid = new Guid("609835BA-0E37-4BC9-8C76-9909C9D4CCC4");
    public static string DataField = "EnvironmentData";
    public static string GHI = "GHI";
    public static string DNI = "DNI";
    public static string DHI = "DHI";
    public static string DateAndTime = "DateAndTime";  // This is for future use.

    /// <summary>
    /// GHI, DNI and DHI are map keys, not schema fields; every value is stored as a string.
    /// </summary>
    public static Schema GetSchema()
    {
      Schema schema = Schema.Lookup(schemaGuid);

      if (schema == null)
      {
        SchemaBuilder schemaBuilder = ExtensibleStorageUtil.CreatePublicSchemaBuilder(schemaGuid, "EnvironmentInfo");
        schemaBuilder.AddMapField(EnvironmentInfo.DataField, typeof(string), typeof(string)).SetDocumentation("Map to store various fields for environment.");

        schema = schemaBuilder.Finish();
      }

      return schema;
    }
  } // Ends EnvironmentInfo

  // This is the extensible storage defining the Analysis.
  public static class AnalysisInfo
  {
    private static readonly Guid schemaGuid = new Guid("19B97D17-7FD0-41F1-8D1D-730238CAF4BE");
    public static string AnalysisType = "AnalysisType";   //daylight, radiation....and maybe others.
    public static string Environments = "Environments";
    public static string DataField = "AnalysisData";
    public static string JobInfo = "JobInfo"; // This holds the guid for the Floor analysis schema..
    public static string AnalysisId = "AnalysisId"; // This holds the current analysis guid.
    public static string AnalysisQualityFlag = "QualityFlag";
    public static string UserDefinedTimes = "UserDefinedTimes";
    public static string AnalysisPlaneHeight = "AnalysisPlaneHeight";
    public static string SkyModel = "SkyModel";

    public static string JSONString = "JSONString";

    // All analyses are timestamped with when the engine started running it.
    // The result points and level results can be tagged with this value 
    // to distinquish between analysis that have some different settings
    // using the overwrite settings option.
    public static string TimeStamp = "TimeStamp";
    public static string UserJobName = "UserJobName";
    public static string ResultsVersion = "1";

    public static string RunStatus = "RunStatus";

    // Extensible storage that holds if an analysis has  been aborted while it is
    // running.  If the user tries to delete the analysis while it is running, the 
    // ResultInvalid is set to true so that the analysis can abort.
    public static string ResultsInvalid = "ResultsInvalid";

    // This string is used to identify analysis results having been run before.  ISSUE 510 
    public static string ScheduleOutdated = "ScheduleOutdated";

    //This attribute is in the analysisInfo extensible storage if the analysis settings should not
    //be shown in the user interface.  That could occur if the program selected values to
    //remediate a condition
    public static string HideInList = "HideInList";

    // This string identifies when the user sent the job to RaaS
    public static string DocumentNameOnSubmit = "DocumentNameOnSubmit";
    public static string WeatherStationOnSubmit = "WeatherStationOnSubmit";
    public static string SubmitLocationName = "LocationName";
    // This string identifies the latitude used when the DA refactored project submitted the job to RaaS.
    public static string LatitudeOnSubmit = "LatitudeOnSubmit";
    public static string LongitudeOnSubmit = "LongitudeOnSubmit";
    public static string TimezoneOnSubmit = "TimezoneOnSubmit";

    public static string SpdPhaseFilterId = "SpdPhaseFilterId";
    public static string SpdPhaseFilterName = "SpdPhaseFilterName";
    public static string SpdPhaseId = "SpdPhaseId";
    public static string SpdPhaseName = "SpdPhaseName";
    public static string SpdDesignOptionActiveId = "SpdDesignOptionActiveId";
    public static string SpdDesignOptionActiveName = "SpdDesignOptionActiveName";

    public static string SpdDesignOptionPrimaryIds = "SpdDesignOptionId"; // 6.1 July 2017  for more than one design option per floor.
    public static string SpdDesignOptionPrimaryNames = "SpdDesignOptionName"; // 6.1 July 2017  for more than one design primary per floor.

    // These are here to be backwards compatable with the 2013 analSettings files.
    public static string MaxThreshold = "MaxThreshold";
    public static string MinThreshold = "MinThreshold";

    // ***** Thresholds *****
    // Direct Sunlight
    public static string SADirIllumThresh = "DirectSolarIllumThresh";
    public static string SAMinHoursThresh = "SAHoursThresh";
    // Spatial Daylight Autonomy
    public static string SDAIllumThresh = "SDAIllumThresh";
    public static string SDAPctHrThresh = "SDAPctHrsThresh";
    // LEED v4 Thresolds
    public static string SDA2PntsThresh = "SDA2PntsThresh";
    public static string SDA3PntsThresh = "SDA3PntsThresh";
    //w/s InitDALEEDArea
    public static string ASEIllumThresh = "ASEIllumThresh";
    public static string ASENumHrThresh = "ASENumHrsThresh";
    public static string ASEFailAThresh = "ASEFailAThresh";
    // ***** ---------- *****

    // ***** ILLUMINANCE PERCENTAGES *****
    // Point Percentages
    public static string IllumPercentBelowTime1 = "IllumPercentBelowTime1";
    public static string IllumPercentWithinTime1 = "IllumPercentWithinTime1";
    public static string IllumPercentAboveTime1 = "IllumPercentAboveTime1";
    public static string IllumPercentBelowTime2 = "IllumPercentBelowTime2";
    public static string IllumPercentWithinTime2 = "IllumPercentWithinTime2";
    public static string IllumPercentAboveTime2 = "IllumPercentAboveTime2";
    public static string IllumPercentBelowTimes = "IllumPercentBelowTimes";
    public static string IllumPercentWithinTimes = "IllumPercentWithinTimes";
    public static string IllumPercentAboveTimes = "IllumPercentAboveTimes";
    public static string IllumAverageTime1 = "IllumAverageTime1";
    public static string IllumAverageTime2 = "IllumAverageTime2";
    // ***** ------------------- *****

    //     * LEED_IEQc7_DaylightQuality_SolarAccess: Use ASE Zero amount. Reference is sDAt, with target of 300. Calculate the second term name "Sha" in the formla like this: 
    // *          Sum-of(f(ASE0, aN) , for all N users) / (# of users)
    //(ASE0 = ASE with zero threshold)

    public static string SolarAccessPercentPassing = "SolarAccessPercentPassing";
    public static string SolarAccessPercentAtZero = "SolarAccessPercentAtZero";

    // ***** LEED INFORMATION *****
    public static string DAPercentAreaRoomsSDA2 = "PercentRoomsSDA2";// Per LA the user defined the percentage in UI always = 90%.  This is the result.
    public static string DAPercentAreaRoomsSDA3 = "PercentRoomsSDA3";
    public static string DAPercentAreaRoomsFailingASE = "PercentFailingASE";// The percent area failing both ASE: 1Human com. If a space is less than 10%, LEED passes.

    //                                 * The percent building area meeting the intent of the criteria: 2human com. If above 55%, LEED passes.
    public static string DAPercentBuildingAreaPassingBoth = "DAPercentBuildingAreaPassingBoth";
    public static string DAPercentBuildingAreaPassingSDA = "DAPercentBuildingAreaPassingSDA";
    public static string DAPercentBuildingAreaFailingASE = "DAPercentBuildingAreaFailingASE";
    public static string DAPercentBldgAreaFailingAsePassingSda = "DAPercentBldgAreaFailingAsePassingSda";
    // ***** ----------------- *****

    public static Schema GetSchema()
    {
      Schema schema = Schema.Lookup(schemaGuid);

      if (schema == null)
      {
        SchemaBuilder schemaBuilder = ExtensibleStorageUtil.CreatePublicSchemaBuilder(schemaGuid, "AnalysisInfo");
        schemaBuilder.AddSimpleField(AnalysisInfo.AnalysisType, typeof(string)).SetDocumentation("A string representing the analysis type.");

        Guid guid = EnvironmentInfo.GetSchema().GUID;
        FieldBuilder environmentsBuilder = schemaBuilder.AddArrayField(AnalysisInfo.Environments, typeof(Entity));
        environmentsBuilder.SetSubSchemaGUID(guid);
        environmentsBuilder.SetDocumentation("Set of environments for an analysis.");

        Guid jobGuid = AnalaysisJobInfo.GetJobSchema().GUID;
        FieldBuilder jobInfoBuilder = schemaBuilder.AddArrayField(AnalysisInfo.JobInfo, typeof(Entity));
        jobInfoBuilder.SetSubSchemaGUID(jobGuid);
        jobInfoBuilder.SetDocumentation("Set of job information for each floor in the analysis, including url for result file.");

        schemaBuilder.AddMapField(AnalysisInfo.DataField, typeof(string), typeof(string)).SetDocumentation("Map to store various fields for the analysis.");

        schema = schemaBuilder.Finish();
      }

      return schema;
    }

  } // Ends AnalysisInfo

  // This contains the condensed results stored on the LightingAnalysisResults extensible
  // storage.
  public static class LARData
  {
    private static readonly Guid schemaGuid = new Guid("E66BB137-172F-41A5-B680-9AA2DC8BB53F");
    public static string ResultsField = "LevelResults";

    // This is indicating the run status of the current analysis settings.
    public static string AnalysisInfoPending = "AnalysisInfoPending";

    // This is the schema for any saved analysis settings.
    public static string AnalyisInfo = "AnalysisInfo";
    public static string DataField = "LARData";

    public static string ResultsFormat = "EXR";  // This is the format for the results in memory or on the Raas engine.

    public static string RunResultsInMemory = "RunResultsInMemory";

    /// <summary>
    /// Top-level schema; building it also builds LevelResults, ResultPoint, AnalysisInfo,
    /// EnvironmentInfo and the job sub-schema. The results map is keyed by level ElementId, so
    /// there is at most one LevelResults entity per level.
    /// </summary>
    public static Schema GetorCreateSchema()
    {
      Schema schema = Schema.Lookup(LARData.schemaGuid);

      if (schema == null)
      {
        SchemaBuilder schemaBuilder = ExtensibleStorageUtil.CreatePublicSchemaBuilder(schemaGuid, "LARData");

        // Store results as map, key is level elementId.
        Guid guid = LevelResults.GetSchema().GUID;
        FieldBuilder fieldBuilder = schemaBuilder.AddMapField(LARData.ResultsField, typeof(ElementId), typeof(Entity));
        fieldBuilder.SetSubSchemaGUID(guid);
        fieldBuilder.SetDocumentation("Set of level results for an analysis.");

        guid = AnalysisInfo.GetSchema().GUID;
        // Pending and saved analysis infos share one sub-schema, so an entry can move between the
        // pending slot and the saved list.
        FieldBuilder pendingInfoBuilder = schemaBuilder.AddSimpleField(AnalysisInfoPending, typeof(Entity));
        pendingInfoBuilder.SetSubSchemaGUID(guid);
        pendingInfoBuilder.SetDocumentation("The analysis info used for the pending analysis run.");

        FieldBuilder savedInfosBuilder = schemaBuilder.AddArrayField(AnalyisInfo, typeof(Entity));
        savedInfosBuilder.SetSubSchemaGUID(guid);
        savedInfosBuilder.SetDocumentation("List of the analysis info used for the saved analysis results.");

        schemaBuilder.AddMapField(LARData.DataField, typeof(string), typeof(string)).SetDocumentation("Map to store various fields for the analysis.");

        schema = schemaBuilder.Finish();
      }

      return schema;
    }
  } // Ends LARData

} // Ends namespace ThresholdResults
