// Tests of part 001 (EnergyCostRange): its commands as the host runs them, against the simulation
// service stand-in on a loopback port picked here.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using EnergyCostRange;
using EnergyCostRange.DialogBox;
using Xunit;
using Forms = System.Windows.Forms;

public class EnergyCostRangeTests : IDisposable
{
    /// <summary>
    /// The dashboard token written into run 9's run.txt and into one test's project information, so
    /// a lookup by dashboardToken finds run 9.
    /// </summary>
    const string Token = "0b9c6a4e-1d2f-4a8b-9c3d-5e6f7a8b9c0d";
    /// <summary>
    /// A loads report holding one Space; the import test expects a Spaces count of 1 from it.
    /// </summary>
    const string LoadsXml = "<gbXML><Campus><Building><Space id=\"s1\"/></Building></Campus></gbXML>";
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own temporary folder. It
    /// serves as the model folder and the add-ins location, and Dispose deletes it with everything
    /// in it.
    /// </summary>
    readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ecr-" + Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>
    /// Runs once, before the class is first used, so every test shares one service and one config
    /// file.
    /// </summary>
    static EnergyCostRangeTests() { StartService(); }

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>Runs folder: run 7 of model 1 finished with results, run 9 of model 2 (and the token) running, run 11 of model 3 failed.</summary>
    static void StartService()
    {
        string runs = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ecr-runs-" + Guid.NewGuid().ToString("N"))).FullName;
        Directory.CreateDirectory(Path.Combine(runs, "7", "results"));
        File.WriteAllText(Path.Combine(runs, "7", "run.txt"), "model=1\nstatus=Finished\ncurrentStep=4\ntotalSteps=4\n");
        File.WriteAllText(Path.Combine(runs, "7", "results", "loadsreport.xml"), LoadsXml);
        File.WriteAllText(Path.Combine(runs, "7", "results", "loadsreport.html"), "<html>loads</html>");
        Directory.CreateDirectory(Path.Combine(runs, "9"));
        File.WriteAllText(Path.Combine(runs, "9", "run.txt"), $"model=2\ntoken={Token}\nstatus=Running\ncurrentStep=2\ntotalSteps=4\n");
        Directory.CreateDirectory(Path.Combine(runs, "11"));
        File.WriteAllText(Path.Combine(runs, "11", "run.txt"), "model=3\nstatus=Failed\ncurrentStep=1\ntotalSteps=4\n");
        // Binding port 0 lets the system pick a free loopback port. The listener is then stopped
        // so the HTTP service can take that port.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        SimulationService.Program.Start(port, runs);
        // Sets GbsApiUrl in the config file beside the EnergyCostRange assembly to the local
        // service's address.
        File.WriteAllText(typeof(EnergyCostRange.Application).Assembly.Location + ".config",
            $"<configuration><appSettings><add key=\"GbsApiUrl\" value=\"http://127.0.0.1:{port}/\" /></appSettings></configuration>");
    }

    /// <summary>Opens a model whose project information holds the given parameters, as the host does.</summary>
    UIApplication Open(string info, bool asNew = false, bool modified = false)
    {
        string model = Path.Combine(_dir, "model.xml");
        // bool.ToString gives True or False, so it is lowercased for the XML attribute.
        File.WriteAllText(model, $"<Model Modified=\"{modified.ToString().ToLower()}\"><ProjectInfo Id=\"1\">{info}</ProjectInfo></Model>");
        var app = new Autodesk.Revit.ApplicationServices.Application { CurrentUserAddinsLocation = _dir };
        return new UIApplication(app) { ActiveUIDocument = new UIDocument(Document.Open(app, model, asNew)) };
    }

    static Result Run(IExternalCommand command, UIApplication uiApp)
    {
        // Any message the command sets is discarded; tests check the result and the dialogs
        // instead.
        string message = "";
        return command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
    }

    /// <summary>The open error dialog as "title: message" (null if none), closing it.</summary>
    static string Dialog()
    {
        // SingleOrDefault throws when more than one error dialog is open. Closing the one found
        // keeps it from showing up in the next test's check.
        ErrorDialog dialog = Forms.Application.OpenForms.OfType<ErrorDialog>().SingleOrDefault();
        // The dialog's first control is taken as its message text.
        string shown = dialog == null ? null : dialog.Text + ": " + dialog.Controls[0].Text;
        dialog?.Close();
        return shown;
    }

