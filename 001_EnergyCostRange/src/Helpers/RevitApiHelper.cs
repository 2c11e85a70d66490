using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace EnergyCostRange.Helpers
{
    /// <summary>
    /// Reads the analysis identifiers stored in the model: the parameters "ModelId" (Integer) and
    /// "DashboardToken" (String, a GUID) of the document's Project Information element.
    /// </summary>
    public class RevitApiHelper
    {
        private readonly UIApplication _uiApp;

        public RevitApiHelper(UIApplication uiApp)
        {
            _uiApp = uiApp;
        }

        /// <summary>
        /// Returns whether the model holds a model id or a dashboard token; each one absent is null.
        /// </summary>
        public bool DoesModelInfoExist(out int? modelId, out Guid? dashboardToken)
        {
            ProjectInfo info = _uiApp.ActiveUIDocument.Document.ProjectInformation;
            Parameter id = info?.LookupParameter("ModelId");
            Parameter token = info?.LookupParameter("DashboardToken");

            modelId = id != null && id.HasValue ? id.AsInteger() : (int?)null;
            dashboardToken = token != null && token.HasValue ? new Guid(token.AsString()) : (Guid?)null;

            return modelId.HasValue || dashboardToken.HasValue;
        }
    }
}
