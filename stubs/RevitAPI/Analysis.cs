// Stand-in for the host program's analysis display (results drawn on views): a view's spatial field manager
// keeps the result schemas, faces, points and values it is given, saved with the model file so that the
// values drawn on a view can be read back; display styles keep their settings. Draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Revit.DB.Analysis
{
  public class AnalysisResultSchema
  {
    public AnalysisResultSchema(string name, string description) { Name = name; Description = description; }
    public string Name { get; set; }
    public string Description { get; set; }
    public bool IsVisible { get; set; } = true;
    public IList<string> Units { get; private set; } = new List<string>();
    public IList<double> Multipliers { get; private set; } = new List<double>();

    public void SetUnits(IList<string> names, IList<double> multipliers)
    {
      if (names.Count != multipliers.Count) throw new ArgumentException("Each unit needs a multiplier.");
      Units = names.ToList();
      Multipliers = multipliers.ToList();
    }

    internal AnalysisResultSchema Copy() => new AnalysisResultSchema(Name, Description)
    { IsVisible = IsVisible, Units = Units.ToList(), Multipliers = Multipliers.ToList() };
  }

  public abstract class FieldDomainPoints { }

  public class FieldDomainPointsByUV : FieldDomainPoints
  {
    public FieldDomainPointsByUV(IList<UV> points) { Points = points.ToList(); }
    internal IList<UV> Points { get; }
  }

  public class ValueAtPoint
  {
    /// <summary>Copies the values, as the caller may reuse its list.</summary>
    public ValueAtPoint(IList<double> values) { Values = values.ToList(); }
    internal IList<double> Values { get; }
  }

  public class FieldValues
  {
    public FieldValues(IList<ValueAtPoint> values) { Values = values.ToList(); }
    internal IList<ValueAtPoint> Values { get; }
  }

  /// <summary>One result point drawn on a view: its face coordinates, its model position and its values.</summary>
  public class FieldPoint
  {
    internal FieldPoint(UV uv, XYZ position, IList<double> values) { UV = uv; Position = position; Values = values; }
    public UV UV { get; }
    public XYZ Position { get; }
    public IList<double> Values { get; }
  }

  /// <summary>A face results are drawn on, with the schema it was last filled under and its points.</summary>
  public class SpatialFieldPrimitive
  {
    internal Face Face { get; set; }
    internal Transform Transform { get; set; }
    public ElementId ElementId { get; internal set; }
    public int ResultIndex { get; internal set; } = -1;
    public List<FieldPoint> Points { get; } = new List<FieldPoint>();
  }

  /// <summary>
  /// The results shown on one view (model file attribute View). Values per point must match the number of
  /// measurements, as in the host. Primitives (a stand-in addition) gives back what was drawn.
  /// </summary>
  public class SpatialFieldManager : Element
  {
    readonly List<string> m_measurements = new List<string>();
    readonly SortedDictionary<int, AnalysisResultSchema> m_schemas = new SortedDictionary<int, AnalysisResultSchema>();
    readonly SortedDictionary<int, SpatialFieldPrimitive> m_primitives = new SortedDictionary<int, SpatialFieldPrimitive>();
    int m_nextPrimitive;

    public ElementId ViewId { get; private set; } = ElementId.InvalidElementId;
    public int NumberOfMeasurements { get; private set; }
    public bool UseRangeForAllMeasurements { get; set; }
    public int CurrentMeasurement { get; set; }
    public XYZ LegendPosition { get; set; }
    public IDictionary<int, SpatialFieldPrimitive> Primitives => m_primitives;

    public static SpatialFieldManager GetSpatialFieldManager(View view) =>
      view.Document.Elements.OfType<SpatialFieldManager>().FirstOrDefault(m => m.ViewId == view.Id);

    /// <summary>
    /// This stub accepts a count of measurements below one, unlike the host API, which rejects a
    /// number of measurements that is not positive.
    /// </summary>
    public static SpatialFieldManager CreateSpatialFieldManager(View view, int numberOfMeasurements)
    {
      if (GetSpatialFieldManager(view) != null) throw new InvalidOperationException("The view already has a spatial field manager.");
      return view.Document.AddElement(new SpatialFieldManager { ViewId = view.Id, NumberOfMeasurements = numberOfMeasurements, Name = view.Name });
    }

    public void SetMeasurementNames(IList<string> names)
    {
      if (names.Count != NumberOfMeasurements) throw new ArgumentException("One name per measurement is needed.");
      m_measurements.Clear();
      m_measurements.AddRange(names);
    }

    public IList<string> GetMeasurementNames() => m_measurements.ToList();

    /// <summary>
    /// A schema whose name is already registered is accepted again in this stub, whereas the host
    /// API throws an ArgumentException for a result schema name that is not unique.
    /// </summary>
    public int RegisterResult(AnalysisResultSchema schema)
    {
      int index = m_schemas.Count == 0 ? 0 : m_schemas.Keys.Max() + 1;
      m_schemas[index] = schema.Copy();
      return index;
    }

    public IList<int> GetRegisteredResults() => m_schemas.Keys.ToList();
    public AnalysisResultSchema GetResultSchema(int index) => m_schemas[index].Copy();
    public void SetResultSchema(int index, AnalysisResultSchema schema) { m_schemas[index] = schema.Copy(); }

    public int AddSpatialFieldPrimitive(Face face, Transform transform)
    {
      m_primitives[m_nextPrimitive] = new SpatialFieldPrimitive { Face = face, Transform = transform, ElementId = face.Reference?.ElementId ?? ElementId.InvalidElementId };
      return m_nextPrimitive++;
    }


    /// <summary>Fills a primitive: the points on its face (moved by its transform) and their values.</summary>
    public void UpdateSpatialFieldPrimitive(int index, FieldDomainPoints points, FieldValues values, int resultIndex)
    {
      SpatialFieldPrimitive primitive = m_primitives[index];
      // Only points given by UV are taken here: points given by XYZ or by curve parameter, which
      // the host API also accepts, fail this cast with an InvalidCastException.
      IList<UV> uvs = ((FieldDomainPointsByUV)points).Points;
      if (!m_schemas.ContainsKey(resultIndex)) throw new ArgumentException("The result schema is not registered.");
      if (uvs.Count != values.Values.Count) throw new ArgumentException("The points and values differ in number.");
      if (values.Values.Any(v => v.Values.Count != NumberOfMeasurements)) throw new ArgumentException("The values per point differ from the number of measurements.");
      primitive.ResultIndex = resultIndex;
      primitive.Points.Clear();
      for (int i = 0; i < uvs.Count; i++) primitive.Points.Add(new FieldPoint(uvs[i], primitive.Transform.OfPoint(primitive.Face.Evaluate(uvs[i])), values.Values[i].Values));
    }

    /// <summary>Removes all primitives; the registered schemas stay.</summary>
    public void Clear() { m_primitives.Clear(); }

    protected internal override void Load(XElement x)
    {
      base.Load(x);
      ViewId = new ElementId((int)x.Attribute("View"));
      NumberOfMeasurements = (int)x.Attribute("Measurements");
      CurrentMeasurement = (int?)x.Attribute("CurrentMeasurement") ?? 0;
      if (x.Attribute("Legend") != null) { double[] p = Numbers((string)x.Attribute("Legend")); LegendPosition = new XYZ(p[0], p[1], p[2]); }
      m_measurements.AddRange(x.Elements("Measurement").Select(m => (string)m.Attribute("Name")));
      foreach (XElement s in x.Elements("ResultSchema"))
        m_schemas[(int)s.Attribute("Index")] = new AnalysisResultSchema((string)s.Attribute("Name"), (string)s.Attribute("Description")) { IsVisible = (bool)s.Attribute("Visible") };
      foreach (XElement p in x.Elements("Primitive"))
      {
        SpatialFieldPrimitive primitive = new SpatialFieldPrimitive { ElementId = new ElementId((int)p.Attribute("Element")), ResultIndex = (int)p.Attribute("Result") };
        foreach (XElement pt in p.Elements("Point"))
        {
          double[] uv = Numbers((string)pt.Attribute("UV")), xyz = Numbers((string)pt.Attribute("XYZ"));
          primitive.Points.Add(new FieldPoint(new UV(uv[0], uv[1]), new XYZ(xyz[0], xyz[1], xyz[2]), Numbers((string)pt.Attribute("Values"))));
        }
        m_primitives[(int)p.Attribute("Index")] = primitive;
      }
      m_nextPrimitive = m_primitives.Count == 0 ? 0 : m_primitives.Keys.Max() + 1;
    }

    protected internal override void Save(XElement x)
    {
      base.Save(x);
      x.SetAttributeValue("View", ViewId.IntegerValue);
      x.SetAttributeValue("Measurements", NumberOfMeasurements);
      x.SetAttributeValue("CurrentMeasurement", CurrentMeasurement);
      if (LegendPosition != null) x.SetAttributeValue("Legend", Text(LegendPosition.X, LegendPosition.Y, LegendPosition.Z));
      foreach (string m in m_measurements) x.Add(new XElement("Measurement", new XAttribute("Name", m)));
      foreach (var s in m_schemas)
        x.Add(new XElement("ResultSchema", new XAttribute("Index", s.Key), new XAttribute("Name", s.Value.Name ?? ""),
          new XAttribute("Description", s.Value.Description ?? ""), new XAttribute("Visible", s.Value.IsVisible)));
      foreach (var p in m_primitives)
        x.Add(new XElement("Primitive", new XAttribute("Index", p.Key), new XAttribute("Element", p.Value.ElementId.IntegerValue), new XAttribute("Result", p.Value.ResultIndex),
          p.Value.Points.Select(pt => new XElement("Point", new XAttribute("UV", Text(pt.UV.U, pt.UV.V)),
            new XAttribute("XYZ", Text(pt.Position.X, pt.Position.Y, pt.Position.Z)), new XAttribute("Values", Text(pt.Values.ToArray()))))));
    }
  }

  // ---- display styles ----

  public enum AnalysisDisplayStyleColorSettingsType { GradientColor, SolidColorRanges }
  public enum AnalysisDisplayStyleMarkerType { Square, Triangle, Circle }
  public enum AnalysisDisplayStyleMarkerTextLabelType { ShowAll, ShowNone }

  public class AnalysisDisplayColorEntry
  {
    public AnalysisDisplayColorEntry(Color color) { Color = color; }
    public AnalysisDisplayColorEntry(Color color, double value) { Color = color; Value = value; }
    public Color Color { get; }
    public double Value { get; }
  }

  public class AnalysisDisplayColorSettings
  {
    IList<AnalysisDisplayColorEntry> m_intermediate = new List<AnalysisDisplayColorEntry>();
    public AnalysisDisplayStyleColorSettingsType ColorSettingsType { get; set; }
    public Color MaxColor { get; set; }
    public Color MinColor { get; set; }
    public void SetIntermediateColors(IList<AnalysisDisplayColorEntry> entries) { m_intermediate = entries.ToList(); }
  }

  public class AnalysisDisplayLegendSettings
  {
    public double Rounding { get; set; }
    public bool ShowLegend { get; set; }
    public bool ShowUnits { get; set; }
    public bool ShowDataName { get; set; }
    public bool ShowDataDescription { get; set; }
    public int ColorRangeHeight { get; set; }
    public int ColorRangeWidth { get; set; }
    public ElementId HeadingTextTypeId { get; set; } = ElementId.InvalidElementId;
    public ElementId TextTypeId { get; set; } = ElementId.InvalidElementId;
  }

  public class AnalysisDisplayColoredSurfaceSettings
  {
    public bool ShowContourLines { get; set; }
  }

  public class AnalysisDisplayMarkersAndTextSettings
  {
    public AnalysisDisplayStyleMarkerType MarkerType { get; set; }
    public double MarkerSize { get; set; }
    public double Rounding { get; set; }
    public AnalysisDisplayStyleMarkerTextLabelType TextLabelType { get; set; }
    public ElementId TextTypeId { get; set; } = ElementId.InvalidElementId;
  }

  /// <summary>A named display style; the model file keeps its name only.</summary>
  public class AnalysisDisplayStyle : Element
  {
    AnalysisDisplayColorSettings m_colors = new AnalysisDisplayColorSettings();
    AnalysisDisplayLegendSettings m_legend = new AnalysisDisplayLegendSettings();
    public object StyleSettings { get; private set; }

    public static AnalysisDisplayStyle CreateAnalysisDisplayStyle(Document doc, string name, AnalysisDisplayColoredSurfaceSettings surface,
      AnalysisDisplayColorSettings colors, AnalysisDisplayLegendSettings legend) => Create(doc, name, surface, colors, legend);

    public static AnalysisDisplayStyle CreateAnalysisDisplayStyle(Document doc, string name, AnalysisDisplayMarkersAndTextSettings markers,
      AnalysisDisplayColorSettings colors, AnalysisDisplayLegendSettings legend) => Create(doc, name, markers, colors, legend);

    static AnalysisDisplayStyle Create(Document doc, string name, object settings, AnalysisDisplayColorSettings colors, AnalysisDisplayLegendSettings legend)
    {
      if (doc.Elements.OfType<AnalysisDisplayStyle>().Any(s => s.Name == name)) throw new ArgumentException("A display style named " + name + " exists.");
      return doc.AddElement(new AnalysisDisplayStyle { Name = name, StyleSettings = settings, m_colors = colors, m_legend = legend });
    }

    public void SetColorSettings(AnalysisDisplayColorSettings colors) { m_colors = colors; }
    public AnalysisDisplayLegendSettings GetLegendSettings() => m_legend;
    public void SetLegendSettings(AnalysisDisplayLegendSettings legend) { m_legend = legend; }
  }
}
