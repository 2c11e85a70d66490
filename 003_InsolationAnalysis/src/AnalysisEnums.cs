/*
 * Declares the small enums the insolation analysis shares for run status, output resolution,
 * legend scale, view suitability and PV result type.
 */
namespace InsolationAnalysis
{
  public enum EnumAnalysisStatus
  {
    InProgress,
    Paused,
    Stopped,
    Completed
  }

  public enum EnumResolution
  {
    Screen,
    Printer
  }

  public enum EnumLegend
  {
    Relative,
    Absolute
  }

  public enum EnumViewSupported
  {
    Valid,
    Not3D,
    Template,
    Perspective,
    FamilyDocument
  }

  public enum EnumPVResultAccumulator
  {
    Cumulative,
    PVEnergy,
    Payback
  }
}
