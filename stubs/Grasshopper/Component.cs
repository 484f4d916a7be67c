// Stand-in for the host (Grasshopper's components): only the members the plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public interface IGH_Component : IGH_ActiveObject
    {
        GH_ComponentParamServer Params { get; }
        string Message { get; set; }
    }

    public interface IGH_DataAccess
    {
        int Iteration { get; }
        bool GetData<T>(int index, ref T destination);
        bool GetData<T>(string name, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetDataList(int index, System.Collections.IEnumerable data);
        bool SetDataTree(int index, IGH_DataTree tree);
        bool SetDataTree(int index, IGH_Structure tree);
    }

    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public abstract class GH_Component : GH_ActiveObject, IGH_Component, IGH_PreviewObject
    {
        private readonly GH_ComponentParamServer paramServer = new GH_ComponentParamServer();

        protected GH_Component() : this("", "", "", "", "") { }
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params => paramServer;
        public string Message { get; set; }
        public double DocumentTolerance() => Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void BeforeSolveInstance() { }

        public override void CreateAttributes() { m_attributes = new GH_ComponentAttributes(this); }

        public override void ClearData()
        {
            base.ClearData();
            foreach (var p in paramServer.Input.Concat(paramServer.Output)) p.ClearData();
        }

        public override void CollectData()
        {
            foreach (var p in paramServer.Input) p.CollectData();
            Phase = GH_SolutionPhase.Collected;
        }

        /// <summary>Runs SolveInstance once for each item (longest list of the item inputs).</summary>
        public override void ComputeData()
        {
            foreach (var p in paramServer.Output) p.ClearData();
            var missing = paramServer.Input.FirstOrDefault(p => !p.Optional && p.VolatileDataCount == 0);
            if (missing != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + missing.NickName + " failed to collect data");
                Phase = GH_SolutionPhase.Computed;
                return;
            }
            BeforeSolveInstance();
            // Data trees are not matched in this stub: each item input is read as one flat list,
            // shorter lists repeating their last item, and the run count is the longest one;
            // Grasshopper matches inputs branch by branch and runs once for each matched set.
            int iterations = 1;
            foreach (var p in paramServer.Input.Where(p => p.Access == GH_ParamAccess.item))
                iterations = Math.Max(iterations, p.VolatileDataCount);
            for (int i = 0; i < iterations; i++)
            {
                var access = new GH_DataAccess(this, i);
                try { SolveInstance(access); }
                catch (Exception ex) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message); Phase = GH_SolutionPhase.Failed; }
            }
            foreach (var p in paramServer.Output) p.Phase = GH_SolutionPhase.Computed;
            if (Phase != GH_SolutionPhase.Failed) Phase = GH_SolutionPhase.Computed;
        }

        public override bool IsPreviewCapable => paramServer.Output.Any(p => p is IGH_PreviewObject po && po.IsPreviewCapable);
        public virtual Rhino.Geometry.BoundingBox ClippingBox
        {
            get
            {
                var box = Rhino.Geometry.BoundingBox.Empty;
                foreach (var p in paramServer.Output.OfType<IGH_PreviewObject>()) box.Union(p.ClippingBox);
                return box;
            }
        }
        public virtual void DrawViewportWires(IGH_PreviewArgs args) { }
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }

        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu) => AppendAdditionalComponentMenuItems(menu);

        public class GH_InputParamManager
        {
            private readonly GH_Component owner;
            internal GH_InputParamManager(GH_Component owner) { this.owner = owner; }
            public IGH_Param this[int index] => owner.Params.Input[index];

            public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
            {
                param.Name = name; param.NickName = nickname; param.Description = description; param.Access = access;
                if (param is GH_ActiveObject active) active.SetOwnerKind(GH_ParamKind.input);
                param.Attributes = new GH_LinkedParamAttributes(param, owner.Attributes);
                owner.Params.Input.Add(param);
                return owner.Params.Input.Count - 1;
            }
            public void AddParameter(IGH_Param param) => AddParameter(param, param.Name, param.NickName, param.Description, param.Access);

            private int Add<P, T>(P param, string name, string nickname, string description, GH_ParamAccess access, object[] defaults)
                where P : GH_PersistentParam<T> where T : class, IGH_Goo
            {
                int index = AddParameter(param, name, nickname, description, access);
                if (defaults.Length > 0) { param.SetPersistentData(defaults); param.Optional = true; }
                return index;
            }

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, params double[] defaults)
                => Add<Param_Number, GH_Number>(new Param_Number(), name, nickname, description, access, defaults.Cast<object>().ToArray());
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, params int[] defaults)
                => Add<Param_Integer, GH_Integer>(new Param_Integer(), name, nickname, description, access, defaults.Cast<object>().ToArray());
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, params bool[] defaults)
                => Add<Param_Boolean, GH_Boolean>(new Param_Boolean(), name, nickname, description, access, defaults.Cast<object>().ToArray());
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, params string[] defaults)
                => Add<Param_String, GH_String>(new Param_String(), name, nickname, description, access, defaults.Cast<object>().ToArray());
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access, params System.Drawing.Color[] defaults)
                => Add<Param_Colour, GH_Colour>(new Param_Colour(), name, nickname, description, access, defaults.Cast<object>().ToArray());
            public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access, params Rhino.Geometry.Interval[] defaults)
                => Add<Param_Interval, GH_Interval>(new Param_Interval(), name, nickname, description, access, defaults.Cast<object>().ToArray());
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access, params Rhino.Geometry.Point3d[] defaults)
                => Add<Param_Point, GH_Point>(new Param_Point(), name, nickname, description, access, defaults.Cast<object>().ToArray());
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, params Rhino.Geometry.Plane[] defaults)
                => Add<Param_Plane, GH_Plane>(new Param_Plane(), name, nickname, description, access, defaults.Cast<object>().ToArray());
            public int AddTransformParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add<Param_Transform, GH_Transform>(new Param_Transform(), name, nickname, description, access, new object[0]);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add<Param_Curve, GH_Curve>(new Param_Curve(), name, nickname, description, access, new object[0]);
            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add<Param_Brep, GH_Brep>(new Param_Brep(), name, nickname, description, access, new object[0]);
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add<Param_Mesh, GH_Mesh>(new Param_Mesh(), name, nickname, description, access, new object[0]);
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add<Param_Geometry, IGH_GeometricGoo>(new Param_Geometry(), name, nickname, description, access, new object[0]);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add<Param_GenericObject, IGH_Goo>(new Param_GenericObject(), name, nickname, description, access, new object[0]);
            public int AddRectangleParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add<Param_Rectangle, GH_Rectangle>(new Param_Rectangle(), name, nickname, description, access, new object[0]);
        }

        public class GH_OutputParamManager
        {
            private readonly GH_Component owner;
            internal GH_OutputParamManager(GH_Component owner) { this.owner = owner; }
            public IGH_Param this[int index] => owner.Params.Output[index];

            public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
            {
                param.Name = name; param.NickName = nickname; param.Description = description; param.Access = access;
                if (param is GH_ActiveObject active) active.SetOwnerKind(GH_ParamKind.output);
                param.Attributes = new GH_LinkedParamAttributes(param, owner.Attributes);
                owner.Params.Output.Add(param);
                return owner.Params.Output.Count - 1;
            }
            public void AddParameter(IGH_Param param) => AddParameter(param, param.Name, param.NickName, param.Description, param.Access);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Number(), name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Integer(), name, nickname, description, access);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Boolean(), name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_String(), name, nickname, description, access);
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Colour(), name, nickname, description, access);
            public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Interval(), name, nickname, description, access);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Point(), name, nickname, description, access);
            public int AddTransformParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Transform(), name, nickname, description, access);
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Curve(), name, nickname, description, access);
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Mesh(), name, nickname, description, access);
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Geometry(), name, nickname, description, access);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_GenericObject(), name, nickname, description, access);
            public int AddRectangleParameter(string name, string nickname, string description, GH_ParamAccess access) => AddParameter(new Param_Rectangle(), name, nickname, description, access);
        }
    }

    /// <summary>One iteration's access to a component's inputs and outputs.</summary>
    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component component;
        public GH_DataAccess(GH_Component component, int iteration) { this.component = component; Iteration = iteration; }
        public int Iteration { get; }

        private IList<IGH_Goo> Items(IGH_Param param) => param.VolatileData.AllData(false).ToList();

        public bool GetData<T>(int index, ref T destination)
        {
            if (index < 0 || index >= component.Params.Input.Count) return false;
            var items = Items(component.Params.Input[index]);
            if (items.Count == 0) return false;
            var goo = items[Math.Min(Iteration, items.Count - 1)];
            if (goo == null) return false;
            if (!GH_Convert.TryCast(goo, out T value)) { component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {goo.TypeName} to {typeof(T).Name}"); return false; }
            destination = value;
            return true;
        }
        public bool GetData<T>(string name, ref T destination)
        {
            int index = component.Params.Input.FindIndex(p => p.Name == name);
            return index >= 0 && GetData(index, ref destination);
        }
        public bool GetDataList<T>(int index, List<T> list)
        {
            if (index < 0 || index >= component.Params.Input.Count) return false;
            var items = Items(component.Params.Input[index]);
            if (items.Count == 0) return false;
            foreach (var goo in items)
                if (goo != null && GH_Convert.TryCast(goo, out T value)) list.Add(value);
            return true;
        }
        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = new GH_Structure<T>();
            var data = component.Params.Input[index].VolatileData;
            foreach (var path in data.Paths)
                foreach (var item in data.get_Branch(path)) tree.Append((T)(object)item, path);
            return true;
        }
        public bool SetData(int index, object data)
        {
            // Every SetData result goes to path {0} at the iteration's index, whatever the input
            // paths; Grasshopper gives each result a path that follows the branches of the inputs
            // it came from.
            component.Params.Output[index].AddVolatileData(new GH_Path(0), Iteration, data);
            return true;
        }
        public bool SetDataList(int index, System.Collections.IEnumerable data)
        {
            component.Params.Output[index].AddVolatileDataList(new GH_Path(Iteration), data);
            return true;
        }
        public bool SetDataTree(int index, IGH_DataTree tree) => SetDataTree(index, tree.Structure);
        public bool SetDataTree(int index, IGH_Structure tree)
        {
            foreach (var path in tree.Paths)
                component.Params.Output[index].AddVolatileDataList(path, tree.get_Branch(path));
            return true;
        }
    }
}
