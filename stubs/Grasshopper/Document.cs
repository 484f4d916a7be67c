// Stand-in for the host (Grasshopper's document): only the members the plug-in calls.
// It holds objects, wires (kept by the parameters), groups and selection, and runs solutions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Undo;

namespace Grasshopper.Kernel
{
    public class GH_DocObjectEventArgs : EventArgs
    {
        public GH_DocObjectEventArgs(GH_Document document, IEnumerable<IGH_DocumentObject> objects) { Document = document; Objects = objects.ToList(); }
        public GH_Document Document { get; }
        public List<IGH_DocumentObject> Objects { get; }
        public int ObjectCount => Objects.Count;
    }

    public class GH_SolutionEventArgs : EventArgs
    {
        public GH_SolutionEventArgs(GH_Document document) { Document = document; }
        public GH_Document Document { get; }
    }

    public class GH_DocumentProperties
    {
        public string Description { get; set; } = "";
        public List<Grasshopper.GUI.Canvas.GH_NamedView> Views { get; } = new List<Grasshopper.GUI.Canvas.GH_NamedView>();
    }

    public class GH_Document
    {
        public delegate void GH_ScheduleDelegate(GH_Document doc);

        private readonly List<IGH_DocumentObject> objects = new List<IGH_DocumentObject>();
        private readonly List<GH_ScheduleDelegate> scheduled = new List<GH_ScheduleDelegate>();
        private Timer scheduleTimer;
        private bool solving;

        public GH_Document() { }

        public List<IGH_DocumentObject> Objects => objects;
        public int ObjectCount => objects.Count;
        public List<IGH_ActiveObject> ActiveObjects() => objects.OfType<IGH_ActiveObject>().ToList();
        public bool Enabled { get; set; } = true;
        public GH_DocumentProperties Properties { get; } = new GH_DocumentProperties();
        public GH_UndoServer UndoServer { get; } = new GH_UndoServer();
        /// <summary>
        /// This stub always returns false and never inspects the pipeline, while the host reports
        /// true for its render-mesh pipelines.
        /// </summary>
        public bool IsRenderMeshPipelineViewport(Rhino.Display.DisplayPipeline pipeline) => false;

        /// <summary>Whether Escape is held down (see the canvas's key events).</summary>
        public static bool IsEscapeKeyDown() => EscapeHeld;
        /// <summary>
        /// IsEscapeKeyDown answers from this flag alone, so it stays false until something sets it,
        /// whereas the host reads the real keyboard state.
        /// </summary>
        internal static bool EscapeHeld;

        public event EventHandler<GH_DocObjectEventArgs> ObjectsAdded;
        public event EventHandler<GH_DocObjectEventArgs> ObjectsDeleted;
        public event EventHandler<GH_SolutionEventArgs> SolutionEnd;

        public bool AddObject(IGH_DocumentObject obj, bool update) => AddObject(obj, update, objects.Count);
        public bool AddObject(IGH_DocumentObject obj, bool update, int index)
        {
            if (obj == null || objects.Contains(obj)) return false;
            if (FindObject(obj.InstanceGuid, true) != null) obj.NewInstanceGuid();
            objects.Insert(Math.Min(index, objects.Count), obj);
            if (obj is GH_DocumentObject d) d.SetDocument(this);
            if (obj is GH_Component component)
                foreach (var p in component.Params.Input.Concat(component.Params.Output).OfType<GH_DocumentObject>()) p.SetDocument(this);
            obj.Attributes.ExpireLayout();
            obj.Attributes.PerformLayout();
            obj.AddedToDocument(this);
            ObjectsAdded?.Invoke(this, new GH_DocObjectEventArgs(this, new[] { obj }));
            if (obj is IGH_ActiveObject active) active.ExpireSolution(false);
            return true;
        }

        public bool RemoveObject(IGH_DocumentObject obj, bool update)
        {
            if (!objects.Remove(obj)) return false;
            foreach (var p in Params(obj))
            {
                p.RemoveAllSources();
                foreach (var r in p.Recipients.ToList()) r.RemoveSource(p);
            }
            obj.Attributes.Selected = false;
            obj.RemovedFromDocument(this);
            if (obj is GH_DocumentObject d) d.SetDocument(null);
            ObjectsDeleted?.Invoke(this, new GH_DocObjectEventArgs(this, new[] { obj }));
            if (update) NewSolution(false);
            return true;
        }

