// Stand-in for the host (Grasshopper's kernel): only the members the plug-in calls.
// Objects live in a document that solves them: each input collects its sources' data (or its
// persistent data), a component runs SolveInstance once per item, outputs keep volatile data.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Undo;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }
    public enum GH_RuntimeMessageLevel { Remark, Warning, Error, Blank }
    [Flags]
    public enum GH_Exposure { hidden = -1, primary = 2, secondary = 4, tertiary = 8, quarternary = 16, quinary = 32, senary = 64, septenary = 128, obscure = 65536 }
    public enum GH_LoadingInstruction { Proceed, Abort }
    public enum GH_ParamWireDisplay { @default, faint, hidden }
    public enum GH_SolutionPhase { Blank, Collecting, Collected, Computing, Computed, Failed }
    public enum GH_ObjectEventType { NickName, Icon, IconDisplayMode, Layout, Preview, Enabled, Sources, PersistentData, Selected }

    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    public interface IGH_InstanceDescription
    {
        Guid InstanceGuid { get; }
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
    }

    public interface IGH_DocumentObject : IGH_InstanceDescription
    {
        IGH_Attributes Attributes { get; set; }
        Guid ComponentGuid { get; }
        GH_Exposure Exposure { get; }
        GH_Document OnPingDocument();
        void CreateAttributes();
        void ExpireSolution(bool recompute);
        void AddedToDocument(GH_Document document);
        void RemovedFromDocument(GH_Document document);
        void NewInstanceGuid();
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
        event EventHandler<GH_ObjectChangedEventArgs> ObjectChanged;
        void OnObjectChanged(GH_ObjectEventType type);
    }

    public class GH_ObjectChangedEventArgs : EventArgs
    {
        public GH_ObjectChangedEventArgs(IGH_DocumentObject sender, GH_ObjectEventType type) { Sender = sender; Type = type; }
        public IGH_DocumentObject Sender { get; }
        public GH_ObjectEventType Type { get; }
    }

    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        bool Locked { get; set; }
        GH_SolutionPhase Phase { get; set; }
        void ClearData();
        void CollectData();
        void ComputeData();
        void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
        IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
    }

    public interface IGH_PreviewObject
    {
        bool Hidden { get; set; }
        bool IsPreviewCapable { get; }
        Rhino.Geometry.BoundingBox ClippingBox { get; }
        void DrawViewportWires(IGH_PreviewArgs args);
        void DrawViewportMeshes(IGH_PreviewArgs args);
    }

    public interface IGH_PreviewArgs
    {
        Rhino.Display.DisplayPipeline Display { get; }
        Rhino.Display.RhinoViewport Viewport { get; }
        Color WireColour { get; }
        Color WireColour_Selected { get; }
        Rhino.Display.DisplayMaterial ShadeMaterial { get; }
        Rhino.Display.DisplayMaterial ShadeMaterial_Selected { get; }
        GH_Document Document { get; }
        int DefaultCurveThickness { get; }
        Rhino.Geometry.MeshingParameters MeshingParameters { get; }
    }

    public class GH_InstanceDescription : IGH_InstanceDescription
    {
        private Guid instanceGuid = Guid.NewGuid();
        protected GH_InstanceDescription() { }
        public GH_InstanceDescription(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subCategory;
        }
        public Guid InstanceGuid => instanceGuid;
        public virtual string Name { get; set; } = "";
        public virtual string NickName { get; set; } = "";
        public string Description { get; set; } = "";
        public string Category { get; set; } = "";
        public string SubCategory { get; set; } = "";
        public void NewInstanceGuid() { instanceGuid = Guid.NewGuid(); }
        internal void SetInstanceGuid(Guid id) { instanceGuid = id; }
    }

    public abstract class GH_DocumentObject : GH_InstanceDescription, IGH_DocumentObject
    {
        protected IGH_Attributes m_attributes;
        private GH_Document document;

        protected GH_DocumentObject() { }
        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        public event EventHandler<GH_ObjectChangedEventArgs> ObjectChanged;
        public virtual void OnObjectChanged(GH_ObjectEventType type) => ObjectChanged?.Invoke(this, new GH_ObjectChangedEventArgs(this, type));

        public IGH_Attributes Attributes
        {
            get { if (m_attributes == null) CreateAttributes(); return m_attributes; }
            set { m_attributes = value; }
        }
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        public abstract void CreateAttributes();
        public virtual GH_Document OnPingDocument() => document;
        internal void SetDocument(GH_Document doc) => document = doc;
        public virtual void AddedToDocument(GH_Document document) { }
        public virtual void RemovedFromDocument(GH_Document document) { }
        public virtual void ExpireSolution(bool recompute)
        {
            document?.ExpireDownstream(this);
            if (recompute) document?.NewSolution(false);
        }
        /// <summary>Asks the canvas to draw the object again.</summary>
        public void OnDisplayExpired(bool redraw) { if (redraw) Instances.ActiveCanvas?.Invalidate(); }

        /// <summary>
        /// This stub returns nothing, while Grasshopper's RecordUndoEvent returns the Guid of the
        /// record it pushed.
        /// </summary>
        public void RecordUndoEvent(string name)
        {
            document?.UndoServer.PushUndoRecord(name, new Undo.Actions.GH_GenericObjectAction(this));
        }
        public void RecordUndoEvent(string name, IGH_UndoAction action)
        {
            document?.UndoServer.PushUndoRecord(name, action);
        }

        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetGuid("InstanceGuid", InstanceGuid);
            writer.SetString("Name", Name);
            writer.SetString("NickName", NickName);
            return true;
        }
        public virtual bool Read(GH_IReader reader)
        {
            if (reader.ItemExists("InstanceGuid")) SetInstanceGuid(reader.GetGuid("InstanceGuid"));
            if (reader.ItemExists("Name")) Name = reader.GetString("Name");
            if (reader.ItemExists("NickName")) NickName = reader.GetString("NickName");
            return true;
        }

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text) => Menu_AppendItem(menu, text, null, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click) => Menu_AppendItem(menu, text, click, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled) => Menu_AppendItem(menu, text, click, enabled, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text) { Enabled = enabled, Checked = @checked };
            if (click != null) item.Click += click;
            menu.Items.Add(item);
            return item;
        }
        public static ToolStripSeparator Menu_AppendSeparator(ToolStrip menu)
        {
            var sep = new ToolStripSeparator();
            menu.Items.Add(sep);
            return sep;
        }

        public override string ToString() => GetType().FullName;
    }

    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        private readonly List<(GH_RuntimeMessageLevel level, string text)> messages = new List<(GH_RuntimeMessageLevel, string)>();
        private bool locked;

        protected GH_ActiveObject() { }
        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        public bool Locked
        {
            get => locked;
            set { if (locked == value) return; locked = value; ExpireSolution(false); OnObjectChanged(GH_ObjectEventType.Enabled); }
        }
        public GH_SolutionPhase Phase { get; set; } = GH_SolutionPhase.Blank;
        public virtual void ClearData() { messages.Clear(); Phase = GH_SolutionPhase.Blank; }
        public abstract void CollectData();
        public abstract void ComputeData();
        public virtual void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => messages.Add((level, text));
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => messages.Where(m => m.level == level).Select(m => m.text).ToList();
        public virtual bool IsPreviewCapable => false;
        public virtual bool Hidden { get; set; }

        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }
        internal virtual void SetOwnerKind(GH_ParamKind kind) { }
        public override void ExpireSolution(bool recompute)
        {
            ClearData();
            base.ExpireSolution(recompute);
        }
    }
}
