/*
 * Writes the results of a lighting analysis run to disk in several forms: an XML results file, an
 * XML info file, a CSV table of point results, an SPD export of a 3D view, and separate CSV files
 * of floor points, room points and room averages. The Save methods build a LightingAnalysisResults
 * or LightingAnalysisInfo object from the document and the run, pull SDF files locally per floor
 * job where needed, and hand everything to the file managers. They name the files from the run
 * name and a timestamp of the start time. The CSV text comes from one of three FormatResultsForCsv
 * overloads, which differ only in how they build the header row. For the separate files,
 * AddResultsToLists is called once per level to fill caller-owned row lists, and WriteListsToCsv
 * then writes those lists once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using Autodesk.Revit.DB;

using InsightRaaS;
using LAUtility;
using RdaRevitCommon;
using Result = InsightRaaS.Result;

namespace ThresholdResults
{
    public class ExportUtil
    {
        /// <summary>
        /// Before saving, each floor job's SDF file is copied locally. A failed copy is logged as a
        /// warning and skipped, so the remaining jobs and the XML file still go ahead.
        /// </summary>
        public static void SaveLARResultToXML(Document doc, AnalysisRunInfoLive runJobsInfo, string userDir = "")
        {
            LightingAnalysisResults larResults = new LightingAnalysisResults();
            // Only this run's data is added, so the saved results hold a single run.
            larResults.AnalysisRuns.Add(runJobsInfo.AnalysisRunData);
            // The model name is the file name of the document path without its extension; when
            // PathName is empty, the name is empty too.
            larResults.CurrentModelName = Path.GetFileNameWithoutExtension(doc.PathName);
            larResults.DocumentGuid = ExportUtils.GetGBXMLDocumentId(doc).ToString();

            // copy SDF file to disk
            foreach (FloorJobInfo pJob in runJobsInfo.FloorJobsInfos)
            {
                try
                {
                    SDFFileMgr.GetLocalCopyOfSdfFile(pJob.JobPathInfo, pJob.JobId, "");
                }
                catch (Exception ex)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "**Exception in GetLocalCopyOfSdfFile() in ExportSdf() for jobId [" + pJob.JobId.ToString() + "]", RDALogger.LogType.Warning);
                    RDALogger.LogMessage(RDALogger.MainLog, string.Format(Properties.Resources.ExceptionLogMessage, ex.Message), RDALogger.LogType.Warning);
                }
            }

            // The analysis type's display name is the fallback, and a non-empty UserRunName
            // replaces it. Example: an sDA run with user name "Test" is saved under "Test", and
            // one without a user name is saved under the sDA display name.
            string runName = AnalysisUtil.AnalysisTypeDisplayNameMap[runJobsInfo.AnalysisType];

            if (!string.IsNullOrEmpty(runJobsInfo.UserRunName))
                runName = runJobsInfo.UserRunName;

            // The timestamp has two digits each for year, month and day, then an underscore, then
            // the 24-hour hour and minute; a start at 2:05 pm ends in "_1405".
            LARResultFileMgr.SaveLARResultFile(larResults,runName,string.Format("{0:yyMMdd_HHmm}", runJobsInfo.AnalysisStartTime), userDir);
        }

        /// <summary>
        /// Exports only exportView through the RaaS client, which fills spdFilePath and rs by
        /// reference. On success, the exported file is saved through LARResultFileMgr. On failure,
        /// the error is logged and shown to the user, and nothing is thrown.
        /// </summary>
        public static void SaveRaasSpdFile(Document doc, View3D exportView, RaaSClient raas, string userDir = "")
        {
            LightingAnalysisResults larResults = new LightingAnalysisResults();
            larResults.CurrentModelName = Path.GetFileNameWithoutExtension(doc.PathName);

            RenderSetting rs = new RenderSetting();
            string spdFilePath = "";

            RDALogger.LogMessage(RDALogger.MainLog, "ExportCurrentDocumentToSpd(view = " + exportView.Name + ")", RDALogger.LogType.Info);

            // The version of the running assembly is passed to the export as a version string.
            string VSTAversion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            Result result = raas.ExportCurrentDocumentToSpd(ref spdFilePath, ref rs, new List<string>() { exportView.Name }, VSTAversion);
            // Only Error == false counts as success; the results object saved with the SPD file
            // carries just the model name, with no run data or document GUID.
            if (result.Error == false)
                LARResultFileMgr.SaveRaasSpdToFile(larResults, spdFilePath, userDir);
            else
            {
                RDALogger.LogMessage(RDALogger.MainLog, "**SPD export failed.", RDALogger.LogType.Error);

                Autodesk.Revit.UI.TaskDialog mainDialog = new Autodesk.Revit.UI.TaskDialog(Properties.Resources.Title);
                mainDialog.TitleAutoPrefix = false;
                mainDialog.MainInstruction = Properties.Resources.WarnFailedSPD + " " + result.Message;
                mainDialog.Show();
            }
        }

        /// <summary>
        /// Time headers are added only for these four types, and only when there are at least two
        /// environments (the first two, whose values the points hold); every other case leaves the
        /// header list empty.
        /// </summary>
        public static void SaveLARResultToCSV(Document doc, AnalysisRunInfoLive runJobsInfo, string userDir = "")
        {
            LightingAnalysisResults larResults = new LightingAnalysisResults();
            larResults.CurrentModelName = Path.GetFileNameWithoutExtension(doc.PathName);
            larResults.DocumentGuid = Autodesk.Revit.DB.ExportUtils.GetGBXMLDocumentId(doc).ToString();

            string strLine = "";

            List<string> headerList = new List<string>();
            // The raw Time strings are used as headers here, without the date-time formatting that
            // the environment-based overload applies.
            switch (runJobsInfo.AnalysisType)
            {
                case AnalysisType.Custom:
                case AnalysisType.DaylightFactor:
                case AnalysisType.LEED2009:
                case AnalysisType.LEEDv40:
                    if (runJobsInfo.Environments.Count >= 2)
                    {
                        headerList.Add(runJobsInfo.Environments[0].Time);
                        headerList.Add(runJobsInfo.Environments[1].Time);
                    }
                    break;
                case AnalysisType.SolarAccess:
                    break;
                case AnalysisType.sDA:
                    break;
                case AnalysisType.sDAinsight:
                    break;
            }
            // Passing a header list selects the FormatResultsForCsv overload that writes the
            // headers as given; the data rows are built the same way in every overload.
            strLine = FormatResultsForCsv(doc, headerList, runJobsInfo);

            string runName = AnalysisUtil.AnalysisTypeDisplayNameMap[runJobsInfo.AnalysisType];

            if (!string.IsNullOrEmpty(runJobsInfo.UserRunName))
                runName = runJobsInfo.UserRunName;

            LARResultFileMgr.SaveLARCsvFile(larResults, strLine, runName, string.Format("{0:yyMMdd_HHmm}", runJobsInfo.AnalysisStartTime), userDir);
        }

        /// <summary>
        /// Unlike SaveLARResultToCSV, this one builds a header for each environment the points hold
        /// (up to the first two), and it also adds the run data to the result object.
        /// </summary>
        public static void SaveLARResultAllToCSV(Document doc, AnalysisRunInfoLive runJobsInfo, string userDir = "")
        {
            LightingAnalysisResults larResults = new LightingAnalysisResults();
            larResults.AnalysisRuns.Add(runJobsInfo.AnalysisRunData);
            larResults.CurrentModelName = Path.GetFileNameWithoutExtension(doc.PathName);
            larResults.DocumentGuid = ExportUtils.GetGBXMLDocumentId(doc).ToString();

            // This overload builds the header row itself from the run's environments.
            string strLine = FormatResultsForCsv(doc, runJobsInfo);

            string runName = AnalysisUtil.AnalysisTypeDisplayNameMap[runJobsInfo.AnalysisType];

            if (!string.IsNullOrEmpty(runJobsInfo.UserRunName))
                runName = runJobsInfo.UserRunName;

            LARResultFileMgr.SaveLARCsvFile(larResults, strLine, runName, string.Format("{0:yyMMdd_HHmm}", runJobsInfo.AnalysisStartTime), userDir);
        }

        /// <summary>
        /// Records the submit-time details (weather station, model name, JSON submittal) and one
        /// floor-to-job map per floor job, in FloorJobsInfos order. It then saves them under the
        /// same run name and timestamp rule as the results files.
        /// </summary>
        public static void SaveLARInfoToXML(Document doc, AnalysisRunInfoLive runJobsInfo, string userDir = "")
        {
            LightingAnalysisInfo larInfo = new LightingAnalysisInfo();
            larInfo.WeatherStationId = runJobsInfo.WeatherStationOnSubmit;
            larInfo.RevitModelName = runJobsInfo.DocumentNameOnSubmit;
            larInfo.JsonSubmittal = runJobsInfo.JsonSubmittal;

            // Cleared so that the map list holds only this run's floors, whatever the new object
            // started with.
            larInfo.FloorToJobIdMaps.Clear();

            // copy SDF file to disk
            foreach (FloorJobInfo pJob in runJobsInfo.FloorJobsInfos)
            {
                // The floor is stored by the integer value of its ElementId. The entry is added
                // before the SDF copy, so a floor whose copy fails is still listed.
                FloorJobMap floor2JobIdMap = new FloorJobMap(pJob.FloorId.IntegerValue, pJob.JobId);
                larInfo.FloorToJobIdMaps.Add(floor2JobIdMap);

                try
                {
                    SDFFileMgr.GetLocalCopyOfSdfFile(pJob.JobPathInfo, pJob.JobId, "");
                }
                catch (Exception ex)
                {
                    RDALogger.LogMessage(RDALogger.MainLog, "**Exception in GetLocalCopyOfSdfFile() in ExportSdf() for jobId [" + pJob.JobId.ToString() + "]", RDALogger.LogType.Warning);
                    RDALogger.LogMessage(RDALogger.MainLog, string.Format(Properties.Resources.ExceptionLogMessage, ex.Message), RDALogger.LogType.Warning);
                }
            }

            string runName = AnalysisUtil.AnalysisTypeDisplayNameMap[runJobsInfo.AnalysisType];

            if (!string.IsNullOrEmpty(runJobsInfo.UserRunName))
                runName = runJobsInfo.UserRunName;

            LARInfoFileMgr.SaveLARInfoFile(larInfo, runName, string.Format("{0:yyMMdd_HHmm}", runJobsInfo.AnalysisStartTime), userDir);
        }

        #region Utility methods for dealing with *separate CSV files*
        /// <summary>
        /// Appends the rows for one level to three caller-owned lists, so calling it once per level
        /// builds whole tables for WriteListsToCsv. Floor and room point rows both have nine
        /// columns, with the fourth left blank for floors so they line up with their headers.
        /// Coordinates and illuminances are written with two decimals in the current culture.
        /// </summary>
        public static void AddResultsToLists(Level level, IList<Floor> floorsAtLevel, IEnumerable<Element> daylightingRooms, Dictionary<ElementId, IList<ResultPointBase>> roomResultsMap, Dictionary<ElementId, IList<ResultPointBase>> floorResultsMap, bool doAvg, ref List<List<string>> flrws, ref List<List<string>> rmrws, ref List<List<string>> rmavgrws)
        {
            // copy the values into a list for parsing
            try
            {
                // Floor ids in the map that are not in floorsAtLevel belong to other levels and
                // are skipped. Each point is cast to DaylightingResultPoint, so a point of another
                // type throws and ends the floor section.
                if (floorResultsMap.Count > 0)
                {
                    foreach (ElementId floorId in floorResultsMap.Keys)
                    {
                        if (floorsAtLevel.Where(i => i.Id == floorId).Any())
                        {
                            Floor floor = floorsAtLevel.Where(i => i.Id == floorId).First();

                            foreach (DaylightingResultPoint resPt in floorResultsMap[floorId])
                            {
                                // gets added to CSV list
                                flrws.Add(new List<string>()
                                {
                                    level.Id.ToString(),
                                    level.Name,
                                    floor.Id.ToString(),
                                    "",
                                    resPt.Location.X.ToString("F2"),
                                    resPt.Location.Y.ToString("F2"),
                                    resPt.Location.Z.ToString("F2"),
                                    resPt.Illuminance1.ToString("F2"),
                                    resPt.Illuminance2.ToString("F2")
                                });
                            }
                        }
                    }
                }
            }
            catch
            {
                // An exception ends the floor section where it happened. One INCOMPLETE row marks
                // the cut only when the list already has rows, which may come from earlier levels;
                // an empty list stays empty, and WriteListsToCsv writes no file for it.
                if (flrws.Any())
                {
                    // gets added to CSV list
                    flrws.Add(new List<string>()
                    {
                        "INCOMPLETE"
                    });
                }
            }
            try
            {
                if (roomResultsMap.Count > 0)
                {
                    foreach (ElementId roomId in roomResultsMap.Keys)
                    {
                        // Every room id in the map must be found in daylightingRooms and be a
                        // Room. Otherwise First throws or room is null, the exception is caught
                        // below, and the remaining rooms in the map are not processed for this
                        // level.
                        Autodesk.Revit.DB.Architecture.Room room = daylightingRooms.Where(i => i.Id == roomId).First() as Autodesk.Revit.DB.Architecture.Room;

                        // Rooms on other levels are skipped here and are picked up when the method
                        // runs for their level.
                        if (level.Id == room.LevelId)
                        {
                            double sum0 = 0.0;
                            double sum1 = 0.0;

                            foreach (DaylightingResultPoint resPt in roomResultsMap[roomId])
                            {
                                // gets added to CSV list
                                rmrws.Add(new List<string>()
                                {
                                    level.Id.ToString(),
                                    level.Name,
                                    room.Id.ToString(),
                                    room.Name,
                                    resPt.Location.X.ToString("F2"),
                                    resPt.Location.Y.ToString("F2"),
                                    resPt.Location.Z.ToString("F2"),
                                    resPt.Illuminance1.ToString("F2"),
                                    resPt.Illuminance2.ToString("F2")
                                });

                                // The sums cover all points of the room and become averages below
                                // when doAvg is set.
                                sum0 += resPt.Illuminance1;
                                sum1 += resPt.Illuminance2;
                            }

                            if (doAvg)
                            {
                                // Checking the count keeps a room with no points at 0 rather than
                                // dividing 0 by 0, which for doubles gives NaN. Example:
                                // Illuminance1 values of 100, 200 and 300 sum to 600 and average
                                // 200, written as 200.00.
                                if (roomResultsMap[room.Id].Count() > 0)
                                {
                                    sum0 /= roomResultsMap[room.Id].Count();
                                    sum1 /= roomResultsMap[room.Id].Count();
                                }

                                // gets added to CSV list
                                rmavgrws.Add(new List<string>()
                                {
                                    level.Id.ToString(),
                                    level.Name,
                                    room.Id.ToString(),
                                    room.Name,
                                    sum0.ToString("F2"),
                                    sum1.ToString("F2")
                                });
                            }
                        }
                    }
                }
            }
            catch
            {
                // Same marker rule as for floors, applied to the room point list and the average
                // list separately.
                if (rmrws.Any())
                {
                    // gets added to CSV list
                    rmrws.Add(new List<string>()
                    {
                        "INCOMPLETE"
                    });
                }
                if (rmavgrws.Any())
                {
                    // gets added to CSV list
                    rmavgrws.Add(new List<string>()
                    {
                        "INCOMPLETE"
                    });
                }
            }
        }

        /// <summary>
        /// Writes up to three files. Each is written only when its list has rows and
        /// CSVExportUtil.SetFileName returns true for the run name plus a fixed part; the averages
        /// file also needs doAvg. Each file gets its header row, then the rows in list order.
        /// </summary>
        public static void WriteListsToCsv(string runName, string suffix, bool doAvg, List<List<string>> flrws, List<List<string>> rmrws, List<List<string>> rmavgrws)
        {
            // create headers w/ same width a data
            List<string> flrHdr = new List<string>() { "LevelId", "LevelName", "FloorId", "", "X", "Y", "Z", "Illum0", "Illum1" };
            List<string> rmrHdr = new List<string>() { "LevelId", "LevelName", "RoomId", "RoomName", "X", "Y", "Z", "Illum0", "Illum1" };
            List<string> rmaHdr = new List<string>() { "LevelId", "LevelName", "RoomId", "RoomName", "Average0", "Average1" };

            // then write to CSV files
            try
            {
                // GetFilePath takes no argument, so it reads the name set by the SetFileName call
                // just before it; keeping these two calls in this order per file gives each writer
                // its own path.
                if (flrws.Any() && CSVExportUtil.SetFileName(runName + "__FloorPoints", suffix))
                {
                    // write all of the data to a CSV file (overrwite existing file; no concept of appending)
                    using (var stream = new CSVExportUtil.CsvFileWriter(CSVExportUtil.GetFilePath()))
                    {
                        // write the headers
                        stream.WriteRow(flrHdr);

                        foreach (List<string> line in flrws)
                            stream.WriteRow(line);
                    }
                }

                if (rmrws.Any() && CSVExportUtil.SetFileName(runName + "__RoomPoints", suffix))
                {
                    // write all of the data to a CSV file (overrwite existing file; no concept of appending)
                    using (var stream = new CSVExportUtil.CsvFileWriter(CSVExportUtil.GetFilePath()))
                    {
                        // write the headers
                        stream.WriteRow(rmrHdr);

                        foreach (List<string> line in rmrws)
                            stream.WriteRow(line);
                    }
                }

                if (doAvg && rmavgrws.Any() && CSVExportUtil.SetFileName(runName + "__RoomAvg", suffix))
                {
                    // write all of the data to a CSV file (overrwite existing file; no concept of appending)
                    using (var stream = new CSVExportUtil.CsvFileWriter(CSVExportUtil.GetFilePath()))
                    {
                        // write the headers
                        stream.WriteRow(rmaHdr);

                        foreach (List<string> line in rmavgrws)
                            stream.WriteRow(line);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception in any file skips the files after it, while files already written
                // stay on disk.
                RDALogger.LogMessage(RDALogger.MainLog, "**CSV export failed.", RDALogger.LogType.Error);

                // As for a failed SPD export, the user sees a dialog holding the exception message.
                Autodesk.Revit.UI.TaskDialog mainDialog = new Autodesk.Revit.UI.TaskDialog(Properties.Resources.Title);
                mainDialog.TitleAutoPrefix = false;
                mainDialog.MainInstruction = Properties.Resources.WarnFailedSPD + " " + ex.Message;
                mainDialog.Show();
            }
        }

        /// <summary>
        /// Returns the whole CSV as one string. The header row carries the two given times,
        /// formatted through ResultsDataUtil with the Perez sky model name, with standard times
        /// unless userDefinedTimes is set. One row follows per result point for each level that has
        /// results. Rows are joined with the platform newline, with none after the last row.
        /// </summary>
        public static string FormatResultsForCsv(Document doc, string time1, string time2, AnalysisRunInfoLive runJobsInfo, bool userDefinedTimes)
        {
            string strLine = "";

            try
            {
                List<string> resultsLines = new List<string>();

                resultsLines.Add(string.Format("{0},{1},{2},{3},{4},{5}",
                    Properties.Resources.Level,
                    Properties.Resources.X,
                    Properties.Resources.Y,
                    Properties.Resources.Z,
                    ResultsDataUtil.GetDateTimeStringFormatted(time1, !userDefinedTimes, "Perez", true),
                    ResultsDataUtil.GetDateTimeStringFormatted(time2, !userDefinedTimes, "Perez", true)));

                // Levels are taken in collector order with no sorting, so rows are grouped by
                // level in that order.
                FilteredElementCollector levelsInDocument = new FilteredElementCollector(doc).OfClass(typeof(Level));
                foreach (Level level in levelsInDocument.ToElements())
                {
                    IList<ResultPointBase> ptResults = null;
                    // TryGetValue leaves ptResults null for a level without results, and the check
                    // below uses that to skip the level.
                    runJobsInfo.ResultsDataMgr.LevelResultsMap.TryGetValue(level.Id, out ptResults);

                    // there might not be any analysis results for a level; if so, just move to the next analysis level
                    if (null != ptResults)
                    {
                        // Coordinates use the general format of the invariant culture, so the
                        // number of decimals is not fixed, unlike the F2 format in AddResultsToLists.
                        foreach (DaylightingResultPoint ptResult in ptResults)
                        {
                            // Passing the invariant culture to Format also makes the illuminance
                            // values use a dot as the decimal separator, so no comma inside a
                            // number can split a column.
                            resultsLines.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}",
                                level.Name,
                                ptResult.Location.X.ToString(CultureInfo.InvariantCulture),
                                ptResult.Location.Y.ToString(CultureInfo.InvariantCulture),
                                ptResult.Location.Z.ToString(CultureInfo.InvariantCulture),
                                ptResult.Illuminance1, ptResult.Illuminance2));
                        }
                    }
                }

                // Any exception above is logged and passed on to the caller, so no empty or partial
                // table is returned.
                strLine = string.Join(System.Environment.NewLine, resultsLines);
            }
            catch (Exception ex)
            {
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(Properties.Resources.ExceptionLogMessage, ex.Message), RDALogger.LogType.Error);
                throw;
            }

            return strLine;
        }

        /// <summary>
        /// The header row is Level, X, Y and Z from the resources, followed by the given headers
        /// joined with commas and written as given. Example: headers "9:00" and "15:00" end the row
        /// with 9:00,15:00.
        /// </summary>
        public static string FormatResultsForCsv(Document doc, List<string> headerList, AnalysisRunInfoLive runJobsInfo)
        {
            string strLine = "";

            try
            {
                List<string> resultsLines = new List<string>();

                string headers = string.Join(",", headerList);

                resultsLines.Add(string.Format("{0},{1},{2},{3},{4}",
                    Properties.Resources.Level,
                    Properties.Resources.X,
                    Properties.Resources.Y,
                    Properties.Resources.Z,
                    headers));

                FilteredElementCollector levelsInDocument = new FilteredElementCollector(doc).OfClass(typeof(Level));
                foreach (Level level in levelsInDocument.ToElements())
                {
                    IList<ResultPointBase> ptResults = null;
                    runJobsInfo.ResultsDataMgr.LevelResultsMap.TryGetValue(level.Id, out ptResults);

                    // there might not be any analysis results for a level; if so, just move to the next analysis level
                    if (null != ptResults)
                    {
                        foreach (DaylightingResultPoint ptResult in ptResults)
                        {
                            // The data rows match the other overloads: level name, the three
                            // coordinates, and the two illuminance values, all in the invariant
                            // culture.
                            resultsLines.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}",
                                level.Name,
                                ptResult.Location.X.ToString(CultureInfo.InvariantCulture),
                                ptResult.Location.Y.ToString(CultureInfo.InvariantCulture),
                                ptResult.Location.Z.ToString(CultureInfo.InvariantCulture),
                                ptResult.Illuminance1, ptResult.Illuminance2));
                        }
                    }
                }

                strLine = string.Join(System.Environment.NewLine, resultsLines);
            }
            catch (Exception ex)
            {
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(Properties.Resources.ExceptionLogMessage, ex.Message), RDALogger.LogType.Error);
                throw;
            }

            return strLine;
        }

        /// <summary>
        /// Builds the headers from the run itself: each of the first two environments gives its
        /// time, formatted with that environment's own sky model type.
        /// </summary>
        public static string FormatResultsForCsv(Document doc, AnalysisRunInfoLive runJobsInfo)
        {
            string strLine = "";

            try
            {
                List<string> resultsLines = new List<string>();

                List<string> headerList = new List<string>();
                // Standard times are used only for LEED2009 and LEEDv40 runs without user-defined
                // times; every other case passes false.
                bool useStandardTimes = !runJobsInfo.UserDefinedTimes && (runJobsInfo.AnalysisType == AnalysisType.LEED2009 || runJobsInfo.AnalysisType == AnalysisType.LEEDv40);
                // Each point holds the values of the first two environments only, so only their
                // times are headers.
                foreach (InsightRaaS.Environment env in runJobsInfo.Environments.Take(2))
                {
                    string model = env.SkyModel.Type;

                    // write out all time/term-sets
                    headerList.Add(ResultsDataUtil.GetDateTimeStringFormatted(env.Time, useStandardTimes, model, true));
                }
                // join list as row headers
                string headers = string.Join(",", headerList);

                resultsLines.Add(string.Format("{0},{1},{2},{3},{4}",
                    Properties.Resources.Level,
                    Properties.Resources.X,
                    Properties.Resources.Y,
                    Properties.Resources.Z,
                    headers));

                FilteredElementCollector levelsInDocument = new FilteredElementCollector(doc).OfClass(typeof(Level));
                foreach (Level level in levelsInDocument.ToElements())
                {
                    IList<ResultPointBase> ptResults = null;
                    runJobsInfo.ResultsDataMgr.LevelResultsMap.TryGetValue(level.Id, out ptResults);

                    // there might not be any analysis results for a level; if so, just move to the next analysis level
                    if (null != ptResults)
                    {
                        foreach (DaylightingResultPoint ptResult in ptResults)
                        {
                            // Same rows as the other overloads, so only the header row depends on
                            // which overload is called.
                            resultsLines.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}",
                                level.Name,
                                ptResult.Location.X.ToString(CultureInfo.InvariantCulture),
                                ptResult.Location.Y.ToString(CultureInfo.InvariantCulture),
                                ptResult.Location.Z.ToString(CultureInfo.InvariantCulture),
                                ptResult.Illuminance1, ptResult.Illuminance2));
                        }
                    }
                }

                strLine = string.Join(System.Environment.NewLine, resultsLines);
            }
            catch (Exception ex)
            {
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(Properties.Resources.ExceptionLogMessage, ex.Message), RDALogger.LogType.Error);
                throw;
            }

            return strLine;
        }
        #endregion
    }
}
