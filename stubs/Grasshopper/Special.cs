// Stand-in for the host (Grasshopper's special objects: sliders, groups, scribbles, graph mappers):
// only the members the plug-in calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Types;

namespace Grasshopper.GUI.Base
{
    public enum GH_SliderAccuracy { Float, Integer, Even, Odd }
    public enum GH_SliderGripDisplay { Shape, Numeric, ShapeAndText }
    public enum GH_SliderRailDisplay { Simple, Etched, Filled }

    public class GH_SliderBase
    {
        private decimal minimum = 0m, maximum = 1m, value = 0.25m;
        public event EventHandler ValueChanged;

        public GH_SliderAccuracy Type { get; set; } = GH_SliderAccuracy.Float;
        public int DecimalPlaces { get; set; } = 3;
        public decimal Minimum { get => minimum; set { minimum = value; if (maximum < minimum) maximum = minimum; Value = this.value; } }
        public decimal Maximum { get => maximum; set { maximum = value; if (minimum > maximum) minimum = maximum; Value = this.value; } }
        /// <summary>The value, held to the range and rounded to the accuracy; a change raises ValueChanged.</summary>
        public decimal Value
        {
            get => value;
            set
            {
                var v = Math.Max(minimum, Math.Min(maximum, value));
                v = Type == GH_SliderAccuracy.Float ? Math.Round(v, DecimalPlaces) : Math.Round(v);
                if (v == this.value) return;
                this.value = v;
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        // Looks of the slider, as its attributes set them.
        public RectangleF Bounds { get; set; }
        public bool DrawControlBorder { get; set; }
        public bool DrawControlBackground { get; set; }
        public bool DrawControlShadow { get; set; }
        public Color ControlEdgeColour { get; set; } = Color.Black;
        public Color ControlBackColour { get; set; } = Color.White;
        public Color TextColour { get; set; } = Color.Black;
        public Color GripEdgeColour { get; set; } = Color.Black;
        public Color GripTopColour { get; set; } = Color.White;
        public Color GripBottomColour { get; set; } = Color.White;
        public Color RailFullColour { get; set; } = Color.Black;
        public Color RailEmptyColour { get; set; } = Color.Gray;
        public GH_SliderGripDisplay GripDisplay { get; set; }
        public GH_SliderRailDisplay RailDisplay { get; set; }
        public System.Windows.Forms.Padding Padding { get; set; }

        /// <summary>Draws the rail, filled up to the value, and the grip with the value.</summary>
        public void Render(Graphics graphics)
        {
            // This stub draws with only Bounds and the colours; GripDisplay, RailDisplay, Padding
            // and the border, background and shadow flags are stored but ignored, whereas
            // Grasshopper's slider draws according to them.
            if (graphics == null || Bounds.IsEmpty) return;
            float fraction = maximum == minimum ? 0f : (float)((value - minimum) / (maximum - minimum));
            float x = Bounds.Left + fraction * Bounds.Width;
            float y = Bounds.Top + Bounds.Height / 2f;
            using (var full = new Pen(RailFullColour, 2f)) graphics.DrawLine(full, Bounds.Left, y, x, y);
            using (var empty = new Pen(RailEmptyColour, 2f)) graphics.DrawLine(empty, x, y, Bounds.Right, y);
            using (var grip = new SolidBrush(GripTopColour)) graphics.FillRectangle(grip, x - 4, Bounds.Top, 8, Bounds.Height);
            using (var text = new SolidBrush(TextColour)) graphics.DrawString(value.ToString(), Grasshopper.GUI.Canvas.GH_FontServer.Small, text, x + 5, Bounds.Top);
        }

        public decimal Epsilon => Type == GH_SliderAccuracy.Float ? (decimal)Math.Pow(10, -DecimalPlaces) : 1m;
    }
}

namespace Grasshopper.Kernel.Special
{
    using Grasshopper.GUI.Base;
    using Grasshopper.Kernel;
    using Grasshopper.Kernel.Attributes;

    /// <summary>A number slider: its value is its output data; a value change expires and solves it.</summary>
    public class GH_NumberSlider : GH_Param<GH_Number>
    {
        public GH_NumberSlider() : base(new GH_InstanceDescription("Number Slider", "Slider", "Numeric slider for single values", "Params", "Input"))
        {
            Slider.ValueChanged += (s, e) => ExpireSolution(true);
        }
        public override Guid ComponentGuid => new Guid("57da07bd-ecab-415d-9d86-af36d7073abc");
        public GH_SliderBase Slider { get; } = new GH_SliderBase();

        public override void CreateAttributes() { m_attributes = new GH_NumberSliderAttributes(this); }
        public override void CollectData() { m_data.Clear(); m_data.Append(new GH_Number((double)Slider.Value), new Data.GH_Path(0)); Phase = GH_SolutionPhase.Collected; }
    }

