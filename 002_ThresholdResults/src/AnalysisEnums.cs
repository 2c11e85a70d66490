namespace ThresholdResults
{
    /// <summary>
    /// The analysis methods. The names are stored in the model, so they must not change; None
    /// has to stay the lowest value because results code tests "type > None".
    /// </summary>
    public enum AnalysisType
    {
        None,
        Custom,
        DaylightFactor,
        sDAinsight,
        LEED2009,
        sDA,
        LEEDv40,
        SolarAccess
    }

    /// <summary>State of a run's jobs on the render service. The names are stored in the model.</summary>
    public enum AnalysisRunStatus
    {
        NotStarted,
        Processing,
        Complete,
        CompleteWithErrors,
        CompleteFailed,
        Paid,
        NonOwner
    }

    /// <summary>State of a run's results, kept with the run.</summary>
    public enum AnalysisResultsStatus { }

    /// <summary>State of one floor job, kept with the job.</summary>
    public enum JobStatus { }

    /// <summary>Which main process a log belongs to; it names the log file.</summary>
    public enum MainProcessType
    {
        Default,
        IdleProcesses,
        ViewList
    }

    /// <summary>
    /// Codes for the daylighting status kept in the model: 0 unavailable, 1 pending, 2 ready,
    /// 3 out of date, 4 current. Stored results are current.
    /// </summary>
    public static class AnalysisRunState
    {
        public const int Downloaded = 4;
    }

    /// <summary>Where a log line sits under its method's line: the indent the logger writes.</summary>
    public static class StackInsert
    {
        public const int None = 0;
        public const int After = 1;
    }
}
