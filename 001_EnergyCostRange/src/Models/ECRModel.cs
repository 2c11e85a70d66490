/*
 * Holds one model's Revit document, gbXML, service tokens, project identifiers and run id; the
 * code shown here only creates empty instances.
 */
using Autodesk.Revit.DB;
using System;
using System.Xml;

namespace EnergyCostRange.Models
{
    public class ECRModel
    {
        public Document RevitDocument { get; set; }

        public XmlDocument GbxmlDocument { get; set; }

        public Guid DashboardToken { get; set; }

        public Guid SimulationClientToken { get; set; }

        public string ProjectName { get; set; }

        public int ProjectId { get; set; }

        public int RunId { get; set; }
    }
}
