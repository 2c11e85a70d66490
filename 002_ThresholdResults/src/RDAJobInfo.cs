/*
 * Holds the record for one job: its id, the floor element it belongs to, a path, whether that path
 * has been processed, and a status, each read and written through a plain property.
 */
using Autodesk.Revit.DB;


namespace ThresholdResults
{
    public class RDAJobInfo
    {
        private bool pathProcessed;
        private JobStatus status;
        private ElementId floorId = ElementId.InvalidElementId;
        private string jobId = string.Empty;
        private string sdfPath = string.Empty;

        /// <summary>
        /// Sets only the job id and floor. SdfPath stays empty, PathProcessed stays false and
        /// Status keeps its type's default until the properties set them.
        /// </summary>
        public RDAJobInfo(string job, ElementId floor)
        {
            jobId = job;
            floorId = floor;
        }

        public RDAJobInfo(string job, ElementId floor, string path, bool processed)
        {
            jobId = job;
            floorId = floor;
            sdfPath = path;
            pathProcessed = processed;
        }

        public string JobId
        {
            get { return jobId; }
            set { jobId = value; }
        }

        public ElementId FloorId
        {
            get { return floorId; }
            set { floorId = value; }
        }

        public string SdfPath
        {
            get { return sdfPath; }
            set { sdfPath = value; }
        }

        public bool PathProcessed
        {
            get { return pathProcessed; }
            set { pathProcessed = value; }
        }

        public JobStatus Status
        {
            get { return status; }
            set { status = value; }
        }
    }
}
