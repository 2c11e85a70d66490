// Tests of part 002 (ThresholdResults): the result rules the analysis jobs rest on, through the
// part's own classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using ThresholdResults;
using Xunit;

public class ThresholdResultsTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own folder and the tests
    /// that all write model.xml there never meet.
    /// </summary>
    readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "trr-" + Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Points differ only in x, so their sorted order is fixed. illum1 and illum2 are the two
    /// illuminance values of one point.
    /// </summary>
    static ResultPointBase Pt(double x, double illum1, double illum2) => new DaylightingResultPoint(new XYZ(x, 0, 0), illum1, illum2);

    [Theory]
    [InlineData(false, 50, 25, 50, 25, 50, 25, 50)]
    [InlineData(true, 75, 0, 75, 0, 50, 50, 0)]
    public void ThresholdSharesAndAverages(bool shades, double within1, double above1, double within2, double above2, double belows, double withins, double aboves)
    {
        // With limits of 300 and 3000, the first values are 100, 500, 1000 and 5000: one below,
        // two within, one above, averaging 6600/4 = 1650. The second values are 500, 4000, 1000
        // and 200, averaging 5700/4 = 1425.
        var points = new List<ResultPointBase> { Pt(0, 100, 500), Pt(1, 500, 4000), Pt(2, 1000, 1000), Pt(3, 5000, 200) };
        ResultCalcs.GetThresholdResults(points, shades, 300, 3000, out double b1, out double w1, out double a1, out double b2, out double w2, out double a2,
            out double bs, out double ws, out double @as, out double avg1, out double avg2, -1);
        // The last three shares count points by both values together. Without shades, points 0 and
        // 3 have a value below (50), only point 2 has both within (25), and points 1 and 3 have a
        // value above (50). With shades, the values above are counted as within, so the within
        // shares become 75 and the combined result is 50/50/0.
        Assert.Equal(new[] { 25, within1, above1, 25, within2, above2, belows, withins, aboves, 1650, 1425 }, new[] { b1, w1, a1, b2, w2, a2, bs, ws, @as, avg1, avg2 });
    }

    [Fact]
    public void SolarAccessRoomHoursAreTheOrOfItsPoints()
    {
        // An empty point list gives false.
        Assert.False(ResultCalcs.GetSolarAccessRoomThresholdResults(new List<ResultPointBase>(), out _));
        var a = new AggregateResultPoint(new XYZ(0, 0, 0));
        a.SetPassingHours(new BitArray(new[] { true, false, true }));
        var b = new AggregateResultPoint(new XYZ(1, 0, 0));
        // The two bit arrays differ in length. The room's 4 hours are the hours set in either
        // array: 1,0,1 and 0,1,1,0,1 together set hours 0, 1, 2 and 4.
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
            // With 100 hours simulated, each hour count reads directly as a percentage.
            points.Add(new AggregateSDAResultPoint(new XYZ(points.Count, 0, 0)) { HoursSimulated = 100, HoursAboveSDAThreshold = sda, HoursAboveASEThreshold = ase });
        }
        Assert.True(ResultCalcs.GetSDARoomThresholdResults(points, out int sdaPass, out int aseFail, out int bothPass, new SDAResultSettings(50, 250, 20, 3650)));
        // Three of the four points pass sDA (60, 80 and 50, but not 40), so sdaPass is 75. Only
        // the point with 10 ASE hours fails ASE, so aseFail is 25. Points 0 and 3 pass both, so
        // bothPass is 50.
        Assert.Equal((75, 25, 50), (sdaPass, aseFail, bothPass));
        Assert.True(((AggregateSDAResultPoint)points[3]).PassesBoth);
        Assert.False(((AggregateSDAResultPoint)points[2]).PassesBoth);
    }

    /// <summary>Downloads a run's jobs over the model's elements, each the same 2 by 2 grid over floor 3, 2 environments.</summary>
    AnalysisRunInfoLive DownloadRun(AnalysisType type, int jobs, string elements)
    {
        string exr = Path.Combine(_dir, "job.exr"), model = Path.Combine(_dir, "model.xml");
        // Plane 0 lists the four positions, each with a result of 500. Plane 1 gives 400 only at
        // cells 0,0 and 1,0, which are the points with x = 1. Every job reads this same file.
        File.WriteAllText(exr, "plane,0,2,2\n0,0,position,1,1,3\n0,1,position,3,1,3\n1,0,position,1,3,3\n1,1,position,3,3,3\n0,0,result,500\n0,1,result,500\n1,0,result,500\n1,1,result,500\n"
            + "plane,1,2,2\n0,0,result,400\n1,0,result,400\n");
        File.WriteAllText(model, "<Model><Level Id=\"1\" Name=\"L1\" Elevation=\"0\"/>" + elements + "</Model>");
        Document doc = Document.Open(new Autodesk.Revit.ApplicationServices.Application(), model, false);
        var run = new AnalysisRunInfoLive("guid", 1) { AnalysisType = type, JobQuality = CCManager.AnalysisQuality.Normal, MinThreshold = 300, MaxThreshold = 3000,
            FloorJobsInfos = Enumerable.Range(0, jobs).Select(j => new FloorJobInfo("j" + j, new ElementId(3), 2, "", exr, false)).ToList() };
        new DaylightingResultsManager(doc, run, null).DownloadAndStorePointsResults(false);
        return run;
    }

    IList<ResultPointBase> Download(AnalysisType type, int jobs) =>
        DownloadRun(type, jobs, "<Floor Id=\"3\" Name=\"F\" Level=\"1\" Outline=\"0,0 4,0 4,4 0,4\"/>").ResultsDataMgr
            .GetLevelResultPoints(new ElementId(1)).OrderBy(p => p.Location.X).ThenBy(p => p.Location.Y).ToList();

    [Fact]
    public void SdaDownloadSumsTheHoursOfAPointsJobs()
    {
        var points = Download(AnalysisType.sDA, 2).Cast<AggregateSDAResultPoint>();
        // Each job adds 2 simulated hours, so two jobs give 4. The x = 1 points reach 300 in both
        // planes of both jobs, giving 4 hours above. The x = 3 points have no plane 1 value, so
        // they reach it in only one plane per job, giving 2.
        Assert.Equal(new[] { "1,1:4/4", "1,3:4/4", "3,1:2/4", "3,3:2/4" }, points.Select(p => $"{p.Location.X},{p.Location.Y}:{p.HoursAboveSDAThreshold}/{p.HoursSimulated}"));
    }

    [Fact]
    public void IlluminanceDownloadReadsTheWholeGrid()
    {
        var points = Download(AnalysisType.LEEDv40, 1).Cast<DaylightingResultPoint>();
        // The cells missing from plane 1 read as 0 for the second value.
        Assert.Equal(new[] { "1,1:500/400", "1,3:500/400", "3,1:500/0", "3,3:500/0" }, points.Select(p => $"{p.Location.X},{p.Location.Y}:{p.Illuminance1}/{p.Illuminance2}"));
    }

    [Fact]
    public void DaylightingSchedulesShowTheRoomsLevelsAndWholeBuildingResults()
    {
        string model = Path.Combine(_dir, "model.xml");
        // The level stores a both-percent of 50, and the room stores its include flag and a
        // morning percent of 80; the schedules are expected to show these stored values.
        File.WriteAllText(model, $@"<Model><Level Id=""1"" Name=""L1"" Elevation=""0""><Parameter Name=""{LAUtility.Resources.BothPercentWithin}"" Type=""Double"" Value=""50""/></Level>
<Room Id=""2"" Name=""Office"" Level=""1"" Number=""101"" Boundary=""0,0 10,0 10,10 0,10"">
<Parameter Name=""{ThresholdResults.Resources.DaylightingText}"" Type=""Integer"" Value=""1"" Guid=""6b0e4a64-8c52-4d1a-9d2e-3f7c1b5a9e10""/>
<Parameter Name=""{LAUtility.Resources.AMPercentWithin}"" Type=""Double"" Value=""80""/></Room></Model>");
        Document doc = Document.Open(new Autodesk.Revit.ApplicationServices.Application(), model, false);
        var run = new AnalysisRunInfoLive("guid", 1) { AnalysisType = AnalysisType.LEEDv40, UserRunName = "Run A" };
        var util = new DaylightingScheduleUtil(doc) { MinThreshold = 300, MaxThreshold = 3000 };
        // Both updates must succeed. The first three numbers reappear in the room schedule's
        // header text.
        Assert.True(util.UpdateDaylightingRoomSchedule(run, 80, 60, 50, 900, 700) && util.UpdateDaylightingLevelSchedule(run, 80, 60, 50, 900, 700));
        var schedules = new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>().ToList();
        TableSectionData rooms = schedules[0].GetTableData().GetSectionData(SectionType.Body), levels = schedules[1].GetTableData().GetSectionData(SectionType.Body);
        // The area of 100 comes from the room's 10 by 10 boundary.
        Assert.Equal("Office 101 100 1 80", string.Join(" ", Enumerable.Range(1, 5).Select(c => rooms.GetCellText(1, c))));
        Assert.Equal("L1 50", levels.GetCellText(1, 0) + " " + levels.GetCellText(1, 1));
        Assert.Contains("80% of area in the morning, 60% in the afternoon, 50% at both", schedules[0].GetTableData().GetSectionData(SectionType.Header).GetCellText(2, 0));
    }

    [Fact]
    public void SettingTheRoomScheduleStatusReportsSuccess()
    {
        string model = Path.Combine(_dir, "model.xml");
        File.WriteAllText(model, "<Model><ProjectInfo Id=\"1\" Name=\"Project Information\"/></Model>");
        Document doc = Document.Open(new Autodesk.Revit.ApplicationServices.Application(), model, false);
        // The status is set inside an open transaction and read back after the commit.
        using (var t = new Transaction(doc, "status"))
        {
            t.Start();
            Assert.True(ExtensibleStorageUtil.SetRoomScheduleStatusIsCurrent(doc, true));
            t.Commit();
        }
        Assert.True(ExtensibleStorageUtil.IsRoomScheduleStatusCurrent(doc));
    }

    [Fact]
    public void ResultPointsSortByLocation()
    {
        var points = new[] { new XYZ(0, 0, 3), new XYZ(2, 1, 1), new XYZ(0, 0, 2), new XYZ(1, 1, 1), new XYZ(5, 0, 1) }.Select(p => new ResultPointBase(p)).ToArray();
        Array.Sort(points);
        // The order is by z first, then y, then x: at z = 1, y = 0 puts 5,0 first, then 1,1 and
        // 2,1 follow by x.
        Assert.Equal("5,0,1 1,1,1 2,1,1 0,0,2 0,0,3", string.Join(" ", points.Select(p => $"{p.Location.X},{p.Location.Y},{p.Location.Z}")));
    }

    [Fact]
    public void ModelLookupsOfAbsentOrInvalidValuesGiveNothing()
    {
        string model = Path.Combine(_dir, "model.xml");
        File.WriteAllText(model, @"<Model><Level Id=""1"" Name=""L1"" Elevation=""0""/><Room Id=""2"" Name=""Office"" Level=""1"" Number=""101""/></Model>");
        var app = new Autodesk.Revit.ApplicationServices.Application();
        Document doc = Document.Open(app, model, false);
        var room = (Autodesk.Revit.DB.Architecture.Room)doc.GetElement(new ElementId(2));
        var uiApp = new Autodesk.Revit.UI.UIApplication(app) { ActiveUIDocument = new Autodesk.Revit.UI.UIDocument(doc) };
        // The room is not a Level, so looking it up as that type gives null.
        Assert.Null(ModelUtil.GetTheElement(uiApp, room.Id, typeof(Level)));
        // The room has no phase parameter, so its name comes back empty.
        Assert.Equal("", ModelUtil.GetParameterName(room, BuiltInParameter.ROOM_PHASE));
        // The room has no Automated Shades parameter, so this gives false.
        Assert.False(SharedParamUtil.GetAutomatedShades(room));
    }

    [Fact]
    public void LevelAveragesCountOnlyRoomsWithResults()
    {
        string include = $@"<Parameter Name=""{ThresholdResults.Resources.DaylightingText}"" Type=""Integer"" Value=""1"" Guid=""6b0e4a64-8c52-4d1a-9d2e-3f7c1b5a9e10""/>"
            + @"<Parameter Name=""Automated Shades"" Type=""Integer"" Value=""0""/>";
        // The floor is 8 by 4, and each room is 4 by 4. All four grid points (x and y of 1 or 3)
        // lie in room A, so only A has results: the level average is its 500, the included area is
        // 16, and the total area is 32.
        var run = DownloadRun(AnalysisType.LEEDv40, 1, $@"<Floor Id=""3"" Name=""F"" Level=""1"" Outline=""0,0 8,0 8,4 0,4""/><Room Id=""7"" Name=""A"" Level=""1"" Boundary=""0,0 4,0 4,4 0,4"">{include}</Room>
<Room Id=""8"" Name=""B"" Level=""1"" Boundary=""4,0 8,0 8,4 4,4"">{include}</Room>");
        run.ResultsDataMgr.InitResults(run, out _, null, false);
        run.ResultsDataMgr.CalcRoomResults(run);
        run.ResultsDataMgr.CalcWholeBuildingResults(run);
        // The level results are read only after all three steps above have run.
        Assert.Equal((500.0, 16.0, 32.0), (run.LevelResults[1][LAUtility.Resources.AMAverage], run.LevelResults[1][LAUtility.Resources.FloorAreaIncluded], run.LevelResults[1][LAUtility.Resources.TotalFloorArea]));
    }

    [Fact]
    public void DesignOptionsAreReadWithTheirSetsTitleAndPrimaryOption()
    {
        string model = Path.Combine(_dir, "model.xml");
        File.WriteAllText(model, @"<Model><View3D Id=""1"" Name=""3D""/><Element Id=""2"" Name=""Set A"" Title=""Set A"" PrimaryOption=""3""/>
<DesignOption Id=""3"" Name=""One"" Set=""2"" Primary=""true""/><DesignOption Id=""4"" Name=""Two"" Set=""2""/></Model>");
        Document doc = Document.Open(new Autodesk.Revit.ApplicationServices.Application(), model, false);
        var options = ViewUtil.GetDocumentDesignOptions((View3D)doc.GetElement(new ElementId(1)));
        // Each option reports its set's title, its own name and whether it is the primary option.
        Assert.Equal(new[] { "Set A/One/True", "Set A/Two/False" }, options.Select(o => $"{o.setName}/{o.optionName}/{o.isPrimary}"));
    }

    [Fact]
    public void CsvPointsFailingToBeWrittenAreShownToTheUser()
    {
        string name = "trr-" + Guid.NewGuid().ToString("N");
        // A directory is created at the exact path the CSV file would take, so writing the file
        // meets a directory; finally removes it again.
        string blocked = Directory.CreateDirectory(Path.Combine(LAUtility.LARInfoFileMgr.GetDefaultLAPath(), name + "__FloorPoints_s.csv")).FullName;
        try
        {
            ExportUtil.WriteListsToCsv(name, "s", false, new List<List<string>> { new List<string> { "1" } }, new List<List<string>>(), new List<List<string>>());
            // The warning is found among the shown task dialogs by the start of its text.
            Assert.Contains(Autodesk.Revit.UI.TaskDialog.Shown.ToList(), d => d[1].StartsWith(ThresholdResults.Resources.WarnFailedSPD));
        }
        finally { Directory.Delete(blocked); }
    }

    /// <summary>A run of three times under a comma-decimal culture: points hold the first two times' values.</summary>
    [Fact]
    public void CsvOfAllEnvironmentsLinesUpItsHeaderAndRowsInAnyCulture()
    {
        string model = Path.Combine(_dir, "model.xml");
        File.WriteAllText(model, "<Model><Level Id=\"1\" Name=\"L1\" Elevation=\"0\"/></Model>");
        Document doc = Document.Open(new Autodesk.Revit.ApplicationServices.Application(), model, false);
        var run = new AnalysisRunInfoLive("guid", 1) { AnalysisType = AnalysisType.Custom, UserDefinedTimes = true,
            Environments = new[] { "9", "12", "15" }.Select(h => new InsightRaaS.Environment { Time = "2024-09-21 " + h + ":00:00" }).ToList() };
        run.ResultsDataMgr = new ResultsDataUtil(doc);
        // One point with two values, matching the first two of the three times.
        run.ResultsDataMgr.SetLevelResults(new List<ResultPointBase> { new DaylightingResultPoint(new XYZ(1.5, 2.25, 3), 100.5, 200) }, new ElementId(1));
        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        // de-DE writes decimals with commas. The expected row uses dots, so a culture-formatted
        // number would add extra fields and change the field count.
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            string[] lines = ExportUtil.FormatResultsForCsv(doc, run).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            // The header must split into six fields, the same count as the data row.
            Assert.Equal(6, lines[0].Split(',').Length);
            Assert.Equal("L1,1.5,2.25,3,100.5,200", lines[1]);
        }
        finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
    }
}
