// Stand-in for the host program's geometry: points, transforms, lines, and flat horizontal polygon faces
// (a floor's top face, a room's bottom and top faces) that points can be projected onto. Not the host program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public partial class XYZ
  {
    public static XYZ Zero { get; } = new XYZ(0, 0, 0);
    public static XYZ BasisZ { get; } = new XYZ(0, 0, 1);
    public XYZ Add(XYZ p) => new XYZ(X + p.X, Y + p.Y, Z + p.Z);
    public XYZ Subtract(XYZ p) => new XYZ(X - p.X, Y - p.Y, Z - p.Z);
    public XYZ Multiply(double f) => new XYZ(X * f, Y * f, Z * f);
    public XYZ Divide(double f) => Multiply(1 / f);
    public XYZ Negate() => Multiply(-1);
    public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
    public XYZ Normalize() => GetLength() == 0 ? this : Divide(GetLength());
    public double DotProduct(XYZ p) => X * p.X + Y * p.Y + Z * p.Z;
    public double DistanceTo(XYZ p) => Subtract(p).GetLength();
    public bool IsAlmostEqualTo(XYZ p) => DistanceTo(p) < 1e-9;
    public static XYZ operator +(XYZ a, XYZ b) => a.Add(b);
    public static XYZ operator -(XYZ a, XYZ b) => a.Subtract(b);
    public static XYZ operator *(XYZ a, double f) => a.Multiply(f);
    public static XYZ operator *(double f, XYZ a) => a.Multiply(f);
    public override string ToString() => "(" + Element.Text(X, Y, Z) + ")";
  }

  public class UV
  {
    public UV(double u, double v) { U = u; V = v; }
    public double U { get; }
    public double V { get; }
  }

  public class Transform
  {
    public static Transform Identity => new Transform();
    public XYZ Origin { get; set; } = XYZ.Zero;
    public XYZ BasisZ { get; set; } = XYZ.BasisZ;
    public static Transform CreateTranslation(XYZ v) => new Transform { Origin = v };
    /// <summary>Moves the point by the origin (the stand-in's transforms are translations).</summary>
    public XYZ OfPoint(XYZ p) => Origin + p;
  }

  public class BoundingBoxXYZ
  {
    public XYZ Min { get; set; } = XYZ.Zero;
    public XYZ Max { get; set; } = XYZ.Zero;
    public Transform Transform { get; set; } = Transform.Identity;
  }

  public class BoundingBoxUV
  {
    public BoundingBoxUV(double minU, double minV, double maxU, double maxV) { Min = new UV(minU, minV); Max = new UV(maxU, maxV); }
    public UV Min { get; }
    public UV Max { get; }
  }

  public class Options
  {
    public bool ComputeReferences { get; set; }
    public ViewDetailLevel DetailLevel { get; set; }
    public bool IncludeNonVisibleObjects { get; set; }
  }

  public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }

  public abstract class GeometryObject { }

  public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
  {
    readonly List<GeometryObject> m_objects;
    public GeometryElement(IEnumerable<GeometryObject> objects) { m_objects = objects.ToList(); }
    public IEnumerator<GeometryObject> GetEnumerator() => m_objects.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class Solid : GeometryObject
  {
    public Solid(IEnumerable<Face> faces) { Faces = new FaceArray(faces); }
    public FaceArray Faces { get; }
  }

  public class FaceArray : List<Face>
  {
    public FaceArray(IEnumerable<Face> faces) : base(faces) { }
  }

  public class IntersectionResult
  {
    public UV UVPoint { get; internal set; }
    public XYZ XYZPoint { get; internal set; }
    public double Distance { get; internal set; }
  }

  public abstract class Curve : GeometryObject
  {
    public abstract XYZ GetEndPoint(int index);
    public abstract double Distance(XYZ point);
  }

  public class Line : Curve
  {
    readonly XYZ m_start, m_end;
    Line(XYZ start, XYZ end) { m_start = start; m_end = end; }
    /// <summary>
    /// Coincident or nearly coincident end points are accepted here, and Distance then measures to
    /// the start point. Revit refuses a bound line whose length is below its short-curve tolerance.
    /// </summary>
    public static Line CreateBound(XYZ start, XYZ end) => new Line(start, end);
    public override XYZ GetEndPoint(int index) => index == 0 ? m_start : m_end;

    /// <summary>Distance from the point to the nearest point of the segment.</summary>
    public override double Distance(XYZ p)
    {
      XYZ d = m_end - m_start;
      double len2 = d.DotProduct(d);
      double t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, (p - m_start).DotProduct(d) / len2));
      return p.DistanceTo(m_start + d * t);
    }
  }

  public class CurveLoop : IEnumerable<Curve>
  {
    readonly List<Curve> m_curves = new List<Curve>();
    public void Append(Curve curve) { m_curves.Add(curve); }
    public IEnumerator<Curve> GetEnumerator() => m_curves.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class Edge : GeometryObject
  {
    readonly Curve m_curve;
    internal Edge(Curve curve) { m_curve = curve; }
    /// <summary>
    /// The face argument is ignored, and the curve keeps the direction it was built with from the
    /// polygon's vertex order. In Revit the curve is oriented to follow the given face.
    /// </summary>
    public Curve AsCurveFollowingFace(Face face) => m_curve;
  }

  public class EdgeArray : List<Edge>
  {
    public int Size => Count;
  }

  public class EdgeArrayArray : List<EdgeArray> { }

  public abstract class Face : GeometryObject
  {
    public Reference Reference { get; internal set; }
    public abstract IntersectionResult Project(XYZ point);
    public abstract BoundingBoxUV GetBoundingBox();
    public abstract Transform ComputeDerivatives(UV point);
    public abstract XYZ Evaluate(UV point);
    public abstract IList<CurveLoop> GetEdgesAsCurveLoops();
    public abstract EdgeArrayArray EdgeLoops { get; }
  }

  /// <summary>
  /// A flat horizontal face bounded by a polygon at one elevation. UV coordinates are the plan X and Y
  /// measured from the face's origin (its first vertex).
  /// </summary>
  public class PlanarFace : Face
  {
    readonly IList<XYZ> m_polygon;

    public PlanarFace(IList<XYZ> polygon, XYZ normal, Reference reference)
    {
      m_polygon = polygon;
      FaceNormal = normal;
      Origin = polygon[0];
      Reference = reference;
    }

    public XYZ FaceNormal { get; }
    public XYZ Origin { get; }

    /// <summary>The point dropped vertically onto the face, or null when it falls outside the polygon.</summary>
    public override IntersectionResult Project(XYZ p)
    {
      if (!Contains(m_polygon, p.X, p.Y)) return null;
      return new IntersectionResult { UVPoint = new UV(p.X - Origin.X, p.Y - Origin.Y), XYZPoint = new XYZ(p.X, p.Y, Origin.Z), Distance = Math.Abs(p.Z - Origin.Z) };
    }

    public override BoundingBoxUV GetBoundingBox() =>
      new BoundingBoxUV(m_polygon.Min(p => p.X) - Origin.X, m_polygon.Min(p => p.Y) - Origin.Y, m_polygon.Max(p => p.X) - Origin.X, m_polygon.Max(p => p.Y) - Origin.Y);

    public override Transform ComputeDerivatives(UV uv) => new Transform { Origin = Evaluate(uv), BasisZ = FaceNormal };
    public override XYZ Evaluate(UV uv) => new XYZ(Origin.X + uv.U, Origin.Y + uv.V, Origin.Z);

    IEnumerable<Line> Lines() => m_polygon.Select((p, i) => Line.CreateBound(p, m_polygon[(i + 1) % m_polygon.Count]));

    public override IList<CurveLoop> GetEdgesAsCurveLoops()
    {
      CurveLoop loop = new CurveLoop();
      foreach (Line l in Lines()) loop.Append(l);
      return new List<CurveLoop> { loop };
    }

    public override EdgeArrayArray EdgeLoops
    {
      get
      {
        EdgeArray edges = new EdgeArray();
        edges.AddRange(Lines().Select(l => new Edge(l)));
        return new EdgeArrayArray { edges };
      }
    }

    /// <summary>Whether a plan point lies inside the polygon (even-odd rule).</summary>
    internal static bool Contains(IList<XYZ> polygon, double x, double y)
    {
      bool inside = false;
      for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
      {
        XYZ a = polygon[i], b = polygon[j];
        if ((a.Y > y) != (b.Y > y) && x < (b.X - a.X) * (y - a.Y) / (b.Y - a.Y) + a.X) inside = !inside;
      }
      return inside;
    }

    internal static double SignedArea(IList<XYZ> polygon) =>
      polygon.Select((p, i) => p.X * polygon[(i + 1) % polygon.Count].Y - polygon[(i + 1) % polygon.Count].X * p.Y).Sum() / 2;
  }

  public static class HostObjectUtils
  {
    /// <summary>References to the host's top faces (a floor has one).</summary>
    public static IList<Reference> GetTopFaces(HostObject host) => host.TopFace() == null ? new List<Reference>() : new List<Reference> { new Reference(host) };
  }

  public partial class Document
  {
    public Element GetElement(Reference reference) => GetElement(reference.ElementId);
  }
}
