/*
 * Holds one analysis point's annual counts of simulated hours and of hours above the SDA and ASE
 * thresholds, and derives percentages and pass flags from them. Callers set the counts directly.
 * Until InitSettings is called, the thresholds keep their default values. PassesBoth is only
 * stored and must be set by the caller.
 */
using Autodesk.Revit.DB;
using System;

namespace ThresholdResults
{
    public class AggregateSDAResultPoint : ResultPointBase
    {
        private int hoursSimulated;
        private int hoursAboveASEThreshold;
        private int hoursAboveSDAThreshold;

        private int sdaPctHrsThresh = 50;
        private int aseNumHrsThresh = 250;
        private int fullAnnualHours = 3650;

        private bool passesBoth;

        public AggregateSDAResultPoint(XYZ point) : base(point) { }

        /// <summary>
        /// Overwrites all three thresholds, so call it before reading the pass flags.
        /// </summary>
        public void InitSettings(SDAResultSettings settings)
        {
            sdaPctHrsThresh = settings.SdaPctHrsThresh;
            aseNumHrsThresh = settings.AseNumHrsThresh;
            fullAnnualHours = settings.FullAnnualHours;
        }

        public int SdaPctHrsThresh
        {
            get { return sdaPctHrsThresh; }
            set { sdaPctHrsThresh = value; }
        }

        public int AseNumHrsThresh
        {
            get { return aseNumHrsThresh; }
            set { aseNumHrsThresh = value; }
        }

        public int FullAnnualHours
        {
            get { return fullAnnualHours; }
            set { fullAnnualHours = value; }
        }


        public int HoursSimulated
        {
            get
            {
                return hoursSimulated;
            }
            set
            {
                hoursSimulated = value;
            }
        }

        public int HoursAboveASEThreshold
        {
            get
            {
                return hoursAboveASEThreshold;
            }
            set
            {
                hoursAboveASEThreshold = value;
            }
        }

        public int HoursAboveSDAThreshold
        {
            get
            {
                return hoursAboveSDAThreshold;
            }
            set
            {
                hoursAboveSDAThreshold = value;
            }
        }

        [DisplayAVF(Display3d = true)]
        public double PassingSDApct
        {
            // Zero HoursSimulated gives NaN or infinity here rather than an exception, because the
            // division is done in double.
            get { return (double)hoursAboveSDAThreshold / hoursSimulated * 100; }
        }

        [DisplayAVF(Display3d = true)]
        public double FailingASEpct
        {
            get { return (double)hoursAboveASEThreshold / hoursSimulated * 100; }
        }
        
        [DisplayAVF(DisplayPlanA = true)]
        public bool PassesSDA
        {
            // The test is inclusive. For example, 1825 of 3650 hours gives 50.0, which passes at
            // the default threshold of 50.
            get { return (PassingSDApct >= SdaPctHrsThresh); }
        }

        [DisplayAVF(DisplayPlanA = true)]
        public bool PassesASE
        {
            // The hour limit becomes a percentage of the full year, so 250/3650*100 is about 6.85.
            // The point passes only when it is strictly below that.
            get { return (FailingASEpct < (100 * ((double)AseNumHrsThresh / FullAnnualHours))); }
        }

        public int FailsASEhours
        {
            // Scales the percentage back to hours, so 10% of 3650 gives 365. Convert.ToInt16
            // rounds halves to even and throws OverflowException above 32767.
            get { return Convert.ToInt16((FailingASEpct / 100) * FullAnnualHours); }
        }

        [DisplayAVF(DisplayPlanA = true)]
        public bool PassesBoth
        {
            // Not computed from PassesSDA and PassesASE.
            get { return passesBoth; }
            set { passesBoth = value; }
        }
    }
}
