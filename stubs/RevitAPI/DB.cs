// Stand-in for the host program's model elements and queries (levels, floors, phases, design options,
// filtered collectors, built-in parameters, units): plain in-memory elements read from and written to the
// XML model file (see README). Not the host program itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
  public enum BuiltInCategory
  {
    INVALID = -1, OST_Rooms = -101, OST_Levels = -102, OST_Floors = -103, OST_Views = -104, OST_Schedules = -105,
    OST_ProjectBasePoint = -106, OST_SharedBasePoint = -107, OST_RvtLinks = -108, OST_Phases = -109, OST_DesignOptions = -110,
    OST_TextNotes = -111,
  }

  public enum BuiltInParameter
  {
    INVALID = -1, VIEW_PHASE, VIEW_PHASE_FILTER, ROOM_PHASE, ROOM_NAME, ROOM_NUMBER, ROOM_AREA, ROOM_LEVEL_ID, ROOM_LEVEL_NAME,
    TEXT_SIZE, TEXT_FONT, BASEPOINT_NORTHSOUTH_PARAM, BASEPOINT_EASTWEST_PARAM, BASEPOINT_ELEVATION_PARAM, BASEPOINT_ANGLETON_PARAM,
    OPTION_SET_TITLE, OPTION_SET_PRIMARY, OPTION_SET_ID, OPTION_NAME, HOST_AREA_COMPUTED, DATUM_TEXT,
  }

  public class Category
  {
    /// <summary>
    /// The category name is the enum member's name, such as OST_Rooms, whereas Revit gives the
    /// category's display name, such as Rooms.
    /// </summary>
    internal Category(BuiltInCategory c) { Id = new ElementId((int)c); Name = c.ToString(); }
    public ElementId Id { get; }
    public string Name { get; }
    public override string ToString() => Name;
  }

  public partial class Parameter
  {
    public DisplayUnitType DisplayUnitType { get; set; } = DisplayUnitType.DUT_UNDEFINED;
  }

  public partial class Element
  {
    readonly Dictionary<BuiltInParameter, Parameter> m_builtIn = new Dictionary<BuiltInParameter, Parameter>();
    internal readonly Dictionary<Guid, Entity> m_entities = new Dictionary<Guid, Entity>();
    int m_designOption = -1;

    /// <summary>The element's level; the model file's Level attribute.</summary>
    public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
    public DesignOption DesignOption => Document?.GetElement(new ElementId(m_designOption)) as DesignOption;
    public virtual Location Location => null;
    protected virtual BuiltInCategory CategoryKind => BuiltInCategory.INVALID;
    public Category Category => CategoryKind == BuiltInCategory.INVALID ? null : new Category(CategoryKind);

    /// <summary>A built-in parameter; the element's own attributes are kept in these.</summary>
    public Parameter get_Parameter(BuiltInParameter bip) => m_builtIn.TryGetValue(bip, out Parameter p) ? p : ComputedParameter(bip);

    /// <summary>A built-in parameter computed from the element (read-only), for those not kept.</summary>
    protected virtual Parameter ComputedParameter(BuiltInParameter bip) => null;

    internal IEnumerable<Parameter> AllParameters() =>
      Enum.GetValues(typeof(BuiltInParameter)).Cast<BuiltInParameter>().Select(get_Parameter).Where(p => p != null).Concat(m_parameters);

    protected Parameter BuiltIn(BuiltInParameter bip, StorageType type, object value)
    {
      if (!m_builtIn.TryGetValue(bip, out Parameter p)) m_builtIn[bip] = p = new Parameter(bip.ToString(), type, value);
      else p.SetValue(value);
      return p;
    }

    public Entity GetEntity(Schema schema) => m_entities.TryGetValue(schema.GUID, out Entity e) ? e.Copy() : new Entity();

    public void SetEntity(Entity entity)
    {
      if (!entity.IsValid()) throw new ArgumentException("The entity is not valid.");
      m_entities[entity.SchemaGUID] = entity.Copy();
    }

    public bool DeleteEntity(Schema schema) => m_entities.Remove(schema.GUID);
    public IList<Guid> GetEntitySchemaGuids() => m_entities.Keys.ToList();

    /// <summary>The geometry object a reference points at (a floor's top face).</summary>
    public virtual GeometryObject GetGeometryObjectFromReference(Reference reference) => null;

    partial void LoadCommon(XElement x);
    partial void SaveCommon(XElement x);

    partial void LoadCommon(XElement x)
    {
      LevelId = new ElementId((int?)x.Attribute("Level") ?? -1);
      m_designOption = (int?)x.Attribute("DesignOption") ?? -1;
      m_hiddenIn = Numbers((string)x.Attribute("Hidden")).Select(d => (int)d).ToList();
      CreatedPhaseId = new ElementId((int?)x.Attribute("CreatedPhase") ?? -1);
      DemolishedPhaseId = new ElementId((int?)x.Attribute("DemolishedPhase") ?? -1);
      // an option set is an element of its own (not a DesignOption) holding these two
      if (x.Attribute("Title") != null) BuiltIn(BuiltInParameter.OPTION_SET_TITLE, StorageType.String, (string)x.Attribute("Title"));
      if (x.Attribute("PrimaryOption") != null) BuiltIn(BuiltInParameter.OPTION_SET_PRIMARY, StorageType.ElementId, new ElementId((int)x.Attribute("PrimaryOption")));
      foreach (XElement e in x.Elements("Entity"))
      {
        Entity entity = (Entity)Entity.Decode(e);
        m_entities[entity.SchemaGUID] = entity;
      }
    }

    partial void SaveCommon(XElement x)
    {
      if (LevelId.IntegerValue >= 0) x.SetAttributeValue("Level", LevelId.IntegerValue);
      if (m_designOption >= 0) x.SetAttributeValue("DesignOption", m_designOption);
      if (m_hiddenIn.Count > 0) x.SetAttributeValue("Hidden", string.Join(",", m_hiddenIn));
      if (CreatedPhaseId.IntegerValue >= 0) x.SetAttributeValue("CreatedPhase", CreatedPhaseId.IntegerValue);
      if (DemolishedPhaseId.IntegerValue >= 0) x.SetAttributeValue("DemolishedPhase", DemolishedPhaseId.IntegerValue);
      if (m_builtIn.TryGetValue(BuiltInParameter.OPTION_SET_TITLE, out Parameter title)) x.SetAttributeValue("Title", title.AsString());
      if (m_builtIn.TryGetValue(BuiltInParameter.OPTION_SET_PRIMARY, out Parameter primary)) x.SetAttributeValue("PrimaryOption", primary.AsElementId().IntegerValue);
      foreach (Entity e in m_entities.Values) x.Add(Entity.Encode("Entity", e));
    }

    /// <summary>A plan polygon "x,y x,y ..." (z 0).</summary>
    internal static IList<XYZ> Points(string s) =>
      (s ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => Numbers(p)).Select(p => new XYZ(p[0], p[1], 0)).ToList();

    internal static string PointsText(IList<XYZ> points) => string.Join(" ", points.Select(p => Text(p.X, p.Y)));

    internal static double[] Numbers(string s) =>
      (s ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();

    internal static string Text(params double[] v) => string.Join(",", v.Select(d => d.ToString("R", CultureInfo.InvariantCulture)));
  }

  public partial class Parameter
  {
    internal void SetValue(object value) { m_value = value; }
  }

  public abstract class ElementType : Element { }

  public class Level : Element
  {
    public double Elevation { get; set; }
    protected override BuiltInCategory CategoryKind => BuiltInCategory.OST_Levels;
    protected override Parameter ComputedParameter(BuiltInParameter bip) =>
      bip == BuiltInParameter.DATUM_TEXT ? new Parameter(bip.ToString(), StorageType.String, Name) { IsReadOnly = true } : null;

    protected internal override void Load(XElement x)
    {
      base.Load(x);
      Elevation = (double?)x.Attribute("Elevation") ?? 0;
    }

    protected internal override void Save(XElement x)
    {
      base.Save(x);
      x.SetAttributeValue("Elevation", Elevation);
    }
  }

  /// <summary>
  /// A floor: model file attributes Level, Outline "x,y x,y ..." (plan polygon, feet) and Offset (its top
  /// above the level). Its top face is the outline at that height.
  /// </summary>
  public class Floor : HostObject
  {
    IList<XYZ> m_outline = new List<XYZ>();
    public double Offset { get; set; }
    protected override BuiltInCategory CategoryKind => BuiltInCategory.OST_Floors;
    public override bool HasPhases() => true;
    double TopZ => ((Document?.GetElement(LevelId) as Level)?.Elevation ?? 0) + Offset;

    internal override Face TopFace() => m_outline.Count < 3 ? null : new PlanarFace(m_outline.Select(p => new XYZ(p.X, p.Y, TopZ)).ToList(), XYZ.BasisZ, new Reference(this));
    public override GeometryObject GetGeometryObjectFromReference(Reference reference) => TopFace();

    protected override Parameter ComputedParameter(BuiltInParameter bip) =>
      bip == BuiltInParameter.HOST_AREA_COMPUTED ? new Parameter(bip.ToString(), StorageType.Double, Math.Abs(PlanarFace.SignedArea(m_outline))) { IsReadOnly = true } : null;

    protected internal override void Load(XElement x)
    {
      base.Load(x);
      m_outline = Points((string)x.Attribute("Outline"));
      Offset = (double?)x.Attribute("Offset") ?? 0;
    }

    protected internal override void Save(XElement x)
    {
      base.Save(x);
      x.SetAttributeValue("Outline", PointsText(m_outline));
      x.SetAttributeValue("Offset", Offset);
    }
  }

  public class HostObject : Element
  {
    internal virtual Face TopFace() => null;
  }

  public class Phase : Element
  {
    protected override BuiltInCategory CategoryKind => BuiltInCategory.OST_Phases;
  }

  public enum ElementOnPhaseStatus { None, Past, Existing, Demolished, New, Temporary, Future }
  public enum PhaseStatusPresentation { DontShow, ShowByCategory, ShowOverriden, NotDisplayed }

  /// <summary>A phase filter: how each phase status is shown (model file attributes named after the statuses).</summary>
  public class PhaseFilter : Element
  {
    readonly Dictionary<ElementOnPhaseStatus, PhaseStatusPresentation> m_presentation = new Dictionary<ElementOnPhaseStatus, PhaseStatusPresentation>();

    /// <summary>
    /// No open transaction is checked here, while Revit throws
    /// ModificationOutsideTransactionException when an element is created outside a transaction.
    /// </summary>
    public static PhaseFilter Create(Document doc, string name) => doc.AddElement(new PhaseFilter { Name = name });
    public PhaseStatusPresentation GetPhaseStatusPresentation(ElementOnPhaseStatus status) =>
      m_presentation.TryGetValue(status, out PhaseStatusPresentation p) ? p : PhaseStatusPresentation.ShowByCategory;
    public void SetPhaseStatusPresentation(ElementOnPhaseStatus status, PhaseStatusPresentation p) { m_presentation[status] = p; }

    protected internal override void Load(XElement x)
    {
      base.Load(x);
      foreach (ElementOnPhaseStatus s in Enum.GetValues(typeof(ElementOnPhaseStatus)))
        if (x.Attribute(s.ToString()) != null) m_presentation[s] = (PhaseStatusPresentation)Enum.Parse(typeof(PhaseStatusPresentation), (string)x.Attribute(s.ToString()));
    }

    protected internal override void Save(XElement x)
    {
      base.Save(x);
      foreach (var p in m_presentation) x.SetAttributeValue(p.Key.ToString(), p.Value);
    }
  }

  /// <summary>
  /// A design option: model file attributes Primary and Active (the document's active option), Set (the
  /// option set's id) and, on the element standing for an option set, Title and PrimaryOption.
  /// </summary>
  public class DesignOption : Element
  {
    public bool IsPrimary { get; set; }
    bool m_active;
    protected override BuiltInCategory CategoryKind => BuiltInCategory.OST_DesignOptions;

    public static ElementId GetActiveDesignOptionId(Document doc) =>
      doc.Elements.OfType<DesignOption>().FirstOrDefault(o => o.m_active)?.Id ?? ElementId.InvalidElementId;

    protected internal override void Load(XElement x)
    {
      base.Load(x);
      IsPrimary = (bool?)x.Attribute("Primary") ?? false;
      m_active = (bool?)x.Attribute("Active") ?? false;
      BuiltIn(BuiltInParameter.OPTION_NAME, StorageType.String, Name);
      BuiltIn(BuiltInParameter.OPTION_SET_ID, StorageType.ElementId, new ElementId((int?)x.Attribute("Set") ?? -1));
      BuiltIn(BuiltInParameter.OPTION_SET_TITLE, StorageType.String, (string)x.Attribute("Title") ?? "");
      BuiltIn(BuiltInParameter.OPTION_SET_PRIMARY, StorageType.ElementId, new ElementId((int?)x.Attribute("PrimaryOption") ?? -1));
    }

    protected internal override void Save(XElement x)
    {
      base.Save(x);
      x.SetAttributeValue("Primary", IsPrimary);
      x.SetAttributeValue("Active", m_active);
      x.SetAttributeValue("Set", get_Parameter(BuiltInParameter.OPTION_SET_ID).AsElementId().IntegerValue);
      x.SetAttributeValue("Title", get_Parameter(BuiltInParameter.OPTION_SET_TITLE).AsString());
      x.SetAttributeValue("PrimaryOption", get_Parameter(BuiltInParameter.OPTION_SET_PRIMARY).AsElementId().IntegerValue);
    }
  }

  public class DataStorage : Element
  {
    public static DataStorage Create(Document doc) => doc.AddElement(new DataStorage());
  }

  /// <summary>The project or survey base point: model file attributes Shared (bool), Position "x,y,z", Angle.</summary>
  public class BasePoint : Element
  {
    public bool IsShared { get; private set; }
    protected override BuiltInCategory CategoryKind => IsShared ? BuiltInCategory.OST_SharedBasePoint : BuiltInCategory.OST_ProjectBasePoint;

    protected internal override void Load(XElement x)
    {
      base.Load(x);
      IsShared = (bool?)x.Attribute("Shared") ?? false;
      double[] p = Numbers((string)x.Attribute("Position") ?? "0,0,0");
      BuiltIn(BuiltInParameter.BASEPOINT_EASTWEST_PARAM, StorageType.Double, p[0]);
      BuiltIn(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM, StorageType.Double, p[1]);
      BuiltIn(BuiltInParameter.BASEPOINT_ELEVATION_PARAM, StorageType.Double, p[2]);
      BuiltIn(BuiltInParameter.BASEPOINT_ANGLETON_PARAM, StorageType.Double, (double?)x.Attribute("Angle") ?? 0.0);
    }

    protected internal override void Save(XElement x)
    {
      base.Save(x);
      x.SetAttributeValue("Shared", IsShared);
      x.SetAttributeValue("Position", Text(get_Parameter(BuiltInParameter.BASEPOINT_EASTWEST_PARAM).AsDouble(),
        get_Parameter(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM).AsDouble(), get_Parameter(BuiltInParameter.BASEPOINT_ELEVATION_PARAM).AsDouble()));
      x.SetAttributeValue("Angle", get_Parameter(BuiltInParameter.BASEPOINT_ANGLETON_PARAM).AsDouble());
    }
  }

  /// <summary>A link to another model; the stand-in loads no linked models.</summary>
  public class RevitLinkInstance : Element
  {
    protected override BuiltInCategory CategoryKind => BuiltInCategory.OST_RvtLinks;
    public Document GetLinkDocument() => null;
  }

  public class TextNoteType : ElementType
  {
    protected override BuiltInCategory CategoryKind => BuiltInCategory.OST_TextNotes;

    protected internal override void Load(XElement x)
    {
      base.Load(x);
      BuiltIn(BuiltInParameter.TEXT_FONT, StorageType.String, (string)x.Attribute("Font") ?? "Arial");
      BuiltIn(BuiltInParameter.TEXT_SIZE, StorageType.Double, (double?)x.Attribute("Size") ?? 3.0 / 384);
    }

    protected internal override void Save(XElement x)
    {
      base.Save(x);
      x.SetAttributeValue("Font", get_Parameter(BuiltInParameter.TEXT_FONT).AsString());
      x.SetAttributeValue("Size", get_Parameter(BuiltInParameter.TEXT_SIZE).AsDouble());
    }
  }

  public abstract class Location { }

  public class LocationPoint : Location
  {
    public LocationPoint(XYZ point) { Point = point; }
    public XYZ Point { get; }
  }

  public class Color
  {
    public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
    public byte Red { get; }
    public byte Green { get; }
    public byte Blue { get; }
  }

  public enum DisplayUnitType { DUT_UNDEFINED, DUT_DECIMAL_FEET, DUT_MILLIMETERS, DUT_FOOTCANDLES, DUT_LUX, DUT_PERCENTAGE, DUT_SQUARE_FEET, DUT_SQUARE_METERS }
  public enum UnitType { UT_Undefined, UT_Length, UT_Area, UT_Electrical_Illuminance, UT_Number }

  public class FormatOptions
  {
    public bool UseDefault { get; set; } = true;
    public DisplayUnitType DisplayUnits { get; set; }
    public double Accuracy { get; set; } = 0.01;
    public UnitSymbolType UnitSymbol { get; set; }
    public bool SuppressTrailingZeros { get; set; }
    public bool CanSuppressTrailingZeros() => DisplayUnits != DisplayUnitType.DUT_UNDEFINED;
  }

  public enum UnitSymbolType { UST_NONE, UST_SQ_FT, UST_M_SUP_2, UST_PERCENT_SIGN }

  /// <summary>The document's unit settings: imperial (areas in square feet, lengths in feet).</summary>
  public class Units
  {
    readonly Dictionary<UnitType, FormatOptions> m_options = new Dictionary<UnitType, FormatOptions>();
    public FormatOptions GetFormatOptions(UnitType type) =>
      m_options.TryGetValue(type, out FormatOptions o) ? o : m_options[type] = new FormatOptions
      { UseDefault = false, DisplayUnits = type == UnitType.UT_Area ? DisplayUnitType.DUT_SQUARE_FEET : DisplayUnitType.DUT_DECIMAL_FEET, UnitSymbol = type == UnitType.UT_Area ? UnitSymbolType.UST_SQ_FT : UnitSymbolType.UST_NONE };
  }

  public partial class Document
  {
    Units m_units;
    public Units GetUnits() => m_units ?? (m_units = new Units());
    /// <summary>The active view: the first view whose model file attribute Active is true, else the first 3D view.</summary>
    public View ActiveView => m_elements.Values.OfType<View>().FirstOrDefault(v => v.IsActive) ?? m_elements.Values.OfType<View3D>().FirstOrDefault();
  }

  /// <summary>Groups transactions into one undo step; the stand-in keeps no undo, so only the status changes.</summary>
  public class TransactionGroup : IDisposable
  {
    /// <summary>
    /// The document and name are ignored, and none of Start, Assimilate or RollBack checks the
    /// current status, whereas Revit throws InvalidOperationException when a group that has not
    /// been started is assimilated or rolled back.
    /// </summary>
    public TransactionGroup(Document doc, string name) { }
    public TransactionStatus Status { get; private set; }
    public TransactionStatus Start() => Status = TransactionStatus.Started;
    public TransactionStatus Assimilate() => Status = TransactionStatus.Committed;
    public TransactionStatus RollBack() => Status = TransactionStatus.RolledBack;
    public void Dispose() { }
  }

  public enum FailureSeverity { None, Warning, Error, DocumentCorruption }
  public enum FailureProcessingResult { Continue, ProceedWithCommit, ProceedWithRollBack, WaitForUserInput }
  public class FailureDefinitionId { }

  public class FailureMessageAccessor
  {
    public FailureDefinitionId GetFailureDefinitionId() => new FailureDefinitionId();
  }

  /// <summary>The failures of a transaction; the stand-in's transactions raise none.</summary>
  public class FailuresAccessor
  {
    public IList<FailureMessageAccessor> GetFailureMessages() => new List<FailureMessageAccessor>();
    public FailureSeverity GetSeverity() => FailureSeverity.None;
    public void DeleteWarning(FailureMessageAccessor failure) { }
  }

  public interface IFailuresPreprocessor
  {
    FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
  }

  public static class ExportUtils
  {
    /// <summary>The document's id for energy-analysis exports: a GUID derived from its file path.</summary>
    public static Guid GetGBXMLDocumentId(Document doc) =>
      new Guid(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(doc.PathName)));
  }

  // ---- filters and the collector ----

  public abstract class ElementFilter
  {
    public abstract bool PassesFilter(Element element);
  }

  public class ElementClassFilter : ElementFilter
  {
    readonly Type m_type;
    public ElementClassFilter(Type type) { m_type = type; }
    public override bool PassesFilter(Element e) => m_type.IsInstanceOfType(e);
  }

  public class ElementCategoryFilter : ElementFilter
  {
    readonly BuiltInCategory m_category;
    public ElementCategoryFilter(BuiltInCategory category) { m_category = category; }
    public override bool PassesFilter(Element e) => e.Category?.Id.IntegerValue == (int)m_category;
  }

  public class ElementMulticategoryFilter : ElementFilter
  {
    readonly ICollection<BuiltInCategory> m_categories;
    public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) { m_categories = categories; }
    public override bool PassesFilter(Element e) => e.Category != null && m_categories.Any(c => (int)c == e.Category.Id.IntegerValue);
  }

  /// <summary>Passes the elements in the design option, and with an invalid id those in the main model.</summary>
  public class ElementDesignOptionFilter : ElementFilter
  {
    readonly ElementId m_option;
    public ElementDesignOptionFilter(ElementId designOptionId) { m_option = designOptionId; }
    public override bool PassesFilter(Element e) => (e.DesignOption?.Id ?? ElementId.InvalidElementId) == m_option;
  }

  public class FilteredElementCollector : IEnumerable<Element>
  {
    List<Element> m_elements;

    public FilteredElementCollector(Document doc) { m_elements = doc.Elements.ToList(); }
    /// <summary>
    /// The view id is ignored, so this collects the whole document, unlike Revit, which keeps only
    /// the elements visible in that view.
    /// </summary>
    public FilteredElementCollector(Document doc, ElementId viewId) : this(doc) { }

    FilteredElementCollector Where(Func<Element, bool> pass) { m_elements = m_elements.Where(pass).ToList(); return this; }
    public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
    public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
    public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesFilter);
    public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));
    /// <summary>
    /// Extraction and iteration work here even when no filter has been applied, giving every
    /// element, whereas Revit throws InvalidOperationException for a collector with no filter.
    /// </summary>
    public IList<Element> ToElements() => m_elements.ToList();
    public ICollection<ElementId> ToElementIds() => m_elements.Select(e => e.Id).ToList();
    public Element FirstElement() => m_elements.FirstOrDefault();
    public IEnumerator<Element> GetEnumerator() => m_elements.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
