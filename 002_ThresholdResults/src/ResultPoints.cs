/*
 * Records, for each analysis point, which hours met a threshold in a BitArray indexed by hour,
 * along with counts of passing and failing hours from which fractions are derived. Bit arrays
 * convert to and from '0'/'1' strings.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using System.Collections;

namespace ThresholdResults
{
public class AggregateResultPoint : ResultPointBase
{
    #region fields
    int hoursBelowThreshold;
    int hoursAboveThreshold;
    /// <summary>
    /// Starts as two false bits and grows in SetHour as needed.
    /// </summary>
    BitArray passinghours = new BitArray(2);
    #endregion

    public AggregateResultPoint(XYZ point) : base(point) { }

    public int HoursBelowThreshold
    {
        get { return hoursBelowThreshold; }
        set { hoursBelowThreshold = value; }
    }

    [DisplayAVF(Display3d = true, DisplayPlanA = true)]
    public int HoursAboveThreshold
    {
        get { return hoursAboveThreshold; }
        set { hoursAboveThreshold = value; }
    }

    /// <summary>
    /// Growing Length to hour+1 pads the new bits with false; each call adds to one counter, so
    /// recording the same hour twice counts it twice.
    /// </summary>
    public void SetHour(int hour, bool passed)
    {
        if (hour >= passinghours.Length)
        {
            passinghours.Length = hour + 1;
        }
        passinghours.Set(hour, passed);

        if (passed)
        {
            HoursAboveThreshold++;
        }
        else
        {
            HoursBelowThreshold++;
        }
    }
    
    public BitArray PassingHours
    {
        get { return passinghours; }
    }

    /// <summary>
    /// Replaces the array and recounts the passing hours but leaves the failing count unchanged;
    /// calling SetTotalHours afterwards derives it, e.g. 3 set bits and 10 total hours give 7
    /// below.
    /// </summary>
    public void SetPassingHours(BitArray hours)
    {
        passinghours = hours;
        HoursAboveThreshold = GetNumberOfPassingHours(hours);
    }

    public int GetTotalHours()
    {
        return hoursBelowThreshold + hoursAboveThreshold;
    }

    public void SetTotalHours(int totalHours)
    {
        HoursBelowThreshold = totalHours - hoursAboveThreshold;
    }

    /// <summary>
    /// Returns a fraction, e.g. 0.25 for a quarter of the hours; with zero total hours the division
    /// is 0.0/0, which gives NaN.
    /// </summary>
    public double GetPercentBelowThreshold()
    {
        return (double)hoursBelowThreshold / GetTotalHours();
    }
    public double GetPercentAboveThreshold()
    {
        return (double)hoursAboveThreshold / GetTotalHours();
    }

    public static int GetNumberOfPassingHours(BitArray bits)
    {
        return bits.Cast<bool>().Where(m => m).Count();
    }

    public static string GetStringFromBitArray(BitArray bits)
    {
        System.Text.StringBuilder returnBits = new System.Text.StringBuilder();
        for (int i = 0; i < bits.Count; i++)
        {
            char c = bits[i] ? '1' : '0';
            returnBits.Append(c);
        }

        return returnBits.ToString();
    }

    /// <summary>
    /// Any character other than '1' becomes false, so "1x1" gives true, false, true;
    /// GetStringFromBitArray does the reverse, turning true, false, true into "101".
    /// </summary>
    public static BitArray GetBitArrayFromString(string stringBits)
    {
        BitArray bits = new BitArray(stringBits.Length);

        for (int i = 0; i < stringBits.Length; i++)
        {
            if (stringBits[i] == '1')
            {
                bits.Set(i, true);
            }
            else
            {
                bits.Set(i, false);
            }
        }
        return bits;
    }
}


/// <summary>
/// AllowMultiple lets one member carry several DisplayAVF attributes; the constructor sets every
/// flag to false, so only the named arguments switch a flag on.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
public class DisplayAVF : Attribute
{
    public DisplayAVF()
    {
        DisplayAll = false;
        Display3d = DisplayPlanA = DisplayPlanB = DisplayOnLizsComputer = StampOnDavidsForehead = false;
    }

    public bool DisplayAll;
    public bool Display3d;
    public bool DisplayPlanA;
    public bool DisplayPlanB;
    public bool DisplayOnLizsComputer;
    public bool StampOnDavidsForehead;
}


}
