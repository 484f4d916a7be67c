// Stand-in for the host (Grasshopper's data types): only the members the plug-in calls.
using System;
using System.Drawing;
using Rhino.Geometry;
using Grasshopper.Kernel;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        bool IsValid { get; }
        string TypeName { get; }
        IGH_Goo Duplicate();
        object ScriptVariable();
        bool CastTo<Q>(out Q target);
    }

    public interface IGH_GeometricGoo : IGH_Goo
    {
        BoundingBox Boundingbox { get; }
    }

    public interface IGH_PreviewData
    {
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(GH_PreviewWireArgs args);
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        public T m_value;
        protected GH_Goo() { }
        protected GH_Goo(T value) { m_value = value; }
        public virtual T Value { get => m_value; set => m_value = value; }
        public virtual bool IsValid => m_value != null;
        /// <summary>
        /// TypeName is the runtime name of T in this stub (Double, Int32, Point3d), unlike
        /// Grasshopper, whose types report their own names such as Number or Integer.
        /// </summary>
        public virtual string TypeName => typeof(T).Name;
        /// <summary>
        /// Duplicate here is a shallow MemberwiseClone, so a copied GH_Curve, GH_Brep or GH_Mesh
        /// shares the same geometry object with the original, whereas Grasshopper's geometric types
        /// duplicate their geometry.
        /// </summary>
        public virtual IGH_Goo Duplicate() => (IGH_Goo)MemberwiseClone();
        public virtual object ScriptVariable() => m_value;
        /// <summary>
        /// CastTo succeeds in this stub only when the wrapped value already is a Q, unlike
        /// Grasshopper's types, which also convert (a number to an integer or to text, for
        /// instance).
        /// </summary>
        public virtual bool CastTo<Q>(out Q target)
        {
            if (m_value is Q q) { target = q; return true; }
            target = default;
            return false;
        }
        public override string ToString() => m_value?.ToString() ?? "<null>";
    }

    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        protected GH_GeometricGoo() { }
        protected GH_GeometricGoo(T value) : base(value) { }
        public abstract BoundingBox Boundingbox { get; }
    }

    public class GH_Number : GH_Goo<double> { public GH_Number() { } public GH_Number(double v) : base(v) { } }
    public class GH_Integer : GH_Goo<int> { public GH_Integer() { } public GH_Integer(int v) : base(v) { } }
    public class GH_Boolean : GH_Goo<bool> { public GH_Boolean() { } public GH_Boolean(bool v) : base(v) { } }
    public class GH_String : GH_Goo<string> { public GH_String() { } public GH_String(string v) : base(v) { } }
    public class GH_Colour : GH_Goo<Color> { public GH_Colour() { } public GH_Colour(Color v) : base(v) { } }
    public class GH_Interval : GH_Goo<Interval> { public GH_Interval() { } public GH_Interval(Interval v) : base(v) { } }
    public class GH_Transform : GH_Goo<Transform> { public GH_Transform() { } public GH_Transform(Transform v) : base(v) { } }
    public class GH_Material : GH_Goo<Rhino.Display.DisplayMaterial> { public GH_Material() { } public GH_Material(Rhino.Display.DisplayMaterial v) : base(v) { } }
    public class GH_ObjectWrapper : GH_Goo<object> { public GH_ObjectWrapper() { } public GH_ObjectWrapper(object v) : base(v) { } }

    public class GH_Point : GH_GeometricGoo<Point3d>
    {
        public GH_Point() { } public GH_Point(Point3d v) : base(v) { }
        public override BoundingBox Boundingbox => new BoundingBox(m_value, m_value);
    }
    public class GH_Plane : GH_GeometricGoo<Plane>
    {
        public GH_Plane() { } public GH_Plane(Plane v) : base(v) { }
        public override BoundingBox Boundingbox => new BoundingBox(m_value.Origin, m_value.Origin);
    }
    public class GH_Curve : GH_GeometricGoo<Curve>
    {
        public GH_Curve() { } public GH_Curve(Curve v) : base(v) { }
        public override BoundingBox Boundingbox => m_value?.GetBoundingBox(true) ?? BoundingBox.Empty;
    }
    public class GH_Rectangle : GH_GeometricGoo<Rectangle3d>
    {
        public GH_Rectangle() { } public GH_Rectangle(Rectangle3d v) : base(v) { }
        public override BoundingBox Boundingbox => m_value.BoundingBox;
    }
    public class GH_Brep : GH_GeometricGoo<Brep>, IGH_PreviewData
    {
        public GH_Brep() { } public GH_Brep(Brep v) : base(v) { }
        public BoundingBox ClippingBox => Boundingbox;
        public void DrawViewportWires(GH_PreviewWireArgs args) { foreach (var m in Mesh.CreateFromBrep(m_value, MeshingParameters.Default)) args.Pipeline.DrawMeshWires(m, args.Color, args.Thickness); }
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { foreach (var m in Mesh.CreateFromBrep(m_value, MeshingParameters.Default)) args.Pipeline.DrawMeshShaded(m, args.Material); }
        public override BoundingBox Boundingbox => m_value?.GetBoundingBox(true) ?? BoundingBox.Empty;
    }
    public class GH_Surface : GH_GeometricGoo<Brep>
    {
        public GH_Surface() { } public GH_Surface(Brep v) : base(v) { }
        public override BoundingBox Boundingbox => m_value?.GetBoundingBox(true) ?? BoundingBox.Empty;
    }
    public class GH_Mesh : GH_GeometricGoo<Mesh>, IGH_PreviewData
    {
        public GH_Mesh() { } public GH_Mesh(Mesh v) : base(v) { }
        public BoundingBox ClippingBox => Boundingbox;
        public void DrawViewportWires(GH_PreviewWireArgs args) => args.Pipeline.DrawMeshWires(m_value, args.Color, args.Thickness);
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) => args.Pipeline.DrawMeshShaded(m_value, args.Material);
        public override BoundingBox Boundingbox => m_value?.GetBoundingBox(true) ?? BoundingBox.Empty;
    }
}

