/*
 * Adds a toolbar button that opens the Scribble editor window for the active Grasshopper document.
 * As with the range selector, PriorityLoad only subscribes to canvas creation. The first canvas
 * then triggers a one-time build of the button, provided a document editor exists.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Motion.Animation;
using Motion.Properties;
using Motion.Windows;
using System;
using System.Windows.Forms;

namespace Motion.Toolbar
{
    public class ScribbleControlButton : MotionToolbarButton
    {
        private ToolStripButton scribbleControlButton;
        /// <summary>
        /// Ordering key for the base class, one below the range selector's 91.
        /// </summary>
        protected override int ToolbarOrder => 90;

        public ScribbleControlButton()
        {
        }

        private void InitializeComponent()
        {
            //Initialize toolbar group
            InitializeToolbarGroup();

            //Create main button
            scribbleControlButton = new ToolStripButton();

            //Setup buttons
            SetupButtons();

            // Add to toolbars
            AddButtonToToolbars(scribbleControlButton);
        }

        public override GH_LoadingInstruction PriorityLoad()
        {
            Instances.CanvasCreated += OnCanvasCreated;
            return GH_LoadingInstruction.Proceed;
        }

        private void OnCanvasCreated(GH_Canvas canvas)
        {
            // The handler is removed at once, so the button is built for the first canvas only.
            Instances.CanvasCreated -= OnCanvasCreated; // Unsubscribe

            GH_DocumentEditor grasshopperEditor = Instances.DocumentEditor;
            if (grasshopperEditor == null)
            {
                return;
            }
            InitializeComponent();
        }

        private void SetupButtons()
        {
            // Main scribble control button
            scribbleControlButton.Name = "ScribbleControlButton";
            scribbleControlButton.Click += OnScribbleControlButtonClick;
            scribbleControlButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            scribbleControlButton.Image = Properties.Resources.AddScribble;
            scribbleControlButton.Size = new System.Drawing.Size(24, 24);
            scribbleControlButton.ToolTipText = "Open Scribble editor to Create a new animation or Create a new Slider to control an animation.";
        }

        private void OnScribbleControlButtonClick(object sender, EventArgs e)
        {
            try
            {
                // The window receives the active document and is shown modally, which blocks the
                // canvas until it closes.
                var window = new ScribbleControlWPF(Instances.ActiveCanvas.Document);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                // Errors from creating or running the window, such as having no active canvas, end
                // up here as a warning.
                Tools.Warning($"An error occurred: {ex.Message}");
            }
        }
    }
}
