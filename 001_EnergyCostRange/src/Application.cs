/*
 * Adds a ribbon button that opens the heating and cooling loads command, and looks up and
 * downloads the simulation results for the active model. On startup it finds or creates the add-in
 * panel and registers a push button that points at the ShowEpLoads command in this same assembly.
 * GetEpSimResults reads the model's stored identifiers through RevitApiHelper, resolves a run id
 * and asks RestApi for the run's status, then downloads the results zip into a per-user folder
 * once the run has finished. It stores the UIApplication and the RestApi client in static fields,
 * and GetECRuserFilePath reads that UIApplication, so it must come after a GetEpSimResults call.
 * The background-worker handlers poll a run's status every three seconds and log its progress.
 */
using Autodesk.Revit.UI;
using System.Linq;
using System;
using System.Reflection;
using System.ComponentModel;
using EnergyCostRange.Models;
using EnergyCostRange.GbsApi;
using EnergyCostRange.GbsApi.DataContracts;
using System.IO;

using System.Globalization;
using EnergyCostRange.Helpers;

namespace EnergyCostRange
{
    public class Application : IExternalApplication
    {
        /// <summary>
        /// Set only in OnStartup. The commands create a fresh instance when it is still null, and
        /// that instance works because the state it needs is static.
        /// </summary>
        internal static Application ThisApp = null;
        static readonly BackgroundWorker Bw = new BackgroundWorker();
        static ECRModel _ecrModel = new ECRModel();

        /// <summary>
        /// Full path of this DLL. The push button uses it so that Revit loads the command class
        /// from this same assembly.
        /// </summary>
        static readonly string AssemblyName = Assembly.GetExecutingAssembly().Location;
        /// <summary>
        /// Computed as "&lt;assembly path&gt;.config". GetEpSimResults fills it in again if
        /// OnStartup has not run.
        /// </summary>
        static string _configFileName = null;

        /// <summary>
        /// Assigned by GetEpSimResults, and GetECRuserFilePath dereferences it, so calling that
        /// method first would hit a null.
        /// </summary>
        static UIApplication _uiApp;
        static LogCommentToJournal _log;
        static RestApi _api;

        private const string PluginName = "Insight";
        public Result OnShutdown(UIControlledApplication application) { return Result.Succeeded; }

        public Result OnStartup(UIControlledApplication application)
        {
            _configFileName = GetType().Assembly.Location + ".config";

            // Set the singleton for the Ribbon UI Data Controller
            ThisApp = this;
            _ecrModel = new ECRModel();


            // Name of the Revit panel where editors will be added
            var panel = application.GetRibbonPanels(Tab.AddIns).FirstOrDefault(p => p.Name == PluginName);
            // Reuses an existing Add-Ins panel with the same name rather than adding a second one.
            if (panel == null) panel = application.CreateRibbonPanel(Tab.AddIns, PluginName);

            // Files
            var directory = Path.GetDirectoryName(GetType().Assembly.Location);

            // command info
            var showECRdata = new PushButtonData("Heating and Cooling Loads Button", "Heating and\nCooling Loads", AssemblyName, "EnergyCostRange.ShowEpLoads");

            var largeIcon = "heating_and_cooling.ico";
            // The icon is read from the Resources folder next to the assembly.
            var largeIconImage = new System.Windows.Media.Imaging.BitmapImage(new Uri($@"{directory}\Resources\{largeIcon}"));

            showECRdata.Image = largeIconImage;
            // The same bitmap serves as both the small and the large button image.
            showECRdata.LargeImage = largeIconImage;

            showECRdata.ToolTip = $"View the heating and cooling load information in the energy analytical model.";
            showECRdata.LongDescription = $"Heating and cooling loads are calculated using EnergyPlus simulation for winter and summer design conditions.";

            ContextualHelp ch = new ContextualHelp(ContextualHelpType.Url, "http://www.autodesk.com");
            showECRdata.SetContextualHelp(ch);

            // Add in the Revit panel
            panel.AddItem(showECRdata);


            return Result.Succeeded;
        }

        /// <summary>
        /// Returns "&lt;user add-ins folder&gt;\ECR\" with a trailing backslash and creates the
        /// folder when it is missing. If creation throws, it falls back to the parent of the local
        /// application-data folder, which has no ECR subfolder and is not created here.
        /// </summary>
        public string GetECRuserFilePath()
        {
            string filepath = _uiApp.Application.CurrentUserAddinsLocation + "\\ECR\\";

            try
            {
                if (!Directory.Exists(filepath))
                {
                    Directory.CreateDirectory(filepath);
                }

                return filepath;
            }
            catch
            {
                return Directory.GetParent(Environment.
                    GetFolderPath(Environment.SpecialFolder.LocalApplicationData)).FullName;
            }
        }