namespace Grasshopper.Kernel
{
    using System.Drawing;
    using Grasshopper.Kernel.Types;

    /// <summary>Conversions between raw values and data types, as data access and casting need them.</summary>
    public static class GH_Convert
    {
        public static Rectangle ToRectangle(RectangleF rectangle) => Rectangle.Round(rectangle);
        public static Point ToPoint(PointF point) => Point.Round(point);

        public static IGH_Goo ToGoo(object data)
        {
            switch (data)
            {
                case null: return null;
                case IGH_Goo goo: return goo;
                case double d: return new GH_Number(d);
                case float f: return new GH_Number(f);
                case decimal m: return new GH_Number((double)m);
                case int i: return new GH_Integer(i);
                case bool b: return new GH_Boolean(b);
                case string s: return new GH_String(s);
                case Color c: return new GH_Colour(c);
                case Interval iv: return new GH_Interval(iv);
                case Transform t: return new GH_Transform(t);
                case Point3d p: return new GH_Point(p);
                case Plane pl: return new GH_Plane(pl);
                case Rectangle3d r: return new GH_Rectangle(r);
                case Curve crv: return new GH_Curve(crv);
                case Brep brep: return new GH_Brep(brep);
                case Mesh mesh: return new GH_Mesh(mesh);
                case Rhino.Display.DisplayMaterial mat: return new GH_Material(mat);
                default: return new GH_ObjectWrapper(data);
            }
        }

        /// <summary>Wraps or converts data into the type T a parameter holds; null when it can't.</summary>
        public static T ToGoo<T>(object data) where T : class, IGH_Goo
        {
            var goo = ToGoo(data);
            if (goo == null || goo is T) return goo as T;
            var raw = goo.ScriptVariable();
            if (typeof(T) == typeof(IGH_GeometricGoo)) return null;
            var target = (T)Activator.CreateInstance(typeof(T));
            var valueType = typeof(T).BaseType.GetGenericArguments()[0];
            if (!TryConvert(raw, valueType, out object converted)) return null;
            typeof(T).GetProperty("Value").SetValue(target, converted);
            return target;
        }

        public static bool TryCast<T>(IGH_Goo goo, out T value)
        {
            value = default;
            if (goo is T direct) { value = direct; return true; }
            var raw = goo.ScriptVariable();
            if (raw is T typed) { value = typed; return true; }
            if (typeof(IGH_Goo).IsAssignableFrom(typeof(T)) && typeof(T).IsClass && !typeof(T).IsAbstract)
            {
                var converted = typeof(GH_Convert).GetMethod(nameof(ToGoo), new[] { typeof(object) }).Invoke(null, new object[] { raw });
                if (converted is T t) { value = t; return true; }
                return false;
            }
            if (TryConvert(raw, typeof(T), out object result)) { value = (T)result; return true; }
            return false;
        }

        private static bool TryConvert(object raw, Type type, out object result)
        {
            result = null;
            if (raw == null) return false;
            if (type.IsInstanceOfType(raw)) { result = raw; return true; }
            try
            {
                if (type == typeof(string)) { result = raw.ToString(); return true; }
                if (raw is string text)
                {
                    if (type == typeof(double)) { result = double.Parse(text, System.Globalization.CultureInfo.InvariantCulture); return true; }
                    if (type == typeof(int)) { result = (int)Math.Round(double.Parse(text, System.Globalization.CultureInfo.InvariantCulture)); return true; }
                    if (type == typeof(bool)) { result = bool.Parse(text); return true; }
                    return false;
                }
                if (type == typeof(int) && raw is IConvertible) { result = (int)Math.Round(Convert.ToDouble(raw)); return true; }
                if ((type == typeof(double) || type == typeof(bool) || type == typeof(decimal)) && raw is IConvertible) { result = Convert.ChangeType(raw, type); return true; }
                if (type == typeof(Interval) && raw is IConvertible) { var d = Convert.ToDouble(raw); result = new Interval(0, d); return true; }
            }
            catch (FormatException) { }
            catch (InvalidCastException) { }
            return false;
        }
    }
}
