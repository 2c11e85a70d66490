/*
 * Enumerates 33 task kinds, covering selection, display, analysis, export and settings changes,
 * for the rest of the program to dispatch on.
 */
namespace InsolationAnalysis
{
  /// <summary>
  /// Members take implicit values from 0 in declaration order, so inserting one renumbers every
  /// member after it.
  /// </summary>
  public enum ExternalEventTaskType
  {
    SelectAllMassFaces,
    SelectSurfacesToAnalyze,
    SetFaceMap,
    PersistCalculationSettingToView,
    SaveCalculationSettingToLastSupportedView,
    CheckToSaveImageToProject, 
    SaveImageToProject,
    ResetSpatialFieldManager,
    SetElementAsParam,
    Analyze,   
    ChangeUnit,
    ChangeData,
    InitializeDisplay,
    UpdateDisplay,
    UpdateInsolationDialog,
    SetDefaultDisplayStyle,
    SelectDisplayStyle,
    CheckAndInvokeAnalysis,
    CheckBoxValueChanged,
    MassDynamicUpdate,
    ShowSunSettingDialog,
    ChangeSolarCalculationMethod,
    UpdateAnalysisResultsIfRequired,
    ExportResultsToCSV,
    LegendShowHide,
    LegendRemove,
    HideDialog,
    SelectSurfaces,
    SelectRoofSurfaces,
    CheckAndChangeSunSettings,
    UserSettingChanged,
    UpdateAnalysisResults,
    InvokeStudySettings
  };
}
