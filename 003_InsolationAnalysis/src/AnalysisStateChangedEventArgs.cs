using System;

namespace InsolationAnalysis
{
    /// <summary>
    /// This is the arguments of event for analysis state changed
    /// </summary>
    public class AnalysisStateChangedEventArgs : EventArgs
    {
    }
}
