// Stand-in for the host (Grasshopper's parameters): only the members the plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public enum GH_ParamKind { unknown, floating, input, output }
    public enum GH_StateTagLayoutDirection { Left, Right }

    /// <summary>The tags (flatten, graft, ...) a parameter shows; the stand-in's parameters carry none.</summary>
    public class GH_StateTagList
    {
        public int Count => 0;
        public System.Drawing.Rectangle BoundingBox => System.Drawing.Rectangle.Empty;
        public void Layout(System.Drawing.Rectangle box, GH_StateTagLayoutDirection direction) { }
        public void RenderStateTags(System.Drawing.Graphics graphics) { }
        public void TooltipSetup(System.Drawing.PointF point, Grasshopper.GUI.GH_TooltipDisplayEventArgs e) { }
    }

    public interface IGH_Param : IGH_ActiveObject
    {
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }
        int SourceCount { get; }
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        GH_ParamWireDisplay WireDisplay { get; set; }
        GH_ParamKind Kind { get; }
        IGH_Structure VolatileData { get; }
        int VolatileDataCount { get; }
        Type Type { get; }
        GH_StateTagList StateTags { get; }
        void AddSource(IGH_Param source);
        void AddSource(IGH_Param source, int index);
        void RemoveSource(IGH_Param source);
        void RemoveSource(Guid source_id);
        void RemoveAllSources();
        void AddVolatileData(GH_Path path, int index, object data);
        void AddVolatileDataList(GH_Path path, System.Collections.IEnumerable list);
    }

    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_PreviewObject where T : class, IGH_Goo
    {
        private readonly List<IGH_Param> sources = new List<IGH_Param>();
        private readonly List<IGH_Param> recipients = new List<IGH_Param>();
        protected GH_Structure<T> m_data = new GH_Structure<T>();
        internal GH_ParamKind kind = GH_ParamKind.floating;

        protected GH_Param() { }
        protected GH_Param(GH_InstanceDescription tag) : this(tag, GH_ParamAccess.item) { }
        protected GH_Param(GH_InstanceDescription tag, GH_ParamAccess access)
            : base(tag.Name, tag.NickName, tag.Description, tag.Category, tag.SubCategory) { Access = access; }
        protected GH_Param(string name, string nickname, string description, string category, string subcategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subcategory) { Access = access; }

        public IList<IGH_Param> Sources => sources;
        public IList<IGH_Param> Recipients => recipients;
        public int SourceCount => sources.Count;
        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public GH_ParamWireDisplay WireDisplay { get; set; }
        public GH_ParamKind Kind => kind;
        public Type Type => typeof(T);
        public GH_StateTagList StateTags => new GH_StateTagList();
        public IGH_Structure VolatileData => m_data;
        public int VolatileDataCount => m_data.DataCount;
        public override Guid ComponentGuid => GetType().GUID;
        public virtual string TypeName => typeof(T).Name;

        public override void CreateAttributes() { m_attributes = new GH_FloatingParamAttributes(this); }
        internal override void SetOwnerKind(GH_ParamKind kind) { this.kind = kind; }

        public void AddSource(IGH_Param source) => AddSource(source, sources.Count);
        public void AddSource(IGH_Param source, int index)
        {
            if (source == null || sources.Contains(source)) return;
            sources.Insert(Math.Min(index, sources.Count), source);
            if (!source.Recipients.Contains(this)) source.Recipients.Add(this);
            OnObjectChanged(GH_ObjectEventType.Sources);
            ExpireSolution(false);
        }
        public void RemoveSource(IGH_Param source)
        {
            if (!sources.Remove(source)) return;
            source.Recipients.Remove(this);
            OnObjectChanged(GH_ObjectEventType.Sources);
            ExpireSolution(false);
        }
        public void RemoveSource(Guid source_id)
        {
            var source = sources.FirstOrDefault(s => s.InstanceGuid == source_id);
            if (source != null) RemoveSource(source);
        }
        public void RemoveAllSources()
        {
            foreach (var source in sources.ToList()) RemoveSource(source);
        }

        public void AddVolatileData(GH_Path path, int index, object data)
        {
            var goo = GH_Convert.ToGoo<T>(data);
            if (goo != null) m_data.Insert(goo, path, index);
        }
        public void AddVolatileDataList(GH_Path path, System.Collections.IEnumerable list)
        {
            foreach (var item in list) m_data.Append(GH_Convert.ToGoo<T>(item), path);
        }

        public override void ClearData() { base.ClearData(); m_data.Clear(); }

        /// <summary>Collects data from the sources, or from the persistent data when there are none.</summary>
        public override void CollectData()
        {
            m_data.Clear();
            // These merged branches keep their paths and no data mapping is applied, because this
            // stub's parameters carry no state tags; Grasshopper flattens, grafts, simplifies or
            // reverses the collected data as the parameter's tags say.
            if (sources.Count > 0)
            {
                foreach (var source in sources)
                    foreach (var path in source.VolatileData.Paths)
                        foreach (var item in source.VolatileData.get_Branch(path))
                            m_data.Append(item == null ? null : GH_Convert.ToGoo<T>(item), path);
            }
            else
            {
                CollectPersistentData();
            }
            Phase = GH_SolutionPhase.Collected;
        }
        protected virtual void CollectPersistentData() { }
        public override void ComputeData() { Phase = GH_SolutionPhase.Computed; }

        public override bool IsPreviewCapable => typeof(IGH_GeometricGoo).IsAssignableFrom(typeof(T));
        public Rhino.Geometry.BoundingBox ClippingBox
        {
            get
            {
                var box = Rhino.Geometry.BoundingBox.Empty;
                foreach (var goo in m_data.AllData(true).OfType<IGH_GeometricGoo>()) box.Union(goo.Boundingbox);
                return box;
            }
        }
        public virtual void DrawViewportWires(IGH_PreviewArgs args) { }
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }
    }

    public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        private readonly GH_Structure<T> persistent = new GH_Structure<T>();
        protected GH_PersistentParam(GH_InstanceDescription tag) : base(tag) { }
        protected GH_PersistentParam(GH_InstanceDescription tag, GH_ParamAccess access) : base(tag, access) { }
        protected GH_PersistentParam(string name, string nickname, string description, string category, string subcategory)
            : base(name, nickname, description, category, subcategory, GH_ParamAccess.item) { }

        public GH_Structure<T> PersistentData => persistent;
        public void SetPersistentData(params object[] values)
        {
            persistent.Clear();
            foreach (var value in values) persistent.Append(GH_Convert.ToGoo<T>(value), new GH_Path(0));
        }
        protected override void CollectPersistentData()
        {
            foreach (var path in persistent.Paths)
                foreach (IGH_Goo item in persistent.get_Branch(path)) m_data.Append((T)item.Duplicate(), path);
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    using Grasshopper.Kernel;
    using Grasshopper.Kernel.Types;

    public class Param_GenericObject : GH_PersistentParam<IGH_Goo>
    {
        public Param_GenericObject() : base("Data", "Data", "Contains a collection of generic data", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("8ec86459-bf01-4409-baee-174d0d2b13d0");
    }
    public class Param_Number : GH_PersistentParam<GH_Number>
    {
        public Param_Number() : base("Number", "Num", "Contains a collection of floating point numbers", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("3e8ca6be-fda8-4aaf-b5c0-3c54c8bb7312");
    }
    public class Param_Integer : GH_PersistentParam<GH_Integer>
    {
        public Param_Integer() : base("Integer", "Int", "Contains a collection of integer numbers", "Params", "Primitive") { }
        /// <summary>Names that the value menu offers for integers.</summary>
        public System.Collections.Generic.Dictionary<int, string> NamedValues { get; } = new System.Collections.Generic.Dictionary<int, string>();
        public void AddNamedValue(string name, int value) => NamedValues[value] = name;
        public override Guid ComponentGuid => new Guid("2e3ab970-8545-46bb-836c-1c11e5610bce");
    }
    public class Param_Boolean : GH_PersistentParam<GH_Boolean>
    {
        public Param_Boolean() : base("Boolean", "Bool", "Contains a collection of boolean values", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("cb95db89-6165-43b6-9c41-5702bc5bf137");
    }
    public class Param_String : GH_PersistentParam<GH_String>
    {
        public Param_String() : base("Text", "Txt", "Contains a collection of text fragments", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("3ede854e-c753-40eb-84cb-b48008f14fd4");
    }
    public class Param_FilePath : GH_PersistentParam<GH_String>
    {
        public Param_FilePath() : base("File Path", "File", "Contains a collection of file paths", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("06953bda-1d37-4d58-9b38-4b3c74e54c8f");
    }
    public class Param_Colour : GH_PersistentParam<GH_Colour>
    {
        public Param_Colour() : base("Colour", "Col", "Contains a collection of RGBA colours", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("203a91c3-287a-43b6-a9c5-ebb96240a650");
    }
    public class Param_Interval : GH_PersistentParam<GH_Interval>
    {
        public Param_Interval() : base("Domain", "Dom", "Contains a collection of numeric domains", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("15b7afe5-d0d0-43e1-b894-34fcfe3be384");
    }
    public class Param_Point : GH_PersistentParam<GH_Point>
    {
        public Param_Point() : base("Point", "Pt", "Contains a collection of three-dimensional points", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("fbac3e32-f100-4292-8692-77240a42fd1a");
    }
    public class Param_Curve : GH_PersistentParam<GH_Curve>
    {
        public Param_Curve() : base("Curve", "Crv", "Contains a collection of generic curves", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("d5967b9f-e8ee-436b-a8ad-29fdcecf32d5");
    }
    public class Param_Brep : GH_PersistentParam<GH_Brep>
    {
        public Param_Brep() : base("Brep", "B", "Contains a collection of Breps", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("919e146f-30ae-4aae-be34-4d72f555e7da");
    }
    public class Param_Mesh : GH_PersistentParam<GH_Mesh>
    {
        public Param_Mesh() : base("Mesh", "M", "Contains a collection of polygon meshes", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("1e936df3-0eea-4246-8549-514cb8862b7a");
    }
    public class Param_Geometry : GH_PersistentParam<IGH_GeometricGoo>
    {
        public Param_Geometry() : base("Geometry", "Geo", "Contains a collection of generic geometry", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("ac2bc2cb-70fb-4dd5-9c78-7e1ea97fe278");
    }
    public class Param_Plane : GH_PersistentParam<GH_Plane>
    {
        public Param_Plane() : base("Plane", "Pln", "Contains a collection of three-dimensional planes", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("4f8984c4-7c7a-4d69-b0a2-183cbb330d20");
    }
    public class Param_Rectangle : GH_PersistentParam<GH_Rectangle>
    {
        public Param_Rectangle() : base("Rectangle", "Rec", "Contains a collection of rectangles", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("83da014b-a550-4bf5-89ff-16e54225bd5d");
    }
    public class Param_Transform : GH_PersistentParam<GH_Transform>
    {
        public Param_Transform() : base("Transform", "X", "Contains a collection of transformations", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("28f40e48-e739-4211-91bd-f4aefa5965f8");
    }
    public class Param_OGLShader : GH_PersistentParam<GH_Material>
    {
        public Param_OGLShader() : base("Shader", "S", "Contains a collection of OpenGL materials", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("76975309-75a6-446a-afed-f8653720a9f2");
    }
}
