using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace Motion.UI
{
    /// <summary>
    /// Component attributes with a button under the component. A left click calls back with
    /// isExport = true, a right click with isExport = false.
    /// </summary>
    public class MotionButton : GH_ComponentAttributes
    {
        readonly Bitmap _image;
        readonly Bitmap _tip;
        readonly Action<object, GH_CanvasMouseEvent, bool> _callback;
        RectangleF _buttonBounds;

        public MotionButton(IGH_Component owner, Bitmap image, Bitmap tip, Action<object, GH_CanvasMouseEvent, bool> callback) : base(owner)
        {
            _image = image;
            _tip = tip;
            _callback = callback;
        }

        /// <summary>
        /// The component box grows by 22 pixels at the bottom; the button fills that strip.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();
            var bounds = GH_Convert.ToRectangle(Bounds);
            bounds.Height += 22;
            var button = bounds;
            button.Y = button.Bottom - 22;
            button.Height = 22;
            button.Inflate(-2, -2);
            Bounds = bounds;
            _buttonBounds = button;
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel != GH_CanvasChannel.Objects) return;
            using (var capsule = GH_Capsule.CreateCapsule(_buttonBounds, GH_Palette.Black))
                capsule.Render(graphics, Selected, Owner.Locked, false);
            // The image is drawn square, as high as the button, in its middle.
            var size = _buttonBounds.Height;
            graphics.DrawImage(_image, _buttonBounds.X + (_buttonBounds.Width - size) / 2, _buttonBounds.Y, size, size);
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (_buttonBounds.Contains(e.CanvasLocation) && (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right))
            {
                _callback(sender, e, e.Button == MouseButtons.Left);
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e)
        {
            base.SetupTooltip(canvasPoint, e);
            if (_buttonBounds.Contains(canvasPoint)) e.Diagram = _tip;
        }
    }
}
