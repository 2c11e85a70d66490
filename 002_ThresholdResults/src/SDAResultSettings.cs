namespace ThresholdResults
{
  /// <summary>
  /// Holds threshold %s used for the building result classification
  /// </summary>
  public class SDAResultSettings
  {
    /// <summary>
    /// sDA passes 50 percent of the model area for 300 lux + 3.5 hrs 
    /// </summary>
    public int SdaPctHrsThresh;

    /// <summary>
    /// ASE fails when 20% of the model gets a
    ///  cumulative 1000 lux + 550 hrs
    /// </summary>
    public int AseNumHrsThresh;
    public int AseAraPctThresh;
    /// <summary>
    /// Hour base for the ASE ratio. For example, 250 hours over 3650 is about 6.8% of the year.
    /// </summary>
    public int FullAnnualHours;

    /// <summary>
    /// Constructor for the building result threshold classification
    /// </summary>
    /// <param name="sdaPctHrs">Threshold Percent Area for sDA</param>
    /// <param name="aseNumHrs">Threshold Hours for ASE</param>
    /// <param name="aseAraPct">Threshold Percent Area for ASE</param>
    /// <param name="fullHours">Full Number of Hours for ASE (N-ish)</param>
    public SDAResultSettings(
      int sdaPctHrs,
      int aseNumHrs,
      int aseAraPct,
      int fullHours = 3650
    )
    {
      // Stored as given, with no range check, so zero or negative limits are accepted.
      this.SdaPctHrsThresh = sdaPctHrs;
      this.AseNumHrsThresh = aseNumHrs;
      this.AseAraPctThresh = aseAraPct;
      this.FullAnnualHours = fullHours;

      // Logged after assignment so the log records the values in effect, including a defaulted
      // FullAnnualHours.
      RDALogger.LogMessage(
        RDALogger.MainLog,
        "- SdaPctHrsThresh: " + SdaPctHrsThresh,
        2
      );
      RDALogger.LogMessage(
        RDALogger.MainLog,
        "- AseNumHrsThresh: " + AseNumHrsThresh,
        2
      );
      RDALogger.LogMessage(
        RDALogger.MainLog,
        "- AseAraPctThresh: " + AseAraPctThresh,
        2
      );
      RDALogger.LogMessage(
        RDALogger.MainLog,
        "- FullAnnualHours: " + FullAnnualHours,
        2
      );
    }

  }
}
