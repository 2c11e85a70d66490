// Stand-in for the host program's views: 3D and plan views with their phase, phase filter, view range and
// display style, view types, and schedules whose rows are the elements of their category, read from and
// written to the XML model file (see README). Not the host program itself.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Revit.DB
{
  public enum ViewType { Undefined, FloorPlan, ThreeD, Schedule }
  public enum ViewFamily { Invalid, FloorPlan, ThreeDimensional, Schedule }
  public enum PlanViewPlane { TopClipPlane, CutPlane, BottomClipPlane, ViewDepthPlane }

  public class WorksetId
  {
    public WorksetId(int id) { IntegerValue = id; }
    public int IntegerValue { get; }
  }

  public partial class Element
  {
    /// <summary>The stand-in model has no worksets: every element is in workset 0.</summary>
    public WorksetId WorksetId => new WorksetId(0);
    /// <summary>Model file attribute Hidden: ids of the views the element is hidden in.</summary>
    public bool IsHidden(View view) => m_hiddenIn.Contains(view.Id.IntegerValue);
    internal List<int> m_hiddenIn = new List<int>();

    /// <summary>Model file attributes CreatedPhase and DemolishedPhase (phase ids).</summary>
    public ElementId CreatedPhaseId { get; set; } = ElementId.InvalidElementId;
    public ElementId DemolishedPhaseId { get; set; } = ElementId.InvalidElementId;
    /// <summary>
    /// The base HasPhases is fixed to false in this stub, so GetPhaseStatus returns None for any
    /// element type that does not override it; in Revit, model elements such as walls report true.
    /// </summary>
    public virtual bool HasPhases() => false;
    /// <summary>
    /// This stub checks only that the id names a Phase in the document; Revit's check also weighs
    /// the element's demolished phase and refuses a created phase later than it.
    /// </summary>
    public bool IsPhaseCreatedValid(ElementId phaseId) => Document.GetElement(phaseId) is Phase;
    public bool IsPhaseDemolishedValid(ElementId phaseId) => Document.GetElement(phaseId) is Phase;

    /// <summary>The element's status in the phase, from the order of the document's phases.</summary>
    public ElementOnPhaseStatus GetPhaseStatus(ElementId phaseId)
    {
      if (!HasPhases()) return ElementOnPhaseStatus.None;
      List<ElementId> phases = Document.Phases.Select(p => p.Id).ToList();
      int at = phases.IndexOf(phaseId), created = Math.Max(0, phases.IndexOf(CreatedPhaseId)), demolished = phases.IndexOf(DemolishedPhaseId);
      if (at < created) return ElementOnPhaseStatus.Future;
      if (demolished >= 0 && at > demolished) return ElementOnPhaseStatus.Past;
      if (at == demolished) return ElementOnPhaseStatus.Demolished;
      return at == created ? ElementOnPhaseStatus.New : ElementOnPhaseStatus.Existing;
    }
  }

  public partial class Document
  {
    /// <summary>The phases in model file order.</summary>
    public IList<Phase> Phases => m_elements.Values.OfType<Phase>().ToList();
  }

  /// <summary>
  /// A view. Model file attributes: Phase and PhaseFilter (ids), Template, AnalysisDisplayStyle (ids),
  /// Scale, Active (the document's active view).
  /// </summary>
  public partial class View
  {
    public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;
    public ElementId AnalysisDisplayStyleId { get; set; } = ElementId.InvalidElementId;
    public int Scale { get; set; } = 96;
    /// <summary>
    /// IsTemplate is fixed to false here, so no view counts as a view template, unlike Revit, where
    /// template views report true.
    /// </summary>
    public bool IsTemplate => false;
    public virtual ViewType ViewType => ViewType.Undefined;
    internal bool IsActive { get; set; }
    protected override BuiltInCategory CategoryKind => BuiltInCategory.OST_Views;
    /// <summary>
    /// This stub reports every workset as visible in every view, unlike Revit, where a workset can
    /// be hidden in a view and then gives false.
    /// </summary>
    public bool IsWorksetVisible(WorksetId worksetId) => true;

    protected internal override void Load(XElement x)
    {
      base.Load(x);
      BuiltIn(BuiltInParameter.VIEW_PHASE, StorageType.ElementId, new ElementId((int?)x.Attribute("Phase") ?? -1));
      BuiltIn(BuiltInParameter.VIEW_PHASE_FILTER, StorageType.ElementId, new ElementId((int?)x.Attribute("PhaseFilter") ?? -1));
      ViewTemplateId = new ElementId((int?)x.Attribute("Template") ?? -1);
      AnalysisDisplayStyleId = new ElementId((int?)x.Attribute("AnalysisDisplayStyle") ?? -1);
      Scale = (int?)x.Attribute("Scale") ?? 96;
      IsActive = (bool?)x.Attribute("Active") ?? false;
    }

    protected internal override void Save(XElement x)
    {
      base.Save(x);
      x.SetAttributeValue("Phase", get_Parameter(BuiltInParameter.VIEW_PHASE)?.AsElementId().IntegerValue);
      x.SetAttributeValue("PhaseFilter", get_Parameter(BuiltInParameter.VIEW_PHASE_FILTER)?.AsElementId().IntegerValue);
      x.SetAttributeValue("Template", ViewTemplateId.IntegerValue);
      x.SetAttributeValue("AnalysisDisplayStyle", AnalysisDisplayStyleId.IntegerValue);
      x.SetAttributeValue("Scale", Scale);
      if (IsActive) x.SetAttributeValue("Active", true);
    }

    internal void InitPhase()
    {
      BuiltIn(BuiltInParameter.VIEW_PHASE, StorageType.ElementId, Document.Phases.LastOrDefault()?.Id ?? ElementId.InvalidElementId);
      BuiltIn(BuiltInParameter.VIEW_PHASE_FILTER, StorageType.ElementId, ElementId.InvalidElementId);
    }
  }

  /// <summary>A 3D view; model file attribute SectionBox "minX,minY,minZ,maxX,maxY,maxZ" turns its section box on.</summary>
  public class View3D : View
  {
    BoundingBoxXYZ m_sectionBox;
    public override ViewType ViewType => ViewType.ThreeD;
    public bool IsSectionBoxActive => m_sectionBox != null;
    public BoundingBoxXYZ GetSectionBox() => m_sectionBox ?? new BoundingBoxXYZ();

    protected internal override void Load(XElement x)
    {
      base.Load(x);
      if (x.Attribute("SectionBox") == null) return;
      double[] b = Numbers((string)x.Attribute("SectionBox"));
      m_sectionBox = new BoundingBoxXYZ { Min = new XYZ(b[0], b[1], b[2]), Max = new XYZ(b[3], b[4], b[5]) };
    }

    protected internal override void Save(XElement x)
    {
      base.Save(x);
      if (m_sectionBox != null) x.SetAttributeValue("SectionBox", Text(m_sectionBox.Min.X, m_sectionBox.Min.Y, m_sectionBox.Min.Z, m_sectionBox.Max.X, m_sectionBox.Max.Y, m_sectionBox.Max.Z));
    }
  }

  public class PlanViewRange
  {
    internal readonly Dictionary<PlanViewPlane, double> m_offsets;
    internal PlanViewRange(Dictionary<PlanViewPlane, double> offsets) { m_offsets = offsets; }
    public double GetOffset(PlanViewPlane plane) => m_offsets[plane];
  }

  /// <summary>
  /// A floor plan of its level (model file attribute Level); attribute ViewRange "bottom,cut,top,depth"
  /// holds the offsets from the level in feet (default 0,4,7.5,0).
  /// </summary>
  public class ViewPlan : View
  {
    Dictionary<PlanViewPlane, double> m_range = DefaultRange();
    public override ViewType ViewType => ViewType.FloorPlan;
    public Level GenLevel => Document.GetElement(LevelId) as Level;
    public PlanViewRange GetViewRange() => new PlanViewRange(new Dictionary<PlanViewPlane, double>(m_range));

    static Dictionary<PlanViewPlane, double> DefaultRange() => new Dictionary<PlanViewPlane, double>
    {
      [PlanViewPlane.BottomClipPlane] = 0, [PlanViewPlane.CutPlane] = 4, [PlanViewPlane.TopClipPlane] = 7.5, [PlanViewPlane.ViewDepthPlane] = 0,
    };

    /// <summary>A new plan of the level, in the document's last phase, as the host creates it.</summary>
    public static ViewPlan Create(Document doc, ElementId viewFamilyTypeId, ElementId levelId)
    {
      if (!(doc.GetElement(viewFamilyTypeId) is ViewFamilyType type) || type.ViewFamily != ViewFamily.FloorPlan) throw new ArgumentException("Not a floor plan view type.");
      if (!(doc.GetElement(levelId) is Level level)) throw new ArgumentException("Not a level.");
      ViewPlan plan = doc.AddElement(new ViewPlan { Name = level.Name, LevelId = levelId });
      plan.InitPhase();
      return plan;
    }

    protected internal override void Load(XElement x)
    {
      base.Load(x);
      if (x.Attribute("ViewRange") == null) return;
      double[] r = Numbers((string)x.Attribute("ViewRange"));
      m_range[PlanViewPlane.BottomClipPlane] = r[0];
      m_range[PlanViewPlane.CutPlane] = r[1];
      m_range[PlanViewPlane.TopClipPlane] = r[2];
      m_range[PlanViewPlane.ViewDepthPlane] = r[3];
    }

    protected internal override void Save(XElement x)
    {
      base.Save(x);
      x.SetAttributeValue("ViewRange", Text(m_range[PlanViewPlane.BottomClipPlane], m_range[PlanViewPlane.CutPlane], m_range[PlanViewPlane.TopClipPlane], m_range[PlanViewPlane.ViewDepthPlane]));
    }
  }

  /// <summary>A view type; model file attribute ViewFamily (FloorPlan, ThreeDimensional, Schedule).</summary>
  public class ViewFamilyType : ElementType
  {
    public ViewFamily ViewFamily { get; set; }

    protected internal override void Load(XElement x)
    {
      base.Load(x);
      ViewFamily = (ViewFamily)Enum.Parse(typeof(ViewFamily), (string)x.Attribute("ViewFamily") ?? "FloorPlan");
    }

    protected internal override void Save(XElement x)
    {
      base.Save(x);
      x.SetAttributeValue("ViewFamily", ViewFamily);
    }
  }

  // ---- schedules ----

  public enum ScheduleFieldType { Instance, ElementType }
  public enum ScheduleHorizontalAlignment { Left, Center, Right }
  public enum ScheduleFilterType { Equal, NotEqual, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual }
  public enum SectionType { None = -1, Header, Body, Summary, Footer }

  public partial class Parameter
  {
    static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

    /// <summary>
    /// The parameter's id, the same for all elements: built-in parameters have negative ids, others get
    /// one per name for the session.
    /// </summary>
    public ElementId Id => IdOf(Definition.Name);

    internal static ElementId IdOf(string name)
    {
      // Here a built-in parameter's id is -1000 minus its enum value, unlike Revit, where the id
      // is the enum value itself. Any other name gets an id from 1000000 up, in the order names
      // are first seen in the session. Revit instead gives a project or shared parameter the id of
      // its parameter element.
      if (Enum.TryParse(name, out BuiltInParameter bip)) return new ElementId(-1000 - (int)bip);
      lock (s_ids) return new ElementId(s_ids.TryGetValue(name, out int id) ? id : s_ids[name] = 1000000 + s_ids.Count);
    }

    /// <summary>The value as a schedule cell shows it.</summary>
    internal string CellText(Document doc) =>
      StorageType == StorageType.ElementId ? doc?.GetElement(AsElementId())?.Name ?? ""
      : StorageType == StorageType.Double ? AsDouble().ToString("0.##", CultureInfo.InvariantCulture)
      : AsValueString();
  }

  public class SchedulableField
  {
    public SchedulableField(ScheduleFieldType fieldType, ElementId parameterId) { FieldType = fieldType; ParameterId = parameterId; }
    public ScheduleFieldType FieldType { get; }
    public ElementId ParameterId { get; }
    internal string Name { get; set; }
    internal string ParameterName { get; set; }
    public string GetName(Document doc) => Name;
  }

  public class ScheduleFieldId
  {
    public ScheduleFieldId(int id) { IntegerValue = id; }
    public int IntegerValue { get; }
  }

  public class ScheduleField
  {
    internal ScheduleField(ScheduleFieldId id, string parameterName, string name)
    {
      FieldId = id; ParameterName = parameterName; ParameterId = Parameter.IdOf(parameterName); Name = name; ColumnHeading = name;
    }
    internal string ParameterName { get; }
    internal string Name { get; }
    public ScheduleFieldId FieldId { get; }
    public ElementId ParameterId { get; }
    public string ColumnHeading { get; set; }
    public double GridColumnWidth { get; set; } = 0.1;
    public ScheduleHorizontalAlignment HorizontalAlignment { get; set; }
    FormatOptions m_format = new FormatOptions();
    public FormatOptions GetFormatOptions() => m_format;
    public void SetFormatOptions(FormatOptions options) { m_format = options; }
    public string GetName() => Name;
  }

  public class ScheduleFilter
  {
    public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, ElementId value) { FieldId = fieldId; FilterType = filterType; Value = value; }
    public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, string value) { FieldId = fieldId; FilterType = filterType; Value = value; }
    public ScheduleFieldId FieldId { get; }
    public ScheduleFilterType FilterType { get; }
    internal object Value { get; }

    /// <summary>Whether a cell value passes: ids compare by id, other values as text or numbers.</summary>
    internal bool Passes(object cell)
    {
      int c = cell is ElementId id && Value is ElementId v ? id.IntegerValue.CompareTo(v.IntegerValue)
        : double.TryParse(Convert.ToString(cell, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out double a)
          && double.TryParse(Convert.ToString(Value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out double b) ? a.CompareTo(b)
        : string.CompareOrdinal(Convert.ToString(cell), Convert.ToString(Value));
      switch (FilterType)
      {
        case ScheduleFilterType.Equal: return c == 0;
        case ScheduleFilterType.NotEqual: return c != 0;
        case ScheduleFilterType.GreaterThan: return c > 0;
        case ScheduleFilterType.GreaterThanOrEqual: return c >= 0;
        case ScheduleFilterType.LessThan: return c < 0;
        default: return c <= 0;
      }
    }
  }

  /// <summary>What a schedule shows: its category, fields in column order and filters (at most eight).</summary>
  public class ScheduleDefinition
  {
    readonly ViewSchedule m_schedule;
    internal readonly List<ScheduleField> m_fields = new List<ScheduleField>();
    internal readonly List<ScheduleFilter> m_filters = new List<ScheduleFilter>();
    internal ScheduleDefinition(ViewSchedule schedule) { m_schedule = schedule; }
    public ElementId CategoryId { get; internal set; }

    /// <summary>One field per parameter the category's elements have, built-in ones first.</summary>
    public IList<SchedulableField> GetSchedulableFields()
    {
      List<SchedulableField> fields = new List<SchedulableField>();
      // The fields come from the parameters of the category's elements already in the model, so a
      // category with no elements gives an empty list. In Revit, the schedulable fields do not
      // depend on which elements exist.
      foreach (Parameter p in m_schedule.RowElements().SelectMany(e => e.AllParameters()))
        if (!fields.Any(f => f.ParameterId == p.Id)) fields.Add(new SchedulableField(ScheduleFieldType.Instance, p.Id) { Name = ViewSchedule.DisplayName(p), ParameterName = p.Definition.Name });
      return fields;
    }

    public ScheduleField AddField(SchedulableField field)
    {
      ScheduleField f = new ScheduleField(new ScheduleFieldId(m_fields.Count == 0 ? 0 : m_fields.Max(x => x.FieldId.IntegerValue) + 1), field.ParameterName, field.Name);
      m_fields.Add(f);
      return f;
    }

    public ScheduleField GetField(ScheduleFieldId id) => m_fields.First(f => f.FieldId.IntegerValue == id.IntegerValue);
    public bool CanFilter() => true;
    public int GetFilterCount() => m_filters.Count;

    public void AddFilter(ScheduleFilter filter)
    {
      if (m_filters.Count >= 8) throw new InvalidOperationException("A schedule has at most eight filters.");
      m_filters.Add(filter);
    }
  }

  public class TableSectionData
  {
    internal readonly List<List<string>> m_rows = new List<List<string>>();
    public int FirstRowNumber => 0;
    public int FirstColumnNumber => 0;
    public int NumberOfRows => m_rows.Count;
    public int NumberOfColumns => m_rows.Count == 0 ? 0 : m_rows.Max(r => r.Count);
    public void InsertRow(int index) { m_rows.Insert(index, new List<string>()); }

    public void SetCellText(int row, int column, string text)
    {
      List<string> r = m_rows[row];
      while (r.Count <= column) r.Add("");
      r[column] = text;
    }

    public string GetCellText(int row, int column) => column < m_rows[row].Count ? m_rows[row][column] : "";
  }

  public class TableData
  {
    internal readonly Dictionary<SectionType, TableSectionData> m_sections = new Dictionary<SectionType, TableSectionData>
    {
      [SectionType.Header] = new TableSectionData(), [SectionType.Body] = new TableSectionData(),
    };
    public TableSectionData GetSectionData(SectionType section) => m_sections[section];
  }

  /// <summary>
  /// A schedule. Its header's first row is the title; its body (after RefreshData, and in the model
  /// file) holds the column headings and a row per element of the category that passes the filters.
  /// </summary>
  public class ViewSchedule : View
  {
    readonly TableData m_table = new TableData();
    internal readonly List<string[]> m_headerGroups = new List<string[]>();

    public ViewSchedule() { Definition = new ScheduleDefinition(this); }
    public ScheduleDefinition Definition { get; }
    public override ViewType ViewType => ViewType.Schedule;
    protected override BuiltInCategory CategoryKind => BuiltInCategory.OST_Schedules;
    public TableData GetTableData() => m_table;

    public override string Name
    {
      get => base.Name;
      set
      {
        base.Name = value;
        TableSectionData header = m_table.GetSectionData(SectionType.Header);
        if (header.NumberOfRows == 0) header.InsertRow(0);
        header.SetCellText(0, 0, value);
      }
    }

    public static ViewSchedule CreateSchedule(Document doc, ElementId categoryId)
    {
      ViewSchedule s = doc.AddElement(new ViewSchedule());
      s.Definition.CategoryId = categoryId;
      s.Name = "Schedule " + s.Id;
      return s;
    }

    /// <summary>Puts a caption over the column headings between the two cells.</summary>
    public void GroupHeaders(int top, int left, int bottom, int right, string caption)
    {
      // The top and bottom rows are ignored in this stub: only the column span and caption are
      // kept. Revit groups the heading cells over the given rows as well.
      m_headerGroups.Add(new[] { left.ToString(), right.ToString(), caption });
    }

    internal IEnumerable<Element> RowElements() =>
      Document.Elements.Where(e => e.Category != null && e.Category.Id.IntegerValue == Definition.CategoryId?.IntegerValue);

    internal static string DisplayName(Parameter p)
    {
      switch (p.Definition.Name)
      {
        case "ROOM_LEVEL_ID": return "Level";
        case "ROOM_NAME": case "DATUM_TEXT": return "Name";
        case "ROOM_NUMBER": return "Number";
        case "ROOM_AREA": case "HOST_AREA_COMPUTED": return "Area";
        case "ROOM_PHASE": return "Phase";
        default: return p.Definition.Name;
      }
    }

    /// <summary>Rebuilds the body: the column headings, then a row per element passing the filters.</summary>
    public void RefreshData()
    {
      TableSectionData body = m_table.GetSectionData(SectionType.Body);
      body.m_rows.Clear();
      List<ScheduleField> fields = Definition.m_fields;
      body.m_rows.Add(fields.Select(f => f.ColumnHeading).ToList());
      foreach (Element e in RowElements())
      {
        Parameter Cell(ScheduleFieldId id) => e.AllParameters().FirstOrDefault(p => p.Id == Definition.GetField(id).ParameterId);
        if (Definition.m_filters.All(f => f.Passes(Cell(f.FieldId)?.Value))) body.m_rows.Add(fields.Select(f => Cell(f.FieldId)?.CellText(Document) ?? "").ToList());
      }
    }

    protected internal override void Load(XElement x)
    {
      base.Load(x);
      Definition.CategoryId = new ElementId((int?)x.Attribute("Category") ?? -1);
      foreach (XElement f in x.Elements("Field"))
        Definition.m_fields.Add(new ScheduleField(new ScheduleFieldId((int)f.Attribute("Id")), (string)f.Attribute("Parameter"), (string)f.Attribute("Name"))
        { ColumnHeading = (string)f.Attribute("Heading") });
      foreach (XElement g in x.Elements("Group")) m_headerGroups.Add(new[] { (string)g.Attribute("First"), (string)g.Attribute("Last"), (string)g.Attribute("Caption") });
      foreach (var section in new[] { SectionType.Header, SectionType.Body })
      {
        TableSectionData data = m_table.GetSectionData(section);
        data.m_rows.Clear();
        foreach (XElement r in x.Elements(section.ToString()).Elements("Row")) data.m_rows.Add(r.Elements("Cell").Select(c => c.Value).ToList());
      }
    }

    /// <summary>Saves the rows as the model now has them, a schedule always showing current values.</summary>
    protected internal override void Save(XElement x)
    {
      RefreshData();
      base.Save(x);
      x.SetAttributeValue("Category", Definition.CategoryId?.IntegerValue);
      foreach (ScheduleField f in Definition.m_fields)
        x.Add(new XElement("Field", new XAttribute("Id", f.FieldId.IntegerValue), new XAttribute("Parameter", f.ParameterName),
          new XAttribute("Name", f.Name ?? ""), new XAttribute("Heading", f.ColumnHeading ?? "")));
      foreach (string[] g in m_headerGroups) x.Add(new XElement("Group", new XAttribute("First", g[0]), new XAttribute("Last", g[1]), new XAttribute("Caption", g[2])));
      foreach (var section in new[] { SectionType.Header, SectionType.Body })
        x.Add(new XElement(section.ToString(), m_table.GetSectionData(section).m_rows.Select(r => new XElement("Row", r.Select(c => new XElement("Cell", c))))));
    }
  }
}
