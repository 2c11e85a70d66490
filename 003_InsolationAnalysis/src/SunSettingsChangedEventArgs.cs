using Autodesk.Revit.DB;
using System;

namespace InsolationAnalysis
{
    /// <summary>
    /// This is the arguments of event for sun setting changed
    /// </summary>
    public class SunSettingsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The view and the sun settings element that changed.
        /// </summary>
        public View view;
        public ElementId sunSettingsId;
        public SunSettingsChangedEventArgs(View view, ElementId sunSettingsId)
        {
            this.view = view;
            this.sunSettingsId = sunSettingsId;
        }
    }
}
