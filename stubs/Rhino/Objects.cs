// Stand-in for the host (RhinoCommon): only the members the plug-in calls.
// Geometry objects. Every curve is a polyline here (its parameter is the arc length from the
// start); a brep is a set of planar polygon faces whose edges are straight segments.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public abstract class GeometryBase
    {
        /// <summary>World-aligned box of the geometry; the stand-in is always exact.</summary>
        public abstract BoundingBox GetBoundingBox(bool accurate);
    }

    public abstract class Curve : GeometryBase
    {
        private readonly Point3d[] points;

        internal Curve(IEnumerable<Point3d> points)
        {
            this.points = points.ToArray();
            if (this.points.Length < 2) throw new ArgumentException("A curve needs at least two points.");
        }

        internal IReadOnlyList<Point3d> Points => points;

        public Point3d PointAtStart => points[0];
        public Point3d PointAtEnd => points[points.Length - 1];
        public Vector3d TangentAtStart => Unit(points[1] - points[0]);
        public Vector3d TangentAtEnd => Unit(points[points.Length - 1] - points[points.Length - 2]);
        public bool IsClosed => points.Length > 2 && PointAtStart.DistanceTo(PointAtEnd) <= 1e-12;

        public double GetLength()
        {
            double length = 0;
            for (int i = 1; i < points.Length; i++) length += points[i - 1].DistanceTo(points[i]);
            return length;
        }

        /// <summary>Point at arc length t from the start, clamped to the curve.</summary>
        public Point3d PointAt(double t)
        {
            if (t <= 0) return PointAtStart;
            for (int i = 1; i < points.Length; i++)
            {
                double seg = points[i - 1].DistanceTo(points[i]);
                if (t <= seg)
                    return seg == 0 ? points[i] : points[i - 1] + (points[i] - points[i - 1]) * (t / seg);
                t -= seg;
            }
            return PointAtEnd;
        }

        /// <summary>Parameter (arc length) of the point of the curve closest to testPoint.</summary>
        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            t = 0;
            if (!testPoint.IsValid) return false;
            double best = double.MaxValue, start = 0;
            for (int i = 1; i < points.Length; i++)
            {
                Vector3d seg = points[i] - points[i - 1];
                double len = seg.Length;
                double s = len == 0 ? 0 : Math.Max(0, Math.Min(len, Vector3d.Multiply(testPoint - points[i - 1], seg) / len));
                Point3d cp = len == 0 ? points[i - 1] : points[i - 1] + seg * (s / len);
                double d = cp.DistanceTo(testPoint);
                if (d < best) { best = d; t = start + s; }
                start += len;
            }
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(points);

        /// <summary>Box aligned to the plane, in the plane's coordinates (as the host returns it).</summary>
        public BoundingBox GetBoundingBox(Plane plane) => new BoundingBox(points.Select(plane.ToPlaneCoordinates));

        public NurbsCurve ToNurbsCurve() => new NurbsCurve(points);

        /// <summary>
        /// Chains curves whose ends lie within tolerance (reversing where needed) and returns one
        /// polyline curve per chain; a chain whose ends meet is closed.
        /// </summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance)
        {
            if (inputCurves == null) return null;
            var pending = inputCurves.Where(c => c != null).Select(c => c.points.ToList()).ToList();
            var result = new List<Curve>();
            while (pending.Count > 0)
            {
                List<Point3d> chain = pending[0];
                pending.RemoveAt(0);
                bool grown = true;
                while (grown && chain[0].DistanceTo(chain[chain.Count - 1]) > joinTolerance)
                {
                    grown = false;
                    for (int i = 0; i < pending.Count; i++)
                    {
                        List<Point3d> next = pending[i];
                        Point3d end = chain[chain.Count - 1], start = chain[0];
                        if (end.DistanceTo(next[0]) <= joinTolerance) chain.AddRange(next.Skip(1));
                        else if (end.DistanceTo(next[next.Count - 1]) <= joinTolerance) chain.AddRange(Enumerable.Reverse(next).Skip(1));
                        else if (start.DistanceTo(next[next.Count - 1]) <= joinTolerance) chain.InsertRange(0, next.Take(next.Count - 1));
                        else if (start.DistanceTo(next[0]) <= joinTolerance) chain.InsertRange(0, Enumerable.Reverse(next).Take(next.Count - 1));
                        else continue;
                        pending.RemoveAt(i);
                        grown = true;
                        break;
                    }
                }
                if (chain.Count > 2 && chain[0].DistanceTo(chain[chain.Count - 1]) <= joinTolerance)
                    chain[chain.Count - 1] = chain[0];
                result.Add(new PolylineCurve(chain));
            }
            return result.ToArray();
        }

        private static Vector3d Unit(Vector3d v) { v.Unitize(); return v; }
    }

    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points) : base(points) { }
    }

    /// <summary>Degree-one here: the same polyline as the curve it was made from.</summary>
    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> points) : base(points) { }
    }

    /// <summary>An edge of a brep: a straight segment between two face corners.</summary>
    public class BrepEdge : Curve
    {
        internal BrepEdge(Point3d from, Point3d to, int index) : base(new[] { from, to }) { EdgeIndex = index; }

        public int EdgeIndex { get; }
    }

    /// <summary>Planar polygon faces; edges are the distinct corner-to-corner segments of the faces.</summary>
    public class Brep : GeometryBase
    {
        private readonly List<Point3d[]> faces;

        internal Brep(IEnumerable<Point3d[]> faces)
        {
            this.faces = faces.ToList();
            var edges = new List<BrepEdge>();
            var seen = new HashSet<(Point3d, Point3d)>();
            foreach (Point3d[] face in this.faces)
                for (int i = 0; i < face.Length; i++)
                {
                    Point3d a = face[i], b = face[(i + 1) % face.Length];
                    if (seen.Contains((a, b)) || seen.Contains((b, a))) continue;
                    seen.Add((a, b));
                    edges.Add(new BrepEdge(a, b, edges.Count));
                }
            Edges = new BrepEdgeCollection(edges);
        }

        internal IReadOnlyList<Point3d[]> FacePolygons => faces;

        public BrepEdgeCollection Edges { get; }

        /// <summary>Six faces and twelve edges; null for an invalid box.</summary>
        public static Brep CreateFromBox(BoundingBox box) => box.IsValid ? CreateFromBox(new Box(box)) : null;

        public static Brep CreateFromBox(Box box)
        {
            Point3d[] c = box.GetCorners();
            return new Brep(new[]
            {
                new[] { c[0], c[3], c[2], c[1] }, // bottom
                new[] { c[4], c[5], c[6], c[7] }, // top
                new[] { c[0], c[1], c[5], c[4] },
                new[] { c[1], c[2], c[6], c[5] },
                new[] { c[2], c[3], c[7], c[6] },
                new[] { c[3], c[0], c[4], c[7] },
            });
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(faces.SelectMany(f => f));
    }

    public class MeshingParameters
    {
        public static MeshingParameters Default => new MeshingParameters();
    }

    /// <summary>Triangle mesh with optional per-vertex colours.</summary>
    public class Mesh : GeometryBase
    {
        public Mesh()
        {
            Vertices = new MeshVertexList(this);
            VertexColors = new MeshVertexColorList(this);
        }

        internal readonly List<Point3d> VertexData = new List<Point3d>();
        internal readonly List<int[]> FaceData = new List<int[]>();
        internal readonly List<Color> ColorData = new List<Color>();

        public MeshVertexList Vertices { get; }
        public MeshVertexColorList VertexColors { get; }

        /// <summary>Valid when it has faces, every index points at a vertex, and colours (if any) match the vertices.</summary>
        public bool IsValid
            => VertexData.Count > 0 && FaceData.Count > 0
               && FaceData.All(f => f.All(i => i >= 0 && i < VertexData.Count))
               && (ColorData.Count == 0 || ColorData.Count == VertexData.Count);

        /// <summary>Eight corners and twelve triangles; the counts are not used for subdivision.</summary>
        public static Mesh CreateFromBox(BoundingBox box, int xCount, int yCount, int zCount)
        {
            if (!box.IsValid) return null;
            var mesh = new Mesh();
            mesh.VertexData.AddRange(box.GetCorners());
            int[][] quads =
            {
                new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 },
                new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 },
            };
            // Each box side is split into two triangles here, whereas RhinoCommon's
            // Mesh.CreateFromBox builds quad faces.
            foreach (int[] q in quads)
            {
                mesh.FaceData.Add(new[] { q[0], q[1], q[2] });
                mesh.FaceData.Add(new[] { q[0], q[2], q[3] });
            }
            return mesh;
        }

        /// <summary>One fan-triangulated mesh per brep face.</summary>
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            // meshingParameters is ignored, so each face is fanned from its first corner whatever
            // the settings. In RhinoCommon the parameters decide how finely the faces are meshed.
            if (brep == null) return null;
            var result = new List<Mesh>();
            foreach (Point3d[] face in brep.FacePolygons)
            {
                var mesh = new Mesh();
                mesh.VertexData.AddRange(face);
                for (int i = 1; i + 1 < face.Length; i++)
                    mesh.FaceData.Add(new[] { 0, i, i + 1 });
                result.Add(mesh);
            }
            return result.ToArray();
        }

        public void Append(Mesh other)
        {
            if (other == null) return;
            // Colours survive only when both meshes have one per vertex.
            bool keepColors = ColorData.Count == VertexData.Count && other.ColorData.Count == other.VertexData.Count
                              && ColorData.Count + other.ColorData.Count > 0;
            int offset = VertexData.Count;
            VertexData.AddRange(other.VertexData);
            FaceData.AddRange(other.FaceData.Select(f => f.Select(i => i + offset).ToArray()));
            if (keepColors) ColorData.AddRange(other.ColorData);
            else ColorData.Clear();
        }

        /// <summary>Merges vertices at the same location (any angle up to the given tolerance counts).</summary>
        public void Weld(double angleToleranceRadians)
        {
            // angleToleranceRadians is ignored. Every vertex whose Point3d equals an earlier one
            // exactly is merged into it, whatever the angle between the faces. RhinoCommon instead
            // keeps vertices unwelded along edges whose faces meet at an angle of at least the
            // tolerance.
            var first = new Dictionary<Point3d, int>();
            var remap = new int[VertexData.Count];
            for (int i = 0; i < VertexData.Count; i++)
            {
                if (!first.TryGetValue(VertexData[i], out int keep)) { keep = i; first[VertexData[i]] = i; }
                remap[i] = keep;
            }
            for (int f = 0; f < FaceData.Count; f++)
                FaceData[f] = FaceData[f].Select(i => i >= 0 && i < remap.Length ? remap[i] : i).ToArray();
            Compact();
        }

        /// <summary>Drops faces with bad or repeated indices and vertices no face uses.</summary>
        public bool Compact()
        {
            FaceData.RemoveAll(f => f.Any(i => i < 0 || i >= VertexData.Count) || f.Distinct().Count() < 3);
            var used = new SortedSet<int>(FaceData.SelectMany(f => f));
            var newIndex = new Dictionary<int, int>();
            var vertices = new List<Point3d>();
            var colors = new List<Color>();
            bool hasColors = ColorData.Count == VertexData.Count;
            foreach (int i in used)
            {
                newIndex[i] = vertices.Count;
                vertices.Add(VertexData[i]);
                if (hasColors) colors.Add(ColorData[i]);
            }
            VertexData.Clear(); VertexData.AddRange(vertices);
            ColorData.Clear(); ColorData.AddRange(colors);
            for (int f = 0; f < FaceData.Count; f++)
                FaceData[f] = FaceData[f].Select(i => newIndex[i]).ToArray();
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(VertexData);
    }
}

namespace Rhino.Geometry.Collections
{
    public class BrepEdgeCollection : IEnumerable<BrepEdge>
    {
        private readonly List<BrepEdge> edges;
        internal BrepEdgeCollection(List<BrepEdge> edges) { this.edges = edges; }

        public int Count => edges.Count;
        public BrepEdge this[int index] => edges[index];

        public IEnumerator<BrepEdge> GetEnumerator() => edges.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshVertexList
    {
        private readonly Mesh mesh;
        internal MeshVertexList(Mesh mesh) { this.mesh = mesh; }

        public int Count => mesh.VertexData.Count;
        public Point3d[] ToPoint3dArray() => mesh.VertexData.ToArray();
    }

    public class MeshVertexColorList
    {
        private readonly Mesh mesh;
        internal MeshVertexColorList(Mesh mesh) { this.mesh = mesh; }

        public int Count => mesh.ColorData.Count;

        /// <summary>Gives every vertex the same colour.</summary>
        public bool CreateMonotoneMesh(Color baseColor)
        {
            mesh.ColorData.Clear();
            mesh.ColorData.AddRange(Enumerable.Repeat(baseColor, mesh.VertexData.Count));
            return true;
        }
    }
}
