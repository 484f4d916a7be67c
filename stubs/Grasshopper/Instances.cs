// Stand-in for the host (Grasshopper's application state and component server): only the members the plug-in calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static class Instances
    {
        public delegate void CanvasCreatedEventHandler(GH_Canvas canvas);

        public static GH_Canvas ActiveCanvas { get; set; }
        public static GH_DocumentEditor DocumentEditor { get; set; }
        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();
        public static event CanvasCreatedEventHandler CanvasCreated;

        /// <summary>What the host does when its canvas is made: remember it and tell the plug-ins.</summary>
        public static void RaiseCanvasCreated(GH_Canvas canvas)
        {
            ActiveCanvas = canvas;
            CanvasCreated?.Invoke(canvas);
        }
    }
}

namespace Grasshopper.Kernel
{
    public interface IGH_ObjectProxy
    {
        Guid Guid { get; }
        Type Type { get; }
        GH_Exposure Exposure { get; }
        GH_InstanceDescription Desc { get; }
        IGH_DocumentObject CreateInstance();
    }

    public class GH_ObjectProxy : IGH_ObjectProxy
    {
        private readonly Type type;
        private readonly IGH_DocumentObject sample;
        public GH_ObjectProxy(Type type) { this.type = type; sample = (IGH_DocumentObject)Activator.CreateInstance(type, true); }
        public Guid Guid => sample.ComponentGuid;
        public Type Type => type;
        public GH_Exposure Exposure => sample.Exposure;
        public GH_InstanceDescription Desc => (GH_InstanceDescription)sample;
        public IGH_DocumentObject CreateInstance() => (IGH_DocumentObject)Activator.CreateInstance(type, true);
    }

    public class GH_ComponentServer
    {
        private readonly List<IGH_ObjectProxy> proxies = new List<IGH_ObjectProxy>();
        public Dictionary<string, Bitmap> CategoryIcons { get; } = new Dictionary<string, Bitmap>();
        public Dictionary<string, char> CategorySymbols { get; } = new Dictionary<string, char>();

        public List<IGH_ObjectProxy> ObjectProxies => proxies;
        public void AddProxy(IGH_ObjectProxy proxy) => proxies.Add(proxy);
        public void AddCategoryIcon(string category, Bitmap icon) => CategoryIcons[category] = icon;
        public void AddCategorySymbolName(string category, char symbol) => CategorySymbols[category] = symbol;
        public IGH_ObjectProxy FindObjectByName(string name) =>
            proxies.FirstOrDefault(p => p.Desc.Name == name || p.CreateInstance().GetType().Name == name);
        public IGH_DocumentObject EmitObject(Guid id) => proxies.FirstOrDefault(p => p.Guid == id)?.CreateInstance();
        /// <summary>
        /// Only the Bezier graph's type ID gives a graph here, and any other ID gives null, while
        /// the host can emit its other graph types as well.
        /// </summary>
        public Graphs.IGH_Graph EmitGraph(Guid id) => id == new Graphs.GH_BezierGraph().GraphTypeID ? new Graphs.GH_BezierGraph() : null;
    }
}

namespace Grasshopper.Plugin
{
    /// <summary>Holds the namespace that the plug-in names in a using; nothing in it is called.</summary>
    internal static class PluginNamespace
    {
    }
}
