/*
 * Runs as a Revit external command that reloads the model's newest stored analysis run into an
 * AnalysisRunInfoLive and hands it, with the results 3D view, to a DaylightingResultsManager. Once
 * the manager has downloaded and stored the point results, the run's results data manager computes
 * room and whole-building results and the level plan views are prepared. The manager then updates
 * the result data, shows the summary for the analysis type and draws the results. Two cases end
 * the command with Result.Failed and a message: no stored run, or a failed download.
 */
using System;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ThresholdResults
{
    /// <summary>
    /// The part's start: takes the open model's newest stored analysis run, downloads and stores
    /// its points, writes the room, floor and level results, shows the summary for its analysis
    /// type and draws the results on the 3D and plan views.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    public class ShowResults : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            // Stamps are parsed as month/day/year 24-hour times in the invariant culture, so the
            // order is by time, not by string. LastOrDefault then takes the newest stamp, or null
            // when none is stored.
            string ts = LARDataAccess.GetListOfStoredAnalysisRunTimeStamps(doc)
                .OrderBy(t => DateTime.ParseExact(t, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)).LastOrDefault();
            if (ts == null)
            {
                message = Resources.EmptyAnalysis;
                return Result.Failed;
            }
            // The stored version is text. It is parsed to an integer and used both on the run and
            // to read the floor jobs.
            int version = int.Parse(LARDataAccess.GetResultsVersion(doc, ts));
            LARDataAccess.GetSDAASEThresholds(doc, out int sdaIllum, out int sdaPctHr, out int sda2Pt, out int sda3Pt, out int aseIllum, out int aseNumHr, out int aseArPct, ts);
            LARDataAccess.GetSolarAccessThresholds(doc, out int saMinHours, out int saIllum, ts);
            LARDataAccess.GetRunInfoForInsight(doc, ts, out string docName, out string station, out string place, out double lat, out double lon, out double timezone);
            // Every setting read for this timestamp goes onto this one run object, which the
            // manager is built with and whose ResultsDataMgr is used below.
            AnalysisRunInfoLive run = new AnalysisRunInfoLive(doc.ProjectInformation.UniqueId, doc.GetHashCode())
            {
                Version = version, AnalysisType = LARDataAccess.GetLARAnalysisType(doc, ts), JobQuality = LARDataAccess.GetQualityFlag(doc, ts),
                DocumentNameOnSubmit = docName, WeatherStationOnSubmit = station, PlaceNameOnSubmit = place,
                LatitudeOnSubmit = lat, LongitudeOnSubmit = lon, TimezoneOnSubmit = timezone,
                UserRunName = LARDataAccess.GetUserRunName(doc, ts), UserDefinedTimes = LARDataAccess.GetUserDefinedTimes(doc, ts),
                AnalysisPlaneHeight = LARDataAccess.GetAnalysisPlaneHeightValue(doc, ts),
                MinThreshold = LARDataAccess.GetMinThreshold(doc, ts), MaxThreshold = LARDataAccess.GetMaxThreshold(doc, ts),
                SDAIllumThresh = sdaIllum, SDAPctHrThresh = sdaPctHr, SDA2PtThresh = sda2Pt, SDA3PtThresh = sda3Pt,
                ASEIllumThresh = aseIllum, ASENumHrThresh = aseNumHr, ASEArPctThresh = aseArPct,
                SolarAccessMinimumNmHours = saMinHours, SolarAccessIllumThreshold = saIllum,
                FloorJobsInfos = LARDataAccess.GetFloorJobsInfos(doc, ts, version), Environments = LARDataAccess.GetEnvironments(doc, ts)
            };
            run.SetAnalysisTimeStamp(ts);

            // view3D is null when no 3D view has the results view's name, and it is passed on as
            // is.
            View3D view3D = new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>().FirstOrDefault(v => v.Name == Resources.LARViewName);
            DaylightingResultsManager manager = new DaylightingResultsManager(doc, run, view3D);
            if (!manager.DownloadAndStorePointsResults())
            {
                message = Resources.UnableToReachRenderService;
                return Result.Failed;
            }
            // Results are initialized first, then computed per room, then for the whole building,
            // before the plan views and the summary. warnNoRooms from initialization is passed to
            // whichever summary is shown.
            run.ResultsDataMgr.InitResults(run, out bool warnNoRooms, view3D);
            run.ResultsDataMgr.CalcRoomResults(run);
            run.ResultsDataMgr.CalcWholeBuildingResults(run);
            ViewUtil.GetOrCreatePlanViewsForLevels(doc, run.ResultsDataMgr, view3D);
            manager.UpdateResultData(true);
            // sDA and sDAinsight share the sDA/ASE summary, solar access has its own, and every
            // other analysis type falls to the general summary.
            if (run.AnalysisType == AnalysisType.sDA || run.AnalysisType == AnalysisType.sDAinsight)
            {
                manager.DisplaySdaAseSummary(warnNoRooms);
            }
            else if (run.AnalysisType == AnalysisType.SolarAccess)
            {
                manager.DisplaySolarAccessSummary(warnNoRooms);
            }
            else
            {
                manager.DisplaySummary(warnNoRooms);
            }
            manager.DisplayResultsAVF();
            return Result.Succeeded;
        }
    }
}
