// Stand-in for the host program's task dialogs and the application and document members part 002 calls:
// a dialog is written to the console and answered by a host setting. Not the host program itself.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
  public enum LanguageType { English_USA }

  public partial class Application
  {
    public string VersionName => "Stand-in host";
    public string VersionBuild => "1.0";
    public LanguageType Language => LanguageType.English_USA;
    /// <summary>The documents opened in this application.</summary>
    public List<Document> Documents { get; } = new List<Document>();
  }
}

namespace Autodesk.Revit.UI
{
  [Flags]
  public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

  public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8 }

  public partial class UIDocument
  {
    public View ActiveGraphicalView => Document.ActiveView;
  }

  /// <summary>
  /// A task dialog: Show writes its texts to the console and returns the host setting Answer when the
  /// dialog has that button, else its default button, else its first button (Ok, Yes, No, Cancel, Retry,
  /// Close in that order), else Close.
  /// </summary>
  public class TaskDialog
  {
    /// <summary>Host setting: the button a person would press; null takes the dialog's default.</summary>
    public static TaskDialogResult? Answer { get; set; }
    /// <summary>Every dialog shown, in order (title, instruction, content).</summary>
    public static List<string[]> Shown { get; } = new List<string[]>();

    public TaskDialog(string title) { Title = title; }
    public string Title { get; set; }
    public bool TitleAutoPrefix { get; set; } = true;
    public string MainInstruction { get; set; }
    public string MainContent { get; set; }
    public string ExpandedContent { get; set; }
    public string VerificationText { get; set; }
    public TaskDialogCommonButtons CommonButtons { get; set; }
    public TaskDialogResult DefaultButton { get; set; }

    public TaskDialogResult Show()
    {
      Shown.Add(new[] { Title, MainInstruction, MainContent });
      Console.WriteLine("task dialog: " + Title + " | " + MainInstruction + (string.IsNullOrEmpty(MainContent) ? "" : " | " + MainContent));
      var offered = new[] { TaskDialogResult.Ok, TaskDialogResult.Yes, TaskDialogResult.No, TaskDialogResult.Cancel, TaskDialogResult.Retry, TaskDialogResult.Close }
        .Where(r => CommonButtons.HasFlag((TaskDialogCommonButtons)Enum.Parse(typeof(TaskDialogCommonButtons), r.ToString()))).ToList();
      TaskDialogResult result = Answer.HasValue && offered.Contains(Answer.Value) ? Answer.Value
        : DefaultButton != TaskDialogResult.None && offered.Contains(DefaultButton) ? DefaultButton
        : offered.Count > 0 ? offered[0] : TaskDialogResult.Close;
      Console.WriteLine("task dialog answer: " + result);
      return result;
    }
  }
}
