// Tests of part 003 (InsolationAnalysis): the debug screen as the example joins it, given the sky
// and the points' masks through the solar engine stand-in, driven through its own controls.
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Ecotect.EcotectServices;
using InsolationAnalysis.DebugUI;
using Xunit;

public class InsolationAnalysisTests : IDisposable
{
    const int AZI = 72, ALT = 18;
    readonly Form_Debug _form = new Form_Debug();

    public void Dispose() => _form.Dispose();

    static T Field<T>(object o, string name) =>
        (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    SkyDomeDebugCtrl Dome => Field<SkyDomeDebugCtrl>(_form, "debugCtrl_SkyDome");
    NumericUpDown Index => Field<NumericUpDown>(_form, "numericUpDown_CPIndex");
    int Red(int azi, int alt) { Color c = Field<Color[,]>(Dome, "ShadingColors")[azi, alt]; Assert.Equal(0, c.G + c.B); return c.R; }
    Color ColorAt(int azi, int alt) => Field<Color[,]>(Dome, "ShadingColors")[azi, alt];
    float ValueAt(int azi, int alt) => Field<float[,]>(Dome, "ShadingValues")[azi, alt];
    void Click(string button) => Field<Button>(_form, button).PerformClick();

    static float[,] Grid(Func<int, int, float> f)
    {
        float[,] g = new float[AZI, ALT];
        for (int a = 0; a < AZI; a++)
            for (int b = 0; b < ALT; b++)
                g[a, b] = f(a, b);
        return g;
    }

    static ShadingMask Mask(Func<int, int, float> exposure, Func<int, int, float> modifier) =>
        new ShadingMask(Grid(exposure), Grid(modifier));

    static readonly ShadingMask Open = Mask((a, b) => 1, (a, b) => 1);

    /// <summary>As the example: controller, then the points (null for a point without a mask), then shown.</summary>
    void Show(CumulativeSky sky, params ShadingMask[] masks)
    {
        _form.SetSolarAnalysisController(new SolarAnalysisController(sky));
        _form.SetCalculationPoints(masks.Select(m => new CalculationPoint(m)).ToList());
        _form.Show();
    }

    [Fact]
    public void ShadingMaskShowsExposedSegmentsLightBlueAndBlockedOnesGray()
    {
        float[] exposure = { 0.5f, 0.00002f, 0.00001f, 0 };
        Show(new CumulativeSky(Grid((a, b) => 1), Grid((a, b) => 1)),
            Open, Mask((a, b) => a < 4 ? exposure[a] : 0, (a, b) => 1), Open);

        Assert.Equal(1, Index.Value);
        Assert.Equal(new[] { Color.LightSkyBlue, Color.LightSkyBlue, Color.Gray, Color.Gray },
            Enumerable.Range(0, 4).Select(a => ColorAt(a, 7)));
        Assert.Equal(0.5f, ValueAt(0, 7));
    }

    /// <summary>Sector azi runs clockwise from north, ring alt from the edge inwards; the tooltip
    /// shows the value of the segment under the mouse.</summary>
    [Theory]
    [InlineData(0, 0)]
    [InlineData(9, 3)]
    [InlineData(63, 16)]
    public void HoverShowsTheValueOfTheSegmentUnderTheMouse(int azi, int alt)
    {
        ShadingMask numbered = Mask((a, b) => a * 100 + b, (a, b) => 1);
        Show(new CumulativeSky(Grid((a, b) => 1), Grid((a, b) => 1)), numbered, numbered);
        int size = Dome.Width, region = size - 20;
        double r = region / 2 - region / 36.0 * (alt + 0.5), angle = 2 * Math.PI / AZI * (azi + 0.5) - Math.PI / 2;
        MouseEventArgs move = new MouseEventArgs(MouseButtons.None, 0,
            (int)Math.Round(size / 2 + r * Math.Cos(angle)), (int)Math.Round(size / 2 + r * Math.Sin(angle)), 0);
        typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Dome, new object[] { move });

        Assert.Equal((azi * 100 + alt).ToString(), Field<Control>(Field<ToolTip>(Dome, "m_ToolTip"), "tooltip_window").Text);
    }

    /// <summary>Values are the sky's times the point's modifier; direct rises with azi, diffuse falls,
    /// and the modifier zeroes azi 10.</summary>
    [Theory]
    [InlineData("button_ViewSkyDirect", 71, 0)]
    [InlineData("button_ViewSkyDiffuse", 0, 71)]
    public void SkyIsScaledFromBlackAtTheSmallestToFullRedAtTheLargest(string button, int largest, int other)
    {
        Show(new CumulativeSky(Grid((a, b) => 100 + a), Grid((a, b) => 171 - a)),
            Open, Mask((a, b) => 1, (a, b) => a == 10 ? 0 : 1));
        Click(button);

        Assert.Equal(171f, ValueAt(largest, 4));
        Assert.Equal(new[] { 255, 0, 255 * 100 / 171 }, new[] { Red(largest, 4), Red(10, 4), Red(other, 17) });
    }

    [Fact]
    public void SkyOfEqualValuesIsAllBlack()
    {
        Show(new CumulativeSky(Grid((a, b) => 5), Grid((a, b) => 5)), Open, Open);
        Click("button_ViewSkyDirect");

        Assert.All(Enumerable.Range(0, AZI * ALT), i => Assert.Equal(0, Red(i / ALT, i % ALT)));
        Assert.Equal(5f, ValueAt(3, 3));
    }

    /// <summary>Point n's mask halves the sky at azi n, so the drawn point shows as the one dimmed segment.</summary>
    [Fact]
    public void IndexChangeRedrawsTheLastViewForTheNewPointAndClamps()
    {
        ShadingMask[] masks = Enumerable.Range(0, 3).Select(n => Mask((a, b) => 1, (a, b) => a == n ? 0.5f : 1)).ToArray();
        Show(new CumulativeSky(Grid((a, b) => 10), Grid((a, b) => 10)), masks[0], masks[1], masks[2], null);
        Click("button_ViewSkyDirect");
        Assert.Equal(0, Red(2, 0));

        Index.Value = 0;
        Assert.Equal(new[] { 0, 255, 255 }, new[] { Red(0, 0), Red(1, 0), Red(2, 0) });

        // Past the end: clamped to the last point, which has no mask, so the picture stays.
        Index.Value = 50;
        Assert.Equal(3, Index.Value);
        Assert.Equal(new[] { 0, 255, 255 }, new[] { Red(0, 0), Red(1, 0), Red(2, 0) });
    }
}
