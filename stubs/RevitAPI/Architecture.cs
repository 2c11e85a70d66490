// Stand-in for the host program's rooms: a room is a plan polygon on a level, extruded from its base
// offset to its height, read from and written to the XML model file (see README). Not the host program.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Revit.DB.Architecture
{
  /// <summary>
  /// A room: model file attributes Name, Number, Level, Phase, Boundary "x,y x,y ..." (plan polygon,
  /// feet; none means not placed), BaseOffset (above the level) and Height (default 10).
  /// </summary>
  public class Room : SpatialElement
  {
    IList<XYZ> m_boundary = new List<XYZ>();
    public double BaseOffset { get; set; }
    public double UnboundedHeight { get; set; } = 10;
    public string Number { get => get_Parameter(BuiltInParameter.ROOM_NUMBER).AsString(); set => get_Parameter(BuiltInParameter.ROOM_NUMBER).Set(value); }
    public Level Level => Document?.GetElement(LevelId) as Level;
    public double Area => m_boundary.Count < 3 ? 0 : Math.Abs(PlanarFace.SignedArea(m_boundary));
    double BaseZ => (Level?.Elevation ?? 0) + BaseOffset;
    public override bool HasPhases() => true;
    protected override BuiltInCategory CategoryKind => BuiltInCategory.OST_Rooms;

    public Room()
    {
      BuiltIn(BuiltInParameter.ROOM_NUMBER, StorageType.String, "");
      BuiltIn(BuiltInParameter.ROOM_PHASE, StorageType.ElementId, ElementId.InvalidElementId);
    }

    public override string Name
    {
      get => get_Parameter(BuiltInParameter.ROOM_NAME)?.AsString();
      set => BuiltIn(BuiltInParameter.ROOM_NAME, StorageType.String, value);
    }

    /// <summary>The placement point: the boundary's centre at the room's base.</summary>
    public override Location Location =>
      m_boundary.Count == 0 ? null : new LocationPoint(new XYZ(m_boundary.Average(p => p.X), m_boundary.Average(p => p.Y), BaseZ));

    /// <summary>Whether the point is inside the boundary and between the room's base and top.</summary>
    public bool IsPointInRoom(XYZ point) =>
      m_boundary.Count >= 3 && point.Z >= BaseZ && point.Z <= BaseZ + UnboundedHeight && PlanarFace.Contains(m_boundary, point.X, point.Y);

    /// <summary>The room's volume: its bottom face (facing down) and top face (facing up).</summary>
    public GeometryElement ClosedShell =>
      new GeometryElement(m_boundary.Count < 3 ? new GeometryObject[0] : new GeometryObject[] { new Solid(new Face[] {
        new PlanarFace(m_boundary.Select(p => new XYZ(p.X, p.Y, BaseZ)).ToList(), XYZ.BasisZ.Negate(), new Reference(this)),
        new PlanarFace(m_boundary.Select(p => new XYZ(p.X, p.Y, BaseZ + UnboundedHeight)).ToList(), XYZ.BasisZ, new Reference(this)) }) });

    protected override Parameter ComputedParameter(BuiltInParameter bip)
    {
      switch (bip)
      {
        case BuiltInParameter.ROOM_AREA: return new Parameter(bip.ToString(), StorageType.Double, Area) { IsReadOnly = true };
        case BuiltInParameter.ROOM_LEVEL_ID: return new Parameter(bip.ToString(), StorageType.ElementId, LevelId) { IsReadOnly = true };
        case BuiltInParameter.ROOM_LEVEL_NAME: return new Parameter(bip.ToString(), StorageType.String, Level?.Name) { IsReadOnly = true };
        default: return null;
      }
    }

    protected internal override void Load(XElement x)
    {
      base.Load(x);
      Number = (string)x.Attribute("Number") ?? "";
      get_Parameter(BuiltInParameter.ROOM_PHASE).Set(new ElementId((int?)x.Attribute("Phase") ?? -1));
      m_boundary = Points((string)x.Attribute("Boundary"));
      BaseOffset = (double?)x.Attribute("BaseOffset") ?? 0;
      UnboundedHeight = (double?)x.Attribute("Height") ?? 10;
    }

    protected internal override void Save(XElement x)
    {
      base.Save(x);
      x.SetAttributeValue("Number", Number);
      x.SetAttributeValue("Phase", get_Parameter(BuiltInParameter.ROOM_PHASE).AsElementId().IntegerValue);
      if (m_boundary.Count > 0) x.SetAttributeValue("Boundary", PointsText(m_boundary));
      x.SetAttributeValue("BaseOffset", BaseOffset);
      x.SetAttributeValue("Height", UnboundedHeight);
    }
  }

  /// <summary>Passes the rooms.</summary>
  public class RoomFilter : ElementFilter
  {
    public override bool PassesFilter(Element element) => element is Room;
  }
}

namespace Autodesk.Revit.DB
{
  public class SpatialElement : Element { }
}
