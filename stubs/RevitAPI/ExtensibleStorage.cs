// Stand-in for the host program's extensible storage: schemas kept for the session and saved with the
// model file, entities whose simple, array and map fields and sub-entities hold real values, saved with
// their elements. Display units given to Get/Set are accepted and the value is kept as given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
  public enum AccessLevel { Public, Vendor, Application }
  public enum ContainerType { Simple, Array, Map }

  public class Field
  {
    internal Field(Schema schema, string name, ContainerType container, Type keyType, Type valueType)
    {
      Schema = schema; FieldName = name; ContainerType = container; KeyType = keyType; ValueType = valueType;
    }
    public Schema Schema { get; }
    public string FieldName { get; }
    public ContainerType ContainerType { get; }
    public Type KeyType { get; }
    public Type ValueType { get; }
    public Guid SubSchemaGUID { get; internal set; }
    public UnitType UnitType { get; internal set; }
    public string Documentation { get; internal set; }
  }

  public class FieldBuilder
  {
    readonly Field m_field;
    internal FieldBuilder(Field field) { m_field = field; }
    public FieldBuilder SetDocumentation(string text) { m_field.Documentation = text; return this; }
    public FieldBuilder SetSubSchemaGUID(Guid guid) { m_field.SubSchemaGUID = guid; return this; }
    public FieldBuilder SetUnitType(UnitType unitType) { m_field.UnitType = unitType; return this; }
  }

  public class SchemaBuilder
  {
    readonly Schema m_schema;
    public SchemaBuilder(Guid guid) { m_schema = new Schema(guid); }
    public void SetReadAccessLevel(AccessLevel level) { m_schema.ReadAccessLevel = level; }
    public void SetWriteAccessLevel(AccessLevel level) { m_schema.WriteAccessLevel = level; }
    public void SetVendorId(string vendorId) { m_schema.VendorId = vendorId; }
    /// <summary>
    /// The name is stored without any check. Revit's builder refuses a schema name that is not an
    /// acceptable identifier.
    /// </summary>
    public void SetSchemaName(string name) { m_schema.SchemaName = name; }
    public FieldBuilder AddSimpleField(string name, Type type) => Add(name, ContainerType.Simple, null, type);
    public FieldBuilder AddArrayField(string name, Type type) => Add(name, ContainerType.Array, null, type);
    public FieldBuilder AddMapField(string name, Type keyType, Type valueType) => Add(name, ContainerType.Map, keyType, valueType);

    FieldBuilder Add(string name, ContainerType container, Type keyType, Type valueType)
    {
      // Any name and value type is added as given. A repeated field name adds a second field that
      // GetField never finds, because GetField returns the first match. Revit refuses a duplicate
      // field name and a value type it does not support.
      Field f = new Field(m_schema, name, container, keyType, valueType);
      m_schema.m_fields.Add(f);
      return new FieldBuilder(f);
    }

    /// <summary>Registers the schema for the session; a GUID already registered is refused.</summary>
    public Schema Finish()
    {
      lock (Schema.s_schemas)
      {
        if (Schema.Lookup(m_schema.GUID) != null) throw new InvalidOperationException("A schema with this GUID already exists.");
        Schema.s_schemas[m_schema.GUID] = m_schema;
      }
      return m_schema;
    }
  }

  public class Schema
  {
    internal static readonly Dictionary<Guid, Schema> s_schemas = new Dictionary<Guid, Schema>();
    internal readonly List<Field> m_fields = new List<Field>();
    static readonly Type[] s_types = { typeof(string), typeof(int), typeof(short), typeof(double), typeof(float), typeof(bool),
      typeof(Guid), typeof(ElementId), typeof(XYZ), typeof(UV), typeof(Entity) };

    internal Schema(Guid guid) { GUID = guid; }
    public Guid GUID { get; }
    public string SchemaName { get; internal set; }
    public string VendorId { get; internal set; }
    public AccessLevel ReadAccessLevel { get; internal set; }
    public AccessLevel WriteAccessLevel { get; internal set; }

    public static Schema Lookup(Guid guid) { lock (s_schemas) return s_schemas.TryGetValue(guid, out Schema s) ? s : null; }
    public static IList<Schema> ListSchemas() { lock (s_schemas) return s_schemas.Values.ToList(); }
    public IList<Field> ListFields() => m_fields.ToList();
    public Field GetField(string name) => m_fields.FirstOrDefault(f => f.FieldName == name);

    /// <summary>Registers a schema saved in a model file, unless the session has it already.</summary>
    internal static void Load(XElement x)
    {
      Guid guid = new Guid((string)x.Attribute("Guid"));
      if (Lookup(guid) != null) return;
      Schema s = new Schema(guid)
      {
        SchemaName = (string)x.Attribute("Name"),
        VendorId = (string)x.Attribute("Vendor"),
        ReadAccessLevel = (AccessLevel)Enum.Parse(typeof(AccessLevel), (string)x.Attribute("Read") ?? "Public"),
        WriteAccessLevel = (AccessLevel)Enum.Parse(typeof(AccessLevel), (string)x.Attribute("Write") ?? "Public"),
      };
      foreach (XElement f in x.Elements("Field"))
        s.m_fields.Add(new Field(s, (string)f.Attribute("Name"), (ContainerType)Enum.Parse(typeof(ContainerType), (string)f.Attribute("Container")),
          TypeOf((string)f.Attribute("Key")), TypeOf((string)f.Attribute("Value")))
        {
          SubSchemaGUID = f.Attribute("SubSchema") == null ? Guid.Empty : new Guid((string)f.Attribute("SubSchema")),
          UnitType = (UnitType)Enum.Parse(typeof(UnitType), (string)f.Attribute("Unit") ?? "UT_Undefined"),
        });
      lock (s_schemas) if (Lookup(guid) == null) s_schemas[guid] = s;
    }

    /// <summary>Writes, first in the model file, the schemas the saved entities use.</summary>
    internal static void SaveUsed(XElement root)
    {
      foreach (Guid guid in root.Descendants().Select(d => (string)d.Attribute("Schema")).Where(g => g != null).Distinct().Select(g => new Guid(g)).Reverse())
      {
        Schema s = Lookup(guid);
        if (s == null) continue;
        root.AddFirst(new XElement("Schema", new XAttribute("Guid", guid), new XAttribute("Name", s.SchemaName ?? ""),
          new XAttribute("Vendor", s.VendorId ?? ""), new XAttribute("Read", s.ReadAccessLevel), new XAttribute("Write", s.WriteAccessLevel),
          s.m_fields.Select(f => new XElement("Field", new XAttribute("Name", f.FieldName), new XAttribute("Container", f.ContainerType),
            new XAttribute("Value", f.ValueType.Name), f.KeyType == null ? null : new XAttribute("Key", f.KeyType.Name),
            f.SubSchemaGUID == Guid.Empty ? null : new XAttribute("SubSchema", f.SubSchemaGUID), new XAttribute("Unit", f.UnitType)))));
      }
    }

    static Type TypeOf(string name) => name == null ? null : s_types.First(t => t.Name == name);
  }

  /// <summary>
  /// The values of one schema's fields. An entity without a schema is the invalid one the host
  /// returns for "no data". Arrays and maps come back as new collections that reach storage only
  /// through Set, as in the host.
  /// </summary>
  public class Entity
  {
    readonly Guid m_schema;
    readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    public Entity() { }
    public Entity(Schema schema) { m_schema = schema.GUID; }
    public Entity(Guid schemaGuid) { m_schema = schemaGuid; }
    public Guid SchemaGUID => m_schema;
    public Schema Schema => Schema.Lookup(m_schema);
    public bool IsValid() => Schema != null;

    Field FieldOf(string name)
    {
      Schema s = Schema ?? throw new InvalidOperationException("The entity is not valid.");
      return s.GetField(name) ?? throw new ArgumentException("The field " + name + " is not in schema " + s.SchemaName + ".");
    }

    public T Get<T>(string fieldName) => Get<T>(FieldOf(fieldName));
    public T Get<T>(string fieldName, DisplayUnitType unit) => Get<T>(FieldOf(fieldName));
    public T Get<T>(Field field, DisplayUnitType unit) => Get<T>(field);

    /// <summary>
    /// Neither the entity's validity nor the field's schema is checked. A field from another schema
    /// reads whatever this entity holds under that name, and a mismatched T fails only as an
    /// invalid cast. Revit throws an ArgumentException for a field outside the entity's schema or a
    /// T that does not match the field's type.
    /// </summary>
    public T Get<T>(Field field)
    {
      m_values.TryGetValue(field.FieldName, out object v);
      if (field.ContainerType == ContainerType.Array)
      {
        IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(field.ValueType));
        foreach (object o in (IEnumerable)v ?? new object[0]) list.Add(o);
        return (T)list;
      }
      if (field.ContainerType == ContainerType.Map)
      {
        IDictionary map = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ValueType));
        foreach (DictionaryEntry p in (IDictionary)v ?? new Hashtable()) map.Add(p.Key, p.Value);
        return (T)map;
      }
      if (v != null) return (T)v;
      if (typeof(T) == typeof(Entity)) return (T)(object)new Entity();
      if (typeof(T) == typeof(string)) return (T)(object)"";
      if (typeof(T) == typeof(ElementId)) return (T)(object)ElementId.InvalidElementId;
      return default(T);
    }

    public void Set<T>(string fieldName, T value) => Set(FieldOf(fieldName), value);
    public void Set<T>(string fieldName, T value, DisplayUnitType unit) => Set(FieldOf(fieldName), value);
    public void Set<T>(Field field, T value, DisplayUnitType unit) => Set(field, value);

    /// <summary>
    /// No write access level or vendor is checked, so Vendor and Application schemas take writes
    /// from any caller, and the value's type is not compared with the field's. Revit refuses writes
    /// that a schema's access level forbids.
    /// </summary>
    public void Set<T>(Field field, T value)
    {
      object v = value;
      if (field.ContainerType == ContainerType.Array) v = ((IEnumerable)value).Cast<object>().ToList();
      else if (field.ContainerType == ContainerType.Map)
      {
        Dictionary<object, object> map = new Dictionary<object, object>();
        foreach (DictionaryEntry p in (IDictionary)value) map[p.Key] = p.Value;
        v = map;
      }
      m_values[field.FieldName] = v;
    }

    /// <summary>A deep copy, as the host gives out and keeps copies of stored entities.</summary>
    internal Entity Copy()
    {
      Entity e = new Entity(m_schema);
      foreach (var p in m_values) e.m_values[p.Key] = CopyValue(p.Value);
      return e;
    }

    static object CopyValue(object v) =>
      v is Entity e ? e.Copy()
      : v is List<object> l ? l.Select(CopyValue).ToList()
      : v is Dictionary<object, object> m ? m.ToDictionary(p => p.Key, p => CopyValue(p.Value))
      : v;

    // ---- model file form: <tag T="type">value</tag>, entities as <tag T="Entity" Schema="guid"> with <F N="field"> children ----

    internal static XElement Encode(string tag, object v)
    {
      XElement x = new XElement(tag);
      switch (v)
      {
        case Entity e:
          x.SetAttributeValue("T", "Entity");
          x.SetAttributeValue("Schema", e.m_schema);
          foreach (var p in e.m_values)
          {
            XElement f = Encode("F", p.Value);
            f.SetAttributeValue("N", p.Key);
            x.Add(f);
          }
          break;
        case List<object> list:
          x.SetAttributeValue("T", "Array");
          foreach (object o in list) x.Add(Encode("I", o));
          break;
        case Dictionary<object, object> map:
          x.SetAttributeValue("T", "Map");
          foreach (var p in map) x.Add(new XElement("P", Encode("K", p.Key), Encode("V", p.Value)));
          break;
        case XYZ p: x.SetAttributeValue("T", "XYZ"); x.Value = Element.Text(p.X, p.Y, p.Z); break;
        case UV p: x.SetAttributeValue("T", "UV"); x.Value = Element.Text(p.U, p.V); break;
        case double d: x.SetAttributeValue("T", "Double"); x.Value = Element.Text(d); break;
        case null: break;
        default: x.SetAttributeValue("T", v.GetType().Name); x.Value = v.ToString(); break;
      }
      return x;
    }

    internal static object Decode(XElement x)
    {
      string s = x.Value;
      switch ((string)x.Attribute("T"))
      {
        case "Entity":
          Entity e = new Entity(new Guid((string)x.Attribute("Schema")));
          foreach (XElement f in x.Elements("F")) e.m_values[(string)f.Attribute("N")] = Decode(f);
          return e;
        case "Array": return x.Elements("I").Select(Decode).ToList();
        case "Map": return x.Elements("P").ToDictionary(p => Decode(p.Element("K")), p => Decode(p.Element("V")));
        case "XYZ": double[] p3 = Element.Numbers(s); return new XYZ(p3[0], p3[1], p3[2]);
        case "UV": double[] p2 = Element.Numbers(s); return new UV(p2[0], p2[1]);
        case "Double": return double.Parse(s, CultureInfo.InvariantCulture);
        case "Single": return float.Parse(s, CultureInfo.InvariantCulture);
        case "Int32": return int.Parse(s);
        case "Int16": return short.Parse(s);
        case "Boolean": return bool.Parse(s);
        case "Guid": return new Guid(s);
        case "ElementId": return new ElementId(int.Parse(s));
        case "String": return s;
        default: return null;
      }
    }
  }

  /// <summary>Passes the elements holding an entity of the schema.</summary>
  public class ExtensibleStorageFilter : ElementFilter
  {
    readonly Guid m_schema;
    public ExtensibleStorageFilter(Guid schemaGuid) { m_schema = schemaGuid; }
    public override bool PassesFilter(Element e) => e.m_entities.ContainsKey(m_schema);
  }
}
