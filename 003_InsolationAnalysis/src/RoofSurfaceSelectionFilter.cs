/*
 * Declares a Revit selection filter interface with an ExecuteAll switch, four event-handler
 * delegates, and enums for surface source, building area and energy input, and analysis period.
 */
using System;
using Autodesk.Revit.UI.Selection;

namespace InsolationAnalysis
{
  public interface ILogicalCombinationFilter : ISelectionFilter
  {
    /// <summary>
    /// Each implementer must carry this read-write flag on top of the ISelectionFilter allow
    /// methods.
    /// </summary>
    bool ExecuteAll
    {
      get;
      set;
    }
  }

  public delegate void ActiveViewChangedEventHandler(Object sender, ActiveViewChangedEventArgs args);
  public delegate void AnalysisStateChangedEventHandler(Object sender, AnalysisStateChangedEventArgs args);
  public delegate void DisplayStyleChangedEventHandler(Object sender, DisplayStyleChangedEventArgs args);
  public delegate void SunSettingsChangedEventHandler(Object sender, SunSettingsChangedEventArgs args);

  public enum ESurfaceSelection
  {
    User,
    RoofExterior,
    Mass
  }

  public enum EBuildingArea
  {
    UserEntered,
    UseRoomArea
  }

  public enum EBuildingEnergy
  {
    UserEntered,
    EUI
  }

  public enum EAnalysisPeriod
  {
    FromSunSettings,
    FullAnnual
  }
}
