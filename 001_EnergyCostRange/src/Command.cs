/*
 * Prepares a model for generating results: it makes sure the user is signed in to the web services
 * and that the active document is saved to a writable file. The file path is kept in static fields
 * so it carries over between invocations in the same session. A document that is neither modified
 * nor newly seen is rejected with a dialog. An unsaved or read-only document gets a brief notice
 * followed by a Save As dialog. The command reports success without doing anything further.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;


using Autodesk.Revit;
using EnergyCostRange.DialogBox;
using System.Threading;

namespace EnergyCostRange
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Command : IExternalCommand
    {
        private Autodesk.Revit.AdWebServicesBaseUI adServiceUI =
            Autodesk.Revit.AdWebServicesBaseUI.GetInstance();

        static bool initialGenerateReq = true;
        /// <summary>
        /// Once set to true it is never reset here, so later runs skip the path comparison below.
        /// </summary>
        static bool modelFlnmChanged = false;
        static string modelFlnm;

        public virtual Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {

                // When the user is not signed in, a login is prompted, and the command fails only
                // if that login also does not succeed.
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

                // Creates an instance only for its side effects, and the reference is discarded.
                if (Application.ThisApp == null)
                    new Application();

                var uiApp = commandData.Application;
                UIDocument uiDoc = uiApp.ActiveUIDocument;

                // Get the current Document
                Document revitDoc = uiDoc.Document;

                // The first run on a saved document always counts as a change because modelFlnm
                // starts out null.
                if (!modelFlnmChanged)
                {
                    if (revitDoc.PathName.Length > 0)
                    {
                        if (revitDoc.PathName != modelFlnm)
                        {
                            modelFlnm = revitDoc.PathName;
                            modelFlnmChanged = true;
                        }
                    }
                }

                // For example, a new untouched document has an empty path, so the flag stays false
                // and IsModified is false; the command fails here before any save prompt.
                if (!revitDoc.IsModified && !modelFlnmChanged)
                {

                    ErrorDialog errorDialog = new ErrorDialog("Create model to generate Insight.",
                       "There are no Room bounding elements defined.");
                    errorDialog.Show();
                    return Result.Failed;
                }

                // Reaches the save path for unsaved or read-only files, after showing the matching
                // two-second notice.
                if (revitDoc.PathName.Length < 1 || revitDoc.IsReadOnlyFile)
                {
                   
                    if (revitDoc.PathName.Length < 1)
                    {
                        ErrorDialog errorDialog = new ErrorDialog("Save model before generating Insight.",
                            "You have to save the model before generating Insight!");
                        errorDialog.HideCloseButton();
                        errorDialog.Show();
                        // Refresh paints the dialog before Sleep blocks this thread for two
                        // seconds, so the text is visible until Close runs.
                        errorDialog.Refresh();
                        Thread.Sleep(2000);
                        errorDialog.Close();
                    }
                    else if (revitDoc.IsReadOnlyFile)
                    {
                        ErrorDialog errorDialog = new ErrorDialog("The file is read-only",
                            "You have to save the model as a new file!");
                        errorDialog.HideCloseButton();
                        errorDialog.Show();
                        errorDialog.Refresh();
                        Thread.Sleep(2000);
                        errorDialog.Close();
                    }

                    try
                    {
                        // The path is checked again after the dialog, so a save that still leaves
                        // no writable file returns Failed.
                        uiDoc.SaveAs();

                        if (revitDoc.PathName.Length < 1 || revitDoc.IsReadOnlyFile)
                        {
                            return Result.Failed;
                        }
                        else
                        {
                            modelFlnm = revitDoc.PathName;
                            modelFlnmChanged = true;
                        }

                    }
                    catch (Exception e)
                    {
                        // The exception text goes back through the ref message parameter.
                        message = e.Message;
                        return Result.Failed;
                    }
                }

                // Cleared only on the success path.
                initialGenerateReq = false;

                return Result.Succeeded;
            }

            catch (Exception epx)
            {
                message = epx.Message;
                return Result.Failed;
            }
        }
    }
}
