/*
 * Collects warning text and status flags, then turns them into a Revit TaskDialog for
 * design-option warnings. Callers add messages to ErrorItems and set the flags. The static Warn
 * methods then write the main instruction, content and expanded text into the handler they are
 * given, and the two confirming variants also set Yes/No buttons. Each Warn method then builds the
 * dialog with GetErrorDialog and shows it. Because the Warn methods write into the caller's
 * handler, its text fields keep those values afterwards. The confirming variants return on Yes and
 * throw on any other answer, so the caller stops by catching that exception.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;


namespace ThresholdResults
{
    public class ErrorHandler
    {
        private bool allgood;               // no warnings at all
        private bool goodenough;            // some warnings, but all are not terminal for continuation
        private bool showmessage;           // if there's an error or warning to display somehow

        /// <summary>
        /// Fixed at construction and has no setter: it is the constructor argument, or the resource
        /// title when that argument is null or empty.
        /// </summary>
        private string errorTitle;
        private string errorMainInstruction;
        private string errorMainContent;
        /// <summary>
        /// The ErrorItems getter hands out this same list, so items that callers add to it show up
        /// in ErrorContent and in every dialog built afterwards.
        /// </summary>
        private List<string> errorItems;
        private string errorExpandedContent;
        private string errorCheckbox;
        private string errorButtonInstructions;
        /// <summary>
        /// None means the dialog keeps its own setting; GetErrorDialog copies this value and the
        /// default button only when they differ from None.
        /// </summary>
        private TaskDialogCommonButtons errorButtons;
        private TaskDialogResult errorDefaultButton;

        public ErrorHandler(string title = "")
        {
            this.errorTitle = string.IsNullOrEmpty(title) ? Properties.Resources.Title : title;
            this.errorMainInstruction = string.Empty;
            this.errorMainContent = string.Empty;
            this.errorItems = new List<string>();
            this.errorButtonInstructions = string.Empty;
            this.errorExpandedContent = string.Empty;
            this.errorCheckbox = string.Empty;
            this.errorButtons = TaskDialogCommonButtons.None;
            this.errorDefaultButton = TaskDialogResult.None;

            // A new handler therefore reports AllGood true, GoodEnough true and ShowMessage false
            // until a caller lowers or raises a flag.
            allgood = true;
            goodenough = true;
            showmessage = false;
        }

        public List<string> ErrorItems { get => errorItems; set => errorItems = value; }

        #region class properties
        /// <summary>
        /// Setting AllGood changes only allgood, but reading it also needs goodenough: after
        /// GoodEnough = false, AllGood reads false even when it was set to true.
        /// </summary>
        public bool AllGood { get => goodenough && allgood; set => allgood = value; }
        public bool GoodEnough { get => goodenough; set => goodenough = value; }
        /// <summary>
        /// Reading is an OR, so setting ShowMessage to false cannot hide a message while GoodEnough
        /// is false, and setting it to true forces it on while GoodEnough is true.
        /// </summary>
        public bool ShowMessage { get => !goodenough || showmessage; set => showmessage = value; }          // showmessage overrides the default behavior based on goodenough

        public string ErrorMainContent { get => errorMainContent; set => errorMainContent = value; }
        public string ErrorButtonInstructions { get => errorButtonInstructions; set => errorButtonInstructions = value; }
        public string ErrorMainInstruction { get => errorMainInstruction; set => errorMainInstruction = value; }
        public string ErrorExpandedContent { get => errorExpandedContent; set => errorExpandedContent = value; }
        public string ErrorCheckbox { get => errorCheckbox; set => errorCheckbox = value; }
        public TaskDialogCommonButtons ErrorButtons { get => errorButtons; set => errorButtons = value; }
        public TaskDialogResult ErrorDefaultButton { get => errorDefaultButton; set => errorDefaultButton = value; }
        #endregion

        #region class methods
        public string ErrorContent()
        {
            // Items are concatenated with no separator, so any line breaks between them must
            // already be in the items; an empty list gives an empty string.
            return string.Join("", ErrorItems);
        }

        public TaskDialog GetErrorDialog()
        {
            // A new dialog is built from the current field values on each call, so changes made
            // between calls show up in the next dialog. TitleAutoPrefix is off, so the title is
            // shown exactly as given.
            TaskDialog td = new TaskDialog(this.errorTitle);
            td.TitleAutoPrefix = false;

            td.MainInstruction = this.ErrorMainInstruction;

            // The newline goes on a copy, so the stored main content stays as set and each call
            // puts one line break before the items.
            string mainContent = ErrorMainContent;
            if (!string.IsNullOrEmpty(mainContent))
                mainContent += "\n";
            td.MainContent = mainContent + ErrorContent();
            // Example: content "A", items "x\n" and "y", and instructions "B" give "A\nx\ny\nB";
            // empty instructions add nothing after the items.
            td.MainContent += string.IsNullOrEmpty(ErrorButtonInstructions) ? "" : "\n" + ErrorButtonInstructions;

            if (!string.IsNullOrEmpty(this.ErrorExpandedContent))
                td.ExpandedContent = this.ErrorExpandedContent;

            // Each optional setting is copied only when it is set, so a handler that was never
            // configured leaves TaskDialog's defaults in place.
            if (this.ErrorButtons != TaskDialogCommonButtons.None)
                td.CommonButtons = this.ErrorButtons;

            if (this.ErrorDefaultButton != TaskDialogResult.None)
                td.DefaultButton = this.ErrorDefaultButton;

            if (!string.IsNullOrEmpty(this.ErrorCheckbox))
                td.VerificationText = errorCheckbox;

            return td;
        }

        public static void WarnDesignOptionsOnInit(View viewSpd, ErrorHandler errs)
        {
            // Both branches show the same content and details. GoodEnough picks only the log line
            // and the main instruction, and only the incompatible case also logs the item list.
            if (!errs.GoodEnough)
            {
                RDALogger.LogMessage(RDALogger.MainLog, string.Format("* View [{0}] has incompatible Design Options on Create View", viewSpd.Name), RDALogger.LogType.Info);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(Properties.Resources.LogMultiline, errs.ErrorContent()), RDALogger.LogType.Info);
                errs.ErrorMainInstruction = string.Format(Properties.Resources.WarnDesignOptionsMain_IfIncompatible, viewSpd.Name);
            }
            else
            {
                RDALogger.LogMessage(RDALogger.MainLog, string.Format("- View [{0}] has multiple Design Options on Create View", viewSpd.Name), RDALogger.LogType.Info);
                errs.ErrorMainInstruction = Properties.Resources.WarnDesignOptionsMain_IfMultiple;
            }

            errs.ErrorMainContent = Properties.Resources.WarnDesignOptionsContent;
            errs.ErrorExpandedContent = Properties.Resources.WarnDesignOptionsExpanded_Details + Properties.Resources.WarnDesignOptionsExpanded_Workflow;
            // The result of Show is ignored and no buttons are set, so this warning only informs
            // and never stops the caller.
            errs.GetErrorDialog().Show();
        }

        public static void WarnDesignOptionsMismatch(View view, ErrorHandler errs)
        {
            RDALogger.LogMessage(RDALogger.MainLog, string.Format("* View [{0}] has mismatched Design Options", view.Name), RDALogger.LogType.Info);

            errs.ErrorMainInstruction = string.Format(Properties.Resources.WarnDesignOptionsMain_IfIncompatible, view.Name);
            errs.ErrorMainContent = Properties.Resources.WarnDesignOptionsContent;
            errs.ErrorButtonInstructions = Properties.Resources.WarnDesignOptionsToDo_Incompatible;
            errs.ErrorExpandedContent = Properties.Resources.WarnDesignOptionsExpanded_Details + Properties.Resources.WarnDesignOptionsExpanded_Workflow;
            errs.ErrorButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
            // Making No the default means that accepting the default answer takes the cancelling
            // path.
            errs.ErrorDefaultButton = TaskDialogResult.No;

            // Only Yes continues; No, or closing the dialog in any other way, reaches the else
            // branch.
            if (errs.GetErrorDialog().Show() == TaskDialogResult.Yes)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "* User chose to continue with the mismatched Design Options", RDALogger.LogType.Info);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(Properties.Resources.LogMultiline, errs.ErrorContent()), RDALogger.LogType.Info);
                return;
            }
            else
            {
                RDALogger.LogMessage(RDALogger.MainLog, "- User chose to cancel and manage the Design Options manually (*throwing Exception)", RDALogger.LogType.Info);
                // A plain Exception is the only way the cancel reaches the caller, which must
                // catch it to stop its process.
                throw new Exception("User cancelled process");
            }
        }

        public static void WarnDesignOptionsOnNewRun(View viewSpd, ErrorHandler errs)
        {
            // Same dialog fields and answer handling as WarnDesignOptionsMismatch; only the log
            // line differs.
            RDALogger.LogMessage(RDALogger.MainLog, string.Format("* View [{0}] has incompatible Design Options on Run New Analysis", viewSpd.Name), RDALogger.LogType.Info);

            errs.ErrorMainInstruction = string.Format(Properties.Resources.WarnDesignOptionsMain_IfIncompatible, viewSpd.Name);
            errs.ErrorMainContent = Properties.Resources.WarnDesignOptionsContent;
            errs.ErrorButtonInstructions = Properties.Resources.WarnDesignOptionsToDo_Incompatible;
            errs.ErrorExpandedContent = Properties.Resources.WarnDesignOptionsExpanded_Details + Properties.Resources.WarnDesignOptionsExpanded_Workflow;
            errs.ErrorButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
            errs.ErrorDefaultButton = TaskDialogResult.No;

            if (errs.GetErrorDialog().Show() == TaskDialogResult.Yes)
            {
                RDALogger.LogMessage(RDALogger.MainLog, "* User chose to continue with the mismatched Design Options", RDALogger.LogType.Info);
                RDALogger.LogMessage(RDALogger.MainLog, string.Format(Properties.Resources.LogMultiline, errs.ErrorContent()), RDALogger.LogType.Info);
                return;
            }
            else
            {
                RDALogger.LogMessage(RDALogger.MainLog, "- User chose to cancel and manage the Design Options manually (*throwing Exception)", RDALogger.LogType.Info);
                throw new Exception("User cancelled process");
            }
        }
        #endregion
    }
}
