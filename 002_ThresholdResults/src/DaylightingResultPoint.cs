/*
 * Holds two illuminance values for one analysis point and passes the point to ResultPointBase.
 * Both properties carry DisplayAVF with Display3d and DisplayPlanA set.
 */
using Autodesk.Revit.DB;

namespace ThresholdResults
{
    public class DaylightingResultPoint : ResultPointBase
    {
        #region fields
        double illuminance1;
        double illuminance2;

        public DaylightingResultPoint(XYZ point, double value1, double value2) : base(point)
        {
            illuminance1 = value1;
            illuminance2 = value2;
        }
        #endregion

        #region properties
        [DisplayAVF(Display3d = true, DisplayPlanA = true)]
        public double Illuminance1
        {
            get { return illuminance1; }
            set { illuminance1 = value; }
        }

        [DisplayAVF(Display3d = true, DisplayPlanA = true)]
        public double Illuminance2
        {
            get { return illuminance2; }
            set { illuminance2 = value; }
        }
        #endregion

    }
}
