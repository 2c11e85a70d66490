/*
 * Shows the heating and cooling load results for the active model. It signs in if needed and asks
 * Application.GetEpSimResults for a results zip. When a zip path comes back, loadsreport.html and
 * loadsreport.xml are extracted into the per-user ECR folder. The HTML report is then opened and
 * the gbXML is imported into the active document inside a transaction. The "inprocess" marker or
 * an empty result leads to an explanatory dialog instead.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using EnergyCostRange.Helpers;
using Autodesk.Revit;
using EnergyCostRange.DialogBox;

namespace EnergyCostRange
{

    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ShowEpLoads : IExternalCommand
    {
        private Autodesk.Revit.AdWebServicesBaseUI adServiceUI =
                    Autodesk.Revit.AdWebServicesBaseUI.GetInstance();

        /// <summary>
        /// Assigned in ImportEpLoadsgbXML before it is used there.
        /// </summary>
        static LogCommentToJournal _log;

        public virtual Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {

            try
            {

                // Same sign-in gate as in Command: prompt a login and fail only if it still does
                // not succeed.
                if (AdWebServicesBase.GetInstance().IsLoggedIn().Equals(false))
                {
                    adServiceUI.Login();
                    if (adServiceUI.IsLoggedIn().Equals(false))
                    {
                        ErrorDialog errorDialog = new ErrorDialog("Sign In to A360",
                            "You need to sign in to A360 to use this service!");
                        errorDialog.Show();
                        return Result.Failed;
                    }

                }

                var uiApp = commandData.Application;
                Application app;
                // Either instance works, because GetEpSimResults relies on static fields.
                if (Application.ThisApp == null)
                    app = new Application();
                else
                    app = Application.ThisApp;
                // Returns a zip path, "inprocess", or "".
                string resultsZipFlnm = app.GetEpSimResults(uiApp);

                Document revitDoc = uiApp.ActiveUIDocument.Document;

                // Neither "" nor "inprocess" names an existing file, so both of those values take
                // the else branch.
                if (File.Exists(resultsZipFlnm))
                {
                    string ecrFilepath = app.GetECRuserFilePath();            
                    string reportFlnm = $"{ecrFilepath}\\loadsreport.html";
                    string gbXMLflnmRename = $"{ecrFilepath}\\loadsreport.xml";

                    // Removes outputs from earlier runs so that a stale report is not reopened.
                    // File.Delete does not fail when the file is absent.
                    File.Delete(reportFlnm);
                    File.Delete(gbXMLflnmRename);

                    using (ZipArchive archive = ZipFile.OpenRead(resultsZipFlnm))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            // Matches only entries stored at the archive root under these exact
                            // names.
                            if (entry.FullName.Equals("loadsreport.xml"))
                            {
                                // ExtractToFile without the overwrite flag throws when the target
                                // exists, so the file is deleted first.
                                File.Delete(gbXMLflnmRename);
                                entry.ExtractToFile(gbXMLflnmRename);  
                            }
                            if (entry.FullName.Equals("loadsreport.html"))
                            {
                                File.Delete(reportFlnm);
                                entry.ExtractToFile(reportFlnm);
                            }
                        }
                    }

                    // Opens the report with the application associated with .html files, before
                    // the import runs.
                    Process.Start(reportFlnm);
                    // An import failure is reported as Failed even though the report has already
                    // been opened.
                    if (!ImportEpLoadsgbXML(uiApp, gbXMLflnmRename))
                    {
                        message = "Calculated Heating and Cooling Loads not imported!";
                        return Result.Failed;
                    }
                }
                else
                {
                    // if Pending or Started to Process
                    if (resultsZipFlnm == "inprocess")
                    {
                        ErrorDialog errorDialog = new ErrorDialog("No loads results available. ",
                        $"The Insight is being generated. Please try again later.");
                        errorDialog.Show();
                        return Result.Succeeded;
                    }
                    else
                    {
                        // With no results at all, the dialog is shown and execution falls through
                        // to Succeeded.
                        ErrorDialog errorDialog = new ErrorDialog("No loads results available. ",
                            "Create a model with Spaces and generate insight.");

                        errorDialog.Show();
                    }
                }

                return Result.Succeeded;
            }
            catch (Exception epx)
            {
                message = epx.Message;
                return Result.Failed;
            }
        }

        /// <summary>
        /// Returns the bool from Document.Import. It is false when the import throws, and in that
        /// case the transaction is rolled back.
        /// </summary>
        public bool ImportEpLoadsgbXML(UIApplication uiApp, String gbXMLflnm)
        {
            bool imported = false;

            _log = new LogCommentToJournal(uiApp);

            // Default import options are used.
            GBXMLImportOptions opts = new GBXMLImportOptions();

            Document doc = uiApp.ActiveUIDocument.Document;

            // Changing the document requires an open transaction, and the using statement disposes
            // it on every path.
            using (Transaction importGB = new Transaction(doc))
            try
            {


                importGB.SetName("Import GBXML");

                importGB.Start();

                imported = doc.Import(gbXMLflnm, opts);

                importGB.Commit();

            }
            catch (Exception ex)
            {
                // The import exception's own message is logged.
                _log.LogInfo($"Calculated Heating and Cooling Loads not imported! {ex.Message}");

                // Start itself can throw, so the rollback is attempted only once the transaction
                // has actually started.
                if (importGB.HasStarted())
                {
                    importGB.RollBack();
                }
            }
            return imported;
        }
    }
}
