// Stand-in for the host program's application and user-interface API: what the add-ins call,
// recording ribbon items and writing dialogs and journal comments to the console.
// Not the host program itself.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
  public enum TransactionMode { Automatic, Manual, ReadOnly }
  public enum RegenerationOption { Automatic, Manual }
  public enum JournalingMode { UsingCommandData, NoCommandData }

  [AttributeUsage(AttributeTargets.Class)]
  public class TransactionAttribute : Attribute
  {
    public TransactionAttribute(TransactionMode mode) { Mode = mode; }
    public TransactionMode Mode { get; }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class RegenerationAttribute : Attribute
  {
    public RegenerationAttribute(RegenerationOption option) { Option = option; }
    public RegenerationOption Option { get; }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class JournalingAttribute : Attribute
  {
    public JournalingAttribute(JournalingMode mode) { Mode = mode; }
    public JournalingMode Mode { get; }
  }
}

namespace Autodesk.Revit.ApplicationServices
{
  public partial class Application
  {
    /// <summary>The journal: every comment written, in order.</summary>
    public List<string> Journal { get; } = new List<string>();
    public string CurrentUserAddinsLocation { get; set; }

    /// <summary>
    /// The timeStamp flag is ignored and the comment is recorded exactly as given, while Revit adds
    /// a time stamp when the flag is true.
    /// </summary>
    public void WriteJournalComment(string comment, bool timeStamp)
    {
      Journal.Add(comment);
      Console.WriteLine("journal: " + comment);
    }
  }
}

namespace Autodesk.Revit
{
  /// <summary>Stand-in for the host's sign-in service; whether Login() signs in is a host setting.</summary>
  public class AdWebServicesBase
  {
    static AdWebServicesBase s_instance;
    protected static bool s_loggedIn;

    /// <summary>Host setting: whether a sign-in prompt ends signed in.</summary>
    public static bool LoginSucceeds { get; set; } = true;
    public static AdWebServicesBase GetInstance() => s_instance ?? (s_instance = new AdWebServicesBase());
    public bool IsLoggedIn() => s_loggedIn;
  }

  public class AdWebServicesBaseUI : AdWebServicesBase
  {
    static AdWebServicesBaseUI s_instance;
    public static new AdWebServicesBaseUI GetInstance() => s_instance ?? (s_instance = new AdWebServicesBaseUI());

    public void Login()
    {
      Console.WriteLine("sign-in prompt: " + (LoginSucceeds ? "signed in" : "refused"));
      s_loggedIn = LoginSucceeds;
    }

    /// <summary>Signs out, as the host's sign-out does.</summary>
    public static void Logout() { s_loggedIn = false; }
  }
}

namespace Autodesk.Revit.UI
{
  public enum Result { Cancelled = 1, Failed = -1, Succeeded = 0 }

  public interface IExternalCommand
  {
    Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
  }

  public interface IExternalApplication
  {
    Result OnStartup(UIControlledApplication application);
    Result OnShutdown(UIControlledApplication application);
  }

  public class ElementSet : List<Element> { }

  public class ExternalCommandData
  {
    public ExternalCommandData(UIApplication app) { Application = app; }
    public UIApplication Application { get; }
  }

  public partial class UIApplication
  {
    public UIApplication(ApplicationServices.Application app) { Application = app; }
    public ApplicationServices.Application Application { get; }
    public UIDocument ActiveUIDocument { get; set; }
  }

  public partial class UIDocument
  {
    public UIDocument(Document doc) { Document = doc; }
    public Document Document { get; }

    /// <summary>Host setting: the path a person would type into the Save As prompt; none cancels it.</summary>
    public static string SaveAsPath { get; set; }

    public void SaveAs()
    {
      Console.WriteLine("save-as prompt: " + (SaveAsPath ?? "cancelled"));
      if (SaveAsPath == null) throw new Exceptions.OperationCanceledException("The Save As was cancelled.");
      Document.SaveAs(SaveAsPath);
    }
  }

  public enum Tab { AddIns, Analyze }
  public enum ContextualHelpType { Url, ChmFile, Help }

  public class ContextualHelp
  {
    public ContextualHelp(ContextualHelpType type, string path) { HelpType = type; HelpPath = path; }
    public ContextualHelpType HelpType { get; }
    public string HelpPath { get; }
  }

  public abstract class RibbonItemData
  {
    protected RibbonItemData(string name) { Name = name; }
    public string Name { get; }
  }

  public class PushButtonData : RibbonItemData
  {
    public PushButtonData(string name, string text, string assemblyName, string className) : base(name)
    {
      Text = text; AssemblyName = assemblyName; ClassName = className;
    }
    public string Text { get; set; }
    public string AssemblyName { get; }
    public string ClassName { get; }
    /// <summary>An image source; left untyped so the stand-in needs no WPF.</summary>
    public object Image { get; set; }
    public object LargeImage { get; set; }
    public string ToolTip { get; set; }
    public string LongDescription { get; set; }
    public ContextualHelp ContextualHelp { get; private set; }
    public void SetContextualHelp(ContextualHelp help) { ContextualHelp = help; }
  }

  public class RibbonPanel
  {
    public RibbonPanel(Tab tab, string name) { Tab = tab; Name = name; }
    public Tab Tab { get; }
    public string Name { get; }
    public List<RibbonItemData> Items { get; } = new List<RibbonItemData>();
    /// <summary>
    /// An item whose name is already in the panel is added again, and the data object itself is
    /// returned. Revit returns a created ribbon item and refuses a name already used in the panel.
    /// </summary>
    public RibbonItemData AddItem(RibbonItemData item) { Items.Add(item); return item; }
  }

  public class UIControlledApplication
  {
    public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
    public List<RibbonPanel> GetRibbonPanels(Tab tab) => Panels.Where(p => p.Tab == tab).ToList();

    /// <summary>
    /// A panel name already on the tab is accepted and gives a second panel with that name, where
    /// Revit throws an ArgumentException.
    /// </summary>
    public RibbonPanel CreateRibbonPanel(Tab tab, string name)
    {
      RibbonPanel panel = new RibbonPanel(tab, name);
      Panels.Add(panel);
      return panel;
    }
  }
}

namespace Autodesk.Revit.Exceptions
{
  public class OperationCanceledException : Exception
  {
    public OperationCanceledException(string message) : base(message) { }
  }
}

namespace Autodesk.Revit.UI.Selection
{
  public interface ISelectionFilter
  {
    bool AllowElement(Element elem);
    bool AllowReference(Reference reference, XYZ position);
  }
}