    public class GH_NumberSliderAttributes : GH_Attributes<GH_NumberSlider>
    {
        public GH_NumberSliderAttributes(GH_NumberSlider owner) : base(owner) { }
        protected override void Layout()
        {
            Bounds = new RectangleF(Pivot.X, Pivot.Y, 200, 20);
            Owner.Slider.Bounds = new RectangleF(Pivot.X + 60, Pivot.Y + 2, 135, 16);
        }
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects) return;
            using (var capsule = GH_Capsule.CreateTextCapsule(Bounds, Bounds, GH_Palette.Normal, Owner.NickName))
                capsule.Render(graphics, Selected, Owner.Locked, false);
            Owner.Slider.Render(graphics);
        }
    }

    /// <summary>A graph mapper: passes numbers on through its graph, mapped from its x range to its y range.</summary>
    public class GH_GraphMapper : GH_Param<GH_Number>
    {
        public GH_GraphMapper() : base(new GH_InstanceDescription("Graph Mapper", "Graph", "Represents a numeric mapping function", "Params", "Input")) { }
        public override Guid ComponentGuid => new Guid("bc984576-7aa6-491f-a91d-e444c33675a7");
        public Graphs.GH_GraphContainer Container { get; set; }
        public override void CollectData()
        {
            base.CollectData();
            if (Container == null) return;
            // The collected numbers are shared with the source, so the mapped values are new ones.
            foreach (var branch in m_data.Paths.Select(path => m_data[path]))
                for (int i = 0; i < branch.Count; i++)
                    if (branch[i] != null) branch[i] = new GH_Number(Container.ValueAt(branch[i].Value));
        }
    }

    /// <summary>A group: a box around the objects whose ids it lists.</summary>
    public class GH_Group : GH_DocumentObject
    {
        public GH_Group() : base("Group", "Group", "A group of objects", "Params", "Util") { }
        public override Guid ComponentGuid => new Guid("c552a431-af5b-46a9-a8a4-0fcbc27ef596");
        public List<Guid> ObjectIDs { get; } = new List<Guid>();
        public Color Colour { get; set; } = Color.FromArgb(150, 170, 135, 255);
        public void AddObject(Guid id) { if (!ObjectIDs.Contains(id)) ObjectIDs.Add(id); }
        public void RemoveObject(Guid id) => ObjectIDs.Remove(id);
        public override void CreateAttributes() { m_attributes = new GH_GroupAttributes(this); }
    }

    public class GH_GroupAttributes : GH_Attributes<GH_Group>
    {
        public GH_GroupAttributes(GH_Group owner) : base(owner) { }
        /// <summary>The union of the members' bounds.</summary>
        public override RectangleF Bounds
        {
            get
            {
                var doc = Owner.OnPingDocument();
                var boxes = Owner.ObjectIDs.Select(id => doc?.FindObject(id, true)).Where(o => o != null).Select(o => o.Attributes.Bounds).ToList();
                if (boxes.Count == 0) return RectangleF.Empty;
                var box = boxes.Aggregate(RectangleF.Union);
                box.Inflate(6, 6);
                return box;
            }
            set { }
        }
        protected override void Layout() { }
    }

    /// <summary>A scribble: text drawn on the canvas.</summary>
    public class GH_Scribble : GH_DocumentObject
    {
        public GH_Scribble() : base("Scribble", "Scribble", "A quick note", "Params", "Util") { }
        public override Guid ComponentGuid => new Guid("7f5c6c55-f846-4a08-9c9a-cfdc285cc6fe");
        public string Text { get; set; } = "Double click to edit";
        public Font Font { get; set; } = new Font(FontFamily.GenericSansSerif, 25f);
        public override void CreateAttributes() { m_attributes = new GH_ScribbleAttributes(this); }
    }

    public class GH_ScribbleAttributes : GH_Attributes<GH_Scribble>
    {
        public GH_ScribbleAttributes(GH_Scribble owner) : base(owner) { }
        protected override void Layout()
        {
            var size = System.Windows.Forms.TextRenderer.MeasureText(Owner.Text ?? "", Owner.Font);
            Bounds = new RectangleF(Pivot, size);
        }
    }
}

namespace Grasshopper.Kernel.Graphs
{
    public interface IGH_Graph
    {
        Guid GraphTypeID { get; }
        void PrepareForUse();
        double ValueAt(double t);
    }

    /// <summary>An ease-in, ease-out curve over the unit square.</summary>
    public class GH_BezierGraph : IGH_Graph
    {
        public Guid GraphTypeID => new Guid("7bb8b4e0-c2d4-4da8-9a9b-1d3f8c1e9f12");
        public void PrepareForUse() { }
        /// <summary>
        /// This is a fixed smoothstep curve (0 at t=0, 0.25·0.25·2.5 ≈ 0.156 at t=0.25, 0.5 at
        /// t=0.5, 1 at t=1), whereas Grasshopper's Bezier graph takes its shape from grips the user
        /// can drag.
        /// </summary>
        public double ValueAt(double t) => t * t * (3 - 2 * t);
    }

    public class GH_GraphContainer
    {
        public GH_GraphContainer(IGH_Graph graph) { Graph = graph; }
        public IGH_Graph Graph { get; set; }
        public double X0 { get; set; }
        public double X1 { get; set; } = 1;
        public double Y0 { get; set; }
        public double Y1 { get; set; } = 1;
        public double ValueAt(double x) => Y0 + (Y1 - Y0) * Graph.ValueAt((x - X0) / (X1 - X0));
    }
}
