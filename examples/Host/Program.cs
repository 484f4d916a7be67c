// The start: does the host's part and no more. It loads the built plug-in, runs its load-time
// priorities, registers its components, makes the editor, canvas and document, raises
// CanvasCreated, places the components named on the command line, solves and prints each output's
// data and each runtime message. --show keeps the editor window open.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;

namespace Host
{
    internal static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the main thread for the editor and
        /// for the message loop that --show starts.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // The plug-in is read from the executable's own folder, so the current directory does
            // not matter; a missing Motion.dll ends the run with an exception.
            var plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Motion.dll"));
            Type[] types;
            // When some types cannot load, the exception still carries the loaded ones with nulls
            // in the gaps, so the host goes on with those.
            try { types = plugin.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }

            // Priority loads run before any component is registered, and each needs a
            // parameterless constructor for Activator to build it.
            foreach (var type in types.Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t) && !t.IsAbstract))
                ((GH_AssemblyPriority)Activator.CreateInstance(type)).PriorityLoad();
            // Types without a parameterless constructor are skipped, so MotionUnionSlider, whose
            // only constructor takes a range, never reaches the component server.
            foreach (var type in types.Where(t => typeof(IGH_DocumentObject).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
                Instances.ComponentServer.AddProxy(new GH_ObjectProxy(type));

            var editor = new GH_DocumentEditor { Text = "Host", Width = 1000, Height = 700 };
            // The editor is published before CanvasCreated is raised, so its handlers can reach
            // the editor through Instances.
            Instances.DocumentEditor = editor;
            var document = new GH_Document();
            editor.Canvas.Document = document;
            Instances.RaiseCanvasCreated(editor.Canvas);
            // Prints each non-empty strip with the type name of each item's Tag; items that
            // buttons tag show their button class, and untagged ones print empty.
            foreach (var strip in editor.Controls[0].Controls.OfType<ToolStrip>().Where(t => t.Items.Count > 0))
                Console.WriteLine("Toolbar (" + strip.Dock + "): " + string.Join(", ", strip.Items.Cast<ToolStripItem>().Select(i => i.Tag?.GetType().Name)));

            var names = args.Where(a => !a.StartsWith("--")).ToList();
            // Components are stacked down the canvas 150 units apart: the first at y 50, the
            // second at 200, the third at 350.
            float y = 50;
            foreach (var name in names)
            {
                var proxy = Instances.ComponentServer.FindObjectByName(name);
                // An unknown name is reported and skipped, and it does not use up a position.
                if (proxy == null) { Console.WriteLine(name + ": no such component"); continue; }
                var obj = proxy.CreateInstance();
                obj.Attributes.Pivot = new System.Drawing.PointF(100, y);
                y += 150;
                document.AddObject(obj, false);
            }
            // One solution runs after all objects are added, so the outputs read below already
            // hold data.
            document.NewSolution(false);

            foreach (var obj in document.Objects)
            {
                Console.WriteLine(obj.GetType().Name + " (" + obj.NickName + ")");
                if (obj is IGH_Component component)
                    foreach (var output in component.Params.Output)
                        Console.WriteLine("  " + output.Name + ": " + string.Join(", ", output.VolatileData.AllData(true).Select(d => d.ToString())));
                // Messages are printed by level, errors first, then warnings, then remarks.
                if (obj is IGH_ActiveObject active)
                    foreach (GH_RuntimeMessageLevel level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
                        foreach (var message in active.RuntimeMessages(level))
                            Console.WriteLine("  " + level + ": " + message);
            }

            // Application.Run blocks until the window closes; without --show the host exits right
            // after printing.
            if (args.Contains("--show")) Application.Run(editor);
            // The exit code is 0 even when names were unknown.
            return 0;
        }
    }
}
