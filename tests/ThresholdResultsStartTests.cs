// Tests of part 002's start (ThresholdResults.ShowResults): each job run as the host runs it, on the
// example models of examples/002, and what it wrote read back from the saved model.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;
using LightThresholds;
using ThresholdResults;
using Xunit;
using View = Autodesk.Revit.DB.View;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;

/// <summary>Runs apart from the other tests: Mono's windows on two test threads at once disturb each other.</summary>
[CollectionDefinition(nameof(ThresholdResultsStartTests), DisableParallelization = true)]
public class ThresholdResultsStartCollection { }

[Collection(nameof(ThresholdResultsStartTests))]
public class ThresholdResultsStartTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own folder under the temp path, named with a fresh GUID, so
    /// models saved by different tests never share a path; Dispose deletes it with everything in
    /// it.
    /// </summary>
    readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "trs-" + Guid.NewGuid().ToString("N"))).FullName;
    /// <summary>
    /// Windows from the command's assembly, in the order the timer first saw them; index 0 is the
    /// window the named clicks are pressed on.
    /// </summary>
    readonly List<Form> _forms = new List<Form>();
    /// <summary>The texts of each of _forms, read when it opened (a closed dialog is disposed).</summary>
    readonly List<string> _texts = new List<string>();
    /// <summary>
    /// Set by Run from Execute's return value and its ref message argument, then read by the
    /// assertions.
    /// </summary>
    Result _result;
    string _message = "";

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Runs the command on an example model as a button press in the host would (the stored result
    /// paths are relative to the repository root), pressing the first window's named controls in turn
    /// and closing each of its windows (other tests' windows are left alone); gives the model saved
    /// afterwards, read back.
    /// </summary>
    Document Run(string model, params string[] clicks)
    {
        // Four levels up from the test binary's folder. CurrentDirectory is process-wide, so this
        // setting also holds for every later test.
        Environment.CurrentDirectory = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        // This relative path resolves only after the directory change above.
        Document doc = Document.Open(new RevitApp(), Path.Combine("examples", "002", model), true);
        bool clicksDone = false;
        // This is the Windows Forms timer, so its ticks run on the UI thread inside the message
        // loops of the windows the command shows, which lets the test act while Execute has not
        // yet returned.
        Timer timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            // Takes the most recently opened form from the command's own assembly, so windows from
            // any other assembly are never picked; with none open, the tick does nothing.
            Form top = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Assembly == typeof(ShowResults).Assembly);
            if (top == null) return;
            // Runs only on the first tick that finds a window, and only when clicks were given.
            // BeginInvoke queues the presses to run after this tick returns, and clicksDone is set
            // only once all of them have run; a window a press opens blocks inside that queued
            // call, and later ticks record and close it.
            if (_forms.Count == 0 && clicks.Length > 0) top.BeginInvoke((Action)(() => { foreach (string c in clicks) Press(top, c); clicksDone = true; }));
            // A newly seen window is recorded with its texts but stays open until a later tick.
            // Then it is closed, except the first window while its clicks are pending. With three
            // clicks, window 0 stays open until clicksDone, while each window the clicks open is
            // closed on the tick after it was recorded.
            if (!_forms.Contains(top)) { _forms.Add(top); _texts.Add(Texts(top)); }
            else if (top != _forms[0] || clicks.Length == 0 || clicksDone) top.Close();
        };
        timer.Start();
        _result = new ShowResults().Execute(new ExternalCommandData(new UIApplication(doc.Application) { ActiveUIDocument = new UIDocument(doc) }), ref _message, new ElementSet());
        // The timer is stopped once Execute returns, so its handler never acts on windows opened
        // after this run.
        timer.Stop();
        // The model is saved into the test folder and reopened from there, so the assertions read
        // what the command wrote after a save and reload. A rooted model path makes Path.Combine
        // return that path unchanged.
        doc.SaveAs(Path.Combine(_dir, model));
        return Document.Open(new RevitApp(), Path.Combine(_dir, model), false);
    }

    /// <summary>
    /// "HelpButton" is the caption's help button, not a child control, so it is raised through the
    /// protected OnHelpButtonClicked. Any other name is searched recursively among the child
    /// controls, and the first match gets the protected OnClick, which raises Click on labels as
    /// well as buttons. An unknown name finds nothing, and indexing the empty result throws.
    /// </summary>
    static void Press(Form form, string name)
    {
        const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
        if (name == "HelpButton") typeof(Form).GetMethod("OnHelpButtonClicked", flags).Invoke(form, new object[] { new CancelEventArgs() });
        else typeof(Control).GetMethod("OnClick", flags).Invoke(form.Controls.Find(name, true)[0], new object[] { EventArgs.Empty });
    }

    /// <summary>
    /// Recursively joins a control's text, followed by a newline, with the texts of all its
    /// descendants in child order; the window assertions use Contains on this string.
    /// </summary>
    static string Texts(Control c) => c.Text + "\n" + string.Concat(c.Controls.Cast<Control>().Select(Texts));
    static string Param(Document doc, int id, string name) => doc.GetElement(new ElementId(id)).LookupParameter(name).AsValueString();

    /// <summary>
    /// Single throws unless exactly one schedule has this name. Every cell of the chosen body row
    /// is joined with single spaces, so an empty cell still adds its separator.
    /// </summary>
    static string Row(Document doc, string schedule, int row)
    {
        TableSectionData body = new FilteredElementCollector(doc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>().Single(s => s.Name == schedule).GetTableData().GetSectionData(SectionType.Body);
        return string.Join(" ", Enumerable.Range(0, body.NumberOfColumns).Select(c => body.GetCellText(row, c)));
    }

    /// <summary>The values drawn at a point of the 3D view (id 11) or of the plan view the command made.</summary>
    static string Values(Document doc, bool plan, int primitive, int point)
    {
        // The plan is found by the name the command gives it; the 3D view is element 11 in the
        // example models.
        View view = plan ? new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<View>().Single(v => v.Name == "Daylighting Analysis - Level 1") : (View)doc.GetElement(new ElementId(11));
        // Picks the primitive by its position among the manager's primitives and joins the chosen
        // point's value list with commas.
        return string.Join(",", SpatialFieldManager.GetSpatialFieldManager(view).Primitives.Values.ElementAt(primitive).Points[point].Values);
    }

    /// <summary>
    /// Reads back the points stored for one analysis type on level element 5.
    /// </summary>
    static IList<ResultPointBase> StoredPoints(Document doc, AnalysisType type) => new ResultsDataUtil(doc).GetLevelPointsFromStorage(type, (Level)doc.GetElement(new ElementId(5)));

    [Fact]
    public void SdaRunWritesRoomsAndScheduleAndItsSummaryOpensItsDialogs()
    {
        // All three presses happen on the summary window, so _forms then holds the summary
        // followed by each window the presses opened, in the order the timer first saw them.
        Document doc = Run("sda.xml", "pointsLabel", "tipsButton", "HelpButton");
        Assert.Equal(Result.Succeeded, _result);
        Assert.Equal(new[] { typeof(SummaryFormSDA), typeof(PointsAltFormSda), typeof(PointsFormSda), typeof(ThresholdsDlg) }, _forms.Select(f => f.GetType()));
        Assert.Contains("25% of building area meets sDA and ASE", Texts(_forms[0]));
        // _texts is read here because the second window was already closed, and so disposed, by
        // the time this assertion runs.
        Assert.Contains("2 Points", _texts[1]);
        Assert.Equal(32, StoredPoints(doc, AnalysisType.sDA).Count);
        Assert.Equal("75 No 50 Yes", string.Join(" ", Param(doc, 7, "sDA Percent Value"), Param(doc, 7, "ASE Pass"), Param(doc, 8, "sDA Percent Value"), Param(doc, 8, "ASE Pass")));
        Assert.Equal("Level 1 Office 101 100 1 75 3 25 No 50 0", Row(doc, "Daylighting Analysis - sDA and ASE Room Schedule", 1));
        Assert.Equal("100,19.99", Values(doc, false, 0, 0));
        Assert.Equal("1,-1,0", Values(doc, true, 0, 0));
    }

    [Fact]
    public void SolarAccessRunShowsThePassingAndZeroHourShares()
    {
        Document doc = Run("solaraccess.xml");
        Assert.Equal(Result.Succeeded, _result);
        // Single checks that exactly one window opened and returns it for the type check.
        Assert.IsType<SummaryFormSingleList>(Assert.Single(_forms));
        Assert.Contains("50% of room area gets no direct sun\n50% of room area gets 3 or more hours of direct sun", Texts(_forms[0]));
        Assert.Equal(32, StoredPoints(doc, AnalysisType.SolarAccess).Count);
        Assert.Equal("4 Yes 0 No", string.Join(" ", Param(doc, 7, "Hours of Direct Sun Value"), Param(doc, 7, "Solar Access Passed"), Param(doc, 8, "Hours of Direct Sun Value"), Param(doc, 8, "Solar Access Passed")));
        Assert.Equal("Level 1 Meeting 102 100 1 0 No", Row(doc, "Daylighting Analysis - Solar Access Room Schedule", 2));
        Assert.Equal("4,4", Values(doc, false, 0, 0));
        Assert.Equal("0,4", Values(doc, true, 0, 4));
    }

    /// <summary>The illuminance model also holds an older Custom run: the newest (LEED v4) one is processed.</summary>
    [Theory]
    [InlineData("illuminance.xml", "LEED v4 Option 2 Summary", "25% below threshold\n63% within threshold\n13% above threshold", "Level 1 200 200 62.5 62.5 50 1260 850", "4000,2500,4000")]
    [InlineData("daylightfactor.xml", "Daylight Factor Summary", "Building average daylight factor: 3.1%", "Level 1 200 200 50 50 50 3.1 3.1", "8")]
    public void ThresholdRunShowsTheWithinSharesAndAverages(string model, string title, string shares, string levelRow, string values)
    {
        Document doc = Run(model);
        Assert.Equal(Result.Succeeded, _result);
        string texts = Texts(Assert.IsType<SummaryForm>(Assert.Single(_forms)));
        Assert.Contains(title, texts);
        Assert.Contains(shares, texts);
        Assert.Equal(32, StoredPoints(doc, AnalysisType.LEEDv40).Count);
        Assert.Equal("50 50", Param(doc, 7, "Both Percent Within Threshold") + " " + Param(doc, 5, "Both Percent Within Threshold"));
        Assert.Equal(levelRow, Row(doc, "Daylighting Analysis - Floor Schedule", 1));
        Assert.Equal(values, Values(doc, false, 0, 0));
        // The same values are expected in the 3D view and in the plan.
        Assert.Equal(values, Values(doc, true, 0, 0));
    }

    [Theory]
    [InlineData("norun.xml", "EmptyAnalysis", null)]
    [InlineData("missingresult.xml", "UnableToReachRenderService", "None of the 1 jobs could be read from the render service.")]
    public void RunWithoutResultsEndsFailedWithItsMessage(string model, string messageKey, string notice)
    {
        Document doc = Run(model);
        Assert.Equal(Result.Failed, _result);
        Assert.Equal(ThresholdResults.Resources.ResourceManager.GetString(messageKey), _message);
        // A failed run opens no window at all.
        Assert.Empty(_forms);
        // Each shown task dialog is recorded as a list; index 1 is matched against the expected
        // notice text.
        if (notice != null) Assert.Contains(TaskDialog.Shown, d => d[1] == notice);
        // A failed run stores no points for the level.
        Assert.Empty(StoredPoints(doc, AnalysisType.LEEDv40));
    }

    [Fact]
    public void PlanIsMadeWhenThe3DViewHasNoPhaseFilter()
    {
        // Copies the illuminance example into the test folder with the 3D view's PhaseFilter
        // attribute removed. Run gets this rooted path, so both the open and the save use the copy
        // itself.
        string model = Path.Combine(_dir, "nofilter.xml");
        File.WriteAllText(model, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../examples/002/illuminance.xml"))
            .Replace("Name=\"Daylighting Analysis 3D\" Phase=\"3\" PhaseFilter=\"4\"", "Name=\"Daylighting Analysis 3D\" Phase=\"3\""));
        Document doc = Run(model);
        Assert.Equal(Result.Succeeded, _result);
        // Without the filter, the plan still shows the same values as the unmodified example.
        Assert.Equal("4000,2500,4000", Values(doc, true, 0, 0));
    }
}
