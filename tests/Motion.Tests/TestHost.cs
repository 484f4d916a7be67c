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
        public static GH_Document NewDocument()
        {
            var editor = new GH_DocumentEditor();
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

        public static GH_NumberSlider Slider(this GH_Document doc, decimal min, decimal max, decimal value, GH_NumberSlider slider = null)
        {
            slider = slider ?? new GH_NumberSlider();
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

        /// <summary>Pumps the Windows Forms message loop, so timers and scheduled solutions run.</summary>
        public static void Pump(int milliseconds = 100)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end) { Application.DoEvents(); System.Threading.Thread.Sleep(5); }
        }
    }
}