    /// <summary>
    /// Cases: signed in with a saved model succeeds; a new modified model goes through Save As and
    /// succeeds; a new unmodified model fails with the room bounding notice; not signed in fails
    /// with the sign-in notice.
    /// </summary>
    [Theory]
    [InlineData(true, false, false, Result.Succeeded, null)]
    [InlineData(true, true, true, Result.Succeeded, null)]
    [InlineData(true, true, false, Result.Failed, "Create model to generate Insight.: There are no Room bounding elements defined.")]
    [InlineData(false, false, false, Result.Failed, "Sign In to A360: You need to sign in to A360 to use this service!")]
    public void Command_ChecksSignInAndSavedModel(bool signIn, bool asNew, bool modified, Result expected, string dialog)
    {
        // A fresh session: the command's statics start unset and nobody is signed in.
        typeof(Command).GetField("modelFlnmChanged", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        // These statics persist across tests in the process, so they are reset through reflection
        // before each case.
        typeof(Command).GetField("modelFlnm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        AdWebServicesBaseUI.Logout();
        AdWebServicesBase.LoginSucceeds = signIn;
        UIDocument.SaveAsPath = Path.Combine(_dir, "saved.xml");
        UIApplication uiApp = Open("", asNew, modified);

        Assert.Equal(expected, Run(new Command(), uiApp));
        Assert.Equal(dialog, Dialog());
        // Only the modified, never saved model goes through Save As.
        Assert.Equal(asNew && modified, uiApp.ActiveUIDocument.Document.PathName == UIDocument.SaveAsPath);
    }

    [Fact]
    public void ShowEpLoads_FinishedRun_ExtractsResultsAndImportsGbXml()
    {
        AdWebServicesBase.LoginSucceeds = true;
        // Model 1 matches run 7, the finished run with results.
        UIApplication uiApp = Open("<Parameter Name=\"ModelId\" Type=\"Integer\" Value=\"1\" />");

        // Opening the report through the shell then fails under Mono (see README).
        Run(new ShowEpLoads(), uiApp);
        // The zipped results are extracted into an ECR folder under the add-ins location, which is
        // the test's folder.
        Assert.Equal("<html>loads</html>", File.ReadAllText(Path.Combine(_dir, "ECR", "loadsreport.html")));
        string gbXml = Path.Combine(_dir, "ECR", "loadsreport.xml");
        Assert.Equal(LoadsXml, File.ReadAllText(gbXml));

        // Importing the extracted report adds one GbXmlImport, whose Spaces parameter counts the
        // single Space in LoadsXml.
        Assert.True(new ShowEpLoads().ImportEpLoadsgbXML(uiApp, gbXml));
        Assert.Equal(1, uiApp.ActiveUIDocument.Document.Elements.OfType<GbXmlImport>().Single().LookupParameter("Spaces").AsInteger());
    }

    /// <summary>
    /// Model 2 and the token both match run 9, which is still running. Model 3 matches run 11,
    /// which failed. With no identifying parameter, no finished run can be found either.
    /// </summary>
    [Theory]
    [InlineData("<Parameter Name=\"ModelId\" Type=\"Integer\" Value=\"2\" />", "The Insight is being generated. Please try again later.")]
    [InlineData("<Parameter Name=\"DashboardToken\" Type=\"String\" Value=\"" + Token + "\" />", "The Insight is being generated. Please try again later.")]
    [InlineData("<Parameter Name=\"ModelId\" Type=\"Integer\" Value=\"3\" />", "Create a model with Spaces and generate insight.")]
    [InlineData("", "Create a model with Spaces and generate insight.")]
    public void ShowEpLoads_NoFinishedRun_ShowsNotice(string info, string notice)
    {
        // The command still succeeds when no finished run exists; only the notice dialog differs.
        AdWebServicesBase.LoginSucceeds = true;
        Assert.Equal(Result.Succeeded, Run(new ShowEpLoads(), Open(info)));
        Assert.Equal("No loads results available. : " + notice, Dialog());
    }
}