        /// <summary>Finds an object, or with topLevelOnly false also a parameter of a component.</summary>
        public IGH_DocumentObject FindObject(Guid id, bool topLevelOnly)
        {
            foreach (var obj in objects)
            {
                if (obj.InstanceGuid == id) return obj;
                if (!topLevelOnly && obj is IGH_Component c)
                {
                    var p = c.Params.Input.Concat(c.Params.Output).FirstOrDefault(x => x.InstanceGuid == id);
                    if (p != null) return p;
                }
            }
            return null;
        }

        public List<IGH_DocumentObject> SelectedObjects() => objects.Where(o => o.Attributes.Selected).ToList();
        public void DeselectAll() { foreach (var o in objects) o.Attributes.Selected = false; }

        /// <summary>Expires everything downstream of an object; an input expires its component.</summary>
        internal void ExpireDownstream(IGH_DocumentObject obj)
        {
            if (obj is IGH_Param input && input.Kind == GH_ParamKind.input && input.Attributes.GetTopLevel.DocObject is IGH_ActiveObject component && component != obj)
            {
                if (component.Phase != GH_SolutionPhase.Blank) component.ExpireSolution(false);
                return;
            }
            foreach (var p in Params(obj).Where(p => p.Kind != GH_ParamKind.input))
                foreach (var r in p.Recipients.ToList())
                {
                    var owner = r.Attributes?.GetTopLevel?.DocObject as IGH_ActiveObject ?? r;
                    if (owner.Phase != GH_SolutionPhase.Blank) owner.ExpireSolution(false);
                }
        }

        private static IEnumerable<IGH_Param> Params(IGH_DocumentObject obj)
        {
            if (obj is IGH_Component c) return c.Params.Input.Concat(c.Params.Output);
            if (obj is IGH_Param p) return new[] { p };
            return Enumerable.Empty<IGH_Param>();
        }

        public void ExpireSolution()
        {
            foreach (var obj in objects.OfType<IGH_ActiveObject>()) obj.ClearData();
        }

        /// <summary>Solves every expired active object, upstream objects first.</summary>
        public void NewSolution(bool expireAllObjects)
        {
            if (solving || !Enabled) return;
            solving = true;
            try
            {
                if (expireAllObjects) ExpireSolution();
                foreach (var obj in objects.OfType<IGH_ActiveObject>().ToList()) Solve(obj, new HashSet<IGH_ActiveObject>());
            }
            finally { solving = false; }
            SolutionEnd?.Invoke(this, new GH_SolutionEventArgs(this));
            Instances.ActiveCanvas?.Invalidate();
        }

        private void Solve(IGH_ActiveObject obj, HashSet<IGH_ActiveObject> visiting)
        {
            if (!objects.Contains(obj) || obj.Phase == GH_SolutionPhase.Computed || obj.Phase == GH_SolutionPhase.Failed || !visiting.Add(obj)) return;
            foreach (var p in Params(obj).Where(p => p.Kind != GH_ParamKind.output))
                foreach (var s in p.Sources)
                    if (s.Attributes?.GetTopLevel?.DocObject is IGH_ActiveObject upstream) Solve(upstream, visiting);
            if (obj.Locked)
            {
                obj.ClearData();
                obj.Phase = GH_SolutionPhase.Computed;
                return;
            }
            obj.CollectData();
            obj.ComputeData();
        }

        /// <summary>Runs the callback after the delay on a Windows Forms timer, then solves.</summary>
        public void ScheduleSolution(int delay) => ScheduleSolution(delay, null);
        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
        {
            if (callback != null) scheduled.Add(callback);
            if (scheduleTimer == null)
            {
                scheduleTimer = new Timer();
                scheduleTimer.Tick += (s, e) =>
                {
                    scheduleTimer.Stop();
                    var callbacks = scheduled.ToList();
                    scheduled.Clear();
                    foreach (var cb in callbacks) cb(this);
                    NewSolution(false);
                };
            }
            scheduleTimer.Interval = Math.Max(1, delay);
            scheduleTimer.Start();
        }
    }
}
