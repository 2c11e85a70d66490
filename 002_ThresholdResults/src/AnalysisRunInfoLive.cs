/*
 * Holds one analysis run's settings, status, job monitor and result containers, and turns them
 * into persisted run data and a label for the run list. The fresh-run constructor builds an empty
 * run. The copy constructor carries settings over and shares the floor and job lists, but starts
 * with empty result dictionaries and its own AnalysisRun built from the source's. The job methods
 * all read RDAJobMonitor.Jobs and link jobs to floors through FloorJobsInfos by job id, except
 * SaveJobId, which pairs AllFloors and the jobs by shared index. InitResultsForXML and
 * SaveResultsToAnalysisRunData write into AnalysisRunData and need ResultsDataMgr set beforehand,
 * since neither constructor sets it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

using Autodesk.Revit.DB;

using JobMonitor;
using InsightRaaS;
using LAUtility;
using System.Drawing;
using System.Windows.Forms;

namespace ThresholdResults
{
    /// <summary>
    /// A Revit model can have multiple Analysis Runs. This class represents a single run's information.
    /// Each run holds the settings specified by the user, the current state of the run, the results for the run, and the
    /// RaaS jobs of its analysis.
    /// </summary>
    public class AnalysisRunInfoLive
    {
        /// <summary>Label for job, so user can rename job when multiple per model</summary>
        private string userRunName = String.Empty;
        /// <summary>
        /// When non-empty, ToString shows this name in place of the analysis type's display name
        /// and drops the quality suffix.
        /// </summary>
        public string UserRunName
        {
            get => userRunName;
            set => userRunName = value;
        }
        private int version = 1;
        /// <summary>
        /// Overwritten by SetResultsVersion with the first job's version, or with 2 when that
        /// lookup fails.
        /// </summary>
        public int Version { get => version; set => version = value; }
        private string skyType = "";
        /// <summary>
        /// ToString compares this to Resources.RunNewAnalysis and Resources.EmptyAnalysis; on a
        /// match the guid itself is the whole label, so placeholder list entries carry their text
        /// in this field.
        /// </summary>
        private string documentGuid;
        /// <summary>Revit model's guid on first job submission, used to see if run is for same model when updating runs under different guids</summary>
        public string DocumentGuid => documentGuid;
        private int docHashCode;
        /// <summary>Revit model's hash on first job submission, used when model doesn't have a guid</summary>
        public int DocHashCode => docHashCode;
        /// <summary>
        /// Name of Revit model on first job submission
        /// </summary>
        public string DocumentNameOnSubmit
        {
            // This and the following geo and weather properties read and write through
            // analysisRunData, and the geo ones also through its LocationInfo, so those must be
            // non-null; both constructors assign analysisRunData.
            get => analysisRunData.RevitModelName;
            set => analysisRunData.RevitModelName = value;
        }

        /// <summary>Revit model's geo info on first job submission</summary>
        public string PlaceNameOnSubmit
        {
            get => analysisRunData.LocationInfo.PlaceName;
            set => analysisRunData.LocationInfo.PlaceName = value;
        }
        public string WeatherStationOnSubmit
        {
            get => analysisRunData.WeatherStationId;
            set => analysisRunData.WeatherStationId = value;
        }
        public double LatitudeOnSubmit
        {
            get => analysisRunData.LocationInfo.Latitude;
            set => analysisRunData.LocationInfo.Latitude = value;
        }
        public double LongitudeOnSubmit
        {
            get => analysisRunData.LocationInfo.Longitude;
            set => analysisRunData.LocationInfo.Longitude = value;
        }
        public double TimezoneOnSubmit
        {
            get => analysisRunData.LocationInfo.TimeZone;
            set => analysisRunData.LocationInfo.TimeZone = value;
        }
        private string userIdOnSubmit;
        /// <summary>User who ran analysis</summary>
        public string UserIdOnSubmit
        {
            get => userIdOnSubmit;
            set => userIdOnSubmit = value;
        }
        /// <summary>Revit info and results container</summary>
        private AnalysisRun analysisRunData;
        public AnalysisRun AnalysisRunData { get => analysisRunData; }
        /// <summary>
        /// Copied into analysisRunData.JsonSubmittal by InitResultsForXML; the copy constructor
        /// does not carry it over.
        /// </summary>
        private string jsonSubmittal;
        public string JsonSubmittal { get => jsonSubmittal; set => jsonSubmittal = value; }
        private bool showUploadCompleteMsg = true;
         public bool ShowUploadCompleteMsg { get => showUploadCompleteMsg; set => showUploadCompleteMsg = value; }
        /// <summary>
        /// Static, so shared by every run; InitJobMonitor hands the delegate current at that moment
        /// to each new JobMonitor. The default, JobsStatusCheck, has an empty body, so messages go
        /// nowhere until this is replaced.
        /// </summary>
        private static Action<string> messageTarget = new Action<string>(JobsStatusCheck);
        public static Action<string> MessageTarget { get => messageTarget; set => messageTarget = value; }
        /// <summary>Ref to job monitor to handle completed jobs</summary>
        private JobMonitor.JobMonitor jobMonitor;
        /// <summary>Ref to InsightRaaS job monitor to handle jobs for this analysis</summary>
        public JobMonitor.JobMonitor RDAJobMonitor
        {
            // May be replaced from outside; every job query in this class reads the monitor held
            // here at the time of the call.
            get => jobMonitor;
            set => jobMonitor = value;
        }
        /// <summary>Member to manage results storage and retrieval for this analysis</summary>
        private ResultsDataUtil resultsDataUtil;
        /// <summary>Ref to get results storage and retrieval algorithms</summary>
        public ResultsDataUtil ResultsDataMgr { get => resultsDataUtil; set => resultsDataUtil = value; }
        /// <summary>Flag used to indicate if the run was reconnected from an entry previously created</summary>
        private bool reconnectedRun;
        /// <summary>
        /// Copied by the copy constructor; nothing else in this class reads it.
        /// </summary>
        public bool ReconnectedRun { get => reconnectedRun; set => reconnectedRun = value; }
        /// <summary>list of floor ids of the analysis</summary>
        private IList<ElementId> allFloors;
        /// <summary>
        /// SaveJobId indexes this list and RDAJobMonitor.Jobs with the same index, so floor i must
        /// be the floor of job i. SaveRaaSJobsDataForRun hands the whole list to each job's grid.
        /// </summary>
        public IList<ElementId> AllFloors { get => allFloors; set => allFloors = value; }
        /// <summary>list of floor ids and job ids to provide floor chosen by user for given job in queue</summary>
        private IList<FloorJobInfo> floorJobsInfos;

        /// <summary>
        /// Null after the fresh-run constructor until InitAnalysis or SaveJobId creates it.
        /// SaveRemoteImagePaths fills its entries and the per-floor job checks search it by floor
        /// id.
        /// </summary>
        public IList<FloorJobInfo> FloorJobsInfos { get => floorJobsInfos; set => floorJobsInfos = value; }
        /// <summary> 
        /// environments (date, time, sky model) used by RaaS for the analysis
        /// </summary>
        private List<InsightRaaS.Environment> environments;

        public List<InsightRaaS.Environment> Environments { get => environments; set => environments = value; }

        public string SkyType { get => skyType; set => skyType = value; }

        /// <summary>height above each floor in inches</summary>
        private double analysisPlaneHeight = 2.0 * 16.0;
        /// <summary>height of analysis plane above floor in inches</summary>
        public double AnalysisPlaneHeight { get => analysisPlaneHeight; set => analysisPlaneHeight = value; }
        /// <summary>
        /// Inches to feet, e.g. the default 32 inches gives 32 / 12 ≈ 2.667 feet, which becomes
        /// each grid's AnalysisOffset.
        /// </summary>
        public double AnalysisPlaneHeightInFeet { get => analysisPlaneHeight/12; }

        /// <summary>
        /// ToString shows this in parentheses after the name for some analysis types.
        /// </summary>
        private CCManager.AnalysisQuality jobQuality;
        /// <summary>desired quality of the results</summary>
        public CCManager.AnalysisQuality JobQuality { get => jobQuality; set => jobQuality = value; }

        /// <summary>
        /// ToString uses it as the key into AnalysisTypeDisplayNameMap, and InitResultsForXML
        /// stores its enum name in analysisRunData.
        /// </summary>
        private AnalysisType analysisType = AnalysisType.None;
        /// <summary>technique/method to use for analysis results</summary>
        public AnalysisType AnalysisType { get => analysisType; set => analysisType = value; }

        private bool userDefinedTimes;
        public bool UserDefinedTimes { get => userDefinedTimes; set => userDefinedTimes = value; }
        /// <summary>phase filter for spatial data projection context given by user or document</summary>
        private ElementId spdPhaseFilterId = ElementId.InvalidElementId;
        /// <summary>
        /// Ids start as InvalidElementId and names as the resource defaults until a phase, phase
        /// filter or design option is assigned.
        /// </summary>
        public ElementId SpdPhaseFilterId { get => spdPhaseFilterId; set => spdPhaseFilterId = value; }

        private string spdPhaseFilterName = Resources.DefaultPhaseFilterName;
        public string SpdPhaseFilterName { get => spdPhaseFilterName; set => spdPhaseFilterName = value; }
        /// <summary>phase for spatial data projection context given by user or document</summary>
        private ElementId spdPhaseId = ElementId.InvalidElementId;
        public ElementId SpdPhaseId { get => spdPhaseId; set => spdPhaseId = value; }
        private string spdPhaseName = Resources.DefaultPhaseName;
        public string SpdPhaseName { get => spdPhaseName; set => spdPhaseName = value; }
        /// <summary>active design option for spatial data projection context given by user or document</summary>
        private ElementId spdDesignOptionActiveId = ElementId.InvalidElementId;
        public ElementId SpdDesignOptionActiveId { get => spdDesignOptionActiveId; set => spdDesignOptionActiveId = value; }
        private string spdDesignOptionActiveName = Resources.DefaultDesignOptionName;
        public string SpdDesignOptionActiveName { get => spdDesignOptionActiveName; set => spdDesignOptionActiveName = value; }
        /// <summary>list of primary design option ids for spatial data projection</summary>
        private List<ElementId> spdPrimaryDesignOptionIds = new List<ElementId>();
        /// <summary>
        /// The copy constructor copies none of the spd phase or design option fields, so a copy
        /// starts with the defaults above.
        /// </summary>
        public List<ElementId> SpdPrimaryDesignOptionIds { get => spdPrimaryDesignOptionIds; set => spdPrimaryDesignOptionIds = value; }
        /// <summary>list of primary design option names for spatial data projection</summary>
        private List<String> spdPrimaryDesignOptionNames = new List<String>();
        public List<String> SpdPrimaryDesignOptionNames { get => spdPrimaryDesignOptionNames; set => spdPrimaryDesignOptionNames = value; }

        /// <summary> container of results for the whole building</summary>
        private Dictionary<string, double> wholeBuildingResults;
        /// <summary>
        /// Both constructors start this and the three per-floor, per-room and per-level
        /// dictionaries empty; a copy never inherits results.
        /// </summary>
        public Dictionary<string, double> WholeBuildingResults { get => wholeBuildingResults; set => wholeBuildingResults = value; }
        /// <summary> container of results per floor aggregated for the analysis</summary>
        private Dictionary<int, Dictionary<string, double>> floorResults;
        public Dictionary<int, Dictionary<string,double>> FloorResults { get => floorResults; set => floorResults = value; }
        /// <summary> container of results per room aggregated for the analysis</summary>
        private Dictionary<int, Dictionary<string, double>> roomResults;
        public Dictionary<int, Dictionary<string,double>> RoomResults { get => roomResults; set => roomResults = value; }
        /// <summary> container of results per level aggregated for the analysis</summary>
        private Dictionary<int, Dictionary<string, double>> levelResults;
        public Dictionary<int, Dictionary<string,double>> LevelResults { get => levelResults; set => levelResults = value; }

        /// <summary>minimum illuminance threshold</summary>
        private double minIllThreshold = 300.0;
        /// <summary>
        /// Defaults to 300, with MaxThreshold at 3000; the copy constructor carries both over.
        /// </summary>
        public double MinThreshold { get => minIllThreshold; set => minIllThreshold = value; }
        /// <summary>maximum illuminance threshold</summary>
        private double maxIllThreshold = 3000.0;
        public double MaxThreshold { get => maxIllThreshold; set => maxIllThreshold = value; }

        /// <summary>
        /// This and the sDA and ASE thresholds below are ints, copied field by field in the copy
        /// constructor, and the whole run is passed to SaveResultSettingsForXML.
        /// </summary>
        private int solarAccessMinHours = 3;
        /// <summary>The solar access illuminance threshold</summary>
        private int solarAccessIllThrsh = 4000;
        /// <summary>The sDA Illuminance threshold</summary>
        private int sDAIllumThreshold = 300;
        /// <summary>The sDA Percent Hour threshold</summary>
        private int sDAPctHrThreshold = 50;
        /// <summary>The sDA 2-Pt Limit for inclusion in the results</summary>
        private int sDATwoPoints = 55;
        /// <summary>The sDA 3-Pt Limit for inclusion in the results</summary>
        private int sDAThreePoints = 75;
        /// <summary>The ASE Illuminance threshold</summary>
        private int aSEIllumThresh = 1000;
        /// <summary>The ASE Numbr of Hours threshold</summary>
        private int aSENumHrThresh = 250;
        /// <summary>The ASE Fail Percentage threshold</summary>
        private int aSEFailThresh = 20;

        /// <summary>
        /// Not copied by the copy constructor, so a copy starts with false.
        /// </summary>
        private bool altPointsUse = false;

        public bool AltPointsUse { get => altPointsUse; set => altPointsUse = value; }

        /// <summary>solar access illuminance threshold</summary>
        public int SolarAccessIllumThreshold { get => solarAccessIllThrsh; set => solarAccessIllThrsh = value; }
        /// <summary>solar access number of hours minimum threshold</summary>
        public int SolarAccessMinimumNmHours { get => solarAccessMinHours; set => solarAccessMinHours = value; }
        /// <summary>sda illuminance threshold</summary>
        public int SDAIllumThresh { get => sDAIllumThreshold; set => sDAIllumThreshold = value; }
        /// <summary>sda pct time threshold</summary>
        public int SDAPctHrThresh { get => sDAPctHrThreshold; set => sDAPctHrThreshold = value; }
        /// <summary>sda 2 point lowest reference for sda results</summary>
        public int SDA2PtThresh { get => sDATwoPoints; set => sDATwoPoints = value; }
        /// <summary>sda 3 point lowest reference for sda results</summary>
        public int SDA3PtThresh { get => sDAThreePoints; set => sDAThreePoints = value; }
        /// <summary>ase illuminance threshold</summary>
        public int ASEIllumThresh { get => aSEIllumThresh; set => aSEIllumThresh = value; }
        /// <summary>ase number of hours threshold</summary>
        public int ASENumHrThresh { get => aSENumHrThresh; set => aSENumHrThresh = value; }
        /// <summary>ase area pct threshold</summary>
        public int ASEArPctThresh { get => aSEFailThresh; set => aSEFailThresh = value; }

        /// <summary>
        /// Replaces the floor and floor-job lists with empty ones and builds a new job monitor, so
        /// jobs tracked by the previous monitor are no longer reachable from this run.
        /// </summary>
        public void InitAnalysis()
        {
            allFloors = new List<ElementId>();
            floorJobsInfos = new List<FloorJobInfo>();
            InitJobMonitor();
        }

        /// <summary>
        /// The empty AnalysisResult is appended whether or not job saving succeeded, and any
        /// RaasJobInfos added before a failure stay in analysisRunData.
        /// </summary>
        public bool InitResultsForXML()
        {
            // Stamps type, start time and submitted JSON before the job data is added. Needs
            // RDAJobMonitor and ResultsDataMgr to be set, or the job data step fails and this
            // returns false.
            analysisRunData.AnalysisType = analysisType.ToString();
            // Uses the MM/dd/yyyy HH:mm:ss text that SetAnalysisTimeStamp can parse back.
            analysisRunData.AnalysisDate = GetAnalysisTimeStamp();
            analysisRunData.JsonSubmittal = jsonSubmittal;

            bool isSuccessful = SaveRaaSJobsDataForRun();

            analysisRunData.AnalysisResults.Add(new AnalysisResult());
            return isSuccessful;
        }
        /// <summary>
        /// Adds one RaasJobInfo per job, each with one environment entry per environment of every
        /// rendering of every scene and a single grid. Any exception ends the loop, keeps the
        /// entries already added and returns false.
        /// </summary>
        private bool SaveRaaSJobsDataForRun()
        {
            bool isSuccessful = true;
            try
            {
                foreach (RaasJob raasJob in RDAJobMonitor.Jobs)
                {
                    RaasJobInfo jobInfo = new RaasJobInfo();
                    jobInfo.JobId = raasJob.Id;
                    jobInfo.SdfPath = raasJob.FullImageRemoteUrl;


                    foreach (var scene in raasJob.Header.Scenes)
                        foreach (var rendering in scene.Renderings)
                            foreach (var enviro in rendering.ImageInfo.Energy.Environments)
                            {
                                RaasEnviroInfo enviroInfo = new RaasEnviroInfo();
                                // The format needs a hyphenated date and a one- or two-digit
                                // 24-hour hour, so both 9:00:00 and 14:30:00 parse. Only year,
                                // month, day and hour are kept, and any other shape throws, which
                                // the catch turns into false.
                                DateTime enviroTime = DateTime.ParseExact(enviro.Time,
                                    "yyyy-MM-dd H:mm:ss", CultureInfo.InvariantCulture);
                                enviroInfo.Year = enviroTime.Year;
                                enviroInfo.Month = enviroTime.Month;
                                enviroInfo.Day = enviroTime.Day;
                                enviroInfo.Hour = enviroTime.Hour;
                                // DNI and DHI are stored as integers; a value Convert.ToInt32
                                // cannot convert throws and fails the whole save.
                                enviroInfo.Dni = Convert.ToInt32(enviro.SkyModel.DNI);
                                enviroInfo.Dhi = Convert.ToInt32(enviro.SkyModel.DHI);
                                jobInfo.RaasEnvironments.Add(enviroInfo);
                            }

                    RaasGridInfo gridInfo = new RaasGridInfo();
                    // Every job's grid receives floor data for all floors in allFloors, not only
                    // the floor paired with that job.
                    gridInfo.RefObjects = ResultsDataMgr.GetFloorDataForXML(allFloors);
                    // Converted from the inch setting, so the offset is stored in feet.
                    gridInfo.AnalysisOffset = AnalysisPlaneHeightInFeet;
                    jobInfo.RaasGrids.Add(gridInfo);

                    analysisRunData.RaasJobInfos.Add(jobInfo);
                }
            }
            catch
            {
                isSuccessful = false;
            }

            return isSuccessful;
        }
        /// <summary>
        /// The escaped slashes are literal, so the culture's date separator never replaces them; HH
        /// is a 24-hour hour.
        /// </summary>
        private const string DateFormatString = "MM\\/dd\\/yyyy HH:mm:ss";
        public string GetAnalysisTimeStamp()
        {
            // Seconds precision only, so sub-second parts of the start time are lost on a round
            // trip through SetAnalysisTimeStamp.
            return analysisStartTime.ToString(DateFormatString);
        }
        public void SetAnalysisTimeStamp(string timeStamp)
        {
            // TryParseExact writes straight into analysisStartTime, and on a failed parse it sets
            // DateTime.MinValue, so bad text overwrites the start time instead of leaving it
            // unchanged.
            _ = DateTime.TryParseExact(timeStamp, DateFormatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out analysisStartTime);           
        }
        private Font listFont;
        /// <summary>
        /// ToString measures label widths with this font; the fresh-run constructor sets it to
        /// null.
        /// </summary>
        public Font ListFont { get => listFont; set => listFont = value; }

        private AnalysisRunStatus runStatus;
        /// <summary>
        /// Selects which status text ToString builds; NotStarted skips the job count entirely.
        /// </summary>
        public AnalysisRunStatus RunStatus { get => runStatus; set => runStatus = value; }

        private bool allJobsUploaded = false;
        public bool AllJobsUploaded { get => allJobsUploaded; set => allJobsUploaded = value; }

        /// <summary>
        /// Copied by the copy constructor; not read elsewhere in this class.
        /// </summary>
        private bool needSave = false;
        public bool NeedSave { get => needSave; set => needSave = value; }
        private bool okToAbandon = false;
        /// <summary>flags if the user can abort the analysis</summary>
        public bool OKToAbandon { get => okToAbandon; set => okToAbandon = value; }
        ///<summary>Flag if the analysis is done in-memory</summary>
        private bool inMemory = false;
        /// <summary>
        /// ToString prefixes the label with "*" when set; the copy constructor always resets it to
        /// false.
        /// </summary>
        public bool InMemory { get => inMemory; set => inMemory = value; }
        private AnalysisResultsStatus previousStatus;
        public AnalysisResultsStatus PreviousStatus { get => previousStatus; set => previousStatus = value; }
        /// <summary>time that run was created or submitted</summary>
        private DateTime analysisStartTime;
        public DateTime AnalysisStartTime { get => analysisStartTime; set => analysisStartTime = value; }

        /// <summary>Ctor for creating a completely fresh AnalysisRunInfo that has never been sent to a rendering machine</summary>
        public AnalysisRunInfoLive(string guid, int hashCode)
        {
            // AllFloors, FloorJobsInfos and Environments stay null here until InitAnalysis or
            // their setters assign them; the start time is the local time of construction.
            this.documentGuid = guid;
            this.docHashCode = hashCode;
            InitJobMonitor();
            this.showUploadCompleteMsg = true;
            this.analysisStartTime = DateTime.Now;
            this.runStatus = AnalysisRunStatus.NotStarted;
            this.wholeBuildingResults = new Dictionary<string, double>();
            this.floorResults = new Dictionary<int, Dictionary<string, double>>();
            this.levelResults = new Dictionary<int, Dictionary<string, double>>();
            this.roomResults = new Dictionary<int, Dictionary<string, double>>();
            this.analysisRunData = new AnalysisRun();
            listFont = null;
        }
        /// <summary>
        /// Shares the source's job monitor and its floor, floor-job and environment lists by
        /// reference, so changes through one run show in the other. Version, jsonSubmittal,
        /// ResultsDataMgr, sky type and previous status are not carried over.
        /// </summary>
        public AnalysisRunInfoLive(AnalysisRunInfoLive runInfo) //copy constructor
        {
            this.RDAJobMonitor = runInfo.RDAJobMonitor;
            // A source monitor that is null or has no jobs is replaced by a new one, so only a
            // monitor holding jobs is shared.
            if (this.RDAJobMonitor == null || this.RDAJobMonitor.Jobs.Count == 0)
                this.InitJobMonitor();
            this.documentGuid = runInfo.DocumentGuid;
            this.docHashCode = runInfo.DocHashCode;
            this.userIdOnSubmit = runInfo.UserIdOnSubmit;
            this.UserRunName = runInfo.UserRunName;
            this.showUploadCompleteMsg = runInfo.ShowUploadCompleteMsg;
            this.analysisStartTime = runInfo.AnalysisStartTime;
            this.runStatus = runInfo.RunStatus;
            this.listFont = runInfo.ListFont;
            this.userDefinedTimes = runInfo.UserDefinedTimes;
            this.minIllThreshold = runInfo.MinThreshold;
            this.maxIllThreshold = runInfo.MaxThreshold;
            this.solarAccessMinHours = runInfo.SolarAccessMinimumNmHours;
            this.solarAccessIllThrsh = runInfo.SolarAccessIllumThreshold;
            this.sDAIllumThreshold = runInfo.SDAIllumThresh;
            this.sDAPctHrThreshold = runInfo.SDAPctHrThresh;
            this.aSEIllumThresh = runInfo.ASEIllumThresh;
            this.aSENumHrThresh = runInfo.ASENumHrThresh;
            this.sDATwoPoints = runInfo.SDA2PtThresh;
            this.sDAThreePoints = runInfo.SDA3PtThresh;
            this.aSEFailThresh = runInfo.ASEArPctThresh;
            this.analysisType = runInfo.AnalysisType;
            this.allFloors = runInfo.AllFloors;
            this.floorJobsInfos = runInfo.FloorJobsInfos;
            this.reconnectedRun = runInfo.ReconnectedRun;
            this.analysisPlaneHeight = runInfo.AnalysisPlaneHeight;
            this.environments = runInfo.Environments;
            this.jobQuality = runInfo.JobQuality;
            this.needSave = runInfo.NeedSave;
            this.showUploadCompleteMsg = runInfo.ShowUploadCompleteMsg;
            this.okToAbandon = runInfo.OKToAbandon;
            this.inMemory = false;
            // Built from the source's data through AnalysisRun's own constructor instead of
            // sharing the source's object.
            this.analysisRunData = new AnalysisRun(runInfo.AnalysisRunData);
            this.wholeBuildingResults = new Dictionary<string, double>();
            this.floorResults = new Dictionary<int, Dictionary<string, double>>();
            this.levelResults = new Dictionary<int, Dictionary<string, double>>();
            this.roomResults = new Dictionary<int, Dictionary<string, double>>();
        }
        /// <summary>
        /// Passes the static message target current at this moment to the new monitor.
        /// </summary>
        private void InitJobMonitor()
        {
            jobMonitor = new JobMonitor.JobMonitor(messageTarget, 15000);
        }
        /// <summary>
        /// The default message target; it discards every message.
        /// </summary>
        private static void JobsStatusCheck(string message)
        {
        }
        /// <summary>
        /// Pads the name with hair spaces until its measured width reaches that of a reference
        /// label, so statuses of shorter names start at the same column in the list.
        /// </summary>
        public override string ToString()
        {
            String strRunInfo = String.Empty;
            if( this.documentGuid == Resources.RunNewAnalysis ||
                this.documentGuid == Resources.EmptyAnalysis)
            {
                strRunInfo = this.documentGuid;
            }
            else
            {
                string strStatus = String.Empty;
                if (this.runStatus == AnalysisRunStatus.NotStarted)
                {
                    // A queued run shows its status without looking at any job.
                    strStatus = "Queued";
                }
                else
                {
                    int jobCount;
                    int processingJobs;
                    int jobsCompleted;
                    int jobsError;
                    int jobsUnknown;
                    this.GetJobStatusAll(out jobCount, out processingJobs, out jobsCompleted, out jobsError, out jobsUnknown);
                    // GetJobStatusAll puts each job in exactly one of four counts, so the sum test
                    // fails exactly when jobsUnknown > 0. E.g. 5 jobs with 1 Unknown gives 4 ≠ 5,
                    // true. A null monitor gives jobCount 0, which also sets the flag.
                    bool hasRemovedJobs = jobsUnknown > 0 || jobCount == 0 || (processingJobs + jobsCompleted + jobsError != jobCount) ? true : false;
                    switch (this.runStatus)
                    {
                        case AnalysisRunStatus.NonOwner:
                            strStatus = String.Format(Resources.StatusCompleteNonUser, this.analysisStartTime.ToString("MM\\/dd\\/yy HH:mm"));
                            break;
                        case AnalysisRunStatus.Processing:
                            // With 4 jobs, 2 successful, 1 internal error and 1 in state None,
                            // processingJobs is 1, so the processing text gets 3 and 4. Once
                            // nothing is processing, the complete text gets the successful count
                            // and 4.
                            strStatus = hasRemovedJobs ? Resources.StatusJobsNeedsUpdate :
                                        processingJobs == 0 && jobsCompleted + jobsError == jobCount ? string.Format(Resources.StatusJobsComplete, jobsCompleted, jobCount) :
                                    string.Format(Resources.StatusJobsProcessing, jobsCompleted + jobsError, jobCount);
                            break;
                        case AnalysisRunStatus.Complete:
                        case AnalysisRunStatus.CompleteWithErrors:
                            // Complete and CompleteWithErrors share this text, which counts only
                            // successful jobs against the total.
                            strStatus = hasRemovedJobs ? Resources.StatusJobsNeedsUpdate :
                                                        string.Format(Resources.StatusJobsComplete, jobsCompleted, jobCount);
                            break;
                        case AnalysisRunStatus.Paid:
                            // Paid ignores hasRemovedJobs and picks the partial text when any job
                            // errored, showing the start time with a two-digit year.
                            strStatus = jobsError > 0 ?
                                        string.Format(Resources.StatusJobsPartialCompleteAndPaid, this.analysisStartTime.ToString("MM\\/dd\\/yy HH:mm"))
                                        : string.Format(Resources.StatusJobsCompleteAndPaid, this.analysisStartTime.ToString("MM\\/dd\\/yy HH:mm"));
                            break;
                        case AnalysisRunStatus.CompleteFailed:
                            // Any status without a case, such as Queued-like values already
                            // handled above, leaves strStatus empty, so only the name is shown.
                            strStatus = string.Format(Resources.StatusJobsFailed, jobsCompleted, jobCount);
                            break;
                        default:
                            break;
                    }
                }

                string qualityStr = "";
                // The quality suffix applies only to these four types and only when there is no
                // user name, e.g. " (" + jobQuality + ")".
                if ((this.analysisType == AnalysisType.LEED2009) ||
                    (this.analysisType == AnalysisType.None) ||
                    (this.analysisType == AnalysisType.LEEDv40) ||
                    (this.analysisType == AnalysisType.DaylightFactor))
                {
                    if(this.userRunName == String.Empty)
                    {
                        qualityStr = " (" + this.jobQuality.ToString() + ")";
                    }
                }
                string asterisk = "";
                // Always "*", used only in the reference label so its width leaves room for the
                // in-memory asterisk.
                string unsavedAsterisk = "*";
                if (this.inMemory)
                {
                    asterisk = "*";
                }
                
                string runDisplayName = AnalysisUtil.AnalysisTypeDisplayNameMap[this.analysisType];
                if(!String.IsNullOrEmpty(this.userRunName))
                {
                    runDisplayName = this.userRunName;
                }
                // NoPadding and an unbounded proposed size measure the text as one line without
                // extra margins.
                TextFormatFlags flags = TextFormatFlags.NoPadding;
                Size ProposedSize = new Size(int.MaxValue, int.MaxValue);
                // A hair space is very thin, so each added one widens the label by a small step
                // and the columns align closely.
                char hairSpace = (char)(0x200a);

                string padding = "       ";
                // The reference is the sDAinsight display name with the asterisk, one hair space
                // and the fixed padding; a name already at least that wide gets no extra hair
                // spaces.
                string maxLengthString = unsavedAsterisk + AnalysisUtil.AnalysisTypeDisplayNameMap[AnalysisType.sDAinsight]+ hairSpace + padding;
                string nameString = asterisk + runDisplayName + qualityStr + hairSpace + padding;
                Size maxLengthSize = TextRenderer.MeasureText(maxLengthString, listFont, ProposedSize, flags);
                Size nameStringSize = TextRenderer.MeasureText(nameString, listFont, ProposedSize, flags);

                string paddingAddition = hairSpace.ToString();

                // Each pass adds one hair space and measures again, stopping at the first width
                // not below the reference, so the first pass already holds two hair spaces.
                while (nameStringSize.Width < maxLengthSize.Width)
                {
                    paddingAddition += hairSpace.ToString();
                    nameString = asterisk + runDisplayName + qualityStr + paddingAddition + padding;
                    nameStringSize = TextRenderer.MeasureText(nameString, listFont, ProposedSize, flags);
                }

                // The status follows directly after the padding; placeholder entries never reach
                // this line.
                strRunInfo = nameString + strStatus;
            }
            return strRunInfo;
        }
        /// <summary>
        /// Pairs floor index with job index and adds a FloorJobInfo only when no entry for that job
        /// id exists; returns true only when one was added. The index must be valid for both lists,
        /// or the indexer throws.
        /// </summary>
        public bool SaveJobId(int index)
        {
            bool isSaved = false;
            ElementId floorId = this.allFloors[index];
            RaasJob job = this.RDAJobMonitor.Jobs[index] as RaasJob;
            if (this.floorJobsInfos == null)
            {
                this.floorJobsInfos = new List<FloorJobInfo>();
            }
            IEnumerable<FloorJobInfo> matchingJobInfo = this.floorJobsInfos.Where(f => f.JobId == job.Id);
            if (!matchingJobInfo.Any())
            {
                this.floorJobsInfos.Add(new FloorJobInfo(job.Id, floorId));
                isSaved = true;
                RDALogger.LogMessage(RDALogger.ProcLog, "- Saving new JobId", 1);
            }
            return isSaved;
        }
        /// <summary>
        /// For each successful job, copies version, remote image URL and scene JSON into the first
        /// FloorJobInfo with the same id and sets PathProcessed to false. Jobs that are not
        /// successful leave their entries untouched.
        /// </summary>
        public bool SaveRemoteImagePaths() {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 1);
            RDALogger.LogMessage(RDALogger.ProcLog, MethodBase.GetCurrentMethod().Name, 1);
            bool isSuccessful = true;
            try
            {
                foreach (RaasJob raasJob in this.RDAJobMonitor.Jobs)
                {
                    if (raasJob.CurrentCompletionState == JobBase.CompletionState.Successful)
                    {
                        for (int i = 0; i < this.floorJobsInfos.Count; ++i)
                        {
                            if (this.floorJobsInfos[i].JobId.CompareTo(raasJob.Id) == 0)
                            {
                                this.floorJobsInfos[i].Version = raasJob.Version;
                                this.floorJobsInfos[i].JobPathInfo = raasJob.FullImageRemoteUrl;
                                this.floorJobsInfos[i].SceneJson = raasJob.SceneJson;
                                this.floorJobsInfos[i].PathProcessed = false;
                                RDALogger.LogMessage(RDALogger.ProcLog, string.Format("- Saving job Version v{0}", raasJob.Version), 1);
                                break;
                            }
                        }

                    }
                }

            }
            catch {
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 1);
                RDALogger.LogMessage(RDALogger.ProcLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 1);
                isSuccessful = false; 
            }
            RDALogger.LogMessage(RDALogger.MainLog, "- OK", 1);
            RDALogger.LogMessage(RDALogger.ProcLog, "- OK", 1);
            return isSuccessful; 
        }
        /// <summary>
        /// Takes the first job's version and only logs jobs that differ, e.g. versions 3, 3, 4 give
        /// 3 with one mismatch logged. The loop starts at index 0, so the first job is checked
        /// against itself.
        /// </summary>
        public int SetResultsVersion() {
            // assume all floor results are the same version
            try {
                this.version = (this.RDAJobMonitor.Jobs[0] as RaasJob).Version;
                int jobCount = this.RDAJobMonitor.Jobs.Count;
                for (int i = 0; i < jobCount; ++i) {
                    if ((this.RDAJobMonitor.Jobs[i] as RaasJob).Version != version) {
                        RDALogger.LogMessage(RDALogger.MainLog, "Job versions mismatch in " + MethodBase.GetCurrentMethod().Name, 1);
                        RDALogger.LogMessage(RDALogger.ProcLog, "Job versions mismatch in " + MethodBase.GetCurrentMethod().Name, 1);
                    }
                }
            }
            catch {
                // Reached when the monitor is null, holds no jobs or the first job is not a
                // RaasJob.
                version = 2;
            }
            
            RDALogger.LogMessage(RDALogger.MainLog, "Set runInfo Version to v" + version.ToString() + " in " + MethodBase.GetCurrentMethod().Name, 1);
            RDALogger.LogMessage(RDALogger.ProcLog, "Set runInfo Version to v" + version.ToString() + " in " + MethodBase.GetCurrentMethod().Name, 1);
            return version;
        }

        /// <summary>
        /// A floor with no FloorJobInfo entries yields true. First throws when an entry's job id is
        /// not in the monitor, and that exception is not caught here.
        /// </summary>
        public bool DidAllJobsForFloorSucceed(ElementId FloorId) {
            bool isTrue = true;
            foreach (FloorJobInfo rdaJob in this.FloorJobsInfos) {
                if (rdaJob.FloorId == FloorId) {
                    RaasJob raasJob = this.RDAJobMonitor.Jobs.Cast<RaasJob>().Where(j => j.Id == rdaJob.JobId).First();
                    if (raasJob.CurrentCompletionState != JobBase.CompletionState.Successful) {
                        isTrue = false;
                        break;
                    }
                }
            }
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name + ": " + isTrue.ToString(), 1);
            RDALogger.LogMessage(RDALogger.ProcLog, MethodBase.GetCurrentMethod().Name + ": " + isTrue.ToString(), 1);
            return isTrue;
        }

        /// <summary>
        /// Marks every job of the floor that is not Successful as PushErrorDetected and returns how
        /// many it marked, including jobs already in an error state. E.g. Successful, InternalError
        /// and PushErrorDetected jobs give 2.
        /// </summary>
        public int MarkAllJobsForFloorError(ElementId FloorId) {
            RDALogger.LogMessage(RDALogger.MainLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 1);
            RDALogger.LogMessage(RDALogger.ProcLog, System.Reflection.MethodBase.GetCurrentMethod().Name, 1);
            int jobCount = this.RDAJobMonitor.Jobs.Count;
            int errorsMarked = 0;
            foreach (FloorJobInfo rdaJob in this.FloorJobsInfos) {
                if (rdaJob.FloorId == FloorId) {
                    RaasJob raasJob = this.RDAJobMonitor.Jobs.Cast<RaasJob>().Where(j => j.Id == rdaJob.JobId).First();
                    if (raasJob.CurrentCompletionState != JobBase.CompletionState.Successful) {
                        raasJob.CurrentCompletionState = JobBase.CompletionState.PushErrorDetected;
                        ++errorsMarked;
                    }
                }
            }
            return errorsMarked;
        }
        /// <summary>
        /// Counts each job exactly once. None, both rasterization states and any state without a
        /// case count as processing; PushErrorDetected and InternalError count as errors. A null
        /// monitor leaves all five at 0.
        /// </summary>
        public void GetJobStatusAll(out int numJobs,
                                     out int numProcessingJobs,
                                     out int numJobsComplete,
                                     out int numJobsError,
                                     out int numUnknownJobs)
        {
            numJobs = 0;
            numProcessingJobs = 0;
            numJobsComplete = 0;
            numJobsError = 0;
            numUnknownJobs = 0;
            if (this.RDAJobMonitor != null)
            {
                numJobs = this.RDAJobMonitor.Jobs.Count;
                foreach (JobBase job in this.RDAJobMonitor.Jobs)
                {
                    switch (job.CurrentCompletionState)
                    {
                        case JobBase.CompletionState.None:
                            ++numProcessingJobs;
                            break;
                        case JobBase.CompletionState.PushErrorDetected:
                            ++numJobsError;
                            break;
                        case JobBase.CompletionState.Unknown:
                            ++numUnknownJobs;
                            break;
                        case JobBase.CompletionState.Successful:
                            ++numJobsComplete;
                            break;
                        case JobBase.CompletionState.RasterizationStarted:
                            ++numProcessingJobs;
                            break;
                        case JobBase.CompletionState.RasterizationSuccessful:
                            ++numProcessingJobs;
                            break;
                        case JobBase.CompletionState.InternalError:
                            ++numJobsError;
                            break;
                        default:
                            ++numProcessingJobs;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Tries to cancel every job not already Successful, PushErrorDetected or Unknown, so
        /// InternalError jobs are tried too. Returns only how many jobs are InternalError after
        /// their TryCancel.
        /// </summary>
        public int CancelJobs()
        {
            int errCount = 0;
            int unknownCount = 0;
            try
            {
                if (this.RDAJobMonitor != null)
                {
                    foreach (RaasJob job in this.RDAJobMonitor.Jobs)
                    { 
                        if (job.CurrentCompletionState != JobBase.CompletionState.Successful &&
                            job.CurrentCompletionState != JobBase.CompletionState.PushErrorDetected &&
                            job.CurrentCompletionState != JobBase.CompletionState.Unknown)
                        {
                            job.TryCancel();
                            if (job.CurrentCompletionState == JobBase.CompletionState.InternalError)
                            {
                                ++errCount;
                            }
                            else if (job.CurrentCompletionState == JobBase.CompletionState.PushErrorDetected)
                            {
                                // This count is never returned.
                                ++unknownCount;
                            }
                        }
                    }
                }
            }
            catch { }
            return errCount;
        }
        /// <summary>
        /// ResultsDataMgr must be assigned first, since neither constructor sets it. The four saves
        /// run in this order, each given this whole run.
        /// </summary>
        public void SaveResultsToAnalysisRunData()
        {
            this.resultsDataUtil.SaveResultSettingsForXML(this);
            this.resultsDataUtil.SaveLevelPointResultsForXML(this);
            this.resultsDataUtil.SaveLevelRoomResultsForXML(this);
            this.resultsDataUtil.SaveLevelFloorResultsForXML(this);
        }
    }
}
