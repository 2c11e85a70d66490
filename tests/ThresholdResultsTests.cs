// Tests of part 002 (ThresholdResults): the result rules the analysis jobs rest on, through the
// part's own classes.
using System.Collections;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using ThresholdResults;
using Xunit;

public class ThresholdResultsTests
{
    static ResultPointBase Pt(double x, double illum1, double illum2) => new DaylightingResultPoint(new XYZ(x, 0, 0), illum1, illum2);

    [Theory]
    [InlineData(false, 50, 25, 50, 25, 50, 25, 50)]
    [InlineData(true, 75, 0, 75, 0, 50, 50, 0)]
    public void ThresholdSharesAndAverages(bool shades, double within1, double above1, double within2, double above2, double belows, double withins, double aboves)
    {
        var points = new List<ResultPointBase> { Pt(0, 100, 500), Pt(1, 500, 4000), Pt(2, 1000, 1000), Pt(3, 5000, 200) };
        ResultCalcs.GetThresholdResults(points, shades, 300, 3000, out double b1, out double w1, out double a1, out double b2, out double w2, out double a2,
            out double bs, out double ws, out double @as, out double avg1, out double avg2, -1);
        Assert.Equal(new[] { 25, within1, above1, 25, within2, above2, belows, withins, aboves, 1650, 1425 }, new[] { b1, w1, a1, b2, w2, a2, bs, ws, @as, avg1, avg2 });
    }

    [Fact]
    public void SolarAccessRoomHoursAreTheOrOfItsPoints()
    {
        Assert.False(ResultCalcs.GetSolarAccessRoomThresholdResults(new List<ResultPointBase>(), out _));
        var a = new AggregateResultPoint(new XYZ(0, 0, 0));
        a.SetPassingHours(new BitArray(new[] { true, false, true }));
        var b = new AggregateResultPoint(new XYZ(1, 0, 0));
        b.SetPassingHours(new BitArray(new[] { false, true, true, false, true }));
        Assert.True(ResultCalcs.GetSolarAccessRoomThresholdResults(new List<ResultPointBase> { a, b }, out int hours));
        Assert.Equal(4, hours);
    }

    [Fact]
    public void SdaAseRoomShares()
    {
        var points = new List<ResultPointBase>();
        foreach (var (sda, ase) in new[] { (60, 0), (40, 0), (80, 10), (50, 6) })
        {
            points.Add(new AggregateSDAResultPoint(new XYZ(points.Count, 0, 0)) { HoursSimulated = 100, HoursAboveSDAThreshold = sda, HoursAboveASEThreshold = ase });
        }
        Assert.True(ResultCalcs.GetSDARoomThresholdResults(points, out int sdaPass, out int aseFail, out int bothPass, new SDAResultSettings(50, 250, 20, 3650)));
        Assert.Equal((75, 25, 50), (sdaPass, aseFail, bothPass));
        Assert.True(((AggregateSDAResultPoint)points[3]).PassesBoth);
        Assert.False(((AggregateSDAResultPoint)points[2]).PassesBoth);
    }
}
