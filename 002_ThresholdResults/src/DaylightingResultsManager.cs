/*
 * Turns cloud daylighting-analysis output into Revit data and display for one analysis run.
 * DownloadAndStorePointsResults walks each floor job, imports its SDF (version 1) or EXR (version
 * 2) grids, and turns them into per-level result points held by the run's ResultsDataMgr. It then
 * saves them to extensible storage in one transaction. UpdateResultData writes room, floor and
 * level parameters from the run's result dictionaries, the Display*Summary methods refresh
 * schedules and show modal summary forms, and DisplayResultsAVF paints the points as
 * analysis-visualization results in 3D and prefixed plan views. Every step reads and writes one
 * shared AnalysisRunInfoLive, and the display steps draw the points the download step put into its
 * ResultsDataMgr.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;

using SDF;
using EXR;
using CCManager;
using AggregationAPI;
using static AggregationAPI.DaylightingResults;

namespace ThresholdResults
{
    /// <summary>
    /// Holds a document, a fallback 3D view and the run info that every public step reads and
    /// writes. Methods keep no state between calls except saveResultsLocal.
    /// </summary>
    public class DaylightingResultsManager
    {
        /// <summary>
        /// Document that every transaction, element lookup and collector in this class works
        /// against.
        /// </summary>
        private Document _revitDocument;
        /// <summary>
        /// Fallback 3D view that DisplayResultsAVF draws into when the active view is not 3D. It is
        /// also the reference view for the phase comparison there.
        /// </summary>
        private View3D _viewSpd;
        /// <summary>
        /// Shared run state: job list, analysis type, thresholds, environments, and the room,
        /// floor, level and whole-building result dictionaries. Its ResultsDataMgr collects result
        /// points per level. Changes made through it are visible to every other holder of the same
        /// object.
        /// </summary>
        private AnalysisRunInfoLive _runJobsInfo;
        /// <summary>
        /// Set by DownloadAndStorePointsResults after its optional prompt and passed to every EXR
        /// import and aggregation call, so it affects only imports made after that call.
        /// </summary>
        private bool saveResultsLocal;

        /// <summary>
        /// Keeps the three references and guarantees that ResultsDataMgr is non-null. When it is
        /// absent, a ResultsDataUtil is created on the caller's runInfo. Every later method
        /// dereferences ResultsDataMgr without checking it.
        /// </summary>
        public DaylightingResultsManager(Document document, AnalysisRunInfoLive runInfo, View3D spdView)
        {
            _revitDocument = document;
            _viewSpd = spdView;
            _runJobsInfo = runInfo;
            if (runInfo.ResultsDataMgr == null)
            {
                ResultsDataUtil dataUtil = new ResultsDataUtil(document, null);
                _runJobsInfo.ResultsDataMgr = dataUtil;
            }

        }

        /// <summary>
        /// Imports every floor job of the run, then optionally stores the results. Returns false
        /// when no job could be read, when the user declines to go on after a partial transfer, or
        /// when store is false; otherwise it returns the storage call's result. Any exception
        /// during import or storage rolls back the storage transaction and is rethrown.
        /// </summary>
        public bool DownloadAndStorePointsResults(bool store = true, bool saveLocal = false)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
            Stopwatch swProcessResults = new Stopwatch();
            Stopwatch swProcessResultsJob = new Stopwatch();
            // The raw-download confirmation appears only for version 2 runs, and answering No
            // clears saveLocal. The check uses the run's Version before it is synchronized with
            // the first job's version below. For version 1 runs the flag passes through without a
            // prompt.
            if (saveLocal)
            {
                if (_runJobsInfo.Version == 2)
                {
                    TaskDialog td = new TaskDialog(Resources.Title)
                    {
                        TitleAutoPrefix = false,
                        MainInstruction = Resources.WarnTitleDownloadRaw,
                        MainContent = Resources.WarnDownloadRaw,
                        CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No,
                        DefaultButton = TaskDialogResult.No
                    };
                    TaskDialogResult tdResult = td.Show();
                    if (tdResult == TaskDialogResult.No)
                    {
                        saveLocal = false;
                    }
                }
            }
            // Kept in a field because the EXR import calls inside the per-level readers read it
            // instead of taking it as a parameter.
            saveResultsLocal = saveLocal;

            bool result = false;
            int processedPaths = 0;
            // Created here but started only in the store branch. The catch checks HasStarted, so a
            // failure before storage does not try to roll back an unstarted transaction.
            Transaction transaction = new Transaction(_revitDocument, Resources.ProcessResults);
            try
            {
                var runJobs = _runJobsInfo.FloorJobsInfos;
                // Falls back to the analysis type's display name when the user gave no run name.
                // Here it is used only for logging.
                string userRunName = string.IsNullOrEmpty(_runJobsInfo.UserRunName) ? AnalysisUtil.AnalysisTypeDisplayNameMap[_runJobsInfo.AnalysisType] : _runJobsInfo.UserRunName;
                RDALogger.LogMessage(RDALogger.MainLog, "DownloadAnStorePointsResults for " + runJobs.Count + " run Jobs", 1);
                RDALogger.LogMessage(RDALogger.MainLog, "- Run name is " + userRunName, 1);
                RDALogger.LogMessage(RDALogger.MainLog, "- Timestamp is " + _runJobsInfo.GetAnalysisTimeStamp(), 1);
                RDALogger.LogMessage(RDALogger.MainLog, "- AnalysisType is " + _runJobsInfo.AnalysisType.ToString(), 1);
                // The first job's version wins: the run's Version is overwritten with it when they
                // differ. Indexing the first job assumes the job list is not empty.
                if (_runJobsInfo.Version != runJobs[0].Version)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "- *Updating Run Version from first job Version to v" + _runJobsInfo.Version, 1);
                    _runJobsInfo.Version = runJobs[0].Version;
                }
                else
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "- Run Version matches first job Version v" + _runJobsInfo.Version, 1);
                }
                RDALogger.LogMessage(RDALogger.MainLog, "- SaveResultsLocal is " + saveLocal, 1);

                // The run stopwatch spans every job's import and point processing. Each job also
                // gets its own timing, logged in seconds with two decimals.
                swProcessResults.Reset();
                swProcessResults.Start();
                // A job counts as processed when its file or path was usable, even if its floor no
                // longer exists. Jobs with another version, a missing local SDF or an empty path
                // stay unprocessed and are only logged.
                foreach (FloorJobInfo jobInfo in runJobs)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "Working on jobId " + jobInfo.JobId, 2);
                    swProcessResultsJob.Reset();
                    swProcessResultsJob.Start();
                    // Get Temporary Local Path for Sdf file from RenderServer
                    if (jobInfo.Version != 1 && jobInfo.Version != 2)
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "* jobInfo Version is not 1 or 2", 2);
                    }

                    // Version 1 jobs are first copied to a local SDF file. A failure there is
                    // logged and rethrown, which ends the whole loop and lands in the outer catch.
                    if (jobInfo.Version == 1)
                    {
                        string jobUrl = "";
                        try
                        {
                            jobUrl = LAUtility.SDFFileMgr.GetLocalCopyOfSdfFile(jobInfo.JobPathInfo, jobInfo.JobId, "");
                        }
                        catch (Exception e)
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "**Exception in GetLocalCopyOfSdfFile()", 2);
                            RDALogger.LogMessage(RDALogger.MainLog, string.Format(Resources.ExceptionLogMessage, e.Message), 2);
                            throw e;
                        }
                        // A missing local file does not throw; the job stays unprocessed. When the
                        // returned text contains "Error", that text is written to the log.
                        if (File.Exists(jobUrl))
                        {
                            // An element that is missing or not a Floor gives null and is skipped
                            // without a log entry, yet the job still counts as processed.
                            Floor floor = _revitDocument.GetElement(jobInfo.FloorId) as Floor;
                            if (floor != null)
                            {
                                GetDaylightingResultsForLevel(jobUrl, floor, jobInfo.Version);
                            }

                            jobInfo.PathProcessed = true;
                            processedPaths++;
                        }
                        else
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "**joburl local SDF file doesn't exist", 2);
                            if (jobUrl.Contains("Error"))
                            {
                                RDALogger.LogMessage(RDALogger.MainLog, "** " + jobUrl, 2);
                            }
                        }
                    }
                    else if (jobInfo.Version == 2)
                    {
                        // Version 2 passes JobPathInfo straight to the EXR importer. A value under
                        // the default local path is only logged as a warning and is still used.
                        if (!string.IsNullOrEmpty(jobInfo.JobPathInfo))
                        {
                            if (jobInfo.JobPathInfo.Contains(LAUtility.LARInfoFileMgr.GetDefaultLAPath()))
                            {
                                RDALogger.LogMessage(RDALogger.MainLog, "**Version 2 JobPathInfo contains local SDFPath and not SceneJSON", 2);
                            }

                            // Unlike version 1, a missing floor is logged here. In both cases the
                            // job is marked processed.
                            Floor floor = _revitDocument.GetElement(jobInfo.FloorId) as Floor;
                            if (floor != null)
                            {
                                GetDaylightingResultsForLevel(jobInfo.JobPathInfo, floor, jobInfo.Version);
                            }
                            else
                            {
                                RDALogger.LogMessage(RDALogger.MainLog, "* Floor ID [" + jobInfo.FloorId + "] does not exist in doc", 2);
                            }

                            jobInfo.PathProcessed = true;
                            processedPaths++;
                        }
                        else
                        {
                            RDALogger.LogMessage(RDALogger.MainLog, "**JobPathInfo for EXRs is empty", 2);
                        }
                    }

                    swProcessResultsJob.Stop();
                    string swJobString = (swProcessResultsJob.ElapsedMilliseconds / 1000.0).ToString("F2");
                    RDALogger.LogMessage(RDALogger.MainLog, "- " + swJobString + "s for job for GetDaylightingResultsForLevel()", 2);
                    swProcessResultsJob.Reset();
                }

                swProcessResults.Stop();
                string swRunString = (swProcessResults.ElapsedMilliseconds / 1000.0).ToString("F2");
                RDALogger.LogMessage(RDALogger.MainLog, "- " + swRunString + "s for all jobs for GetDaylightingResultsForLevel()", 1);
                swProcessResults.Reset();
                // Compares the processed count with the job count. With 5 jobs and 3 processed,
                // the partial dialog is formatted with 2 and 5. With 0 processed, the failure
                // dialog is shown and the method returns false before anything is stored.
                if (processedPaths < runJobs.Count())
                {
                    if (processedPaths == 0)
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "**No Jobs transferred from Render Service", 1);
                        string mainInstruction = string.Format(Resources.UnableToReachRenderServiceForAny, runJobs.Count());
                        TaskDialog noJobsDialog = new TaskDialog(Resources.Title)
                        {
                            TitleAutoPrefix = false,
                            MainInstruction = mainInstruction,
                            CommonButtons = TaskDialogCommonButtons.Ok
                        };
                        noJobsDialog.Show();
                        return false;
                    }
                    else
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "**Some Jobs (" + processedPaths.ToString() + " of " + runJobs.Count().ToString() + ") not transferred from Render Service", 1);
                        string mainInstruction = string.Format(Resources.UnableToReachRenderServiceForAll, (runJobs.Count() - processedPaths), runJobs.Count());
                        TaskDialog partialJobsDialog = new TaskDialog(Resources.Title)
                        {
                            TitleAutoPrefix = false,
                            MainInstruction = mainInstruction,
                            CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No
                        };
                        // Yes continues and stores only the jobs that were read. No returns false
                        // with nothing stored.
                        var tdResult = partialJobsDialog.Show();

                        if (tdResult == TaskDialogResult.No)
                        {
                            return false;
                        }
                    }
                }

                // Storage runs in one transaction: earlier results of the matching kind are
                // cleared, the new set is saved, and the run status is set to Downloaded. When
                // store is false nothing is saved, and the method returns false even after a
                // complete import.
                if (store)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "Saving results to Extensible Storage", 1);
                    transaction.Start();
                    // sDA, sDA insight and Solar Access keep aggregate points, so they use the
                    // aggregate clear/save pair keyed by analysis type. Every other type uses the
                    // plain point storage.
                    if (_runJobsInfo.AnalysisType == AnalysisType.sDA || _runJobsInfo.AnalysisType == AnalysisType.SolarAccess || _runJobsInfo.AnalysisType == AnalysisType.sDAinsight)
                    {
                        _runJobsInfo.ResultsDataMgr.ClearAggregateResults(_runJobsInfo.AnalysisType);
                        result = _runJobsInfo.ResultsDataMgr.SaveAggregateResultsToStorage(_runJobsInfo.AnalysisType);
                    }
                    else
                    {
                        _runJobsInfo.ResultsDataMgr.ClearResultsFromStorage();
                        result = _runJobsInfo.ResultsDataMgr.SaveResultsToStorage();
                    }
                    // The status is set inside the same transaction, so a failure before Commit
                    // rolls it back together with the saved results.
                    ExtensibleStorageUtil.SetDaylightingAnalysisStatus(_revitDocument, AnalysisRunState.Downloaded);
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                // Any failure above lands here, including one rethrown from a single job's reader.
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 0);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(Resources.ExceptionLogMessage, ex.Message), 0);
                if (transaction.HasStarted())
                {
                    transaction.RollBack();
                }
                // Rethrows as a plain Exception that carries only the message, so callers cannot
                // catch by the original exception type.
                throw new Exception(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Looks for the schema fields named "Location" and "Illuminance", compared with
        /// culture-sensitive CompareTo. A missing field leaves its out value null, and when a name
        /// repeats, the last match wins.
        /// </summary>
        static public void GetResultPointFields(Schema schema, out Field location, out Field illuminance)
        {
            IList<Field> fieldList = schema.ListFields();
            location = null;
            illuminance = null;

            foreach (Field f in fieldList)
            {
                if (f.FieldName.CompareTo("Location") == 0)
                {
                    location = f;
                }
                else if (f.FieldName.CompareTo("Illuminance") == 0)
                {
                    illuminance = f;
                }
            }
        }

        /// <summary>
        /// Same search for "MinThreshold" and "MaxThreshold". Callers must handle null out values
        /// when the schema lacks either field.
        /// </summary>
        static public void GetThresholdFields(Schema schema, out Field minThreshold, out Field maxThreshold)
        {
            IList<Field> fieldList = schema.ListFields();
            minThreshold = null;
            maxThreshold = null;

            foreach (Field f in fieldList)
            {
                if (f.FieldName.CompareTo("MinThreshold") == 0)
                {
                    minThreshold = f;
                }
                else if (f.FieldName.CompareTo("MaxThreshold") == 0)
                {
                    maxThreshold = f;
                }
            }
        }

        /// <summary>
        /// Custom and Daylight Factor runs are exported as multi-time data; every other type sends
        /// multiTime as false. Uses the run info passed in, not the one held by this instance.
        /// </summary>
        public bool SendResultsToExcel(string time1, string time2, AnalysisRunInfoLive runJobsInfo)
        {
            bool multiTime = (runJobsInfo.AnalysisType == AnalysisType.Custom || (runJobsInfo.AnalysisType == AnalysisType.DaylightFactor));
            return runJobsInfo.ResultsDataMgr.SendResultsToExcel(time1, time2, multiTime);
        }

        /// <summary>
        /// Reads the whole-building threshold percentages, refreshes room and level schedules, then
        /// shows the modal summary. The analysis type picks the Daylight Factor form variant. Any
        /// exception, from the schedules or the form, is swallowed and reported only as false.
        /// </summary>
        public bool DisplaySummary(bool warnNoRooms)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
            bool result = true;
            try
            {
                // TryGetValue leaves 0 in each variable when its key is absent, so a missing
                // whole-building value shows as 0 percent instead of failing.
                double percentBelow1;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumPercentBelowTime1, out percentBelow1);
                double percentWithin1;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumPercentWithinTime1, out percentWithin1);
                double percentAbove1;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumPercentAboveTime1, out percentAbove1);
                double percentBelow2;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumPercentBelowTime2, out percentBelow2);
                double percentWithin2;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumPercentWithinTime2, out percentWithin2);
                double percentAbove2;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumPercentAboveTime2, out percentAbove2);
                double percentBelows;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumPercentBelowTimes, out percentBelows);
                double percentWithins;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumPercentWithinTimes, out percentWithins);
                double percentAboves;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumPercentAboveTimes, out percentAboves);
                double average1;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumAverageTime1, out average1);
                double average2;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.IllumAverageTime2, out average2);

                // Schedules are updated before the dialog opens, so they change even if the user
                // simply closes the summary.
                UpdateDaylightingSchedules(percentWithin1, percentWithin2, percentWithins, average1, average2);


                if (_runJobsInfo.AnalysisType == AnalysisType.DaylightFactor)
                {
                    DisplayPassFailResultsDF(percentBelow1, percentWithin1, percentAbove1, percentBelow2, percentWithin2, percentAbove2, percentBelows, percentWithins, percentAboves, average1, average2, warnNoRooms);
                }
                else
                {
                    DisplayPassFailResults(percentBelow1, percentWithin1, percentAbove1, percentBelow2, percentWithin2, percentAbove2, percentBelows, percentWithins, percentAboves, average1, average2, warnNoRooms);
                }

            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Reads the sDA/ASE building and room-area percentages and shows the sDA summary dialog.
        /// It then refreshes schedules with a value that depends on the choice the user made in
        /// that dialog.
        /// </summary>
        public bool DisplaySdaAseSummary(bool warnNoRooms)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
            bool result = true;
            try
            {
                double percentAreaRoomsSdaTwo;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.DAPercentAreaRoomsSDA2, out percentAreaRoomsSdaTwo); // Sda2
                double percentAreaRoomsSdaThree;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.DAPercentAreaRoomsSDA3, out percentAreaRoomsSdaThree); // Sda3
                double percentAreaRoomsFailingAse;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.DAPercentAreaRoomsFailingASE, out percentAreaRoomsFailingAse); // Ase-Fail
                double percentBldgAreaPassingBoth;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.DAPercentBuildingAreaPassingBoth, out percentBldgAreaPassingBoth);
                double percentBldgAreaPassingSda;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.DAPercentBuildingAreaPassingSDA, out percentBldgAreaPassingSda);
                double percentBldgAreaFailingAse;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.DAPercentBuildingAreaFailingASE, out percentBldgAreaFailingAse);
                double percentBldgAreaFailingAsePassingSda;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.DAPercentBldgAreaFailingAsePassingSda, out percentBldgAreaFailingAsePassingSda);

                bool altPointsUse = false;
                // Convert.ToInt32 rounds half to even: 49.5 becomes 50, and 50.5 also becomes 50.
                // Shown percentages can therefore differ by one from the stored doubles.
                DisplaySdaAseSummaryResults(Convert.ToInt32(percentAreaRoomsSdaTwo), Convert.ToInt32(percentAreaRoomsSdaThree), Convert.ToInt32(percentBldgAreaFailingAse), Convert.ToInt32(percentBldgAreaPassingBoth), Convert.ToInt32(percentAreaRoomsFailingAse), Convert.ToInt32(percentBldgAreaPassingSda), Convert.ToInt32(percentBldgAreaFailingAsePassingSda), warnNoRooms, out altPointsUse);

                // The dialog's alternate-points choice is stored on the shared run info for later
                // steps to read.
                _runJobsInfo.AltPointsUse = altPointsUse;
                // When alternate points were chosen and the building area failing ASE is at or
                // under the threshold, schedules get the sDA-passing percentage instead of the
                // both-passing one. For example, failing ASE 8 with threshold 10 and sDA passing
                // 62 writes 62. The comparison uses the unrounded double.
                if (altPointsUse && percentBldgAreaFailingAse <= _runJobsInfo.ASEArPctThresh)
                {
                    percentBldgAreaPassingBoth = percentBldgAreaPassingSda;
                }
                UpdateSdaAseSchedules(percentBldgAreaPassingBoth);
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Reads the solar-access passing and zero-hour percentages. Schedules are updated first,
        /// then the summary is shown. A failure in either step returns false.
        /// </summary>
        public bool DisplaySolarAccessSummary(bool warnNoRooms)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
            bool result = true;
            try
            {
                double percentPassing;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.SolarAccessPercentPassing, out percentPassing);
                double percentAtZero;
                _runJobsInfo.WholeBuildingResults.TryGetValue(AnalysisInfo.SolarAccessPercentAtZero, out percentAtZero);

                UpdateSolarAccessSchedules(percentPassing);
                DisplaySolarAccessSummaryResults(percentPassing, percentAtZero, warnNoRooms);
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Builds the sDA summary form from the run's seven thresholds, fills it with the rounded
        /// percentages, and shows it modal. It then reports whether the user chose the alternate
        /// points option; the out value stays false unless the form sets it.
        /// </summary>
        public void DisplaySdaAseSummaryResults(int percentAreaRoomsSdaTwo, int percentAreaRoomsSdaThree, int percentBldgAreaFailingAse, int percentBldgAreaPassingBoth, int percentRoomAreasFailingASE, int percentBldgAreaPassingSda, int percentBldgAreaFailingAsePassingSda, bool warnNoRooms, out bool altPointsUse)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
            int sda2PtThresh = _runJobsInfo.SDA2PtThresh;
            int sda3PtThresh = _runJobsInfo.SDA3PtThresh;
            int aseArPctThresh = _runJobsInfo.ASEArPctThresh;

            int sdaIllumThresh = _runJobsInfo.SDAIllumThresh;
            int sdaPctHrThresh = _runJobsInfo.SDAPctHrThresh;
            int aseIllumThresh = _runJobsInfo.ASEIllumThresh;
            int aseNumHrThresh = _runJobsInfo.ASENumHrThresh;
            altPointsUse = false;

            SummaryFormSDA summaryFormSda = new SummaryFormSDA(sda2PtThresh, sda3PtThresh, aseArPctThresh, sdaIllumThresh, sdaPctHrThresh, aseIllumThresh, aseNumHrThresh);
            var environments = _runJobsInfo.Environments;

            summaryFormSda.SetSDAPointValue(percentBldgAreaPassingBoth, false, 0);
            summaryFormSda.SetSummaryLabels(percentBldgAreaPassingBoth, percentAreaRoomsSdaTwo, percentAreaRoomsSdaThree,
                                            percentBldgAreaFailingAse, percentRoomAreasFailingASE, percentBldgAreaPassingSda, percentBldgAreaFailingAsePassingSda);
            summaryFormSda.SetFormTitle(_runJobsInfo);
            summaryFormSda.SetFormVisibility(warnNoRooms);

            // Parents the modal form to the current process's main window handle, so it opens over
            // the host application window.
            var process = Process.GetCurrentProcess();
            var mainWindowHwnd = process.MainWindowHandle;
            summaryFormSda.ShowDialog(new JtWindowHandle(mainWindowHwnd));
            altPointsUse = summaryFormSda.altPointsUse;
        }

        /// <summary>
        /// Shows the single-list solar access form. The date and time range is set only when at
        /// least two environments exist, using the first and last; with four environments, for
        /// example, it spans environments 0 and 3.
        /// </summary>
        public void DisplaySolarAccessSummaryResults(double percentPassing, double percentAtZero, bool warnNoRooms)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
            SummaryFormSingleList summaryFormSolAc = new SummaryFormSingleList();

            summaryFormSolAc.SetPercents(percentPassing, percentAtZero);
            summaryFormSolAc.SetThreshold(_runJobsInfo.SolarAccessMinimumNmHours);
            var environments = _runJobsInfo.Environments;
            if (environments.Count >= 2)
            {
                var firstEnv = environments[0];
                var lastEnv = environments[environments.Count - 1];
                summaryFormSolAc.SetDateAndTimeRange(firstEnv.Time, lastEnv.Time, warnNoRooms);
            }

            var process = Process.GetCurrentProcess();

            var mainWindowHwnd = process.MainWindowHandle;
            summaryFormSolAc.SetFormVisibility(warnNoRooms);
            summaryFormSolAc.ShowDialog(new JtWindowHandle(mainWindowHwnd));
        }

        /// <summary>
        /// Fills the threshold summary form. Only the first two environments are read. With fewer
        /// than two, both times stay empty and all six sky values stay 0.
        /// </summary>
        public void DisplayPassFailResults(double percentBelow1, double percentWithin1, double percentAbove1, double percentBelow2, double percentWithin2, double percentAbove2, double percentBelows, double percentWithins, double percentAboves, double average1, double average2, bool warnNoRooms)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
            SummaryForm summaryForm = new SummaryForm();
            string time2 = string.Empty;
            string time1 = string.Empty;

            double gh1 = 0;
            double dn1 = 0;
            double dh1 = 0;
            double gh2 = 0;
            double dn2 = 0;
            double dh2 = 0;
            summaryForm.SetAnalysisType(_runJobsInfo);
            int firstIndex = 0;
            int secondIndex = 1;
            var environments = _runJobsInfo.Environments;
            if (environments.Count >= 2)
            {
                var firstEnv = environments[firstIndex];
                time1 = firstEnv.Time;
                // GHI, DNI and DHI are read from each environment's sky model and passed to
                // SetSolarValues in that order, first time then second.
                gh1 = firstEnv.SkyModel.GHI;
                dn1 = firstEnv.SkyModel.DNI;
                dh1 = firstEnv.SkyModel.DHI;
                var secondEnv = environments[secondIndex];
                time2 = secondEnv.Time;
                gh2 = secondEnv.SkyModel.GHI;
                dn2 = secondEnv.SkyModel.DNI;
                dh2 = secondEnv.SkyModel.DHI;
            }

            summaryForm.SetAnalysisTimes(time1, time2);
            summaryForm.SetResults(percentBelow1, percentWithin1, percentAbove1, percentBelow2, percentWithin2, percentAbove2, percentBelows, percentWithins, percentAboves, _runJobsInfo.UserDefinedTimes);
            summaryForm.SetSolarValues(gh1, dn1, dh1, gh2, dn2, dh2);

            var process = Process.GetCurrentProcess();
            var mainWindowHwnd = process.MainWindowHandle;
            summaryForm.SetRoomNote(warnNoRooms);
            summaryForm.ShowDialog(new JtWindowHandle(mainWindowHwnd));
        }

        /// <summary>
        /// Same steps as DisplayPassFailResults, plus a Daylight Factor row built from the time-1
        /// percentages and average1 under the fixed label "Standard Day".
        /// </summary>
        public void DisplayPassFailResultsDF(double percentBelow1, double percentWithin1, double percentAbove1, double percentBelow2, double percentWithin2, double percentAbove2, double percentBelows, double percentWithins, double percentAboves, double average1, double average2, bool warnNoRooms)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
            SummaryForm summaryForm = new SummaryForm();

            string time2 = string.Empty;
            string time1 = string.Empty;

            double gh1 = 0;
            double dn1 = 0;
            double dh1 = 0;
            double gh2 = 0;
            double dn2 = 0;
            double dh2 = 0;
            summaryForm.SetAnalysisType(_runJobsInfo);
            int firstIndex = 0;
            int secondIndex = 1;
            var environments = _runJobsInfo.Environments;
            if (environments.Count >= 2)
            {
                var firstEnv = environments[firstIndex];
                time1 = firstEnv.Time;
                gh1 = firstEnv.SkyModel.GHI;
                dn1 = firstEnv.SkyModel.DNI;
                dh1 = firstEnv.SkyModel.DHI;
                var secondEnv = environments[secondIndex];
                time2 = secondEnv.Time;
                gh2 = secondEnv.SkyModel.GHI;
                dn2 = secondEnv.SkyModel.DNI;
                dh2 = secondEnv.SkyModel.DHI;
            }

            summaryForm.SetAnalysisTimes(time1, time2);
            summaryForm.SetResults(percentBelow1, percentWithin1, percentAbove1, percentBelow2, percentWithin2, percentAbove2, percentBelows, percentWithins, percentAboves, _runJobsInfo.UserDefinedTimes);
            summaryForm.SetSolarValues(gh1, dn1, dh1, gh2, dn2, dh2);

            string day = "Standard Day";

            summaryForm.SetDFValues(day, percentBelow1, percentWithin1, percentAbove1, average1);


            var process = Process.GetCurrentProcess();
            var mainWindowHwnd = process.MainWindowHandle;
            summaryForm.SetRoomNote(warnNoRooms);
            summaryForm.ShowDialog(new JtWindowHandle(mainWindowHwnd));
        }


        /// <summary>
        /// Gives the schedule helper the run's min/max thresholds and the ResultsDataMgr. The room
        /// update then runs before the level update, with the same five values.
        /// </summary>
        private void UpdateDaylightingSchedules(double percentWithin1, double percentWithin2, double percentWithins, double average1, double average2)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
            DaylightingScheduleUtil scheduleUtil = new DaylightingScheduleUtil(_revitDocument);
            scheduleUtil.MinThreshold = _runJobsInfo.MinThreshold;
            scheduleUtil.MaxThreshold = _runJobsInfo.MaxThreshold;
            scheduleUtil.DataUtil = _runJobsInfo.ResultsDataMgr;
            scheduleUtil.UpdateDaylightingRoomSchedule(_runJobsInfo, percentWithin1, percentWithin2, percentWithins, average1, average2);
            scheduleUtil.UpdateDaylightingLevelSchedule(_runJobsInfo, percentWithin1, percentWithin2, percentWithins, average1, average2);
        }


        /// <summary>
        /// The room schedule gets the percent passing. The level schedule is refreshed with all
        /// five values set to 0.
        /// </summary>
        private void UpdateSdaAseSchedules(double percentPassing)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
            SdaAseScheduleUtil sdaAseSchedUtil = new SdaAseScheduleUtil(_revitDocument, _runJobsInfo);
            DaylightingScheduleUtil scheduleUtil = new DaylightingScheduleUtil(_revitDocument);
            sdaAseSchedUtil.DataUtil = _runJobsInfo.ResultsDataMgr;

            sdaAseSchedUtil.UpdateSdaAseRoomSchedule(_runJobsInfo, percentPassing);
            scheduleUtil.UpdateDaylightingLevelSchedule(_runJobsInfo, 0, 0, 0, 0, 0); 
        }

        /// <summary>
        /// The room schedule helper is built with the run's minimum hours. The level schedule again
        /// gets zeros for all five values.
        /// </summary>
        private void UpdateSolarAccessSchedules(double percentPassing)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
            SolarAccessScheduleUtil solaAccSchedUtil = new SolarAccessScheduleUtil(_revitDocument, _runJobsInfo.SolarAccessMinimumNmHours);
            DaylightingScheduleUtil scheduleUtil = new DaylightingScheduleUtil(_revitDocument);
            solaAccSchedUtil.DataUtil = _runJobsInfo.ResultsDataMgr;

            solaAccSchedUtil.UpdateSolarAccessRoomSchedule(_runJobsInfo, percentPassing);
            scheduleUtil.UpdateDaylightingLevelSchedule(_runJobsInfo, 0, 0, 0, 0, 0); 

        }

        /// <summary>
        /// Room data is updated for every analysis type. Floor and level parameters are written
        /// only for the threshold-based types (Custom, Daylight Factor, LEED). The method returns
        /// false when the room or floor writer fails or a helper throws; the level writer's result
        /// is ignored.
        /// </summary>
        public bool UpdateResultData(bool updateDataForSchedules)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
            Stopwatch swRoomLevel = new Stopwatch();
            swRoomLevel.Reset();
            swRoomLevel.Start();
            bool result = true;
            try
            {
                // When updateDataForSchedules is false, nothing is written and the method returns
                // true.
                if (updateDataForSchedules)
                {
                    result = UpdateDaylightingRoomData();
                    switch (_runJobsInfo.AnalysisType)
                    {
                        case AnalysisType.Custom:
                        case AnalysisType.DaylightFactor:
                        case AnalysisType.LEED2009:
                        case AnalysisType.LEEDv40:
                            // The floor update is placed before && so it still runs when the room
                            // update already failed. result stays true only if both succeeded.
                            result = UpdateDaylightingFloorData() && result;
                            UpdateDaylightingLevelData();
                            break;
                    }
                }
            }
            catch
            {
                result = false;
            }

            // The elapsed time covers the room, floor and level writes together.
            swRoomLevel.Stop();
            string swString = (swRoomLevel.ElapsedMilliseconds / 1000.0).ToString("F2");
            RDALogger.LogMessage(RDALogger.MainLog, "- " + swString + "s for UpdateDaylighting Room, Floor, Level Data()", 1);
            swRoomLevel.Reset();
            return result;
        }

        /// <summary>
        /// Routes to the writer for the run's analysis type. A type not listed returns false, which
        /// UpdateResultData reports as a failure.
        /// </summary>
        private bool UpdateDaylightingRoomData()
        {
            bool rmDataUpdated = false;
            switch (_runJobsInfo.AnalysisType)
            {
                case AnalysisType.Custom:
                case AnalysisType.DaylightFactor:
                case AnalysisType.LEED2009:
                case AnalysisType.LEEDv40:
                    rmDataUpdated = UpdateLeedRoomData();
                    break;
                case AnalysisType.SolarAccess:
                    rmDataUpdated = UpdateSolarAccessRoomData();
                    break;
                case AnalysisType.sDA:
                case AnalysisType.sDAinsight:
                    rmDataUpdated = UpdateSDARoomData();
                    break;
                default:
                    break;
            }

            return rmDataUpdated;
        }

        /// <summary>
        /// Writes threshold results onto rooms in one transaction. All placed rooms are cleared
        /// first, so rooms that are excluded, have no results, or are missing from RoomResults end
        /// with cleared values instead of values from an earlier run. Any exception rolls back the
        /// whole transaction, the clearing included, and returns false.
        /// </summary>
        private bool UpdateLeedRoomData()
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
            bool rmDataUpdated = true;
            Transaction roomTx = new Transaction(_revitDocument);
            try
            {
                roomTx.Start(Resources.UpdateThresholdResults);

                SharedParamUtil.ClearLeedRoomResults(ResultsDataUtil.GetPlacedRooms(_revitDocument));

                // Only levels and placed rooms known to the ResultsDataMgr are visited. Room
                // values come from RoomResults, keyed by the element id's integer value.
                var levels = _runJobsInfo.ResultsDataMgr.GetLevelIdsWithResults();

                foreach (ElementId id in levels)
                {
                    var roomids = _runJobsInfo.ResultsDataMgr.GetPlacedRoomIdsAtLevel(id);
                    foreach (ElementId rmId in roomids)
                    {
                        Room currentRoom = _revitDocument.GetElement(rmId) as Room;
                        if (currentRoom != null)
                        {
                            if (SharedParamUtil.IsRoomIncludedInDaylighting(currentRoom))
                            {
                                Dictionary<string, double> dictRoomValues = null;
                                if ((_runJobsInfo.RoomResults.TryGetValue(currentRoom.Id.IntegerValue, out dictRoomValues)))
                                {
                                    // An empty dictionary is treated like a missing one and writes
                                    // nothing beyond the earlier clearing.
                                    if (dictRoomValues != null && dictRoomValues.Count > 0)
                                    {
                                        double percentValue = 0;
                                        // TryGetValue fills percentValue before the conditional
                                        // picks it, so a present key keeps its value and an absent
                                        // key writes -1. A room with no PM values, for example,
                                        // gets -1 for all three PM pairs.
                                        percentValue = dictRoomValues.TryGetValue(LAUtility.Resources.AMPercentWithin, out percentValue) ? percentValue : -1;
                                        SharedParamUtil.SetPercentAndAreaValuesRoom(currentRoom, LAUtility.Resources.AMPercentWithin, LAUtility.Resources.AMAreaWithin, percentValue);
                                        percentValue = dictRoomValues.TryGetValue(LAUtility.Resources.AMPercentBelow, out percentValue) ? percentValue : -1;
                                        SharedParamUtil.SetPercentAndAreaValuesRoom(currentRoom, LAUtility.Resources.AMPercentBelow, LAUtility.Resources.AMAreaBelow, percentValue);
                                        percentValue = dictRoomValues.TryGetValue(LAUtility.Resources.AMPercentAbove, out percentValue) ? percentValue : -1;
                                        SharedParamUtil.SetPercentAndAreaValuesRoom(currentRoom, LAUtility.Resources.AMPercentAbove, LAUtility.Resources.AMAreaAbove, percentValue);
                                        percentValue = dictRoomValues.TryGetValue(LAUtility.Resources.PMPercentWithin, out percentValue) ? percentValue : -1;
                                        SharedParamUtil.SetPercentAndAreaValuesRoom(currentRoom, LAUtility.Resources.PMPercentWithin, LAUtility.Resources.PMAreaWithin, percentValue);
                                        percentValue = dictRoomValues.TryGetValue(LAUtility.Resources.PMPercentBelow, out percentValue) ? percentValue : -1;
                                        SharedParamUtil.SetPercentAndAreaValuesRoom(currentRoom, LAUtility.Resources.PMPercentBelow, LAUtility.Resources.PMAreaBelow, percentValue);
                                        percentValue = dictRoomValues.TryGetValue(LAUtility.Resources.PMPercentAbove, out percentValue) ? percentValue : -1;
                                        SharedParamUtil.SetPercentAndAreaValuesRoom(currentRoom, LAUtility.Resources.PMPercentAbove, LAUtility.Resources.PMAreaAbove, percentValue);
                                        percentValue = dictRoomValues.TryGetValue(LAUtility.Resources.BothPercentWithin, out percentValue) ? percentValue : -1;
                                        SharedParamUtil.SetPercentAndAreaValuesRoom(currentRoom, LAUtility.Resources.BothPercentWithin, LAUtility.Resources.BothAreaWithin, percentValue);
                                        percentValue = dictRoomValues.TryGetValue(LAUtility.Resources.EitherPercentBelow, out percentValue) ? percentValue : -1;
                                        SharedParamUtil.SetPercentAndAreaValuesRoom(currentRoom, LAUtility.Resources.EitherPercentBelow, LAUtility.Resources.EitherAreaBelow, percentValue);
                                        percentValue = dictRoomValues.TryGetValue(LAUtility.Resources.EitherPercentAbove, out percentValue) ? percentValue : -1;
                                        SharedParamUtil.SetPercentAndAreaValuesRoom(currentRoom, LAUtility.Resources.EitherPercentAbove, LAUtility.Resources.EitherAreaAbove, percentValue);

                                        // Each average goes to a single parameter, with the same
                                        // -1 fallback and no area value.
                                        percentValue = dictRoomValues.TryGetValue(LAUtility.Resources.AMAverage, out percentValue) ? percentValue : -1;
                                        SharedParamUtil.SetValueRoom(currentRoom, LAUtility.Resources.AMAverage, percentValue);
                                        percentValue = dictRoomValues.TryGetValue(LAUtility.Resources.PMAverage, out percentValue) ? percentValue : -1;
                                        SharedParamUtil.SetValueRoom(currentRoom, LAUtility.Resources.PMAverage, percentValue);
                                    }
                                }
                            }
                        }
                    }
                }
                roomTx.Commit();
            }
            catch
            {
                rmDataUpdated = false;
                roomTx.RollBack();
            }
            return rmDataUpdated;
        }

        /// <summary>
        /// Same clear-then-write pattern for sDA/ASE room results. The three room percentages are
        /// converted to integers, and SetSDARoomResults is given the run's sDA and ASE thresholds
        /// with them.
        /// </summary>
        private bool UpdateSDARoomData()
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
            bool rmDataUpdated = true;
            Transaction roomTx = new Transaction(_revitDocument);
            try
            {
                roomTx.Start(Resources.UpdateThresholdResults);

                SharedParamUtil.ClearSDARoomResults(ResultsDataUtil.GetPlacedRooms(_revitDocument));

                var levels = _runJobsInfo.ResultsDataMgr.GetLevelIdsWithResults();
                foreach (ElementId id in levels)
                {
                    var roomids = _runJobsInfo.ResultsDataMgr.GetPlacedRoomIdsAtLevel(id);
                    foreach (ElementId rmId in roomids)
                    {
                        Room currentRoom = _revitDocument.GetElement(rmId) as Room;

                        if (currentRoom != null)
                        {
                            if (SharedParamUtil.IsRoomIncludedInDaylighting(currentRoom))
                            {
                                Dictionary<string, double> dictRoomValues = null;
                                if ((_runJobsInfo.RoomResults.TryGetValue(currentRoom.Id.IntegerValue, out dictRoomValues)))
                                {
                                    if (dictRoomValues != null && dictRoomValues.Count > 0)
                                    {
                                        int percentValueSdaPass = -1;
                                        int percentValueAseFail = -1;
                                        int percentValueBothPass = -1;
                                        double percentValue = 0;
                                        // A missing key sets percentValue to 0 through
                                        // TryGetValue, so the -1 start values are always replaced
                                        // and a missing percentage is written as 0.
                                        // Convert.ToInt32 rounds half to even.
                                        dictRoomValues.TryGetValue(LAUtility.Resources.RoomPercentValSDAPass, out percentValue);
                                        percentValueSdaPass = Convert.ToInt32(percentValue);
                                        dictRoomValues.TryGetValue(LAUtility.Resources.RoomPercentValASEFail, out percentValue);
                                        percentValueAseFail = Convert.ToInt32(percentValue);
                                        dictRoomValues.TryGetValue(LAUtility.Resources.RoomPercentValBothPass, out percentValue);
                                        percentValueBothPass = Convert.ToInt32(percentValue);

                                        SharedParamUtil.SetSDARoomResults(currentRoom, percentValueSdaPass, percentValueAseFail, percentValueBothPass, _runJobsInfo.SDA2PtThresh, _runJobsInfo.SDA3PtThresh, _runJobsInfo.ASEArPctThresh);
                                    }
                                }
                            }
                        }
                    }
                }
                roomTx.Commit();
            }
            catch
            {
                rmDataUpdated = false;
                roomTx.RollBack();
            }
            return rmDataUpdated;
        }

        /// <summary>
        /// Solar access room writer. It clears all placed rooms, then writes the hours above the
        /// solar access threshold and a pass flag for each included room that has results.
        /// </summary>
        private bool UpdateSolarAccessRoomData()
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);
            bool rmDataUpdated = true;
            Transaction roomTx = new Transaction(_revitDocument);
            try
            {
                roomTx.Start(Resources.UpdateThresholdResults);

                SharedParamUtil.ClearSolarAccessRoomResults(ResultsDataUtil.GetPlacedRooms(_revitDocument));

                var levels = _runJobsInfo.ResultsDataMgr.GetLevelIdsWithResults();
                foreach (ElementId id in levels)
                {
                    var roomids = _runJobsInfo.ResultsDataMgr.GetPlacedRoomIdsAtLevel(id);
                    foreach (ElementId rmId in roomids)
                    {
                        Room currentRoom = _revitDocument.GetElement(rmId) as Room;
                        if (currentRoom != null)
                        {
                            if (SharedParamUtil.IsRoomIncludedInDaylighting(currentRoom))
                            {
                                Dictionary<string, double> dictRoomValues = null;
                                if ((_runJobsInfo.RoomResults.TryGetValue(currentRoom.Id.IntegerValue, out dictRoomValues)))
                                {
                                    if (dictRoomValues != null && dictRoomValues.Count > 0)
                                    {
                                        int numHoursPass = -1;
                                        double percentValue;
                                        dictRoomValues.TryGetValue(LAUtility.Resources.RoomHoursValAboveSolarAccess, out percentValue);
                                        numHoursPass = Convert.ToInt32(percentValue);

                                        SharedParamUtil.SetSolarAccessRoomResults(currentRoom, numHoursPass);
                                        // A room passes when its hours meet or exceed the run
                                        // minimum. For example, 2 hours against a minimum of 2
                                        // passes and 1 hour does not. A missing hours key reads as
                                        // 0.
                                        SharedParamUtil.SetRoomPassed(currentRoom, numHoursPass >= _runJobsInfo.SolarAccessMinimumNmHours);
                                    }
                                }
                            }
                        }
                    }
                }
                roomTx.Commit();
            }
            catch
            {
                rmDataUpdated = false;
                roomTx.RollBack();
            }
            return rmDataUpdated;
        }

        /// <summary>
        /// Writes floor parameters for every floor that has results, in one transaction. Returns
        /// true once it is committed, false when it was rolled back.
        /// </summary>
        private bool UpdateDaylightingFloorData()
        {
            bool fDataUpdated = false;
            Transaction floorTx = new Transaction(_revitDocument);
            try
            {
                floorTx.Start(Resources.UpdateThresholdResults);
                // Every Floor in the document is visited. Only floors whose id integer has an
                // entry in FloorResults are written, and a null entry is skipped.
                FilteredElementCollector collectorFloor = new FilteredElementCollector(_revitDocument);
                var floors = collectorFloor.OfClass(typeof(Floor)).ToElements();
                foreach (Floor floor in floors)
                {
                    Dictionary<string, double> dictValuesForFloor = null;
                    if ((_runJobsInfo.FloorResults.TryGetValue(floor.Id.IntegerValue, out dictValuesForFloor)))
                    {
                        double value = 0;
                        if (dictValuesForFloor != null)
                        {
                            // Same pattern as the room writer: a present key keeps its value and a
                            // missing one writes -1.
                            value = dictValuesForFloor.TryGetValue(LAUtility.Resources.AMPercentWithin, out value) ? value : -1;
                            SharedParamUtil.SetPercentAndAreaValuesFloor(floor, LAUtility.Resources.AMPercentWithin, LAUtility.Resources.AMAreaWithin, value);
                            value = dictValuesForFloor.TryGetValue(LAUtility.Resources.AMPercentBelow, out value) ? value : -1;
                            SharedParamUtil.SetPercentAndAreaValuesFloor(floor, LAUtility.Resources.AMPercentBelow, LAUtility.Resources.AMAreaBelow, value);
                            value = dictValuesForFloor.TryGetValue(LAUtility.Resources.AMPercentAbove, out value) ? value : -1;
                            SharedParamUtil.SetPercentAndAreaValuesFloor(floor, LAUtility.Resources.AMPercentAbove, LAUtility.Resources.AMAreaAbove, value);
                            value = dictValuesForFloor.TryGetValue(LAUtility.Resources.PMPercentWithin, out value) ? value : -1;
                            SharedParamUtil.SetPercentAndAreaValuesFloor(floor, LAUtility.Resources.PMPercentWithin, LAUtility.Resources.PMAreaWithin, value);
                            value = dictValuesForFloor.TryGetValue(LAUtility.Resources.PMPercentBelow, out value) ? value : -1;
                            SharedParamUtil.SetPercentAndAreaValuesFloor(floor, LAUtility.Resources.PMPercentBelow, LAUtility.Resources.PMAreaBelow, value);
                            value = dictValuesForFloor.TryGetValue(LAUtility.Resources.PMPercentAbove, out value) ? value : -1;
                            SharedParamUtil.SetPercentAndAreaValuesFloor(floor, LAUtility.Resources.PMPercentAbove, LAUtility.Resources.PMAreaAbove, value);
                            value = dictValuesForFloor.TryGetValue(LAUtility.Resources.BothPercentWithin, out value) ? value : -1;
                            SharedParamUtil.SetPercentAndAreaValuesFloor(floor, LAUtility.Resources.BothPercentWithin, LAUtility.Resources.BothAreaWithin, value);
                            value = dictValuesForFloor.TryGetValue(LAUtility.Resources.EitherPercentBelow, out value) ? value : -1;
                            SharedParamUtil.SetPercentAndAreaValuesFloor(floor, LAUtility.Resources.EitherPercentBelow, LAUtility.Resources.EitherAreaBelow, value);
                            value = dictValuesForFloor.TryGetValue(LAUtility.Resources.EitherPercentAbove, out value) ? value : -1;
                            SharedParamUtil.SetPercentAndAreaValuesFloor(floor, LAUtility.Resources.EitherPercentAbove, LAUtility.Resources.EitherAreaAbove, value);

                            value = dictValuesForFloor.TryGetValue(LAUtility.Resources.AMAverage, out value) ? value : -1;
                            SharedParamUtil.SetValueFloor(floor, LAUtility.Resources.AMAverage, value);
                            value = dictValuesForFloor.TryGetValue(LAUtility.Resources.PMAverage, out value) ? value : -1;
                            SharedParamUtil.SetValueFloor(floor, LAUtility.Resources.PMAverage, value);
                        }
                    }
                }
                floorTx.Commit();
                // Set only after Commit, so an exception at any point, during Commit included,
                // leaves the result false.
                fDataUpdated = true;
            }
            catch
            {
                floorTx.RollBack();
            }
            return fDataUpdated;
        }

        /// <summary>
        /// Writes level parameters from LevelResults in one transaction. Each level's included
        /// floor area is passed into the area calculations. Start is outside the try, so a failure
        /// to start goes straight to the caller.
        /// </summary>
        public bool UpdateDaylightingLevelData()
        {
            bool lDataUpdated = false;
            Transaction levelTx = new Transaction(_revitDocument);
            levelTx.Start(Resources.UpdateFloorResults);
            try
            {
                FilteredElementCollector levelCollector = new FilteredElementCollector(_revitDocument);
                var levels = levelCollector.OfClass(typeof(Level)).ToElements();
                foreach (Level level in levels)
                {
                    Dictionary<string, double> dictValuesForLevel = null;
                    if ((_runJobsInfo.LevelResults.TryGetValue(level.Id.IntegerValue, out dictValuesForLevel)))
                    {
                        if (dictValuesForLevel != null)
                        {
                            double value;
                            // Read with the indexer, not TryGetValue. A level entry without the
                            // included-area key throws, and the catch rolls back every level
                            // written so far.
                            double areaValue = dictValuesForLevel[LAUtility.Resources.FloorAreaIncluded];

                            SharedParamUtil.SetParameter(level, LAUtility.Resources.FloorAreaIncluded, areaValue);
                            value = dictValuesForLevel.TryGetValue(LAUtility.Resources.AMPercentWithin, out value) ? value : -1;
                            SharedParamUtil.SetPercentAndAreaValuesLevel(level, areaValue, LAUtility.Resources.AMPercentWithin, Resources.AMAreaWithin, value);
                            value = dictValuesForLevel.TryGetValue(LAUtility.Resources.AMPercentBelow, out value) ? value : -1;
                            SharedParamUtil.SetPercentAndAreaValuesLevel(level, areaValue, LAUtility.Resources.AMPercentBelow, Resources.AMAreaBelow, value);
                            value = dictValuesForLevel.TryGetValue(LAUtility.Resources.AMPercentAbove, out value) ? value : -1;
                            SharedParamUtil.SetPercentAndAreaValuesLevel(level, areaValue, LAUtility.Resources.AMPercentAbove, Resources.AMAreaAbove, value);
                            value = dictValuesForLevel.TryGetValue(LAUtility.Resources.PMPercentWithin, out value) ? value : -1;
                            SharedParamUtil.SetPercentAndAreaValuesLevel(level, areaValue, LAUtility.Resources.PMPercentWithin, Resources.PMAreaWithin, value);
                            value = dictValuesForLevel.TryGetValue(LAUtility.Resources.PMPercentBelow, out value) ? value : -1;
                            SharedParamUtil.SetPercentAndAreaValuesLevel(level, areaValue, LAUtility.Resources.PMPercentBelow, Resources.PMAreaBelow, value);
                            value = dictValuesForLevel.TryGetValue(LAUtility.Resources.PMPercentAbove, out value) ? value : -1;
                            SharedParamUtil.SetPercentAndAreaValuesLevel(level, areaValue, LAUtility.Resources.PMPercentAbove, Resources.PMAreaAbove, value);
                            value = dictValuesForLevel.TryGetValue(LAUtility.Resources.BothPercentWithin, out value) ? value : -1;
                            SharedParamUtil.SetPercentAndAreaValuesLevel(level, areaValue, LAUtility.Resources.BothPercentWithin, Resources.BothAreaWithin, value);
                            value = dictValuesForLevel.TryGetValue(LAUtility.Resources.EitherPercentBelow, out value) ? value : -1;
                            SharedParamUtil.SetPercentAndAreaValuesLevel(level, areaValue, LAUtility.Resources.EitherPercentBelow, Resources.EitherAreaBelow, value);
                            value = dictValuesForLevel.TryGetValue(LAUtility.Resources.EitherPercentAbove, out value) ? value : -1;
                            SharedParamUtil.SetPercentAndAreaValuesLevel(level, areaValue, LAUtility.Resources.EitherPercentAbove, Resources.EitherAreaAbove, value);

                            value = dictValuesForLevel.TryGetValue(LAUtility.Resources.AMAverage, out value) ? value : -1;
                            SharedParamUtil.SetValueLevel(level, LAUtility.Resources.AMAverage, value);
                            value = dictValuesForLevel.TryGetValue(LAUtility.Resources.PMAverage, out value) ? value : -1;
                            SharedParamUtil.SetValueLevel(level, LAUtility.Resources.PMAverage, value);
                            // Total floor area has no -1 fallback; a missing key writes 0.
                            dictValuesForLevel.TryGetValue(LAUtility.Resources.TotalFloorArea, out value);
                            SharedParamUtil.SetParameter(level, LAUtility.Resources.TotalFloorArea, value);
                        }
                    }
                }

                levelTx.Commit();
            }
            catch
            {
                levelTx.RollBack();
            }

            return lDataUpdated;
        }

        /// <summary>
        /// Repaints analysis-visualization results. It creates display styles, optionally clears
        /// existing results, and draws every level into one 3D view with a legend placed from the
        /// drawn extents. It then handles each plan view whose name starts with the resource prefix
        /// on its own.
        /// </summary>
        public void DisplayResultsAVF(bool synch3dViews = true)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 0);

            Stopwatch swDisplayUpdate = new Stopwatch();
            swDisplayUpdate.Reset();
            swDisplayUpdate.Start();

            AVFUtil.CreateAnalysisDisplayStyles(_revitDocument);

            FilteredElementCollector collectorView3d = new FilteredElementCollector(_revitDocument);
            var view3dList = collectorView3d.OfClass(typeof(View3D)).ToElements();
            // When synchronizing, every 3D view that already shows results, and the active view,
            // is cleared before drawing. Only one 3D view is redrawn below.
            if (synch3dViews)
            {
                // clear AVF from all 3d 
                foreach (View3D v in view3dList)
                {
                    if (AVFUtil.AreResultsInView(v) || v.Id == _revitDocument.ActiveView.Id)
                    {
                        AVFUtil.ClearAVFForView(v, false);
                    }
                }
            }

            // 12/144 equals 1/12. Multiplied by the view scale it gives the legend offset; a scale
            // of 48, for example, moves the legend 4 units left and down from the extreme point.
            double txtHoffsetUnits = 12.0 / 144.0;

            View3D spdView = null;

            // use Active View if it's 3D
            if (_revitDocument.ActiveView.ViewType == ViewType.ThreeD)
            {
                spdView = _revitDocument.ActiveView as View3D;
            }
            else
            {
                spdView = _viewSpd;
            }

            if (spdView != null)
            {
                if (ViewUtil.IsPhaseSame(spdView, _viewSpd))
                {
                    ViewUtil.IsPhaseFilterSettingSame(spdView, _viewSpd);
                }

                // for each level not just floors
                FilteredElementCollector collectorFloor = new FilteredElementCollector(_revitDocument);
                var levelList = collectorFloor.OfClass(typeof(Level)).ToElements();

                // Start values are X and Y at int.MinValue and Z at int.MaxValue, so the first
                // drawn level's extents replace them in the max and min comparisons.
                XYZ legendPoint = new XYZ(int.MinValue, int.MinValue, int.MaxValue);

                bool success = false;
                if (AVFUtil.InitAVFDisplayForView(_revitDocument, spdView, _runJobsInfo.AnalysisType))
                {
                    foreach (Level level in levelList)
                    {
                        switch (_runJobsInfo.AnalysisType)
                        {
                            case AnalysisType.Custom:
                            case AnalysisType.DaylightFactor:
                            case AnalysisType.LEED2009:
                            case AnalysisType.LEEDv40:
                            case AnalysisType.sDA:
                            case AnalysisType.sDAinsight:
                                // The conditional keeps success true once any level drew, so later
                                // empty levels cannot reset it. Solar Access uses the
                                // room-or-floor plan drawer even in the 3D view.
                                success = DisplayAVFLevelFor3d(level, spdView, ref legendPoint) ? true : success;
                                break;
                            case AnalysisType.SolarAccess:
                                success = DisplayAVFLevelForPlan(level, spdView, ref legendPoint) ? true : success;
                                break;
                        }
                    }
                    // Legend placement and style updates happen only if at least one level drew.
                    // With no drawn level, the legend point still holds its start values and is
                    // not used.
                    if (success)
                    {
                        int templateScale = AVFUtil.GetActiveViewScale(_revitDocument, 48);
                        AVFUtil.SetLegendPosition(_revitDocument, spdView, _runJobsInfo, legendPoint.X - (txtHoffsetUnits * templateScale), legendPoint.Y - (txtHoffsetUnits * templateScale), legendPoint.Z);
                        // sDA and sDA insight styles are updated to the run's hour thresholds. All
                        // other types reset them, so sDA styling does not carry over to another
                        // analysis type.
                        if (_runJobsInfo.AnalysisType == AnalysisType.sDA || _runJobsInfo.AnalysisType == AnalysisType.sDAinsight)
                        {
                            AVFUtil.UpdateSDAASEStyles(_revitDocument, _runJobsInfo.SDAPctHrThresh, _runJobsInfo.ASENumHrThresh);
                        }
                        else
                        {
                            AVFUtil.ResetSDAASEStyles(_revitDocument);
                        }
                    }
                }
                else
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "**Failed to process view: " + spdView.Name, 0);
                }
            }

            FilteredElementCollector collectorViewPlan = new FilteredElementCollector(_revitDocument);

            var viewPlanList = collectorViewPlan.OfClass(typeof(ViewPlan)).ToElements();
            string planPrefix = Resources.ViewNamePrefix;
            // Plan views are picked by name prefix with StartsWith, which is case-sensitive and
            // uses the current culture. Each view gets its own legend point and draws only its
            // generating level.
            foreach (ViewPlan viewPlan in viewPlanList.Where(element => element.Name.StartsWith(planPrefix)).Cast<ViewPlan>().ToList())
            {
                {
                    XYZ legendPoint = new XYZ(int.MinValue, int.MinValue, int.MaxValue);
                    if (AVFUtil.InitAVFDisplayForView(_revitDocument, viewPlan, _runJobsInfo.AnalysisType))
                    {
                        // When a prefixed plan has nothing to draw, its existing spatial field
                        // results are cleared if it has a field manager, so old results do not
                        // stay on it.
                        if (DisplayAVFLevelForPlan(viewPlan.GenLevel, viewPlan, ref legendPoint))
                        {
                            int templateScale = AVFUtil.GetViewScale(_revitDocument, viewPlan, 48); // 48 --> 1/4" = 1'0"
                            AVFUtil.SetLegendPosition(_revitDocument, viewPlan, _runJobsInfo, legendPoint.X - (txtHoffsetUnits * templateScale), legendPoint.Y - (txtHoffsetUnits * templateScale), legendPoint.Z);
                        }
                        else
                        {
                            var fieldManager = SpatialFieldManager.GetSpatialFieldManager(viewPlan);
                            if (fieldManager != null)
                            {
                                AVFUtil.ClearAVFForView(viewPlan, true);
                            }
                        }
                    }
                    else
                    {
                        RDALogger.LogMessage(RDALogger.MainLog, "**Failed to process view: " + viewPlan.Name, 0);
                    }
                }
            }

            // No element is changed between Start and Commit. This transaction, named "Complete
            // AVF Display", closes the display pass as a committed transaction.
            Transaction tx = new Transaction(_revitDocument);
            tx.Start("Complete AVF Display");
            tx.Commit();

            swDisplayUpdate.Stop();
            string swDuString = (swDisplayUpdate.ElapsedMilliseconds / 1000.0).ToString("F2");
            RDALogger.LogMessage(RDALogger.MainLog, "- " + swDuString + "s for DisplayAVFLevelFor 3d and Plan()", 1);
            swDisplayUpdate.Reset();
        }

        /// <summary>
        /// Draws one level's floor-based result points and widens the shared legend point to cover
        /// them. X and Y take the larger value, Z the smaller.
        /// </summary>
        private bool DisplayAVFLevelFor3d(Level level, View view, ref XYZ legendPt)
        {
            double maxX;
            double maxY;
            maxX = maxY = int.MinValue;
            double minZ;
            minZ = int.MaxValue;

            bool result = false;
            var resultPoints = _runJobsInfo.ResultsDataMgr.GetLevelFloorsResultPoints(level.Id, view);
            // Levels with no floor points return false and leave legendPt unchanged.
            if (resultPoints != null && resultPoints.Count > 0)
            {
                RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name + " for Level [" + level.Name + "]", 1);
                result = true;
                AVFUtil.DisplayAVFLevelByFloor(_revitDocument, view, level, _runJobsInfo, resultPoints);

                // For example, if legendPt.X is 40 and this level's largest X is 35.2, X stays 40.
                // Starting from the sentinel value, the first level's 35.2 replaces it. Z uses Min
                // the same way.
                maxX = resultPoints.Select(p => p.Location.X).Max() > legendPt.X ? resultPoints.Select(p => p.Location.X).Max() : legendPt.X;
                maxY = resultPoints.Select(p => p.Location.Y).Max() > legendPt.Y ? resultPoints.Select(p => p.Location.Y).Max() : legendPt.Y;
                minZ = resultPoints.Select(p => p.Location.Z).Min() < legendPt.Z ? resultPoints.Select(p => p.Location.Z).Min() : legendPt.Z;
                legendPt = new XYZ(maxX, maxY, minZ);
            }
            return result;
        }

        // 3d view creation also uses this method
        private bool DisplayAVFLevelForPlan(Level level, View view, ref XYZ legendPt)
        {
            // Uses room-based drawing as soon as ResultsDataMgr has any placed valid room. Only a
            // model without such rooms falls back to floor points.
            bool result = false;
            ElementId phaseId = ViewUtil.GetPhaseIdForView(view);
            if (_runJobsInfo.ResultsDataMgr.PlacedValidRooms.Any())
            {
                RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name + " for Level [" + level.Name + "]", 1);
                // The room drawer receives legendPt by reference, and any change to the legend
                // point is made there.
                result = AVFUtil.DisplayAVFLevelByRoom(_revitDocument, view, level, _runJobsInfo, ref legendPt);
            }
            else
            {
                var resultPoints = _runJobsInfo.ResultsDataMgr.GetLevelFloorsResultPoints(level.Id, view);
                if (resultPoints != null && resultPoints.Count > 0)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name + " for Level [" + level.Name + "]", 1);
                    result = true;
                    AVFUtil.DisplayAVFLevelByFloor(_revitDocument, view, level, _runJobsInfo, resultPoints);
                    // Unlike the 3D drawer, this replaces legendPt with this level's own extents
                    // instead of merging them with the earlier value.
                    legendPt = new XYZ(resultPoints.Select(p => p.Location.X).Max(), resultPoints.Select(p => p.Location.Y).Max(), resultPoints.Select(p => p.Location.Z).Min());
                }
            }
            return result;
        }

        /// <summary>
        /// Sends one floor's file to the reader for the run's analysis type; types not listed do
        /// nothing. The method returns true whenever it returns. Any failure is logged and rethrown
        /// as a plain Exception, which ends DownloadAndStorePointsResults.
        /// </summary>
        private bool GetDaylightingResultsForLevel(string jobpathinfo, Floor floor, int version)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 2);
            bool result = true;
            try
            {
                switch (_runJobsInfo.AnalysisType)
                {
                    case AnalysisType.Custom:
                    case AnalysisType.DaylightFactor:
                    case AnalysisType.LEED2009:
                    case AnalysisType.LEEDv40:
                        GetDaylightingResultsAMPMForLevel(jobpathinfo, floor, version);
                        break;
                    case AnalysisType.SolarAccess:
                        GetAggregateSolarAccessResultsForLevel(jobpathinfo, floor, version);
                        break;
                    case AnalysisType.sDA:
                    case AnalysisType.sDAinsight:
                        GetAggregateResultsForLevel(jobpathinfo, floor, version);
                        break;
                }
            }
            catch (Exception e)
            {
                result = false;
                RDALogger.LogMessage(RDALogger.MainLog, "**Exception in " + MethodBase.GetCurrentMethod().Name, 0);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(Resources.ExceptionLogMessage, e.Message), 0);
                throw new Exception(e.Message);
            }
            return result;
        }

        /// <summary>
        /// Reads a two-time illuminance grid for one floor and appends a DaylightingResultPoint for
        /// each in-bounds sample to the level's list in ResultsDataMgr. Version 1 reads SDF
        /// channels and other versions read EXR channels. In both, plane 0 holds the positions and
        /// the first result and plane 1 the second, so the file needs at least two planes.
        /// </summary>
        private void GetDaylightingResultsAMPMForLevel(string jobpathinfo, Floor floor, int ver)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 3);
            double time = 0;
            double procTime = 0;
            int planeCount = -1;
            if (ver != 1 && ver != 2)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "* jobInfo Version is not 1 or 2", 3);
            }
            SDFPlaneDataFloat3 pointData;
            SDFPlaneDataFloat3 analysisData1;
            SDFPlaneDataFloat3 analysisData2;
            List<SDFPlaneDataFloat3> analysisData;
            uint[] resolution;
            // Any version other than 1 takes the EXR branch, including versions that were just
            // logged as unsupported.
            if (ver == 1)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "- Importing V1 results from Cloud", 3);
                SDFFile file = SDF.Importer.Import(jobpathinfo);
                planeCount = file.Planes.Count;
                RDALogger.LogMessage(RDALogger.MainLog, "- " + planeCount.ToString() + " planes in SDF file", 4);
                uint pointPlaneIndex = 0;
                uint analysisPlaneIndex = 1;
                pointData = (SDFPlaneDataFloat3)SDFPlaneData.Make(file, file.Planes[pointPlaneIndex]["POSITION_XYZ_F"]);
                analysisData1 = (SDFPlaneDataFloat3)SDFPlaneData.Make(file, file.Planes[pointPlaneIndex]["FOREGROUND_RGB_F"]);
                analysisData2 = (SDFPlaneDataFloat3)SDFPlaneData.Make(file, file.Planes[analysisPlaneIndex]["FOREGROUND_RGB_F"]);
                analysisData = new List<SDFPlaneDataFloat3>() { analysisData1, analysisData2 };
                resolution = file.GetPlaneResolution(pointPlaneIndex);
            }
            else
            {
                RDALogger.LogMessage(RDALogger.MainLog, "- Importing V2 results from Cloud", 3);
                EXRFile file2 = null;
                try
                {
                    file2 = EXR.Importer.Import(jobpathinfo, ref time, ref procTime, false, saveResultsLocal);
                }
                catch (Exception ex)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "**Exception in EXR Import: " + ex.Message, 3);
                    RDALogger.LogMessage(RDALogger.MainLog, "* " + ex.Message, 3);
                    string truncJob = jobpathinfo.Length > 100 ? jobpathinfo.Substring(0, 100) : jobpathinfo;
                    RDALogger.LogMessage(RDALogger.MainLog, "* jobpathinfo is\n " + truncJob, 3);
                    // The importer's exception is logged with the first 100 characters of the
                    // path, then rethrown as a plain Exception with the same message.
                    throw new Exception(ex.Message);
                }

                RDALogger.LogMessage(RDALogger.MainLog, "- Download EXR duration: " + (time / 1000.0).ToString("F2") + "s", 3);
                RDALogger.LogMessage(RDALogger.MainLog, "-  Process EXR duration: " + (procTime / 1000.0).ToString("F2") + "s", 3);

                planeCount = file2.Planes.Count;
                RDALogger.LogMessage(RDALogger.MainLog, "- " + planeCount.ToString() + " planes in EXR data", 4);
                uint pointPlaneIndex = 0;
                uint analysisPlaneIndex = 1;
                pointData = (SDFPlaneDataFloat3)EXRPlaneData.Make(file2, file2.Planes[pointPlaneIndex]["position"]);
                analysisData1 = (SDFPlaneDataFloat3)EXRPlaneData.Make(file2, file2.Planes[pointPlaneIndex]["result"]);
                analysisData2 = (SDFPlaneDataFloat3)EXRPlaneData.Make(file2, file2.Planes[analysisPlaneIndex]["result"]);
                analysisData = new List<SDFPlaneDataFloat3>() { analysisData1, analysisData2 };
                resolution = file2.GetPlaneResolution(pointPlaneIndex);
            }
            RDALogger.LogMessage(RDALogger.MainLog, "- Import successful", 3);

            IList<ResultPointBase> resultPoints = null;
            ElementId lvlId = _runJobsInfo.ResultsDataMgr.GetFloorLevel(floor);
            // Points are appended to the level's existing list, so several floors on one level
            // collect into one set before SetLevelResults stores it.
            if (!(_runJobsInfo.ResultsDataMgr.LevelResultsMap.TryGetValue(lvlId, out resultPoints)))
            {
                resultPoints = new List<ResultPointBase>();
            }
            // should be in feet
            double pointSpacing = GetPointSpacing(pointData);
            // Subsampling: when the grid is denser than the quality's expected spacing, every
            // stepSize-th sample is kept, starting half a step in. Expected 2.0 and spacing 0.5
            // give stepSize 4 and a start of 2, so indices 2, 6, 10 and so on are read. Math.Round
            // rounds half to even, so a ratio of 2.5 gives 2.
            int stepSize = 1;
            int startI = 0;
            uint endRowNo = resolution[0];
            uint endColNo = resolution[1];
            double expectedSpacing = AnalysisGridUtility.SampledGridDensityMap[_runJobsInfo.JobQuality];
            Stopwatch swInnerProc = new Stopwatch();
            swInnerProc.Reset();
            swInnerProc.Start();
            if (expectedSpacing > pointSpacing)
            {
                stepSize = (int)System.Math.Round(expectedSpacing / pointSpacing);
                startI = stepSize / 2;
            }

            // The outer loop runs over resolution[1] and indexes the first array dimension; the
            // inner loop runs over resolution[0]. Every row and column is read.
            for (int row = startI; row < endColNo; row += stepSize)
            {
                for (int col = startI; col < endRowNo; col += stepSize)
                {
                    // Position data is indexed [row, col, channel], and channels 0 to 2 become X,
                    // Y and Z.
                    XYZ pt = new XYZ(pointData.Data[row, col, 0], pointData.Data[row, col, 1], pointData.Data[row, col, 2]);
                    // A sample is kept only if IsPointInFloorBounds accepts it for this floor.
                    // Samples that fall outside this floor are dropped.
                    if (_runJobsInfo.ResultsDataMgr.IsPointInFloorBounds(pt, floor, false))
                    {
                        // Both values are luminance-weighted sums of the RGB triples at the same
                        // cell, one from each plane.
                        double analysis1Value = GetIlluminanceValue(analysisData[0], row, col);
                        double analysis2Value = GetIlluminanceValue(analysisData[1], row, col);
                        DaylightingResultPoint resultPoint = new DaylightingResultPoint(pt, analysis1Value, analysis2Value);
                        resultPoints.Add(resultPoint);
                    }
                }
            }
            swInnerProc.Stop();
            double innerTime = swInnerProc.ElapsedMilliseconds;
            RDALogger.LogMessage(RDALogger.MainLog, "-  Process Pts duration: " + (innerTime / 1000.0).ToString("F2") + "s", 3);
            swInnerProc.Reset();
            _runJobsInfo.ResultsDataMgr.SetLevelResults(resultPoints, lvlId);
        }

        /// <summary>
        /// Aggregates sDA and ASE hour counts for one floor and merges them into the level's
        /// AggregateSDAResultPoint list. Only version 2 imports an EXR file. For other versions
        /// file2 stays null, the logged durations read 0.00s, and the aggregation gets the path
        /// with a null file.
        /// </summary>
        private void GetAggregateResultsForLevel(string jobpathinfo, Floor floor, int ver)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 3);
            double time = 0;
            double procTime = 0;

            // These settings carry the run's sDA hour-percent, ASE hour-count and ASE area-percent
            // thresholds, and every touched point receives them through InitSettings.
            SDAResultSettings settings = new SDAResultSettings(_runJobsInfo.SDAPctHrThresh, _runJobsInfo.ASENumHrThresh, _runJobsInfo.ASEArPctThresh, 3650);

            // import data from url path
            uint totalEnviros;
            uint startEnviros;
            EXRFile file2 = null;
            if (ver == 2)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "- Importing V2 results from Cloud", 3);
                try
                {
                    file2 = EXR.Importer.Import(jobpathinfo, ref time, ref procTime, false, saveResultsLocal);
                }
                catch (Exception ex)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "**Exception in EXR Import: " + ex.Message, 3);
                    RDALogger.LogMessage(RDALogger.MainLog, "* " + ex.Message, 3);
                    string truncJob = jobpathinfo.Length > 100 ? jobpathinfo.Substring(0, 100) : jobpathinfo;
                    RDALogger.LogMessage(RDALogger.MainLog, "* jobpathinfo is\n " + truncJob, 3);
                    throw new Exception(ex.Message);
                }
            }
            RDALogger.LogMessage(RDALogger.MainLog, "- Download EXR duration: " + (time / 1000.0).ToString("F2") + "s", 3);
            RDALogger.LogMessage(RDALogger.MainLog, "-  Process EXR duration: " + (procTime / 1000.0).ToString("F2") + "s", 3);

            var swInnerProc = new Stopwatch();
            swInnerProc.Reset();
            swInnerProc.Start();

            // Both aggregations use AggregationType.SDA and differ only in the illuminance
            // threshold. The ASE threshold is ASEIllumThresh scaled by
            // ResultCalcs.aSEIllThreshFactor and truncated to int. The second call overwrites
            // totalEnviros and startEnviros.
            var analysisDataSda = AggregationAPI.DaylightingResults.AggregateEnvironments(jobpathinfo, file2, ver, out totalEnviros, out startEnviros, AggregationType.SDA, _runJobsInfo.SDAIllumThresh, -1, saveResultsLocal);
            var analysisDataAse = AggregationAPI.DaylightingResults.AggregateEnvironments(jobpathinfo, file2, ver, out totalEnviros, out startEnviros, AggregationType.SDA, (int)(_runJobsInfo.ASEIllumThresh * ResultCalcs.aSEIllThreshFactor), -1, saveResultsLocal);

            RDALogger.LogMessage(RDALogger.MainLog, "- Importing and Aggregation successful", 3);
            RDALogger.LogMessage(RDALogger.MainLog, "- " + analysisDataSda.Count.ToString() + " points in sDA data", 4);
            RDALogger.LogMessage(RDALogger.MainLog, "- " + analysisDataAse.Count.ToString() + " points in ASE data", 4);

            IList<ResultPointBase> resultPoints = null;
            ElementId lvlId = _runJobsInfo.ResultsDataMgr.GetFloorLevel(floor);
            if (!(_runJobsInfo.ResultsDataMgr.LevelResultsMap.TryGetValue(lvlId, out resultPoints)))
            {
                resultPoints = new List<ResultPointBase>();
            }
            // should be in feet
            for (int i = 0; i < analysisDataSda.Count; i++)
            {
                // The ASE list is indexed with the sDA index, so both aggregations must return the
                // same points in the same order.
                XYZ pt = new XYZ(analysisDataSda[i].loc.X, analysisDataSda[i].loc.Y, analysisDataSda[i].loc.Z);
                if (_runJobsInfo.ResultsDataMgr.IsPointInFloorBounds(pt, floor, false))
                {
                    AggregateSDAResultPoint existingPoint = new AggregateSDAResultPoint(pt);
                    // IndexOf relies on AggregateSDAResultPoint equality to find a point an
                    // earlier job created for this location. A match is updated instead of the
                    // fresh object.
                    int floorPtIndx = resultPoints.IndexOf(existingPoint);
                    if (floorPtIndx >= 0)
                    {
                        existingPoint = resultPoints[floorPtIndx] as AggregateSDAResultPoint;
                    }
                    existingPoint.InitSettings(settings);
                    // Counts add up across jobs. A point with 120 hours above the sDA threshold
                    // from one job and 80 from another ends at 200, and HoursSimulated grows by
                    // totalEnviros each time.
                    existingPoint.HoursAboveSDAThreshold += Convert.ToInt32(analysisDataSda[i].Val);
                    existingPoint.HoursAboveASEThreshold += Convert.ToInt32(analysisDataAse[i].Val);
                    existingPoint.HoursSimulated += (int) totalEnviros;
                    // The matched entry is removed and the updated object is added again, so
                    // merged points move to the end of the list.
                    if (floorPtIndx >= 0)
                    {
                        resultPoints.RemoveAt(floorPtIndx);
                    }
                    resultPoints.Add(existingPoint);
                }
            }
            swInnerProc.Stop();
            double innerTime = swInnerProc.ElapsedMilliseconds;
            RDALogger.LogMessage(RDALogger.MainLog, "-  Process Pts duration: " + (innerTime / 1000.0).ToString("F2") + "s", 3);
            swInnerProc.Reset();
            _runJobsInfo.ResultsDataMgr.SetLevelResults(resultPoints, lvlId);
        }

        /// <summary>
        /// Builds per-hour pass flags for solar access. Every plane is read as one hour of results,
        /// including plane 0, which also supplies the positions. Each in-bounds point gets SetHour
        /// for each plane, and points already in the level list are updated and moved to the end.
        /// </summary>
        private void GetAggregateSolarAccessResultsForLevel(string jobpathinfo, Floor floor, int ver)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 3);
            double time = 0;
            double procTime = 0;
            if (ver != 1 && ver != 2)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "* jobInfo Version is not 1 or 2", 2);
            }
            // import data from url path
            SDFPlaneDataFloat3 pointData;
            IList<SDFPlaneDataFloat3> analysisData;
            uint[] planeResolution;
            uint endRowNo;
            uint endColNo;
            int numPlanes;
            if (ver == 1)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "- Importing V1 results from Cloud", 3);
                SDFFile file = SDF.Importer.Import(jobpathinfo);

                // Positions and resolution come from plane 0. Each analysis plane is indexed with
                // the same row and col, which assumes all planes share plane 0's resolution.
                pointData = (SDFPlaneDataFloat3)SDFPlaneData.Make(file, file.Planes[0]["POSITION_XYZ_F"]);
                planeResolution = file.GetPlaneResolution(0);
                endRowNo = planeResolution[0];
                endColNo = planeResolution[1];
                numPlanes = file.Planes.Count;

                RDALogger.LogMessage(RDALogger.MainLog, "- " + numPlanes.ToString() + " planes in SDF file", 4);
                analysisData = new List<SDFPlaneDataFloat3>();
                for (uint analysisPlaneNo = 0; analysisPlaneNo < numPlanes; analysisPlaneNo++)
                {
                    analysisData.Add((SDFPlaneDataFloat3)SDFPlaneData.Make(file, file.Planes[analysisPlaneNo]["FOREGROUND_RGB_F"]));
                }
            }
            else
            {
                RDALogger.LogMessage(RDALogger.MainLog, "- Importing V2 results from Cloud", 3);
                EXRFile file2 = null;
                try
                {
                    file2 = EXR.Importer.Import(jobpathinfo, ref time, ref procTime, false, saveResultsLocal);
                }
                catch (Exception ex)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "**Exception in EXR Import: " + ex.Message, 3);
                    RDALogger.LogMessage(RDALogger.MainLog, "* " + ex.Message, 3);
                    string truncJob = jobpathinfo.Length > 100 ? jobpathinfo.Substring(0, 100) : jobpathinfo;
                    RDALogger.LogMessage(RDALogger.MainLog, "* jobpathinfo is\n " + truncJob, 3);
                    throw new Exception(ex.Message);
                }

                RDALogger.LogMessage(RDALogger.MainLog, "- Download EXR duration: " + (time / 1000.0).ToString("F2") + "s", 3);
                RDALogger.LogMessage(RDALogger.MainLog, "-  Process EXR duration: " + (procTime / 1000.0).ToString("F2") + "s", 3);

                pointData = (SDFPlaneDataFloat3)EXRPlaneData.Make(file2, file2.Planes[0]["position"]);
                planeResolution = file2.GetPlaneResolution(0);
                endRowNo = planeResolution[0];
                endColNo = planeResolution[1];
                numPlanes = file2.Planes.Count;

                RDALogger.LogMessage(RDALogger.MainLog, "- " + numPlanes.ToString() + " planes in EXR data", 4);
                analysisData = new List<SDFPlaneDataFloat3>();
                for (uint analysisPlaneNo = 0; analysisPlaneNo < numPlanes; analysisPlaneNo++)
                {
                    analysisData.Add((SDFPlaneDataFloat3)EXRPlaneData.Make(file2, file2.Planes[analysisPlaneNo]["result"]));
                }
            }
            RDALogger.LogMessage(RDALogger.MainLog, "- Import successful", 3);

            IList<ResultPointBase> resultPoints = null;
            ElementId lvlId = _runJobsInfo.ResultsDataMgr.GetFloorLevel(floor);
            if (!(_runJobsInfo.ResultsDataMgr.LevelResultsMap.TryGetValue(lvlId, out resultPoints)))
            {
                resultPoints = new List<ResultPointBase>();
            }
            // should be in feet
            double pointSpacing = GetPointSpacing(pointData);
            int stepSize = 1;
            int startI = 0;
            // Subsampling here always uses the spacing for Normal quality, not the run's
            // JobQuality. The step rule is the same as in the threshold reader.
            var jobQuality = AnalysisQuality.Normal;
            double expectedSpacing = AnalysisGridUtility.SampledGridDensityMap[jobQuality];
            if (expectedSpacing > pointSpacing)
            {
                stepSize = (int)System.Math.Round(expectedSpacing / pointSpacing);
                startI = stepSize / 2;
            }

            Stopwatch swInnerProc = new Stopwatch();
            swInnerProc.Reset();
            swInnerProc.Start();
            // The bounds match GetDaylightingResultsAMPMForLevel: row runs to resolution[1] and
            // col runs to resolution[0].
            for (int row = startI; row < endColNo; row += stepSize)
            {
                for (int col = startI; col < endRowNo; col += stepSize)
                {
                    XYZ pt = new XYZ(pointData.Data[row, col, 0], pointData.Data[row, col, 1], pointData.Data[row, col, 2]);
                    if (_runJobsInfo.ResultsDataMgr.IsPointInFloorBounds(pt, floor, false))
                    {
                        AggregateResultPoint newPoint = new AggregateResultPoint(pt);
                        int floorPtIndx = resultPoints.IndexOf(newPoint);
                        if (floorPtIndx >= 0)
                        {
                            newPoint = resultPoints[floorPtIndx] as AggregateResultPoint;
                        }
                        for (int planeNo = 0; planeNo < numPlanes; planeNo++)
                        {
                            double val = GetIlluminanceValue(analysisData[planeNo], row, col);
                            // An hour passes only when the luminance is strictly above
                            // SolarAccessIllumThreshold; an equal value fails.
                            newPoint.SetHour(planeNo, (val > _runJobsInfo.SolarAccessIllumThreshold));
                        }
                        if (floorPtIndx >= 0)
                        {
                            resultPoints.RemoveAt(floorPtIndx);
                        }
                        resultPoints.Add(newPoint);
                    }
                }
            }
            swInnerProc.Stop();
            double innerTime = swInnerProc.ElapsedMilliseconds;
            RDALogger.LogMessage(RDALogger.MainLog, "-  Process Pts duration: " + (innerTime / 1000.0).ToString("F2") + "s", 3);
            swInnerProc.Reset();
            _runJobsInfo.ResultsDataMgr.SetLevelResults(resultPoints, lvlId);

            return;
        }

        /// <summary>
        /// Counts the hours in which any room point passes by ORing all points' BitArrays. One
        /// point passing hours 0 and 1 and another passing hours 1 and 3 give the union 0, 1, 3. An
        /// empty list gives 0. Every point must be an AggregateResultPoint with the first point's
        /// hour count, because BitArray.Or rejects arrays of different lengths.
        /// </summary>
        private void GetSolarAccessPointResults(IList<ResultPointBase> roomPoints, out int numHoursPassed)
        {
            numHoursPassed = 0;
            if (roomPoints.Count > 0)
            {
                int numPoints = roomPoints.Count;
                // The array length comes from the first point, and all bits start false.
                BitArray passHours = new BitArray((roomPoints[0] as AggregateResultPoint).GetTotalHours(), false);
                foreach (var p in roomPoints)
                {
                    // BitArray.Or changes passHours in place and returns it, so the assignment
                    // keeps the same object.
                    passHours = passHours.Or((p as AggregateResultPoint).PassingHours);
                }
                numHoursPassed = AggregateResultPoint.GetNumberOfPassingHours(passHours);
            }
        }

        /// <summary>
        /// Reads the position plane of one floor's file and returns an "x,y,z" string for each
        /// in-bounds sample. Each float is formatted with its default ToString, which follows the
        /// current culture. The loops stop one short of each resolution bound, and no subsampling
        /// is applied.
        /// </summary>
        private List<String> GetDaylightingPositionListForLevel(string jobpathinfo, int ver, Floor floor, AnalysisQuality jobQuality)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 3);
            double time = 0;
            double procTime = 0;
            int planeCount = -1;
            List<String> positionList = new List<string>();
            if (ver != 1 && ver != 2)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "* jobInfo Version is not 1 or 2", 2);
            }
            // import data from url path
            SDFPlaneDataFloat3 pointData;
            uint[] resolution;
            if (ver == 1)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "- Importing V1 results from Cloud", 3);
                SDFFile file = SDF.Importer.Import(jobpathinfo);
                planeCount = file.Planes.Count;
                RDALogger.LogMessage(RDALogger.MainLog, "- " + planeCount.ToString() + " planes in SDF file", 4);

                pointData = (SDFPlaneDataFloat3)SDFPlaneData.Make(file, file.Planes[0]["POSITION_XYZ_F"]);
                resolution = file.GetPlaneResolution(0);
            }
            else
            {
                RDALogger.LogMessage(RDALogger.MainLog, "- Importing V2 results from Cloud", 3);
                EXRFile file2 = null;
                try
                {
                    file2 = EXR.Importer.Import(jobpathinfo, ref time, ref procTime, false, saveResultsLocal);
                    planeCount = file2.Planes.Count;
                    RDALogger.LogMessage(RDALogger.MainLog, "- " + planeCount.ToString() + " planes in EXR data", 4);
                }
                catch (Exception ex)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "**Exception in EXR Import: " + ex.Message, 3);
                    RDALogger.LogMessage(RDALogger.MainLog, "* " + ex.Message, 3);
                    string truncJob = jobpathinfo.Length > 100 ? jobpathinfo.Substring(0, 100) : jobpathinfo;
                    RDALogger.LogMessage(RDALogger.MainLog, "* jobpathinfo is\n " + truncJob, 3);
                    throw new Exception(ex.Message);
                }

                RDALogger.LogMessage(RDALogger.MainLog, "- Download EXR duration: " + (time / 1000.0).ToString("F2") + "s", 3);
                RDALogger.LogMessage(RDALogger.MainLog, "-  Process EXR duration: " + (procTime / 1000.0).ToString("F2") + "s", 3);

                pointData = (SDFPlaneDataFloat3)EXRPlaneData.Make(file2, file2.Planes[0]["position"]);
                resolution = file2.GetPlaneResolution(0);
            }
            RDALogger.LogMessage(RDALogger.MainLog, "- Import successful", 3);

            uint endRowNo = resolution[0];
            uint endColNo = resolution[1];

            ElementId lvlId = _runJobsInfo.ResultsDataMgr.GetFloorLevel(floor);

            double pointSpacing = GetPointSpacing(pointData);

            Stopwatch swInnerProc = new Stopwatch();
            swInnerProc.Reset();
            swInnerProc.Start();
            for (int row = 0; row < endColNo - 1; row++)
            {
                for (int col = 0; col < endRowNo - 1; col++)
                {
                    XYZ pt = new XYZ(pointData.Data[row, col, 0], pointData.Data[row, col, 1], pointData.Data[row, col, 2]);
                    if (_runJobsInfo.ResultsDataMgr.IsPointInFloorBounds(pt, floor, false))
                    {
                        // The string is built from the raw floats, not from the XYZ created above.
                        string s = pointData.Data[row, col, 0].ToString() + "," + pointData.Data[row, col, 1].ToString() + "," + pointData.Data[row, col, 2].ToString();
                        positionList.Add(s);
                    }
                }
            }
            swInnerProc.Stop();
            double innerTime = swInnerProc.ElapsedMilliseconds;
            RDALogger.LogMessage(RDALogger.MainLog, "-  Process Pts duration: " + (innerTime / 1000.0).ToString("F2") + "s", 3);
            swInnerProc.Reset();

            return positionList;
        }
        /// <summary>
        /// Reads one channel of the plane at index and returns its luminance for each in-bounds
        /// sample. The bounds and floor filter match GetDaylightingPositionListForLevel, so for
        /// index 0 the values line up one-to-one with that method's position strings.
        /// </summary>
        private List<Double> GetDaylightingResultBySDFIndexForLevel(UInt32 index, string jobpathinfo, int ver, string channelName, Floor floor, AnalysisQuality jobQuality)
        {
            RDALogger.LogMessage(RDALogger.MainLog, MethodBase.GetCurrentMethod().Name, 3);
            double time = 0;
            double procTime = 0;
            int planeCount = -1;
            List<Double> dataList = new List<Double>();
            if (ver != 1 && ver != 2)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "* jobInfo Version is not 1 or 2", 2);
            }
            // import data from url path
            uint[] resolution;
            SDFPlaneDataFloat3 pointData;
            SDFPlaneDataFloat3 analysisData;
            if (ver == 1)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "- Importing V1 results from Cloud", 3);
                SDFFile file = SDF.Importer.Import(jobpathinfo);
                planeCount = file.Planes.Count;
                RDALogger.LogMessage(RDALogger.MainLog, "- " + planeCount.ToString() + " planes in SDF file", 4);

                pointData = (SDFPlaneDataFloat3)SDFPlaneData.Make(file, file.Planes[index]["POSITION_XYZ_F"]);
                analysisData = (SDFPlaneDataFloat3)SDFPlaneData.Make(file, file.Planes[index][channelName]);
                resolution = file.GetPlaneResolution(index);
            }
            else
            {
                RDALogger.LogMessage(RDALogger.MainLog, "- Importing V2 results from Cloud", 3);
                EXRFile file2 = null;
                try
                {
                    file2 = EXR.Importer.Import(jobpathinfo, ref time, ref procTime, false, saveResultsLocal);
                    planeCount = file2.Planes.Count;
                    RDALogger.LogMessage(RDALogger.MainLog, "- " + planeCount.ToString() + " planes in EXR data", 4);
                }
                catch (Exception ex)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "**Exception in EXR Import: " + ex.Message, 3);
                    RDALogger.LogMessage(RDALogger.MainLog, "* " + ex.Message, 3);
                    string truncJob = jobpathinfo.Length > 100 ? jobpathinfo.Substring(0, 100) : jobpathinfo;
                    RDALogger.LogMessage(RDALogger.MainLog, "* jobpathinfo is\n " + truncJob, 3);
                    throw new Exception(ex.Message);
                }

                RDALogger.LogMessage(RDALogger.MainLog, "- Download EXR duration: " + (time / 1000.0).ToString("F2") + "s", 3);
                RDALogger.LogMessage(RDALogger.MainLog, "-  Process EXR duration: " + (procTime / 1000.0).ToString("F2") + "s", 3);

                pointData = (SDFPlaneDataFloat3)EXRPlaneData.Make(file2, file2.Planes[index]["position"]);
                analysisData = (SDFPlaneDataFloat3)EXRPlaneData.Make(file2, file2.Planes[index][channelName]);
                resolution = file2.GetPlaneResolution(index);
            }
            RDALogger.LogMessage(RDALogger.MainLog, "- Import successful", 3);

            uint endRowNo = resolution[0];
            uint endColNo = resolution[1];

            ElementId lvlId = _runJobsInfo.ResultsDataMgr.GetFloorLevel(floor);

            double pointSpacing = GetPointSpacing(pointData);

            Stopwatch swInnerProc = new Stopwatch();
            swInnerProc.Reset();
            swInnerProc.Start();
            for (int row = 0; row < endColNo - 1; row++)
            {
                for (int col = 0; col < endRowNo - 1; col++)
                {
                    XYZ pt = new XYZ(pointData.Data[row, col, 0], pointData.Data[row, col, 1], pointData.Data[row, col, 2]);
                    if (_runJobsInfo.ResultsDataMgr.IsPointInFloorBounds(pt, floor, false))
                    {
                        double val = GetIlluminanceValue(analysisData, row, col);
                        dataList.Add(val);
                    }
                }
            }
            swInnerProc.Stop();
            double innerTime = swInnerProc.ElapsedMilliseconds;
            RDALogger.LogMessage(RDALogger.MainLog, "-  Process Pts duration: " + (innerTime / 1000.0).ToString("F2") + "s", 3);
            swInnerProc.Reset();

            return dataList;
        }
        /// <summary>
        /// Turns an RGB triple into one value with the Rec. 709 luminance weights. The weights sum
        /// to 1, so a gray triple (300, 300, 300) gives 300. Any exception, such as an index
        /// outside the plane, gives 0.
        /// </summary>
        private double GetIlluminanceValue(SDFPlaneDataFloat3 dataPlane, int i, int j)
        {
            double sum = 0;
            try
            {
                sum = 0.2126 * dataPlane.Data[i, j, 0] + 0.7152 * dataPlane.Data[i, j, 1] + 0.0722 * dataPlane.Data[i, j, 2];
            }
            catch { }
            return sum;
        }
        /// <summary>
        /// Spacing is the distance between the first two points in the list. With fewer than two
        /// points, the catch keeps the fallback: the lowest-quality grid density divided by 12.
        /// </summary>
        private double GetPointSpacing(List<PtResult> results)
        {
            double intervalDistance = AnalysisGridUtility.AnalysisGridDensityMap[AnalysisQuality.Lowest] / 12.0;  // assume that points interval is analysis grid interval

            try
            {
                XYZ ptXYZ00 = new XYZ(results[0].loc.X, results[0].loc.Y, results[0].loc.Z);
                XYZ ptXYZ01 = new XYZ(results[1].loc.X, results[1].loc.Y, results[1].loc.Z);

                intervalDistance = ptXYZ00.DistanceTo(ptXYZ01);
            }
            catch { }

            return intervalDistance;
        }

        /// <summary>
        /// Spacing is the distance from cell [0,0] to cell [0,1]. A grid with a single column
        /// throws inside the try, and the fallback is used: the lowest-quality density divided by
        /// 12. The result is the divisor in the callers' subsampling step.
        /// </summary>
        private double GetPointSpacing(SDFPlaneDataFloat3 positionData)
        {
            double intervalDistance = AnalysisGridUtility.AnalysisGridDensityMap[AnalysisQuality.Lowest] / 12.0;  // assume that points interval is analysis grid interval

            try
            {
                XYZ pt00 = new XYZ(positionData.Data[0, 0, 0], positionData.Data[0, 0, 1], positionData.Data[0, 0, 2]);
                XYZ pt01 = new XYZ(positionData.Data[0, 1, 0], positionData.Data[0, 1, 1], positionData.Data[0, 1, 2]);

                intervalDistance = pt00.DistanceTo(pt01);
            }
            catch { }

            return intervalDistance;
        }
    }
}
