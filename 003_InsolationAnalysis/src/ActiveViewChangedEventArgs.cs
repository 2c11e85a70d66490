using Autodesk.Revit.DB;
using System;

namespace InsolationAnalysis
{
    /// <summary>
    /// This is the arguments of event for active view changed
    /// </summary>
    public class ActiveViewChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The view that became active.
        /// </summary>
        public View view;
        public ActiveViewChangedEventArgs(View view)
        {
            this.view = view;
        }
    }
}
