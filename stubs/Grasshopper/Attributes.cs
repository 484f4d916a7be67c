// Stand-in for the host (Grasshopper's canvas attributes): only the members the plug-in calls.
// Attributes keep a pivot and bounds, lay out their object and draw it with System.Drawing.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel
{
    public enum GH_ObjectResponse { Ignore, Handled, Capture, Release }

    public interface IGH_Attributes
    {
        IGH_DocumentObject DocObject { get; }
        IGH_Attributes Parent { get; set; }
        IGH_Attributes GetTopLevel { get; }
        PointF Pivot { get; set; }
        RectangleF Bounds { get; set; }
        bool Selected { get; set; }
        PointF InputGrip { get; }
        PointF OutputGrip { get; }
        void ExpireLayout();
        void PerformLayout();
        void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel);
        GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e);
        void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e);
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }

    public abstract class GH_Attributes<T> : IGH_Attributes where T : IGH_DocumentObject
    {
        private bool layoutExpired = true;
        protected GH_Attributes(T owner) { Owner = owner; }

        public T Owner { get; }
        public IGH_DocumentObject DocObject => Owner;
        public IGH_Attributes Parent { get; set; }
        public IGH_Attributes GetTopLevel => Parent == null ? this : Parent.GetTopLevel;
        public virtual PointF Pivot { get; set; }
        public virtual RectangleF Bounds { get; set; }
        public virtual bool Selected { get; set; }
        public virtual PointF InputGrip => new PointF(Bounds.Left, (Bounds.Top + Bounds.Bottom) / 2);
        public virtual PointF OutputGrip => new PointF(Bounds.Right, (Bounds.Top + Bounds.Bottom) / 2);

        public void ExpireLayout() { layoutExpired = true; }
        public void PerformLayout() { if (!layoutExpired) return; Layout(); layoutExpired = false; }
        protected virtual void Layout() { Bounds = new RectangleF(Pivot.X, Pivot.Y, 50, 20); }

        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel)
        {
            PerformLayout();
            Render(canvas, canvas.Graphics, channel);
        }
        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires) RenderIncomingWires(canvas.Painter, Enumerable.Empty<IGH_Param>(), GH_ParamWireDisplay.@default);
            if (channel != GH_CanvasChannel.Objects) return;
            using (var capsule = GH_Capsule.CreateTextCapsule(Bounds, Bounds, GH_Palette.Normal, DocObject.NickName))
                capsule.Render(graphics, Selected, Owner is IGH_ActiveObject a && a.Locked, false);
        }
        protected void RenderIncomingWires(GH_Painter painter, System.Collections.Generic.IEnumerable<IGH_Param> sources, GH_ParamWireDisplay style)
        {
            foreach (var source in sources)
                painter.DrawConnection(source.Attributes.OutputGrip, InputGrip, GH_WireDirection.right, GH_WireDirection.left, Selected, source.Attributes.Selected, GH_WireType.generic);
        }

        public virtual GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            e.Title = DocObject.Name;
            e.Text = DocObject.Description;
        }

        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetDouble("PivotX", Pivot.X);
            writer.SetDouble("PivotY", Pivot.Y);
            return true;
        }
        public virtual bool Read(GH_IReader reader)
        {
            if (reader.ItemExists("PivotX")) Pivot = new PointF((float)reader.GetDouble("PivotX"), (float)reader.GetDouble("PivotY"));
            return true;
        }
    }
}

namespace Grasshopper.Kernel.Attributes
{
    using Grasshopper.Kernel;

    public class GH_ComponentAttributes : GH_Attributes<IGH_Component>
    {
        public GH_ComponentAttributes(IGH_Component owner) : base(owner) { }

        /// <summary>A box for the component with its inputs stacked on the left and outputs on the right.</summary>
        protected override void Layout()
        {
            int rows = Math.Max(1, Math.Max(Owner.Params.Input.Count, Owner.Params.Output.Count));
            // In this stub every component box is 120 wide and 20 high per row of its longer
            // parameter list, whatever the names; Grasshopper measures the parameter names and the
            // component's icon or name to size the box.
            Bounds = new RectangleF(Pivot.X, Pivot.Y, 120, rows * 20);
            LayoutInputParams(Owner, Bounds);
            LayoutOutputParams(Owner, Bounds);
        }
        public static void LayoutInputParams(IGH_Component owner, RectangleF componentBox)
        {
            for (int i = 0; i < owner.Params.Input.Count; i++)
            {
                var p = owner.Params.Input[i].Attributes;
                // Each parameter box here is a fixed 30 by 20 beside the component; Grasshopper
                // widens the parameter boxes to fit their names.
                p.Pivot = new PointF(componentBox.Left - 30, componentBox.Top + i * 20);
                p.Bounds = new RectangleF(componentBox.Left - 30, componentBox.Top + i * 20, 30, 20);
            }
        }
        public static void LayoutOutputParams(IGH_Component owner, RectangleF componentBox)
        {
            for (int i = 0; i < owner.Params.Output.Count; i++)
            {
                var p = owner.Params.Output[i].Attributes;
                p.Pivot = new PointF(componentBox.Right, componentBox.Top + i * 20);
                p.Bounds = new RectangleF(componentBox.Right, componentBox.Top + i * 20, 30, 20);
            }
        }
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires)
                foreach (var p in Owner.Params.Input) ((GH_LinkedParamAttributes)p.Attributes).RenderWires(canvas);
            base.Render(canvas, graphics, channel);
        }
    }

    public class GH_LinkedParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_LinkedParamAttributes(IGH_Param owner, IGH_Attributes parent) : base(owner) { Parent = parent; }
        internal void RenderWires(GH_Canvas canvas) => RenderIncomingWires(canvas.Painter, Owner.Sources, Owner.WireDisplay);
    }

    public class GH_FloatingParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_FloatingParamAttributes(IGH_Param owner) : base(owner) { }
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires) RenderIncomingWires(canvas.Painter, Owner.Sources, Owner.WireDisplay);
            else base.Render(canvas, graphics, channel);
        }
    }
}
