/*
 * Adds a toolbar button, once the first Grasshopper canvas exists, that sets up event wiring for
 * every selected MotionSender in one click. For each sender, the click handler simulates a left
 * double-click at the centre of the sender's bounds. It then schedules a solution callback that
 * moves the selected EventComponent and GH_GraphMapper wired to that sender into a staggered
 * column to its right, and deselects them. The callbacks share a dictionary of target positions
 * keyed by sender InstanceGuid. Any exception is shown as a temporary canvas message instead of
 * propagating.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Motion.Animation;
using Motion.Properties;

namespace Motion.Toolbar
{
    public class CreateMultipleEventsButton : MotionToolbarButton
    {
        private ToolStripButton CreateMultipleEventsToolbarButton;

        protected override int ToolbarOrder => 40;

        public override GH_LoadingInstruction PriorityLoad()
        {
            // Setting up the button is deferred to canvas creation, and Proceed lets the plugin
            // keep loading in the meantime.
            Instances.CanvasCreated += OnCanvasCreated;
            return GH_LoadingInstruction.Proceed;
        }

        private void OnCanvasCreated(GH_Canvas canvas)
        {
            // Unsubscribing first means the button is added for the first canvas only, even if
            // more canvases are created later.
            Instances.CanvasCreated -= OnCanvasCreated;
            var editor = Instances.DocumentEditor;
            // Without a document editor there is no toolbar to attach to, so no button is created.
            if (editor == null)
                return;
            InitializeButton();
        }

        private void InitializeButton()
        {
            // The toolbar group is set up before the button is built and added to the toolbars.
            InitializeToolbarGroup();
            CreateMultipleEventsToolbarButton = new ToolStripButton();
            ConfigureButton();
            AddButtonToToolbars(CreateMultipleEventsToolbarButton);
        }

        private void ConfigureButton()
        {
            CreateMultipleEventsToolbarButton.Name = "CreateMultipleEventsButton";
            CreateMultipleEventsToolbarButton.Click += OnCreateMultipleEvents;
            CreateMultipleEventsToolbarButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            CreateMultipleEventsToolbarButton.ToolTipText = "Create Multiple Events";
            CreateMultipleEventsToolbarButton.Size = new Size(24, 24);
            CreateMultipleEventsToolbarButton.Image = Resources.CreateMultipleEvents;
        }

        private void OnCreateMultipleEvents(object sender, EventArgs e)
        {
            try
            {
                var ghCanvas = Instances.ActiveCanvas;
                if (ghCanvas == null || ghCanvas.Document == null)
                    return;

                // Selected objects of any other type are ignored.
                var selectedSenders = ghCanvas.Document.SelectedObjects()
                    .Where(obj => obj is MotionSender)
                    .Cast<MotionSender>()
                    .ToList();

                if (!selectedSenders.Any())
                {
                    ShowTemporaryMessage(ghCanvas,
                        "Please select one or more Motion Senders.");
                    return;
                }

                // This is filled for every sender in the loop before any scheduled callback runs,
                // because each callback is delayed and fires only after this click handler
                // returns.
                var targetPositions = new Dictionary<Guid, PointF>();
                for (int i = 0; i < selectedSenders.Count; i++)
                {
                    var motionSender = selectedSenders[i];
                    var attributes = motionSender.Attributes as RemoteParamAttributes;
                    // Senders whose attributes are not RemoteParamAttributes are skipped and get
                    // no entry in targetPositions.
                    if (attributes == null)
                        continue;

                    var position = attributes.Pivot;
                    // The column sits 300 units right of the sender, and each later sender is
                    // dropped 120 units further down. For example, the sender at index 2 with
                    // pivot (100,50) gets a target of (400,290).
                    position = new PointF(position.X + 300, position.Y + i * 120);

                    targetPositions[motionSender.InstanceGuid] = position;

                    // Each bounds component is truncated to int before halving. This integer point
                    // is used as the simulated click location.
                    var centerX = (int)attributes.Bounds.X + (int)attributes.Bounds.Width / 2;
                    var loc = new Point(centerX, (int)attributes.Bounds.Y + (int)attributes.Bounds.Height / 2);
                    // The event is a left-button double-click (click count 2) with zero wheel
                    // delta.
                    var arguments = new GH_CanvasMouseEvent(loc, ghCanvas.Viewport.UnprojectPoint(loc), MouseButtons.Left, 2, 0);
                    attributes.RespondToMouseDoubleClick(ghCanvas, arguments);
                    // The callback runs after the double-click has added the new components, so
                    // they are looked up by selection and by their wires from this iteration's
                    // sender, which the callback closes over, rather than by reference.
                    ghCanvas.Document.ScheduleSolution(5, doc =>
                    {
                        // Only objects still selected and fed by this sender (the event directly,
                        // the mapper through it) are moved, and each moved one is deselected.
                        var objs = doc.Objects
                            .Where(obj => obj.Attributes.Selected)
                            .OrderByDescending(obj => obj.InstanceGuid)
                            .ToList();

                        foreach (var obj in objs)
                        {
                            bool found = targetPositions.TryGetValue(motionSender.InstanceGuid, out PointF targetPos);

                            if (found)
                            {
                                var eventObject = obj as EventComponent;
                                // An event component matches only if its first input is wired
                                // directly to this sender. Using the earlier example, it moves to
                                // (400,300), 10 units below the target.
                                if (eventObject != null && eventObject.Params.Input[0].Sources.Contains(motionSender))
                                {
                                    eventObject.Attributes.Pivot = new PointF(
                                        targetPos.X, targetPos.Y + 10);
                                    eventObject.Attributes.Selected = false;
                                }
                                else
                                {
                                    var mapper = obj as GH_GraphMapper;
                                    // A mapper matches if any of its sources belongs to an
                                    // EventComponent whose first input is this sender. Using the
                                    // earlier example, it moves to (500,225).
                                    if (mapper != null && mapper.Sources.Any(s => s.Attributes.GetTopLevel.DocObject is EventComponent ev
                                        && ev.Params.Input[0].Sources.Contains(motionSender)))
                                    {
                                        mapper.Attributes.Pivot = new PointF(
                                            targetPos.X + 100, targetPos.Y - 65);
                                        mapper.Attributes.Selected = false;
                                    }
                                }
                            }
                        }

                        // The canvas is redrawn so the moved pivots show immediately.
                        Instances.ActiveCanvas.Refresh();
                    });
                }
            }
            catch (Exception ex)
            {
                // A newline is placed before the exception message in the temporary canvas
                // message.
                ShowTemporaryMessage(Instances.ActiveCanvas, $"\n{ex.Message}");
            }
        }
    }
}
