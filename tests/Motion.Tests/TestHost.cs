using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Motion.Tests
{
    /// <summary>Does the host's part for a test: editor, canvas and document, and solving.</summary>
    internal static class TestHost
    {
        static TestHost()
        {
            // Settings files go to a folder of the test run, not the user's.
            string config = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "motion-tests-config");
            if (System.IO.Directory.Exists(config)) System.IO.Directory.Delete(config, true);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        }

        private static bool started;

        /// <summary>
        /// Starts the plug-in once, as the host does: every load-time priority, then CanvasCreated
        /// with an editor. Returns the plug-in's toolbar.
        /// </summary>
        public static ToolStrip StartPlugin()
        {
            if (!started)
            {
                started = true;
                NewDocument();
                Type[] types;
                try { types = typeof(Motion.Toolbar.MotionToolbarButton).Assembly.GetTypes(); }
                catch (System.Reflection.ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types.Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t) && !t.IsAbstract))
                    ((GH_AssemblyPriority)Activator.CreateInstance(type)).PriorityLoad();
                Instances.RaiseCanvasCreated(Instances.ActiveCanvas);
                Instances.DocumentEditor.Show();
            }
            return Motion.Toolbar.CustomMotionToolbar.customMotionToolbar;
        }

        /// <summary>The toolbar item of the first started button of type T.</summary>
        public static ToolStripItem Item<T>() => StartPlugin().Items.Cast<ToolStripItem>().First(i => i.Tag is T);

        /// <summary>Calls a protected On... method, as the control itself would on user input.</summary>
        public static void Raise(object target, string method, EventArgs e) =>
            target.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(target, new object[] { e });

        public static GH_Document NewDocument()
        {
            var editor = new GH_DocumentEditor { Width = 1000, Height = 700 };
            Instances.DocumentEditor = editor;
            var doc = new GH_Document();
            editor.Canvas.Document = doc;
            Instances.ActiveCanvas = editor.Canvas;
            return doc;
        }

        public static T Add<T>(this GH_Document doc, T obj, float x = 0, float y = 0) where T : IGH_DocumentObject
        {
            obj.Attributes.Pivot = new System.Drawing.PointF(x, y);
            doc.AddObject(obj, false);
            return obj;
        }

        public static GH_NumberSlider Slider(this GH_Document doc, decimal min, decimal max, decimal value) => doc.Slider(min, max, value, new GH_NumberSlider());

        public static T Slider<T>(this GH_Document doc, decimal min, decimal max, decimal value, T slider) where T : GH_NumberSlider
        {
            slider.Slider.Minimum = min;
            slider.Slider.Maximum = max;
            slider.Slider.Value = value;
            return doc.Add(slider);
        }

        /// <summary>Sets an input's persistent data, as a user typing values in would.</summary>
        public static void Set(this IGH_Component component, int input, params object[] values)
        {
            component.Params.Input[input].GetType().GetMethod("SetPersistentData").Invoke(component.Params.Input[input], new object[] { values });
            component.ExpireSolution(false);
        }

        public static List<object> Out(this IGH_Component component, int output) =>
            component.Params.Output[output].VolatileData.AllData(true).Select(g => g.ScriptVariable()).ToList();

        public static void Solve(this GH_Document doc) => doc.NewSolution(false);

        /// <summary>Clicks the last item of the object's context menu, as a user would.</summary>
        public static void ClickLastMenuItem(this GH_ActiveObject obj)
        {
            var menu = new ContextMenuStrip();
            obj.AppendAdditionalMenuItems(menu);
            menu.Items[menu.Items.Count - 1].PerformClick();
        }

        /// <summary>The drop-down menus on screen (Mono's tool strip manager keeps every tool strip).</summary>
        public static List<ToolStripDropDown> OpenDropDowns()
        {
            var all = (List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            return all.Select(w => w.Target).OfType<ToolStripDropDown>().Where(d => d.Visible).ToList();
        }

        /// <summary>Runs the action; a timer hands the first modal form it shows (message box or dialog) to the user step, which closes it.</summary>
        public static void OnModal(Action action, Action<Form> user)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (form == null) return;
                timer.Stop();
                user(form);
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); }
        }

        /// <summary>Runs the action and gives the text of the message box it shows, closed as a user would.</summary>
        public static string MessageBoxText(Action action)
        {
            string text = null;
            OnModal(action, box =>
            {
                text = (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box);
                box.Close();
            });
            return text;
        }

        /// <summary>Pumps the Windows Forms message loop, so timers and scheduled solutions run.</summary>
        public static void Pump(int milliseconds = 100)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end) { Application.DoEvents(); System.Threading.Thread.Sleep(5); }
        }
    }
}
