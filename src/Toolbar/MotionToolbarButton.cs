using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Motion.Toolbar
{
    /// <summary>
    /// Base of the plug-in's toolbar buttons: each puts its item on the custom toolbar, in the
    /// place its order gives.
    /// </summary>
    public abstract class MotionToolbarButton : GH_AssemblyPriority
    {
        /// <summary>
        /// Place of the button on the toolbar; lower orders come first.
        /// </summary>
        protected abstract int ToolbarOrder { get; }

        /// <summary>
        /// Sets up the custom toolbar the buttons are grouped on.
        /// </summary>
        protected void InitializeToolbarGroup()
        {
            ToolStrip toolbar = CustomMotionToolbar.customMotionToolbar;
            toolbar.GripStyle = ToolStripGripStyle.Hidden;
            toolbar.ImageScalingSize = new Size(24, 24);
        }

        /// <summary>
        /// Tags the item with this button and inserts it on the custom toolbar after the buttons
        /// of lower or equal order.
        /// </summary>
        protected void AddButtonToToolbars(ToolStripItem item)
        {
            item.Tag = this;
            ToolStripItemCollection items = CustomMotionToolbar.customMotionToolbar.Items;
            int index = items.Cast<ToolStripItem>().Count(i => i.Tag is MotionToolbarButton b && b.ToolbarOrder <= ToolbarOrder);
            items.Insert(index, item);
        }

        protected virtual void OnButtonClicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Paints the message on the canvas for 1.5 seconds, then removes it and repaints.
        /// </summary>
        protected void ShowTemporaryMessage(GH_Canvas canvas, string message)
        {
            if (canvas == null) return;

            GH_Canvas.CanvasPostPaintObjectsEventHandler paintHandler = sender =>
            {
                Graphics g = canvas.Graphics;
                if (g == null) return;

                // Drawn in screen coordinates, so it stays in place however the canvas is zoomed.
                var transform = g.Transform;
                g.ResetTransform();
                var box = new RectangleF(330f, 50f, 330f, 60f);
                using (var capsule = GH_Capsule.CreateTextCapsule(box, box, GH_Palette.Blue, message))
                    capsule.Render(g, Color.Black);
                g.Transform = transform;
            };

            canvas.CanvasPostPaintObjects += paintHandler;
            canvas.Refresh();

            var timer = new Timer { Interval = 1500 };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                canvas.CanvasPostPaintObjects -= paintHandler;
                canvas.Refresh();
                timer.Dispose();
            };
            timer.Start();
        }
    }
}
