// Stand-in for the host (RhinoCommon): only the members the plug-in calls.
// One static document with one view, "Perspective" (more can be added), and the application's command line.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Rhino.Display;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    public class RhinoDoc
    {
        private static readonly RhinoDoc activeDoc = new RhinoDoc();

        private RhinoDoc()
        {
            Views = new ViewTable();
            // 800 x 600 pixels, a 50 mm lens, looking level along +Y at the origin from 50 units away.
            Views.Add(new RhinoView(this, new RhinoViewport("Perspective", new Point3d(0, -50, 0), Point3d.Origin, new Size(800, 600))));
        }

        /// <summary>Always the same document; reading it also tells RhinoApp which thread is the UI thread.</summary>
        public static RhinoDoc ActiveDoc
        {
            get
            {
                RhinoApp.NoteUiThread();
                return activeDoc;
            }
        }

        public ViewTable Views { get; }

        public double ModelAbsoluteTolerance { get; set; } = 0.01;
    }

    public static class RhinoApp
    {
        private static SynchronizationContext uiContext;
        private static Thread uiThread;

        public static void WriteLine(string message) => Console.WriteLine(message);

        /// <summary>The stand-in has no command line to show a prompt on.</summary>
        public static void SetCommandPrompt(string prompt) { }

        /// <summary>Keeps the Windows Forms message pump going.</summary>
        public static void Wait() => Application.DoEvents();

        /// <summary>No command ever runs in the stand-in.</summary>
        public static bool InFocusCommand() => false;

        /// <summary>Runs no command; echoes the script to the console when asked and reports success.</summary>
        public static bool RunScript(string script, bool echo)
        {
            if (echo) WriteLine(script);
            return true;
        }

        /// <summary>
        /// Run on the UI thread's Windows Forms context, the caller waiting for it to end, when called
        /// from another thread and a UI thread is known; otherwise run at once on the calling thread.
        /// </summary>
        public static void InvokeOnUiThread(Delegate method, params object[] args)
        {
            SynchronizationContext context = uiContext;
            Thread thread = uiThread;
            if (context != null && thread != null && thread.IsAlive && thread != Thread.CurrentThread)
                context.Send(_ => method.DynamicInvoke(args), null);
            else
                method.DynamicInvoke(args);
        }

        internal static void NoteUiThread()
        {
            if (SynchronizationContext.Current is WindowsFormsSynchronizationContext context)
            {
                uiContext = context;
                uiThread = Thread.CurrentThread;
            }
        }
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ViewTable : IEnumerable<RhinoView>
    {
        private readonly List<RhinoView> views = new List<RhinoView>();

        internal ViewTable() { }

        internal void Add(RhinoView view) => views.Add(view);
        internal bool Remove(RhinoView view) => views.Remove(view);

        /// <summary>A view whose viewport is named by the title, of the position's size; the projection is not modelled: the camera is Perspective's.</summary>
        public RhinoView Add(string title, DefinedViewportProjection projection, Rectangle position, bool floating)
        {
            var view = new RhinoView(RhinoDoc.ActiveDoc, new RhinoViewport(title, new Point3d(0, -50, 0), Point3d.Origin, position.Size));
            views.Add(view);
            return view;
        }

        public RhinoView ActiveView => views.FirstOrDefault();

        /// <summary>While false, Redraw calls draw nothing.</summary>
        public bool RedrawEnabled { get; set; } = true;

        /// <summary>The view whose viewport has this name, ignoring case; null when none has.</summary>
        public RhinoView Find(string mainViewportName, bool compareViewportNames)
            => views.FirstOrDefault(v => string.Equals(v.ActiveViewport.Name, mainViewportName, StringComparison.OrdinalIgnoreCase));

        /// <summary>Redraws every view (see RhinoView.Redraw).</summary>
        public void Redraw()
        {
            foreach (RhinoView view in views) view.Redraw();
        }

        public IEnumerator<RhinoView> GetEnumerator() => views.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rhino.UI
{
    // The plug-in imports this namespace without using a member of it; this keeps the import valid.
    internal static class NamespaceAnchor { }
}
