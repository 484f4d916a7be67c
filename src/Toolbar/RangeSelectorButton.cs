/*
 * Adds a toolbar button that lets the user pick one of the time intervals chosen by MotionSender
 * objects on the canvas, then drops a TimeInterval component linked to that sender. Setup is
 * deferred: PriorityLoad only hooks canvas creation, and the button is built and added when the
 * first canvas appears. A click scans the document for intervals, shows a modal picker, and on
 * confirmation places, wires and recomputes the new component.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Motion.Animation;
using Motion.Properties;
using Motion.Views;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Motion.Toolbar
{
    public class RangeSelectorButton : MotionToolbarButton
    {
        private ToolStripButton rangeSelectorButton;
        /// <summary>
        /// Ordering key handed to the base class; the scribble button uses 90.
        /// </summary>
        protected override int ToolbarOrder => 91;

        public RangeSelectorButton()
        {
        }

        /// <summary>
        /// The order matters: the toolbar group must exist and the button must be configured before
        /// it is added to the toolbars.
        /// </summary>
        private void InitializeComponent()
        {
            //Initialize toolbar group
            InitializeToolbarGroup();

            //Create main button
            rangeSelectorButton = new ToolStripButton();

            //Setup buttons
            SetupButtons();

            // Add to toolbars
            AddButtonToToolbars(rangeSelectorButton);
        }

        public override GH_LoadingInstruction PriorityLoad()
        {
            // The toolbar UI does not exist yet at load time, so building the button waits until a
            // canvas is created.
            Instances.CanvasCreated += OnCanvasCreated;
            return GH_LoadingInstruction.Proceed;
        }

        private void OnCanvasCreated(GH_Canvas canvas)
        {
            // Unsubscribing first makes this run once, so later canvases do not add duplicate
            // buttons.
            Instances.CanvasCreated -= OnCanvasCreated; // Unsubscribe

            GH_DocumentEditor grasshopperEditor = Instances.DocumentEditor;
            // Without a document editor there is no toolbar to attach to, so the button is simply
            // never created.
            if (grasshopperEditor == null)
            {
                return;
            }
            InitializeComponent();
        }

        private void SetupButtons()
        {
            // Main Range Selector button
            rangeSelectorButton.Name = "RangeSelectorButton";
            rangeSelectorButton.Click += OnRangeSelectorButtonClick;
            rangeSelectorButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            rangeSelectorButton.Image = Properties.Resources.RangeSelector;
            rangeSelectorButton.Size = new Size(24, 24);
            rangeSelectorButton.ToolTipText = "Open range selector editor (Select time interval first)";
        }

        private void OnRangeSelectorButtonClick(object sender, EventArgs e)
        {
            try
            {
                GH_Document doc = Instances.ActiveCanvas.Document;
                if (doc == null) return;

                // A set, so several senders on the same interval produce a single entry in the
                // dialog.
                var connected = new HashSet<string>();
                foreach (IGH_DocumentObject obj in doc.Objects)
                {
                    if (obj is MotionSender senderObject)
                    {
                        string timeIntervalStr = senderObject.SelectedTimeIntervalStr;
                        connected.Add(timeIntervalStr);
                    }
                }

                bool hasNoConnections = !Enumerable.Any(connected);

                // This happens when no MotionSender is on the canvas; the user gets a message
                // instead of an empty picker.
                if (hasNoConnections)
                {
                    MessageBox.Show("Please select a time interval to use the range selector.", "Range Selector", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // Create and show the range selector dialog with only the connected time intervals
                var rangeSelectorDialog = new RangeSelectorDialog(connected);
                // The dialog is modal, so execution pauses here until it closes.
                rangeSelectorDialog.ShowDialog();

                if (rangeSelectorDialog.IsConfirmed)
                {
                    var timeInterval = new TimeInterval();

                    GH_Canvas canvas = Instances.ActiveCanvas;
                    GH_Viewport viewport = canvas.Viewport;
                    // This is the centre of the canvas control in screen pixels, using integer
                    // halves: 801 by 600 gives (400, 300). UnprojectPoint converts it to canvas
                    // coordinates, so the new component appears in view.
                    var viewportLocation = new PointF(canvas.Width / 2, canvas.Height / 2);
                    var location = viewport.UnprojectPoint(viewportLocation);
                    timeInterval.Attributes.Pivot = location;

                    // When several senders share the chosen interval, the first one in document
                    // order becomes the source.
                    var senders = Enumerable.Where(Enumerable.OfType<MotionSender>(doc.Objects), s => s.SelectedTimeIntervalStr == rangeSelectorDialog.SelectedTimeIntervalStr);
                    var motionSender = Enumerable.FirstOrDefault(senders);

                    // The component is placed in the document before its first input is connected
                    // to the chosen sender, and that wire is then hidden.
                    doc.AddObject(timeInterval, true, int.MaxValue);
                    timeInterval.Params.Input[0].AddSource(motionSender);
                    timeInterval.Params.Input[0].WireDisplay = GH_ParamWireDisplay.hidden;
                    // Passing false recomputes only expired objects, so the new component is
                    // evaluated without recomputing the whole definition.
                    doc.NewSolution(false);
                }
            }

            catch (Exception ex)
            {
                // Any failure in the click handler is shown as a warning instead of propagating
                // into the Grasshopper UI.
                Tools.Warning($"An error occurred: {ex.Message}");
            }
        }
    }
}
