using Autodesk.Revit.DB;
using System;

namespace InsolationAnalysis
{
    /// <summary>
    /// This is the argument of event for display style changed
    /// </summary>
    public class DisplayStyleChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The view whose display style changed, and the element id passed by the caller.
        /// </summary>
        public View view;
        public ElementId displayStyleId;
        public DisplayStyleChangedEventArgs(View view, ElementId displayStyleId)
        {
            this.view = view;
            this.displayStyleId = displayStyleId;
        }
    }
}
