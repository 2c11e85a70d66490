using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.Exceptions;
using Autodesk.Ecotect.EcotectServices;

namespace InsolationAnalysis
{
    /// <summary>
    /// Keeps the analysis results on chosen faces in step with the calculation, and keeps the
    /// legend, units and display style in step with the settings.
    /// </summary>
    public class VisualizationMgr
    {
        // Use Dictionary to save the relationship between face and spatialfield ID, in order to perform Update operation more clearly and speedily.
        private Dictionary<Reference, int> m_FaceDict = null;

        /// <summary>
        /// Maps a view UniqueId to the face references shown in it, so re-initialising one view
        /// drops only that view's entries from m_FaceDict.
        /// </summary>
        private Dictionary<string, HashSet<Reference> > m_ViewReferenceDict = null;

        /// <summary>
        /// VisualizationMgr constructor
        /// </summary>
        public VisualizationMgr()
        {
            m_FaceDict = new Dictionary<Reference, int>();
            m_ViewReferenceDict = new Dictionary<string, HashSet<Reference > > ();
        }

        /// <summary>
        /// Update spatialFieldShether when open a new project.
        /// </summary>
        public void ResetSpatialFieldManager(Autodesk.Revit.DB.View view)
        {            
            Singleton<InsolationAnalysisModel>.GetInstance().ExternalEventMgr.Raise(
                    ExternalEventTaskType.ResetSpatialFieldManager, view);            
        }

        
        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="view">Current view active when user click visualization button</param>
        /// <param name="selectedObjects">Selected element project</param>
        /// <param name="calcSetting">Setting of current calculation</param>
        /// <returns>True for success if exception don't throw when initializing, false for failure</returns>
        public  bool Initialize(Autodesk.Revit.DB.View view,
                                IList<Reference> selectedObjects, 
                                CalculationSetting calcSetting)
        {
            // Initialize SpatialFieldManager
            SpatialFieldManager sfm = SpatialFieldManager.GetSpatialFieldManager(view);
            try
            {
                // If this view already have results delete them and save to undo if needed.
                if (sfm != null)
                {
                    // The old manager is deleted in its own transaction, so the new one starts
                    // with no old primitives or schemas.
                    using (Transaction trans = new Transaction(view.Document))
                    {
                        trans.Start("Delete current AVF data");
                        view.Document.Delete(sfm.Id);
                        trans.Commit();
                    }
                }
                // The measurement count equals the number of EnumResultAccumulator values.
                // GetSchemaIndex uses this count to recognise managers created here.
                sfm = SpatialFieldManager.CreateSpatialFieldManager(view, Enum.GetValues(typeof(EnumResultAccumulator)).GetLength(0));
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Create schema for colored surface.
            // Different schemas can be registered for different simulations, such as daylight factor, power generation, etc...
            // Each schema is a custom analysis panel for the study.

            // result schema
            string studyName;
            // schema replaced depending on the study type
            if (calcSetting.AnalysisType == EnumAnalysisType.SolarAccess)
            {
                studyName = InsolationAnalysis.Properties.Resources.CustomAVFSchemaName;
            }
            else
            {
                studyName = InsolationAnalysis.Properties.Resources.PVAVFSchemaName;
            }
            AnalysisResultSchema resultSchema = new AnalysisResultSchema(studyName, "Units");

            // reuse the schema index
            IList<int> indexes = sfm.GetRegisteredResults();
            // A schema with the same study name is reused when one is already registered; a new
            // one is registered only when none matches.
            int resultSchemaIndex = -1;
            foreach (int index in indexes)
            {
                if (sfm.GetResultSchema(index).Name == resultSchema.Name)
                {
                    resultSchemaIndex = index;
                    break;
                }
            }
            if (-1 == resultSchemaIndex)
            {
                resultSchemaIndex = sfm.RegisterResult(resultSchema);
            }

            AnalysisResultSchema thisSchema = null;
            try
            {
                thisSchema = sfm.GetResultSchema(resultSchemaIndex);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // different measurement and unit options are required based on the study type
            if (calcSetting.AnalysisType == EnumAnalysisType.SolarAccess)
            {
                // Unit names and factors are parallel lists in enum order, so casting ResultUnits
                // to int selects the matching entry.
                IList<string> unitNames = DisplayEnumUtility.GetUnitEnumStrings();
                IList<double> unitFactors = new List<double>();
                foreach (EnumResultUnits enumResultUnits in Enum.GetValues(typeof(EnumResultUnits)))
                {
                    unitFactors.Add(DisplayEnumUtility.UnitEnumToMultiplierMap[enumResultUnits]);
                }
                try
                {
                    thisSchema.SetUnits(unitNames, unitFactors);
                    thisSchema.CurrentUnits = (int)calcSetting.ResultUnits;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                IList<string> measurementNames = new List<string>();
                foreach (EnumResultAccumulator result in Enum.GetValues(typeof(EnumResultAccumulator)))
                {
                    measurementNames.Add(DisplayEnumUtility.DataEnumToStringMap[result]);
                }
                sfm.SetMeasurementNames(measurementNames);
            }
            else
            {
                IList<string> unitNames = DisplayEnumUtility.GetUnitEnumStrings();
                IList<double> unitFactors = new List<double>();
                foreach (EnumResultUnits enumResultUnits in Enum.GetValues(typeof(EnumResultUnits)))
                {
                    unitFactors.Add(DisplayEnumUtility.UnitEnumToMultiplierMap[enumResultUnits]);
                }

                // add the unit "years"
                unitNames.Add(InsolationAnalysis.Properties.Resources.Years);
                unitFactors.Add(1.0);

                try
                {
                    thisSchema.SetUnits(unitNames, unitFactors);
                    // On a newly created manager this still sees the default measurement; the
                    // value is set again below, after CurrentMeasurement is assigned.
                    if ((int)EnumPVResultAccumulator.Payback == sfm.CurrentMeasurement) // payback
                    {
                        thisSchema.CurrentUnits = 3; // years
                    }
                    else
                    {
                        thisSchema.CurrentUnits = (int)calcSetting.ResultUnits;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                IList<string> measurementNames = new List<string>();
                foreach (EnumPVResultAccumulator result in Enum.GetValues(typeof(EnumPVResultAccumulator)))
                {
                    measurementNames.Add(DisplayEnumUtility.PVDataEnumToStringMap[result]);
                }
                sfm.SetMeasurementNames(measurementNames);
            }
			
            sfm.ResultsVisibleInView = true;

            // visibility should be set in the result schema
            thisSchema.IsVisible = true;

            // set up the display style
            thisSchema.AnalysisDisplayStyleId = view.AnalysisDisplayStyleId;
            
            // Set the current result type.
            sfm.CurrentMeasurement = (int)calcSetting.ResultAccumulator;

            // PV payback automatically reverts to years as unit
            if ((int)EnumPVResultAccumulator.Payback == sfm.CurrentMeasurement)
            {
                thisSchema.CurrentUnits = 3; // years
            }

            sfm.SetResultSchema(resultSchemaIndex, thisSchema);

            // Create a map for UniqueId -> {HashSet<Reference>, which is used to clear old faceReferences of specific view
            if (!m_ViewReferenceDict.ContainsKey(view.UniqueId))
            {
                m_ViewReferenceDict.Add(view.UniqueId, new HashSet<Reference>());
            }
            else
            {
                foreach (Reference curRef in m_ViewReferenceDict[view.UniqueId])
                {
                    m_FaceDict.Remove(curRef);
                }
                m_ViewReferenceDict[view.UniqueId].Clear();
            }
            HashSet<Reference> faceReferences = m_ViewReferenceDict[view.UniqueId];

            // For each selected face, create a spatial field primitive.
            foreach (Reference curRef in selectedObjects)
            {
                ElementId elemId = curRef.ElementId;
                // Only references that resolve to a Face get a primitive; any other reference is
                // skipped without notice.
                Face curFace = view.Document.GetElement(elemId).GetGeometryObjectFromReference(curRef) as Face;
                if (null != curFace)
                {
                    try
                    {
                        // If the face model curve is not successfully added to spatial field, an exception will throw out.
                        int spatalFieldId = sfm.AddSpatialFieldPrimitive(curRef);
                        // Save faceId-spatialId dictionary.
                        m_FaceDict[curRef] = spatalFieldId;
                        faceReferences.Add(curRef);
                    }
                    catch (Autodesk.Revit.Exceptions.ArgumentsInconsistentException  ex)
                    { 
                        // Just ignore it ,because some face can be failed to add to the spatial field manager.
                        System.Diagnostics.Debug.WriteLine(InsolationAnalysis.Properties.Resources.ExceptionMsgPrefix + " " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        // Other exceptions here.
                        System.Diagnostics.Debug.WriteLine(ex.Message);
                    }
                }
            } 
            return true;
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="activeView">Current view</param>
        /// <param name="cpm">Calculation point manager</param>
        /// <param name="calcSetting">Setting of current calculation</param>
        /// <returns>True for success if exception don't throw when initializing, false for failure</returns>
        public bool Update(Autodesk.Revit.DB.View activeView,
                            CalculationPointMgr cpm, 
                            CalculationSetting calcSetting)
        {
            SpatialFieldManager sfm = SpatialFieldManager.GetSpatialFieldManager(activeView);

            if (null == sfm)
            {
                return false;
            }

            // Get all visualized faces.
            if (!m_ViewReferenceDict.ContainsKey(activeView.UniqueId))
            {
                return false;
            }

            // Fetch the data from sun path engine, and update the new value to spatialField manager.
            // A face whose update fails makes the result false; the other faces are still updated.
            bool updated = true;
            foreach (Reference curRef in m_ViewReferenceDict[activeView.UniqueId])
            {
                // Faces hidden in the view are not updated and keep their earlier values.
                if (FaceUtility.IsReferenceVisibleInView(activeView, curRef))
                {                   
                    // Get UVs
                    IList<UV> uvs = cpm.GetCalculationPointUVs(curRef, calcSetting.Complexity);
                    // The whole update stops here; faces already updated in this loop keep their
                    // new values.
                    if (null == uvs)
                    {
                        MessageBox.Show(InsolationAnalysis.Properties.Resources.CantGetCalcPts, 
                                        InsolationAnalysis.Properties.Resources.CalcError, 
                                        MessageBoxButtons.OK);
                        return false;
                    }

                    // Get values, each value is a set which contains value results of all accumulations.
                    IList<ValueAtPoint > values;
                    if (calcSetting.AnalysisType == EnumAnalysisType.SolarAccess)
                    {
                        values = GetPointValues(cpm, calcSetting, curRef);
                    }
                    else
                    {
                        values = GetPVPointValues(cpm, calcSetting, curRef);
                    }

                    // Update spatial field manager
                    if (values.Count != 0)
                    {
                        FieldDomainPointsByUV pointsByUV = new FieldDomainPointsByUV(uvs);
                        FieldValues fldValues = new FieldValues(values);

                        // Update values for the face.
                        try
                        {
                            if (m_FaceDict.ContainsKey(curRef))
                            {
                                int spatialId = m_FaceDict[curRef];
                                // Values are written to the last registered schema, the same index
                                // GetSchemaIndex gives elsewhere.
                                int schemaIndex = GetSchemaIndex(activeView);
                                if (schemaIndex > -1)
                                {
                                    sfm.UpdateSpatialFieldPrimitive(spatialId, pointsByUV, fldValues, schemaIndex);
                                }
                            }
                        }
                        catch (Autodesk.Revit.Exceptions.ArgumentsInconsistentException)
                        {
                            // This exception can be thrown whether the PointsByUV is identical with initial ones.
                            // But it still can update the value result successfully, so I just ignore it here.
                        }
                        catch (Autodesk.Revit.Exceptions.InternalException)
                        {
                            updated = false;
                        }
                        catch (Exception)
                        {
                            updated = false;
                        }
                    }
                }
            }

            // The legend text is refreshed after all faces are updated, so it matches the current
            // sun settings.
            UpdateLegendDescription(activeView, sfm);

            return updated;
        }

        /// <summary>
        /// GetPointValues
        /// </summary>
        private static IList<ValueAtPoint> GetPointValues(CalculationPointMgr cpm, 
                                                            CalculationSetting calcSetting, 
                                                            Reference reference)
        {
            float netValue = 0.0f;
            IList<ValueAtPoint> values = new List<ValueAtPoint>();
            foreach (CalculationPoint point in cpm.GetCalculationPoints(reference,
                                                                        calcSetting.Complexity))
            {
                IList<double> valueAtPointResult = new List<double>();

                // point will be null if that point is unused.
                if (null != point && point.hasValidValue())
                {
                    foreach (EnumResultAccumulator accumulator in Enum.GetValues(typeof(EnumResultAccumulator)))
                    {
                        netValue = point.getValue(accumulator);
                        valueAtPointResult.Add(netValue);                        
                    }
                }
                values.Add(new Autodesk.Revit.DB.Analysis.ValueAtPoint(valueAtPointResult));
            }

            return values;
        }

        private static IList<ValueAtPoint> GetPVPointValues(CalculationPointMgr cpm,
                                                            CalculationSetting calcSetting, 
                                                            Reference reference)
        {
            // start with solar access
            double netValue = 0.0;
            IList<ValueAtPoint> values = new List<ValueAtPoint>();
            foreach (PVCalculationPoint point in cpm.GetPVCalculationPoints(reference, 
                                                            calcSetting.Complexity,
                                                            calcSetting))
            {
                IList<double> valueAtPointResult = new List<double>();
                // point will be null if that point is unused.
                if (null != point && point.hasValidValue())
                {
                    // just get the SA value from the point
                    netValue = point.getValue(default(EnumResultAccumulator));
                    valueAtPointResult.Add(netValue);

                    // then add the PV output
                    netValue = point.getPVEnergy();
                    valueAtPointResult.Add(netValue);

                    // then add the payback period
                    netValue = point.getPaybackYears();
                    // Payback values above 50 are shown as 50, which keeps the colour range
                    // bounded.
                    if (50 < netValue) netValue = 50; // cap it at 50 years
                    valueAtPointResult.Add(netValue);

                }
                values.Add(new Autodesk.Revit.DB.Analysis.ValueAtPoint(valueAtPointResult));
            }

            return values;
        }

        /// <summary>
        /// ChangeVizData
        /// </summary>
        public void ChangeVizData(Autodesk.Revit.DB.View activeView,
                                    EnumResultAccumulator accumulator, 
                                    int analysisType,
                                    EnumResultUnits unit)
        {
            SpatialFieldManager sfm = SpatialFieldManager.GetSpatialFieldManager(activeView);
            if (null != sfm)
            {
                sfm.CurrentMeasurement = (int)accumulator;
                // set the units for the PV payback period
                int schemaIndex = GetSchemaIndex(activeView);
                if (schemaIndex > -1)
                {
                    AnalysisResultSchema resultSchema = sfm.GetResultSchema(schemaIndex);
                    // Here analysisType 1 is the PV study, measurement 2 is payback, and unit
                    // index 3 is years.
                    if (1 == analysisType && (int)EnumPVResultAccumulator.Payback == sfm.CurrentMeasurement) // PV payback
                    {
                        resultSchema.CurrentUnits = 3; // years
                        sfm.SetResultSchema(schemaIndex, resultSchema);
                    }
                    else
                    {
                        // then set the current units if we switch from payback
                        if (3 == resultSchema.CurrentUnits)
                        {
                            resultSchema.CurrentUnits = (int)unit;
                            sfm.SetResultSchema(schemaIndex, resultSchema);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ChangeVzUnit
        /// </summary>
        public void ChangeVizUnit(Autodesk.Revit.DB.View activeView,
                                   EnumResultUnits unit)
        {
            SpatialFieldManager sfm = SpatialFieldManager.GetSpatialFieldManager(activeView);
            if (null != sfm)
            {
                int schemaIndex = GetSchemaIndex(activeView);
                if (schemaIndex > -1)
                {
                    AnalysisResultSchema resultSchema = sfm.GetResultSchema(schemaIndex);
                    resultSchema.CurrentUnits = (int)unit;
                    sfm.SetResultSchema(schemaIndex, resultSchema);
                }            
            }
        }

        /// <summary>
        /// ChangeDisplayStyle
        /// </summary>
        public void ChangeDisplayStyle(Autodesk.Revit.DB.View activeView, 
                                        ElementId styleId)
        {
            SpatialFieldManager sfm = SpatialFieldManager.GetSpatialFieldManager(activeView);
            if (null != sfm)
            {
                int schemaIndex = GetSchemaIndex(activeView);
                if (schemaIndex > -1)
                {
                    AnalysisResultSchema thisSchema = sfm.GetResultSchema(schemaIndex);
                    thisSchema.AnalysisDisplayStyleId = styleId;
                    sfm.SetResultSchema(schemaIndex, thisSchema);
                }
            }
        }

        /// <summary>
        /// Get default AnalysisDisplayStyle id, if user haven't set one for the current view.
        /// </summary>
        public void AddDefaultAnalysisDisplayStyles(Autodesk.Revit.DB.View activeView, 
                                                    int studyType)
        {
            // Both default styles are created if missing, whatever the study type. Creating them
            // changes the document, so an open transaction is required.
            ElementId oldId = activeView.AnalysisDisplayStyleId;
            // NOTE: Get default(if user haven't set one for the current view) Solar Analysis Display Style.
            ElementId solarStyleId = AnalysisDisplayStyle.FindByName(activeView.Document, InsolationAnalysis.Properties.Resources.AVFStyle_SolarAnalysisDefault);
            if (ElementId.InvalidElementId == solarStyleId)
            {
                //create a new AnalysisDisplayStyle
                AnalysisDisplayColoredSurfaceSettings coloredSurfaceSettings = new AnalysisDisplayColoredSurfaceSettings();
                coloredSurfaceSettings.ShowGridLines = false;
                AnalysisDisplayColorSettings colorSettings = new AnalysisDisplayColorSettings();
                colorSettings.MaxColor = new Color(255, 255, 0);
                colorSettings.MinColor = new Color(0, 0, 255);
                IList<AnalysisDisplayColorEntry> colorEntries = new List<AnalysisDisplayColorEntry>();
                colorEntries.Add(new AnalysisDisplayColorEntry(new Autodesk.Revit.DB.Color(255, 0, 0)));
                colorSettings.SetIntermediateColors(colorEntries);
                AnalysisDisplayLegendSettings legendSettings = new AnalysisDisplayLegendSettings();
                legendSettings.ShowLegend = true;
                solarStyleId = AnalysisDisplayStyle.CreateAnalysisDisplayStyle(activeView.Document, InsolationAnalysis.Properties.Resources.AVFStyle_SolarAnalysisDefault, coloredSurfaceSettings, colorSettings, legendSettings).Id;
            }

            // now look for the default settings for the Payback study type
            ElementId pvStyleId = AnalysisDisplayStyle.FindByName(activeView.Document, InsolationAnalysis.Properties.Resources.AVFStyle_SolarAnalysisPVDefault);
            if (ElementId.InvalidElementId == pvStyleId)
            {
                //create a new AnalysisDisplayStyle
                AnalysisDisplayColoredSurfaceSettings coloredSurfaceSettings = new AnalysisDisplayColoredSurfaceSettings();
                coloredSurfaceSettings.ShowGridLines = false;
                AnalysisDisplayColorSettings colorSettings = new AnalysisDisplayColorSettings();
                colorSettings.MaxColor = new Color(255, 255, 50);
                colorSettings.MinColor = new Color(136, 128, 128);
                IList<AnalysisDisplayColorEntry> colorEntries = new List<AnalysisDisplayColorEntry>();
                // PV colours run from grey up to 800000, through orange, to yellow from 1500000.
                colorEntries.Add(new AnalysisDisplayColorEntry(new Autodesk.Revit.DB.Color(136, 128, 128), 800000));
                colorEntries.Add(new AnalysisDisplayColorEntry(new Autodesk.Revit.DB.Color(255, 107, 64)));
                colorEntries.Add(new AnalysisDisplayColorEntry(new Autodesk.Revit.DB.Color(255, 255, 50), 1500000));
                colorSettings.SetIntermediateColors(colorEntries);
                AnalysisDisplayLegendSettings legendSettings = new AnalysisDisplayLegendSettings();
                legendSettings.ShowLegend = true;
                pvStyleId = AnalysisDisplayStyle.CreateAnalysisDisplayStyle(activeView.Document, InsolationAnalysis.Properties.Resources.AVFStyle_SolarAnalysisPVDefault, coloredSurfaceSettings, colorSettings, legendSettings).Id;
            }

            // A style is assigned only when the view had none, so a style the user set on the view
            // is kept.
            if (ElementId.InvalidElementId == oldId)
            {
                if (studyType == 0) // solar
                    activeView.AnalysisDisplayStyleId = solarStyleId;
                else
                    activeView.AnalysisDisplayStyleId = pvStyleId;
            }
        }
        /// <summary>
        /// ClearFaceRef
        /// </summary>
        public void ClearFaceRef(string viewId)
        {
            if (m_ViewReferenceDict.ContainsKey(viewId))
            {
                foreach (Reference refHistory in m_ViewReferenceDict[viewId])
                {
                    m_FaceDict.Remove(refHistory);
                }
                m_ViewReferenceDict.Remove(viewId);
            }
        }

        /// <summary>
        /// ClearData
        /// </summary>
        public void ClearData()
        {
            m_FaceDict.Clear();
            m_ViewReferenceDict.Clear();
        }

        /// <summary>
        /// IsInitialized
        /// </summary>
        public bool IsInitialized(Autodesk.Revit.DB.View view)
        {
            if (GetSchemaIndex(view) > -1)
                return true;
            return false;
        }

        /// <summary>
        /// GetSchemaIndex
        /// </summary>
        public int GetSchemaIndex(Autodesk.Revit.DB.View view)
        {
            int resultSchemaIndex = -1;
            SpatialFieldManager sfm = SpatialFieldManager.GetSpatialFieldManager(view);
            if (null != sfm)
            {
                // Managers whose measurement count differs from the accumulator enum are not
                // treated as ours, and -1 is returned.
                if (sfm.NumberOfMeasurements == Enum.GetValues(typeof(EnumResultAccumulator)).GetLength(0))
                {
                    IList<int> indexes = sfm.GetRegisteredResults();
                    int numIndexes = indexes.Count;
                    if (numIndexes > 0)
                    {
                        resultSchemaIndex = indexes[numIndexes - 1];
                    }
                }
            }
            return resultSchemaIndex;
        }

        private void UpdateLegendDescription(Autodesk.Revit.DB.View view, SpatialFieldManager spatialFieldMgr)
        {
            SunAndShadowSettings sunAndShadowSetting = view.SunAndShadowSettings;

            //DateTimeKind.Unspecified can be set.
            DateTime start = TimeZone.CurrentTimeZone.ToLocalTime(sunAndShadowSetting.StartDateAndTime);
            DateTime end = TimeZone.CurrentTimeZone.ToLocalTime(sunAndShadowSetting.EndDateAndTime);

            // For a one-day study, end is moved onto start's date and keeps its own time of day.
            // Start day D at 06:00 with end day D+1 at 18:00 becomes day D at 18:00.
            if (SunAndShadowType.OneDayStudy == sunAndShadowSetting.SunAndShadowType && start.Date != end.Date)
            {
                end = new DateTime(start.Year, start.Month, start.Day, end.Hour, end.Minute, end.Second, end.Kind);
            }
            AnalysisResultSchema resultSchema = null;
            int index = GetSchemaIndex(view);
            if (index > -1)
            {
                resultSchema = spatialFieldMgr.GetResultSchema(index);
                // A still image has a single sun position, so the legend shows only the start
                // time.
                if (SunAndShadowType.StillImage == sunAndShadowSetting.SunAndShadowType)
                {
                    resultSchema.Description = String.Format(InsolationAnalysis.Properties.Resources.LegendDescriptionStill, 
                                                                view.SunAndShadowSettings.ProjectLocationName, start);
                }
                else
                {
                    resultSchema.Description = String.Format(InsolationAnalysis.Properties.Resources.LegendDescriptionSingleMulti, 
                                                                sunAndShadowSetting.ProjectLocationName, start, end);
                }
                spatialFieldMgr.SetResultSchema(index, resultSchema);
            }
        }
    }
}
