using Autodesk.Ecotect.EcotectServices;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace InsolationAnalysis
{
    /// <summary>
    /// This is the Insolation Analysis Model class
    /// </summary>
    public class InsolationAnalysisModel
    {
        /// <summary>
        /// This manages the analyze Face selection
        /// </summary>
        private AnalyzeFacesMgr m_AnalyzeFacesMgr = null;

        /// <summary>
        /// This manages the shading mask
        /// </summary>
        private ShadingMaskMgr m_ShadingMaskMgr = null;

        /// <summary>
        /// This manages the Calculation points
        /// </summary>
        private CalculationPointMgr m_calculationPointMgr = null;

        /// <summary>
        /// This manages the analysis.
        /// </summary>
        private AnalysisMgr m_AnalysisMgr = null;

        /// <summary>
        /// This manages the visualization
        /// </summary>
        private VisualizationMgr m_VisualizationMgr = null;

        /// <summary>
        /// This manages the image extract and save
        /// </summary>
        private SaveImageToProjectMgr m_SaveImageToProjectMgr = null;

        /// <summary>
        /// This manages the calculation presets
        /// </summary>
        private CalculationPresets m_CalculationPresets = null;

        /// <summary>
        /// This manages the revitMemoryModel;
        /// </summary>
        private UIMemoryModelMgr m_UIMemoryModelMgr = null;

        /// <summary>
        /// This allows the revit API to call the model function in the idle thread.
        /// </summary>
        private ExternalEventMgr m_externalEventMgr = null;

        /// <summary>
        /// The analysis package
        /// </summary>
        private AnalysisPackage m_AnalysisPackage = null;

        /// <summary>
        /// The uiapplication controller used for Revit initialization
        /// </summary>
        private UIControlledApplication m_ControlledApp;

        /// <summary>
        /// Weather Station name
        /// </summary>
        private string m_weatherStationName;

        /// <summary>
        /// Weather Data reader
        /// </summary>
        private ClimateData.ClimateServerUtil m_climateData;
        /// <summary>
        /// Last Analysis' document guid
        /// </summary>
        private string m_lastAnalysisDocumentGuid;

        /// <summary>
        /// The path name of the weather data file.
        /// </summary>
        private string m_weatherDataFile;

        /// <summary>
        /// The last location's longitude
        /// </summary>
        private double m_lastLocationLongitude;

        /// <summary>
        /// The last location's latitude
        /// </summary>
        private double m_lastLocationLatitude;

        /// <summary>
        /// The ShadingMaskChanged flag since last analysis.
        /// </summary>
        private Dictionary<string, bool> m_ShadingMaskChangedSinceAnalysisDict = new Dictionary<string, bool>();

        /// <summary>
        /// Flag to avoid nested call for displayStationDistanceWarning.
        /// </summary>
        private bool m_bNestedCall;

        public event ActiveViewChangedEventHandler ActiveViewChanged;

        public event SunSettingsChangedEventHandler SunSettingsChanged;

        public event DisplayStyleChangedEventHandler DisplayStyleChanged;

        /// <summary>
        /// The constructor to the model file.
        /// </summary>
        public InsolationAnalysisModel()
        {
            m_AnalyzeFacesMgr = new AnalyzeFacesMgr();
            m_ShadingMaskMgr = new ShadingMaskMgr();
            m_calculationPointMgr = new CalculationPointMgr();
            m_AnalysisMgr = new AnalysisMgr();
            m_VisualizationMgr = new VisualizationMgr();
            m_SaveImageToProjectMgr = new SaveImageToProjectMgr();
            m_externalEventMgr = new ExternalEventMgr();
            m_CalculationPresets = new CalculationPresets();
            m_UIMemoryModelMgr = new UIMemoryModelMgr();
        }

        /// <summary>
        /// Request for analysis
        /// </summary>
        /// <param name="view">The view to display result</param>
        /// <param name="calcSetting">The internal used calculation settings</param>
        public void Analyze(View view, CalculationSetting calcSetting)
        {
            // A new analysis is only queued when this view is not already calculating; a repeated
            // request during a run is dropped silently.
            EnumCalculationStatus calcStatus = m_AnalysisMgr.GetCalculationStatus(view.UniqueId);
            if (EnumCalculationStatus.Calculating != calcStatus)
            {
                // Only one package is kept, so starting an analysis on another view replaces the
                // package that the Stop methods act on.
                m_AnalysisPackage = new AnalysisPackage(this, view, calcSetting);
                // The work runs through the external event so that the Revit API is called from
                // its idle context, not from this caller.
                m_externalEventMgr.Raise(ExternalEventTaskType.Analyze, new object[] { m_AnalysisPackage });
            }
        }

        /// <summary>
        /// Ends the current package, either cancelling it (false) or finishing it (true), and
        /// records its document as the last analysed one. Does nothing when no package exists.
        /// </summary>
        public void StopAnalysis(bool bFinishAnalysis)
        {
            if (null != m_AnalysisPackage)
            {
                if (!bFinishAnalysis)
                {
                    m_AnalysisPackage.StopAnalysis();
                }
                else
                {
                    m_AnalysisPackage.FinishAnalysis();
                }

                // UpdateSelectedFaces compares against this identifier to decide whether the
                // shading mask must be rebuilt for a different document.
                m_lastAnalysisDocumentGuid = DocumentUtility.GetDocumentIdentifier(m_AnalysisPackage.View.Document); 
            }
        }

        /// <summary>
        /// Stops the current package only if it belongs to the document with the given identifier.
        /// </summary>
        public void StopAnalysisOnDocument(string documentGuid)
        {
            if (null != m_AnalysisPackage)
            {
                if (documentGuid == DocumentUtility.GetDocumentIdentifier(m_AnalysisPackage.View.Document))
                {
                    m_AnalysisPackage.StopAnalysis();
                    // give one chance to test into the closing flow
                    System.Threading.Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Stops the current package when its view is among the given element ids.
        /// </summary>
        public void StopAnalysisIfViewDeleted(ICollection<ElementId> ids)
        {
            if (null != m_AnalysisPackage)
            {
                if (true == ids.Contains(m_AnalysisPackage.ViewId))
                {
                    m_AnalysisPackage.StopAnalysis();
                    // give one chance to test into the closing flow
                    System.Threading.Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Update the faces selected to analyze
        /// </summary>
        /// <param name="selectedFaces">The face selection.</param>
        public void UpdateSelectedFaces(
            View view,
            IList<Reference> selectedFaces)
        {
            // see whether the document is different
            string documentGuid = DocumentUtility.GetDocumentIdentifier(view.Document);
            // Switching to a different document forces a shading mask rebuild for it.
            if (m_lastAnalysisDocumentGuid != documentGuid)
            {
                SetShadingMaskChangedSinceAnalysis(documentGuid, true);
            }

            m_AnalyzeFacesMgr.SetFaceMap(view.UniqueId, selectedFaces);
            // A document with no flag stored counts as changed, so its first selection always
            // rebuilds the mask.
            if (true == GetShadingMaskChangedSinceAnalysis(DocumentUtility.GetDocumentIdentifier(view.Document)))
            {
                m_ShadingMaskMgr.Update(view.Document, view);
            }
        }
        #region Weather Data
        /// <summary>
        /// Check the weather station to see whether it is valid.
        /// </summary>
        /// <param name="document">The Revit Document.</param>
        /// <returns>Whether the station is valid.</returns>
        /// <remarks>
        /// If the weather station is far from the project, ask the user whether they
        /// wants to change to another weather station near its location.
        /// </remarks>
        public bool ValidWeatherStation(Document document)
        {
            // A failed download or a bad station name ends the check before the file is read.
            if (!UpdateWeatherFile(document))
            {
                return false;
            }
            if (File.Exists(m_weatherDataFile))
            {
                double revitLat = document.SiteLocation.Latitude;
                double revitLon = document.SiteLocation.Longitude;
                EnumResultLoadWeatherData loadResult = default(EnumResultLoadWeatherData);
                WeatherData wd = new WeatherData();
                wd.loadFile_WEA(m_weatherDataFile, 0, ref loadResult);
                // Only the default enum value counts as a successful load; any other result makes
                // the station invalid.
                if (default(EnumResultLoadWeatherData) == loadResult)
                {
                    SolarPositionNew solarPos = new SolarPositionNew();
                    solarPos.setLocation(wd.getLatitudeInRadians(), wd.getLongitudeInRadians());
                    // A station more than 80000 from the site asks the user, unless this call is
                    // nested inside an earlier warning.
                    if (solarPos.calculateDistanceFrom(revitLat, revitLon) > 80000.0 && !m_bNestedCall)
                    {
                        return displayStationDistanceWarning(document);
                    }
                    if (m_bNestedCall)
                    {
                        // The nested flag is cleared once a nested call completes, so the next
                        // check can warn again.
                        m_bNestedCall = false;
                    }
                    return true;
                }
                return false;
            }
            else
            {
                // cannot find weather file, do you want to update?
                return false;
            }
        }

        /// <summary>
        /// Update the weather file using the Thor service.
        /// </summary>
        /// <param name="document">The Revit Document.</param>
        /// <remarks>
        /// Update the weather file using the document's weather station name.
        /// </remarks>
        public bool UpdateWeatherFile(Document document)
        {
            string weatherStationName = document.SiteLocation.WeatherStationName;
            // The same station as last time reuses the cached file path and downloads nothing.
            if (weatherStationName == m_weatherStationName)
            {
                return true;
            }
            try
            {
                string[] tokens = weatherStationName.Split('_');
                // Station names must have exactly two parts split by '_'. A bad name is still
                // accepted while the default file is active.
                if (2 != tokens.Length)
                {
                    if ("53148_XXXX" == m_weatherStationName)
                    {
                        // use default
                        return true;
                    }
                    // This is caught below, which falls back to the default weather file.
                    throw new Exception("Bad WeatherStationName: " + weatherStationName);
                }
                string tempFilePath = System.IO.Path.GetTempPath() + "\\MRA\\";
                try
                {
                    if (!System.IO.Directory.Exists(tempFilePath))
                    {
                        System.IO.Directory.CreateDirectory(tempFilePath);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    throw;
                }
                catch (Exception)
                {
                    throw;
                }
                string weatherDataFilePath = weatherStationName + ".mra";
                weatherDataFilePath = tempFilePath + weatherDataFilePath;
                // A file already in the temp folder is reused; the service is only asked when it
                // is missing.
                if (!System.IO.File.Exists(weatherDataFilePath))
                {
                    // Both tokens must parse as integers; otherwise FormatException goes to the
                    // fallback below.
                    int usafNumber = int.Parse(tokens[0]);
                    int wbanNumber = int.Parse(tokens[1]);
                    string key = GetThorKey();
                    string secret = GetThorSecret();
                    string serialnum = GetThorSerialNumber();
                    ThorClient.Thor thor = new ThorClient.Thor(key, secret, serialnum);
                    byte[] buffer = thor.GetWeatherFileData(usafNumber,
                                                            wbanNumber,
                                                            ThorClient.EnumWeatherFileFormat.API);

                    try
                    {
                        using (System.IO.FileStream fs = new System.IO.FileStream(weatherDataFilePath, System.IO.FileMode.Create))
                        {
                            fs.Write(buffer, 0, buffer.Length);
                        }
                    }
                    catch (Exception)
                    {
                        // A write that fails deletes the partial file, so a truncated file is not
                        // reused on the next call, and goes to the fallback below.
                        System.IO.File.Delete(weatherDataFilePath);
                        throw;
                    }
                }
                // Recorded only when the file is there, so the next call with this station returns
                // true at once.
                m_weatherStationName = weatherStationName;
                m_weatherDataFile = weatherDataFilePath;
                UpdateAnalysisResultsIfRequired(document.ActiveView, false);
                return true;
            }
            catch
            {
                // Any failure goes to the bundled default file. False is returned only when that
                // file is also missing.
                if (UseDefaultWeatherFile())
                {
                    TaskDialog.Show(Properties.Resources.Information,
                                    Properties.Resources.UsingDefaultWeatherDataFile,
                                    TaskDialogCommonButtons.Ok,
                                    TaskDialogResult.Ok);
                    return true;
                }
                else
                {
                    TaskDialog.Show(Properties.Resources.Information,
                                    Properties.Resources.GetWeatherDataError,
                                    TaskDialogCommonButtons.Ok,
                                    TaskDialogResult.Ok);
                    return false;
                }
            }
        }
        #endregion // Weather Data

        /// <summary>
        /// Get the valid Weather Station Id
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="weatherStationId">The weather station id to return</param>
        /// <returns></returns>
        private static bool GetWeatherStationId(Document doc, out string weatherStationId)
        {
            // bUseAPI is constant true, so maxRepos is always cUncached (20).
            const bool bUseAPI = true;
            const int cNotCached = 1;
            const int cUncached = 20;

            // Starts empty so every path out, including exceptions, leaves a defined value.
            weatherStationId = "";

            try
            {
                weatherStationId = doc.SiteLocation.WeatherStationName;
                // Keeps only the part before the first '_' as the station id.
                int us = weatherStationId.IndexOf("_");
                if (us >= 0)
                {
                    weatherStationId = weatherStationId.Substring(0, us);
                }
                //Eliminate 'Invalid ThorClient Stations'
                int stationNumber;
                if (int.TryParse(weatherStationId, out stationNumber))
                {
                    // This id is handled as the default station; the user picks between keeping
                    // it, the nearest station, or cancelling.
                    if ("53159" == weatherStationId) //Boston, MA - seems to be the Revit default Weather Station
                    {
                        if (true == ExtComCall.useDefaultStationId)
                        {
                            return true;
                        }
                        if (true == ExtComCall.showDefaultStationIdForm)
                        {
                            TaskDialog taskDialog = new TaskDialog("Weather Station ID")
                            {
                                MainInstruction = "Project Location uses Default Weather Station",
                                MainContent = "The default Weather Station data for Boston, MA, USA\n" +
                                "is defined for the project.  A Weather Station near the\n" +
                                "Project location should be selected using the\n" +
                                "'Internet Mapping Service' tab of the 'Location' dialog.\n" +
                                "\n" +
                                "Click 'Yes' to automatically choose the closest Weather Station.\n" +
                                "Click 'OK' to use this default weather station.\n" +
                                "Click 'Cancel' to cancel and set Project Location yourself.",
                                CommonButtons = TaskDialogCommonButtons.Ok | TaskDialogCommonButtons.Cancel | TaskDialogCommonButtons.Yes,
                                DefaultButton = TaskDialogResult.Yes,
                                VerificationText = "Do not ask again",
                                AllowCancellation = false,
                            };
                            TaskDialogResult td = taskDialog.Show();
                            // Ticking "Do not ask again" turns the prompt off; an already disabled
                            // prompt stays disabled.
                            ExtComCall.showDefaultStationIdForm = !taskDialog.WasVerificationChecked() && ExtComCall.showDefaultStationIdForm;
                            if (TaskDialogResult.Yes == td)
                            {
                                ExtComCall.showDefaultStationIdForm = false;
                                ExtComCall.useDefaultStationId = false;
                                ExtComCall.useNearestStationId = true;
                                ExtComCall.showSelectNearestStnForm = false;
                            }
                            else if (TaskDialogResult.Cancel == td)
                            {
                                return false;
                            }
                            else
                            {
                                ExtComCall.showDefaultStationIdForm = false;
                                ExtComCall.useDefaultStationId = true;
                                return true;
                            }
                        }
                        else
                        {
                            // With the prompt disabled and the default not accepted, the id is
                            // cleared so the nearest station search below runs.
                            weatherStationId = "";
                        }
                    }
                    else
                    {
                        // Any other numeric id is accepted as is.
                        return true;
                    }
                }
                else
                {
                    // An id that is not numeric is cleared and looked up by location instead.
                    weatherStationId = "";
                }
                if (true == ExtComCall.showSelectNearestStnForm)
                {
                    TaskDialog taskDialog = new TaskDialog("Weather Station ID")
                    {
                        MainInstruction = "Project Weather Station ID is Invalid",
                        MainContent = "The Project Weather Station ID is invalid.\n" +
                        "This can happen if:\n" +
                        "  - Weather Station was not set using 'Internet Mapping Service'\n" +
                        "    in the Location dialog.  You must have an internet connection\n" +
                        "    to populate the list of Weather Stations for the mapped location.\n" +
                        "  - Project Location is set by 'Get Location From Survey Point'\n" +
                        "    using a shared Survey Point DWG file.\n" +
                        "\n" +
                        "Click 'OK' to automatically select the closest Weather Station.\n" +
                        "Click 'Cancel' to cancel and set Project Location yourself.",
                        CommonButtons = TaskDialogCommonButtons.Ok | TaskDialogCommonButtons.Cancel,
                        DefaultButton = TaskDialogResult.Ok,
                        VerificationText = "Do not ask again",
                        AllowCancellation = false,
                    };
                    TaskDialogResult td = taskDialog.Show();
                    ExtComCall.showSelectNearestStnForm = !taskDialog.WasVerificationChecked() && ExtComCall.showSelectNearestStnForm;
                    if (TaskDialogResult.Ok == td)
                    {
                        ExtComCall.useNearestStationId = true;
                        ExtComCall.showSelectNearestStnForm = false;
                    }
                    else if (TaskDialogResult.Cancel == td)
                    {
                        return false;
                    }
                }
                // An empty id always triggers the nearest station search, whatever the flags say.
                if (true == ExtComCall.useNearestStationId || string.IsNullOrEmpty(weatherStationId))
                {
                    // Site coordinates are stored in internal units and converted to decimal
                    // degrees for the station query.
                    double lat = UnitUtils.ConvertFromInternalUnits(doc.SiteLocation.Latitude,
                                                                    DisplayUnitType.DUT_DECIMAL_DEGREES);

                    double lon = UnitUtils.ConvertFromInternalUnits(doc.SiteLocation.Longitude,
                                                                    DisplayUnitType.DUT_DECIMAL_DEGREES);

                    const int maxEntries = 1;
                    int maxRepos;
                    if (bUseAPI)
                    {
                        maxRepos = cUncached;
                    }
                    else
                    {
                        maxRepos = cNotCached;
                    }

                    //Get Thor information
                    ThorClient.ThorReference.Station baseStationInfo = new ThorClient.ThorReference.Station();
                    // 999999 marks that no station has been picked yet.
                    baseStationInfo.stationId = 999999;
                    string key = GetThorKey();
                    string secret = GetThorSecret();
                    string serialnum = GetThorSerialNumber();
                    //Find nearest THOR stations
                    ThorClient.Thor thor = new ThorClient.Thor(key, secret, serialnum);
                    ThorClient.ThorReference.Station[] stations = thor.GetStations(
                        (float)lat,
                        (float)lon,
                        maxRepos,
                        ThorClient.EnumStationType.Both);

                    if (maxEntries == 1)
                    {
                        foreach (ThorClient.ThorReference.Station station in stations)
                        {
                            // The first station with a non-zero staType is preferred; if none has
                            // one, the first result is taken.
                            if (station.staType != 0)
                            {
                                baseStationInfo = station;
                                break;
                            }
                        }
                        if (999999 == baseStationInfo.stationId)
                        {
                            // Throws when the query returns no stations; the catch below turns
                            // that into false.
                            baseStationInfo = stations[0];
                        }
                    }
                    else
                    {
                        baseStationInfo = stations[0];
                    }

                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            // Reached only when the default-station prompt is disabled and a valid id was kept.
            return false;
        }

        /// <summary>
        /// This function will use the default weather file if the weather is not available.
        /// </summary>
        /// <returns>Whether we are able to find the default weather data file.</returns>
        private bool UseDefaultWeatherFile()
        {
            // The default file sits next to the add-in assembly and is named default.wea.
            string strPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "default" + ".wea";
            if (File.Exists(strPath))
            {
                // This name matches the check in UpdateWeatherFile that lets a malformed station
                // name keep the default file.
                m_weatherStationName = "53148_XXXX";
                m_weatherDataFile = strPath;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Use default weather file and update results to view.
        /// </summary>
        /// <param name="doc">Revit Document.</param>
        /// <returns>Whether the default weather file is used successfully.</returns>
        public bool UseDefaultWeatherFileAndUpdateResults(Document doc)
        {
            // False when the default file is missing.
            bool useDefault = UseDefaultWeatherFile();
            m_lastLocationLongitude = doc.SiteLocation.Longitude;
            m_lastLocationLatitude = doc.SiteLocation.Latitude;
            UpdateAnalysisResultsIfRequired(doc.ActiveView, false);
            return useDefault;
        }

        /// <summary>
        /// This function resets the results of the view when the analysis
        /// is not forced and AutoUpdate is not set.
        /// </summary>
        /// <param name="view">The Revit view.</param>
        /// <param name="forceAnalyze">If user clicks calculate button.</param>
        public void UpdateAnalysisResultsIfRequired(View view, bool forceAnalyze)
        {
            // Results are only reset for an existing view with a memory model, and only when the
            // run is not forced and auto update is off.
            if (null == view)
            {
                return;
            }
            UIMemoryModel memoryModel = UIMemoryModelMgr.GetMemoryModelForView(view);
            if (null == memoryModel)
            {
                return;
            }
            if (!forceAnalyze)
            {
                if (!memoryModel.CalcSetting.AutoUpdateResults)
                {
                    VisualizationMgr.ResetSpatialFieldManager(view);
                    return;
                }
            }
        }

        /// <summary>
        /// Analyze the selected faces of the view with its saved calculation setting.
        /// </summary>
        /// <param name="view">The Revit view.</param>
        public void AnalyzeView(View view)
        {
            // Leaves without analysing when CheckViewStyle returns true.
            if (Singleton<Form_Insolation>.GetInstance().CheckViewStyle())
            {
                return;
            }
            try
            {
                // get the CalculationSetting from saved memory model
                UIMemoryModel memoryModel = UIMemoryModelMgr.GetMemoryModelForView(view);
                if (null != memoryModel)
                {
                    // first we need to check if the face set got any invalid edited face
                    IList<Reference> faceRefs = memoryModel.GetValidSelectedFaces();
                    if (0 == faceRefs.Count)
                    {
                        // empty selection do not trigger analysis
                        return;
                    }
                    // More than 1000 faces after a selection change asks for confirmation first,
                    // since large runs can be slow.
                    if (memoryModel.SelectionChanged && faceRefs.Count > 1000)
                    {
                        TaskDialog taskDialog = new TaskDialog(Properties.Resources.Title)
                        {
                            TitleAutoPrefix = false,
                            AllowCancellation = false,
                            MainInstruction = Properties.Resources.QueryLargeNumberOfFaces,
                        };
                        taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, Properties.Resources.QueryYes);
                        taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, Properties.Resources.QueryNo);
                        TaskDialogResult result = taskDialog.Show();
                        if (TaskDialogResult.CommandLink2 == result)
                        {
                            // user do not want to update analysis
                            return;
                        }
                    }
                    // weather station can still be wrong
                    if (false == UpdateWeatherFile(view.Document))
                    {
                        return;
                    }

                    // save the calculation setting to unit memory model
                    CalculationSetting setting = SaveCalculationSettingToLastInsolationSupportedView(false);
                    if (null != setting)
                    {
                        this.Analyze(view, setting);
                    }
                }
            }
            catch (Exception ex)
            {
                if (null != this.AnalysisPackage)
                {
                    this.AnalysisPackage.StopAnalysis();
                }
                // Rethrowing with "throw ex" resets the stack trace to this method.
                throw ex;
            }
        }

        /// <summary>
        /// Reads the form's settings for the last supported view, stores them in its memory model,
        /// and saves them to the view. Returns null when there is no such view.
        /// </summary>
        public CalculationSetting SaveCalculationSettingToLastInsolationSupportedView(bool isClosing)
        {
            View lastView = UIMemoryModelMgr.LastInsolationSupportedView;
            if (null == lastView)
            {
                return null;
            }
            CalculationSetting rtn = Singleton<Form_Insolation>.GetInstance().GetCalculationSetting(lastView);
            UIMemoryModel memoryModel = UIMemoryModelMgr.GetMemoryModelForView(lastView);
            if (null != memoryModel)
            {
                memoryModel.CalcSetting = rtn;
                if (!isClosing)
                {
                    // During closing, the selected faces and shading mask are not updated.
                    UpdateSelectedFaces(lastView, memoryModel.LastSelectedFaces);
                }
                PersistenceUtility.PersistCalculationSettingToView(rtn, UIMemoryModelMgr.LastInsolationSupportedView);
            }
            return rtn;
        }

        /// <summary>
        /// Clear the view relative cache data.
        /// </summary>
        /// <param name="viewId">The view unique id</param>
        public void ClearViewRelatedCache(string viewId)
        {
            // The calculation nodes of each face are removed before the face list, since the list
            // is the only way to reach them.
            if (m_AnalyzeFacesMgr.ViewAnalyzeFacesPackageDict.ContainsKey(viewId))
            {
                foreach (Reference faceRef in m_AnalyzeFacesMgr.ViewAnalyzeFacesPackageDict[viewId].AnalyzeFace_List)
                {
                    m_calculationPointMgr.RemoveFacesCalculationNode(faceRef);
                }
                m_AnalyzeFacesMgr.ViewAnalyzeFacesPackageDict.Remove(viewId);
            }
            if (m_UIMemoryModelMgr.View_UIMemoryModel_Dict.ContainsKey(viewId))
            {
                // The memory model is disposed before it is removed from the dictionary.
                m_UIMemoryModelMgr.View_UIMemoryModel_Dict[viewId].Dispose();
                m_UIMemoryModelMgr.View_UIMemoryModel_Dict.Remove(viewId);
            }
            if (null != m_UIMemoryModelMgr.LastInsolationSupportedView && m_UIMemoryModelMgr.LastInsolationSupportedView.UniqueId == viewId)
            {
                m_UIMemoryModelMgr.LastInsolationSupportedView = null;
            }
            try
            {
                // Reading View of a package whose view was deleted can throw, so the package is
                // dropped in that case too.
                if (null != m_AnalysisPackage && m_AnalysisPackage.View.UniqueId == viewId)
                {
                    m_AnalysisPackage = null;
                }
            }
            catch
            {
                m_AnalysisPackage = null;
            }
            m_VisualizationMgr.ClearFaceRef(viewId);
        }

        /// <summary>
        /// Clear the document relative cache data.
        /// </summary>
        /// <param name="documentGuid"></param>
        public void ClearDocumentRelatedCache(string documentGuid)
        {
            if (true == m_ShadingMaskChangedSinceAnalysisDict.ContainsKey(documentGuid))
            {
                m_ShadingMaskChangedSinceAnalysisDict.Remove(documentGuid);
            }
        }

        /// <summary>
        /// Whether the document has been analyzed
        /// </summary>
        /// <param name="documentGuid">The document Guid string</param>
        /// <returns>Whether the document has been analyzed</returns>
        public bool IsDocumentAnalyzed(string documentGuid)
        {
            return m_ShadingMaskChangedSinceAnalysisDict.ContainsKey(documentGuid);
        }

        /// <summary>
        /// Get ShadingMaskChanged since last analysis flag.
        /// </summary>
        /// <param name="documentGuid">The document Guid string</param>
        /// <returns>The ShadingMaskChanged flag.</returns>
        public bool GetShadingMaskChangedSinceAnalysis(string documentGuid)
        {
            // A missing key counts as changed, which is true until an analysis clears the flag.
            return !m_ShadingMaskChangedSinceAnalysisDict.ContainsKey(documentGuid) || m_ShadingMaskChangedSinceAnalysisDict[documentGuid];
        }

        /// <summary>
        /// Set ShadingMaskChanged since last analysis flag.
        /// </summary>
        /// <param name="documentGuid">The document Guid string</param>
        /// <param name="bValue">The ShadingMaskChanged flag.</param>
        public void SetShadingMaskChangedSinceAnalysis(string documentGuid, bool bValue)
        {
            m_ShadingMaskChangedSinceAnalysisDict[documentGuid] = bValue;
        }

        /// <summary>
        /// Sun settings changed event handling
        /// </summary>
        /// <param name="view"></param>
        /// <param name="sunSettingsId"></param>
        public void OnSunSettingsChanged(Autodesk.Revit.DB.View view, ElementId sunSettingsId)
        {
            if (null != SunSettingsChanged)
            {
                SunSettingsChanged(this, new SunSettingsChangedEventArgs(view, sunSettingsId));
            }
        }

        /// <summary>
        /// Display style changed event handling
        /// </summary>
        /// <param name="view"></param>
        /// <param name="displayStyleId"></param>
        public void OnDisplayStyleChanged(Autodesk.Revit.DB.View view, ElementId displayStyleId)
        {
            if (null != DisplayStyleChanged)
            {
                DisplayStyleChanged(this, new DisplayStyleChangedEventArgs(view, displayStyleId));
            }
        }

        /// <summary>
        /// Pop up active view changed event
        /// </summary>
        /// <param name="view"></param>
        public void OnActiveViewChanged(Autodesk.Revit.DB.View view)
        {
            if (null != ActiveViewChanged)
            {
                ActiveViewChanged(this, new ActiveViewChangedEventArgs(view));
            }
        }

        /// <summary>
        /// Gets the analyze faces manager.
        /// </summary>
        /// <value>The analyze faces MGR.</value>
        public AnalyzeFacesMgr AnalyzeFacesMgr
        {
            get { return m_AnalyzeFacesMgr; }
        }

        /// <summary>
        /// Gets the shading mask manager.
        /// </summary>
        /// <value>The shading mask MGR.</value>
        public ShadingMaskMgr ShadingMaskMgr
        {
            get { return m_ShadingMaskMgr; }
        }

        /// <summary>
        /// Gets the calculation point manager.
        /// </summary>
        /// <value>The calculation point MGR.</value>
        public CalculationPointMgr CalculationPointMgr
        {
            get { return m_calculationPointMgr; }
        }

        /// <summary>
        /// Gets the analysis manager.
        /// </summary>
        /// <value>The analysis MGR.</value>
        public AnalysisMgr AnalysisMgr
        {
            get { return m_AnalysisMgr; }
        }

        /// <summary>
        /// Gets the visualization manager.
        /// </summary>
        /// <value>The visualization MGR.</value>
        public VisualizationMgr VisualizationMgr
        {
            get { return m_VisualizationMgr; }
        }

        /// <summary>
        /// Gets the image manager
        /// </summary>
        /// <value>The image manager.</value>
        public SaveImageToProjectMgr SaveImageToProjectMgr
        {
            get { return m_SaveImageToProjectMgr; }
        }

        /// <summary>
        ///Gets the ui memory model manager
        /// </summary>
        public UIMemoryModelMgr UIMemoryModelMgr
        {
            get { return m_UIMemoryModelMgr; }
        }

        /// <summary>
        /// Gets the external event manager
        /// </summary>
        public ExternalEventMgr ExternalEventMgr
        {
            get { return m_externalEventMgr; }
        }

        /// <summary>
        /// Gets the calculation presets
        /// </summary>
        public CalculationPresets CalculationPresets
        {
            get { return m_CalculationPresets; }
        }

        /// <summary>
        /// Gets or sets the analysis package.
        /// </summary>
        /// <value>The analysis package.</value>
        public AnalysisPackage AnalysisPackage
        {
            get { return m_AnalysisPackage; }
            set { m_AnalysisPackage = value; }
        }

        /// <summary>
        /// Sets the Autodesk.Revit.UI.UIControlledApplication.
        /// </summary>
        public UIControlledApplication UIControlledApplication
        {
            set { m_ControlledApp = value; }
        }

        /// <summary>
        /// The weather file name
        /// </summary>
        public string WeatherDataFile
        {
            get { return m_weatherDataFile; }
            set { m_weatherDataFile = value; }
        }

        /// <summary>
        /// The weather Station Name
        /// </summary>
        public string WeatherStationName
        {
            get { return m_weatherStationName; }
            set { m_weatherStationName = value; }
        }

#region ClimateServer
        /// <summary>
        /// Gets and sets Weather Data
        /// </summary>
        public ClimateData.ClimateServerUtil ClimateServerData
        {
            get { return m_climateData; }
            set { m_climateData = value; }
        }
#endregion
        #region Thor API

        /// <summary>
        /// Get Thor key
        /// </summary>
        private static string GetThorKey()
        {
            return "THOR_KEY_PLACEHOLDER";
        }
        /// <summary>
        /// Get Thor secret
        /// </summary>
        private static string GetThorSecret()
        {
            return "THOR_SECRET_PLACEHOLDER";
        }
        /// <summary>
        /// Get Thor serial number
        /// </summary>
        private static string GetThorSerialNumber()
        {
            return "THOR_SERIAL_NUMBER_PLACEHOLDER";
        }
        /// <summary>
        /// Display the station distance warning.
        /// </summary>
        /// <returns>Whether it is recalculated.</returns>
        /// <remarks>
        /// If the weather station is far from the project, ask the user whether they
        /// wants to change to another weather station near its location.
        /// </remarks>
        private bool displayStationDistanceWarning(Document document)
        {
            // Returns true only when the second link is chosen. The first link and cancel both
            // make the station invalid.
            TaskDialog taskDialog = new TaskDialog(Properties.Resources.TaskWeaStnFarAwayTitle)
            {
                TitleAutoPrefix = false,
                MainInstruction = Properties.Resources.TaskWeaStnFarAwayMainInstruction, 
            };
            taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, Properties.Resources.TaskWeaStnFarAwayOption1);
            taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, Properties.Resources.TaskWeaStnFarAwayOption2);
            taskDialog.AllowCancellation = true; 
            TaskDialogResult dialogResult = taskDialog.Show(); 
            if (TaskDialogResult.CommandLink1 == dialogResult)
            {
                return false;
            }
            else if (TaskDialogResult.Cancel == dialogResult)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion
    }
}
