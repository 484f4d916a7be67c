/*
 * Adds a button to the Grasshopper document editor's toolbar that groups the selected MotionSlider
 * objects under one controlling union slider, or releases them from their controllers. Setup is
 * deferred: PriorityLoad subscribes to canvas creation, and that one-shot handler builds the
 * button only if the document editor exists. A left mouse-up either extends an existing main
 * controller of a selected slider or creates a new MotionUnionSlider above the selection, with a
 * range taken from every non-union slider in the document. A right mouse-up detaches the selected
 * sliders from any controller. ShowMessage reports each outcome as a text capsule painted over the
 * canvas for about 1.5 seconds.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Motion.Animation;
using Rhino.Geometry;
using Rhino;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.Xaml.Permissions;
using GH_IO.Serialization;

namespace Motion.Toolbar
{
    public class CreateUnionSliderButton : MotionToolbarButton
    {
        protected override int ToolbarOrder => 20;

        private ToolStripButton button;

        public CreateUnionSliderButton() : base()
        {
        }

        /// <summary>
        /// The toolbar group is initialized before the button is created, and the button is fully
        /// configured by InitializeUI before AddButtonToToolbars inserts it.
        /// </summary>
        private void InitializeComponents()
        {
            this.InitializeToolbarGroup();
            this.button = new ToolStripButton();
            this.InitializeUI();
            this.AddButtonToToolbars(this.button);
        }

        /// <summary>
        /// Only the event subscription happens here; building the button waits for CanvasCreated,
        /// when the document editor can be checked.
        /// </summary>
        public override GH_LoadingInstruction PriorityLoad()
        {
            // Hook into Grasshopper's CanvasCreated event
            Instances.CanvasCreated += this.Instances_CanvasCreated;
            return GH_LoadingInstruction.Proceed;
        }

        /// <summary>
        /// Unsubscribing first makes this run once, so if the editor is null at that moment the
        /// button is never built.
        /// </summary>
        private void Instances_CanvasCreated(GH_Canvas canvas)
        {
            // Unsubscribe from the event so it won't be called again
            Instances.CanvasCreated -= this.Instances_CanvasCreated;

            GH_DocumentEditor editor = Instances.DocumentEditor;
            if (editor is null) return;

            // Build the button once the editor exists
            this.InitializeComponents();
        }

        private void InitializeUI () 
        {
            this.button.Name = "CreateUnionSliderButton";
            this.button.Size = new System.Drawing.Size(24, 24);
            this.button.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.button.Image = Properties.Resources.CreateUnionSlider;
            this.button.ToolTipText = Localization.Resources.CreateUnionSlider_Button_TooltipText;
            // MouseUp supplies MouseEventArgs, which the handler uses to branch between the left
            // and right mouse buttons.
            this.button.MouseUp += Button_MouseUp;
            this.button.AutoToolTip = false;
        }

        #region"Click Events"

        private void Button_MouseUp(object sender, MouseEventArgs e)
        {
            GH_Canvas canvas = Grasshopper.Instances.ActiveCanvas;
            if (canvas is null) return;

            // Collect selected sliders
            var sliders = new List<MotionSlider>();
            foreach (var docObj in canvas.Document.SelectedObjects())
            {
                // Union sliders are left out, so a selected union is never itself added as a
                // controlled slider.
                if (docObj is MotionSlider slider && !(docObj is MotionUnionSlider))
                    sliders.Add(slider);
            }

            // An empty selection ends here with a message, whichever mouse button was used.
            if (sliders.Count == 0)
            {
                this.ShowMessage(Localization.Resources.CreateUnionSlider_Button_Message_NoSelectedSlider);
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                // Find global Min/Max over all sliders
                var allSliders = canvas.Document.Objects
                    .OfType<MotionSlider>()
                    .Where(s => !(s is MotionUnionSlider))
                    .ToList();

                decimal globalMin = allSliders.Min(s => s.Slider.Minimum);
                decimal globalMax = allSliders.Max(s => s.Slider.Maximum);

                // If a selected slider already belongs to a main controller, that controller is
                // widened and reused instead of creating a second one.
                MotionSlider parentUnion = this.FindParentUnionSlider(sliders);

                if (parentUnion != null)
                {
                    parentUnion.SetRange(globalMin, globalMax);
                    parentUnion.IsMainController = true;

                    // Add all sliders to the existing controller, except itself
                    foreach (var s in sliders.Where(s => s != parentUnion))
                        parentUnion.AddControlledSlider(s);

                    parentUnion.ExpireSolution(true);
                    canvas.Refresh();
                    // The count passed excludes the controller, so it is the number of sliders
                    // just added.
                    this.ShowMessage(String.Format(Localization.Resources.CreateUnionSlider_Button_Message_UnionSliderIntegrated, globalMin, globalMax, sliders.Count(s => s != parentUnion)));
                }
                else
                {
                    // Create union slider
                    MotionUnionSlider unionSlider = new MotionUnionSlider(globalMin, globalMax);
                    unionSlider.CenterUnionSlider();
                    unionSlider.IsMainController = true;

                    // The new union spans the horizontal extent of the selection and sits 50 units
                    // above its top edge: sliders at X 100 (width 200) and X 150 (width 300) with
                    // top Y 40 give X 100, width 350, Y -10.
                    float minX  = sliders.Min(s => s.Attributes.Bounds.X);
                    float maxX  = sliders.Max(s => s.Attributes.Bounds.X + s.Attributes.Bounds.Width);
                    float minY  = sliders.Min(s => s.Attributes.Bounds.Y);
                    float width = maxX - minX;

                    var bounds = new RectangleF(minX, minY - 50f, width, unionSlider.Attributes.Bounds.Height);

                    unionSlider.Attributes.Bounds = bounds;
                    // The pivot is set to the top-left corner of the new bounds so the two agree.
                    unionSlider.Attributes.Pivot = new PointF(bounds.X, bounds.Y);
                    canvas.Document.AddObject(unionSlider, false, int.MaxValue);

                    // Add all selected sliders to the union
                    foreach (var s in sliders)
                        unionSlider.AddControlledSlider(s);

                    unionSlider.ExpireSolution(true);
                    canvas.Refresh();
                    this.ShowMessage(String.Format(Localization.Resources.CreateUnionSlider_Button_Message_UnionSliderCreated, globalMin, globalMax, sliders.Count));
                }

                canvas.Document.Enabled = true;
            }
            else if (e.Button == MouseButtons.Right)
            {
                // Release the selected sliders from their controllers
                foreach (var slider in sliders)
                {
                    // Uncontrolled sliders are skipped; each remaining slider is removed from
                    // every controller that has controlled sliders, not only from the first one
                    // found.
                    if (!slider.IsControlled) continue;

                    foreach (var docObj in canvas.Document.Objects)
                    {
                        if (docObj is MotionSlider controller && controller.HasControlledSliders)
                            controller.RemoveControlledSlider(slider);
                    }

                    if (slider.IsMainController)
                        slider.IsMainController = false;
                }

                // The count covers all selected sliders, including those skipped as uncontrolled.
                this.ShowMessage(String.Format(Localization.Resources.CreateUnionSlider_Button_Message_SlidersReleased, sliders.Count));
            }

            canvas.Document.Enabled = true; 
        }
        #endregion

        private void ShowMessage(string message)
        {
            var canvas = Grasshopper.Instances.ActiveCanvas;

            // A Windows Forms timer ticks on the UI thread, so the Tick handler can safely change
            // canvas event handlers.
            var timer = new System.Windows.Forms.Timer
            {
                Interval = 1500
            };

            // Define custom paint handler
            Grasshopper.GUI.Canvas.GH_Canvas.CanvasPostPaintObjectsEventHandler paintHandler = null;

            paintHandler = (sender) =>
            {
                var g = canvas.Graphics;
                if (g == null) return;

                // Resetting the transform draws in screen coordinates, so the message stays fixed
                // under pan and zoom; the saved transform is restored afterwards.
                var transform = g.Transform;
                g.ResetTransform();

                var boxSize = new SizeF(30, 30);
                float top = 20f;
                float x = boxSize.Width + 300f;
                float y = top + 30f;

                // With these numbers the box starts at (330, 50) and is 330 by 60; Inflate(6, 3)
                // turns it into (324, 47), 342 by 66.
                var box = new RectangleF(x, y, boxSize.Width + 300f, boxSize.Height + 30f);
                box.Inflate(6f, 3f);

                using (var capsule = GH_Capsule.CreateTextCapsule(box, box, GH_Palette.Blue, message))
                    capsule.Render(g, Color.Black);

                g.Transform = transform;
            };

            canvas.CanvasPostPaintObjects += paintHandler;
            canvas.Refresh();

            // On the first tick the timer stops, the paint handler is removed, a repaint erases
            // the capsule, and the timer is disposed.
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                canvas.CanvasPostPaintObjects -= paintHandler;
                canvas.Refresh();
                timer.Dispose();
            };

            timer.Start();
        }

        // Find the main controller slider whose controlled sliders contain one of the given sliders
        private MotionSlider FindParentUnionSlider(List<MotionSlider> sliders)
        {
            // An empty list returns null without touching the document.
            if (sliders.Count == 0) return null;

            foreach (var slider in sliders)
            {
                // Only controlled sliders can have a parent; the first match in selection order,
                // then document order, is returned.
                if (!slider.IsControlled) continue;

                // Search all sliders of the document
                foreach (var docObj in Grasshopper.Instances.ActiveCanvas.Document.Objects)
                {
                    if (docObj is MotionSlider union &&
                        union.IsMainController &&
                        union.GetControlledSliders().Contains(slider))
                        return union;
                }
            }

            return null;
        }

    }
}