        /// <summary>
        /// Returns the path of the downloaded results zip, "inprocess" when the run is not
        /// finished, or "" when the model has no stored info, no run id above zero or its run failed.
        /// </summary>
        public string GetEpSimResults(UIApplication uiapp)
        {
            // Stays "" when there is no stored model info, no positive run id, or a run that
            // reports "Failed".
            string results = "";
            if (_configFileName == null)
            {
                _configFileName = GetType().Assembly.Location + ".config";
            }


            _uiApp = uiapp;
            // A new client is built on each call, bound to the current UIApplication and the
            // config file.
            _api = new RestApi(_configFileName, _uiApp);

            RevitApiHelper rapiHelper = new RevitApiHelper(uiapp);
            Guid? dashboardToken = null;
            int? ecrModelId = 0;
            // The out values are only used when the model carries stored info.
            if (rapiHelper.DoesModelInfoExist(out ecrModelId, out dashboardToken))
            {
                int runId = 0;
                // A stored model id takes precedence, and the dashboard token is only tried when
                // there is no model id.
                if (ecrModelId.HasValue)
                {
                    runId = RestApi.GetRunIdByModelId(ecrModelId.Value).runId;
                }
                else if (dashboardToken != null) 
                {
                    runId = RestApi.GetRunIdByDashboardToken((Guid)dashboardToken).runId;
                }

                // A zero run id means neither lookup produced a run, so the result stays "".
                if (runId > 0)
                {
                    var runStatus = _GetRunStatus(runId);
                    // A "Failed" run leaves "" (no results); any other status than "Finished" is
                    // reported to the caller as "inprocess".
                    if (runStatus.status.Equals("Finished"))
                    {
                        // The zip is written into the per-user folder, and whatever
                        // GetEpLoadsResultsZip returns becomes the result.
                        string filepath = GetECRuserFilePath();
                        results = _api.GetEpLoadsResultsZip(runId, filepath);
                    }
                    else if (!runStatus.status.Equals("Failed"))
                        results = "inprocess"; 
                }
            }


            return results;
        }

        #region Private Methods
        /// <summary>
        /// Poll the simulation status of the Run until it is done.
        /// </summary>
        static void _bw_CheckRunStatus(object sender, DoWorkEventArgs e)
        {
            // Honours a cancellation that was requested before any polling has started.
            if (Bw.CancellationPending) { e.Cancel = true; return; }

            var runId = (int)e.Argument;
            _log.LogInfo($"Checking Status for RunId: {runId}");
            var runStatus = _GetRunStatus(runId);
            // Keeps polling while steps remain and the status is neither terminal value; either
            // "Failed" or "Finished" ends the loop at once.
            while (runStatus.currentStep < runStatus.totalSteps && (runStatus.status != "Failed" && runStatus.status != "Finished"))
            {
                // Progress as a percentage, for example currentStep 3 of totalSteps 12 gives 25.
                double percentComplete = ((double)runStatus.currentStep / runStatus.totalSteps) * 100;
                _log.LogInfo($"[{runId}] RunStatusPercent: " + percentComplete.ToString(CultureInfo.InvariantCulture) + " Detail:" + runStatus.status);

                runStatus = _GetRunStatus(runId);

                //Start polling
                _log.LogInfo($"[{runId}] _bw sleeping for 3 secs");
                // Waits three seconds between status requests. This blocks only the worker thread
                // that runs the loop.
                System.Threading.Thread.Sleep(3000);
                _log.LogInfo($"[{runId}] Done_bw sleeping for 3 secs");
            }

            if (runStatus.status == "Failed")
            {
                _log.LogInfo($"[{runId}] Status Detail:" + runStatus.status);
                // A failed run cancels the worker after logging the status.
                Bw.CancelAsync();
                return;
            }
            else if (runStatus.status == "Finished")
            {
                _log.LogInfo($"[{runId}] Status Detail:" + runStatus.status);
            }
        }

        /// <summary>
        /// Logs the reported progress of the status check.
        /// </summary>
        static void _bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _log.LogInfo($"RunStatusPercent: {e.ProgressPercentage} Detail:{e.UserState}");
        }

        static void _bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _log.LogInfo("_bw worker to check status done.");
        }

        /// <summary>
        /// Thin wrapper over RestApi.GetSimulationStatus, shared by GetEpSimResults and the polling
        /// loop.
        /// </summary>
        static RunStatus _GetRunStatus(int runId)
        {
            return RestApi.GetSimulationStatus(runId);
        }
        #endregion
    }
}
