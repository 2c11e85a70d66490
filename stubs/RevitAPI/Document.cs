// Stand-in for the host program's document, elements and parameters: an in-memory model read
// from and written to a plain XML model file (see README). Not the host program itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Revit.DB
{
  public class ElementId : IComparable<ElementId>
  {
    public static readonly ElementId InvalidElementId = new ElementId(-1);
    public ElementId(int id) { IntegerValue = id; }
    public ElementId(BuiltInCategory category) : this((int)category) { }
    public int IntegerValue { get; }
    public int CompareTo(ElementId other) => IntegerValue.CompareTo(other.IntegerValue);
    public override bool Equals(object obj) => obj is ElementId o && o.IntegerValue == IntegerValue;
    public override int GetHashCode() => IntegerValue;
    public override string ToString() => IntegerValue.ToString();
    public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ElementId a, ElementId b) => !(a == b);
  }

  public enum StorageType { None, Integer, Double, String, ElementId }

  public partial class Definition
  {
    public string Name { get; set; }
  }

  public partial class Parameter
  {
    object m_value;
    public Parameter(string name, StorageType type, object value)
    {
      Definition = new Definition { Name = name };
      StorageType = type;
      m_value = value;
    }
    public Definition Definition { get; }
    public StorageType StorageType { get; }
    public Guid GUID { get; set; }
    public bool IsReadOnly { get; set; }
    public bool HasValue => m_value != null;
    public string AsString() => m_value as string;
    public int AsInteger() => Convert.ToInt32(m_value ?? 0);
    public double AsDouble() => Convert.ToDouble(m_value ?? 0.0);
    public ElementId AsElementId() => m_value as ElementId ?? ElementId.InvalidElementId;
    /// <summary>
    /// Gives the raw stored value as text with no unit formatting, whereas Revit formats the value
    /// in the document's display units.
    /// </summary>
    public string AsValueString() => Convert.ToString(m_value);
    /// <summary>
    /// Each Set overload stores the value and returns true whatever the StorageType or IsReadOnly,
    /// and needs no open transaction, whereas Revit rejects changes to read-only parameters and any
    /// change made outside a transaction.
    /// </summary>
    public bool Set(string value) { m_value = value; return true; }
    public bool Set(int value) { m_value = value; return true; }
    public bool Set(double value) { m_value = value; return true; }
    public bool Set(ElementId value) { m_value = value; return true; }
    internal object Value => m_value;
  }

  /// <summary>An element of the model; subclasses read and write their own XML attributes.</summary>
  public partial class Element
  {
    internal readonly List<Parameter> m_parameters = new List<Parameter>();
    public Document Document { get; internal set; }
    public ElementId Id { get; internal set; }
    public virtual string Name { get; set; }
    /// <summary>
    /// Built from the document path and the id, so it changes when the document is saved under
    /// another path, unlike Revit's UniqueId, which stays the same for the element.
    /// </summary>
    public string UniqueId => Document?.PathName + ":" + Id;
    public IList<Parameter> Parameters => m_parameters;
    public Parameter LookupParameter(string name) => m_parameters.FirstOrDefault(p => p.Definition.Name == name);
    public Parameter get_Parameter(Guid guid) => m_parameters.FirstOrDefault(p => p.GUID == guid);

    /// <summary>Adds a parameter, as binding a shared parameter to the element's category would.</summary>
    public Parameter AddParameter(string name, StorageType type, object value)
    {
      Parameter p = new Parameter(name, type, value);
      m_parameters.Add(p);
      return p;
    }

    protected internal virtual void Load(XElement x)
    {
      Name = (string)x.Attribute("Name");
      LoadCommon(x);
      foreach (XElement p in x.Elements("Parameter"))
      {
        StorageType type = (StorageType)Enum.Parse(typeof(StorageType), (string)p.Attribute("Type") ?? "String");
        string v = (string)p.Attribute("Value");
        object value = v == null ? null : type == StorageType.Integer ? int.Parse(v)
          : type == StorageType.Double ? double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)
          : type == StorageType.ElementId ? new ElementId(int.Parse(v)) : (object)v;
        Parameter par = AddParameter((string)p.Attribute("Name"), type, value);
        if (p.Attribute("Guid") != null) par.GUID = new Guid((string)p.Attribute("Guid"));
      }
    }

    protected internal virtual void Save(XElement x)
    {
      if (Name != null) x.SetAttributeValue("Name", Name);
      SaveCommon(x);
      foreach (Parameter p in m_parameters)
      {
        XElement px = new XElement("Parameter", new XAttribute("Name", p.Definition.Name), new XAttribute("Type", p.StorageType));
        if (p.Value != null) px.SetAttributeValue("Value", p.Value is double d ? d.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : p.Value.ToString());
        if (p.GUID != Guid.Empty) px.SetAttributeValue("Guid", p.GUID);
        x.Add(px);
      }
    }
  }

  public class ProjectInfo : Element { }

  public partial class Document
  {
    internal readonly SortedDictionary<int, Element> m_elements = new SortedDictionary<int, Element>();
    int m_nextId = 1;

    public Document(ApplicationServices.Application app) { Application = app; app?.Documents.Add(this); }
    public ApplicationServices.Application Application { get; }
    public string PathName { get; internal set; } = "";
    public string Title => PathName.Length > 0 ? Path.GetFileNameWithoutExtension(PathName) : "Project1";
    public bool IsModified { get; internal set; }
    public bool IsReadOnlyFile => PathName.Length > 0 && File.Exists(PathName) && new FileInfo(PathName).IsReadOnly;
    public bool IsModifiable => OpenTransaction != null;
    /// <summary>
    /// Both are fixed at false here, whereas in Revit they reflect how the document was opened.
    /// </summary>
    public bool IsReadOnly => false;
    public bool IsLinked => false;
    internal Transaction OpenTransaction { get; set; }
    public ProjectInfo ProjectInformation => m_elements.Values.OfType<ProjectInfo>().FirstOrDefault();

    public Element GetElement(ElementId id) => id != null && m_elements.TryGetValue(id.IntegerValue, out Element e) ? e : null;
    public Element GetElement(string uniqueId) => m_elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);

    /// <summary>Adds an element under a new id, as the host's element creation does.</summary>
    public T AddElement<T>(T e, int id = 0) where T : Element
    {
      e.Id = new ElementId(id > 0 ? id : m_nextId);
      e.Document = this;
      m_elements[e.Id.IntegerValue] = e;
      m_nextId = Math.Max(m_nextId, e.Id.IntegerValue + 1);
      return e;
    }

    public ICollection<ElementId> Delete(ElementId id)
    {
      // No open transaction is checked and no dependent elements are removed, unlike Revit's
      // Delete, which throws outside a transaction and also deletes the elements that depend on
      // the given one.
      if (!m_elements.Remove(id.IntegerValue)) return new List<ElementId>();
      IsModified = true;
      return new List<ElementId> { id };
    }

    public IEnumerable<Element> Elements => m_elements.Values;

    /// <summary>Reads a model file. As a template (asNew) the document has no path yet.</summary>
    public static Document Open(ApplicationServices.Application app, string path, bool asNew)
    {
      Document doc = new Document(app);
      XElement root = XDocument.Load(path).Root;
      foreach (XElement x in root.Elements())
      {
        if (x.Name.LocalName == "Schema") { ExtensibleStorage.Schema.Load(x); continue; }
        Type t = typeof(Document).Assembly.GetTypes().FirstOrDefault(c => c.Name == x.Name.LocalName && typeof(Element).IsAssignableFrom(c));
        if (t == null) throw new InvalidDataException("Unknown element " + x.Name.LocalName);
        Element e = (Element)Activator.CreateInstance(t, true);
        doc.AddElement(e, (int?)x.Attribute("Id") ?? 0);
        e.Load(x);
      }
      doc.IsModified = (bool?)root.Attribute("Modified") ?? false;
      if (!asNew) doc.PathName = Path.GetFullPath(path);
      return doc;
    }

    public void SaveAs(string path)
    {
      XElement root = new XElement("Model");
      foreach (Element e in m_elements.Values)
      {
        XElement x = new XElement(e.GetType().Name, new XAttribute("Id", e.Id.IntegerValue));
        e.Save(x);
        root.Add(x);
      }
      ExtensibleStorage.Schema.SaveUsed(root);
      root.Save(path);
      PathName = Path.GetFullPath(path);
      IsModified = false;
    }

    public void Save() => SaveAs(PathName);

    /// <summary>Reads a gbXML file and records it in the model; false if it is no readable gbXML.</summary>
    public bool Import(string file, GBXMLImportOptions options)
    {
      if (OpenTransaction == null) throw new InvalidOperationException("Modification outside a transaction.");
      XElement root;
      try { root = XDocument.Load(file).Root; }
      catch (Exception) { return false; }
      if (root.Name.LocalName != "gbXML") return false;
      GbXmlImport import = AddElement(new GbXmlImport { Name = Path.GetFileName(file) });
      import.AddParameter("Spaces", StorageType.Integer, root.Descendants().Count(d => d.Name.LocalName == "Space"));
      return true;
    }
  }

  public class GBXMLImportOptions { }

  /// <summary>What an imported gbXML file left in the model.</summary>
  public class GbXmlImport : Element { }

  public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }

  public class Transaction : IDisposable
  {
    readonly Document m_doc;
    string m_name;
    public Transaction(Document doc) { m_doc = doc; }
    public Transaction(Document doc, string name) { m_doc = doc; m_name = name; }
    public TransactionStatus Status { get; private set; }
    public void SetName(string name) { m_name = name; }
    public string GetName() => m_name;
    public TransactionStatus GetStatus() => Status;
    public bool HasStarted() => Status != TransactionStatus.Uninitialized;
    public bool HasEnded() => Status == TransactionStatus.Committed || Status == TransactionStatus.RolledBack;

    public TransactionStatus Start()
    {
      if (m_doc.OpenTransaction != null) throw new InvalidOperationException("A transaction is already open in this document.");
      m_doc.OpenTransaction = this;
      return Status = TransactionStatus.Started;
    }

    public TransactionStatus Start(string name) { m_name = name; return Start(); }

    public TransactionStatus Commit()
    {
      End();
      m_doc.IsModified = true;
      return Status = TransactionStatus.Committed;
    }

    /// <summary>Ends the transaction; the stand-in does not undo what was changed inside it.</summary>
    public TransactionStatus RollBack()
    {
      End();
      return Status = TransactionStatus.RolledBack;
    }

    void End()
    {
      if (Status != TransactionStatus.Started) throw new InvalidOperationException("The transaction has not been started.");
      m_doc.OpenTransaction = null;
    }

    public void Dispose()
    {
      if (Status == TransactionStatus.Started) RollBack();
    }
  }
}

namespace Autodesk.Revit.DB
{
  public partial class View : Element { }

  public class Reference
  {
    public Reference(Element element) { ElementId = element.Id; }
    public ElementId ElementId { get; }
  }

  public partial class XYZ
  {
    public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
    public double X { get; }
    public double Y { get; }
    public double Z { get; }
  }
}
