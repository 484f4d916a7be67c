using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Motion.Animation;
using Motion.General;
using Motion.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Motion.Toolbar
{
    /// <summary>
    /// Toolbar button that navigates between event components and the components they control.
    /// </summary>
    public class JumpToAffectedComponentButton : MotionToolbarButton
    {
        protected override int ToolbarOrder => 95;

        private ToolStripButton button;

        /// <summary>
        /// The toolbar group is initialized before the button is created and added to it.
        /// </summary>
        private void SetupButton()
        {
            InitializeToolbarGroup();
            button = new ToolStripButton();

            ConfigureButton();

            // Register the button
            AddButtonToToolbars(button);
        }

        private void OnCanvasCreated(GH_Canvas canvas)
        {
            // Unsubscribe first so setup runs at most once, even if more canvases are created
            // later.
            Instances.CanvasCreated -= OnCanvasCreated;

            GH_DocumentEditor Editor = Instances.DocumentEditor;
            // The handler is already removed at this point, so without an editor the button is
            // never created for this session.
            if (Editor is null)
                return;

            SetupButton();
        }

        private void ConfigureButton()
        {
            //Setup Button
            button.Name = "JumpToAffectedComponent";
            button.Size = new Size(24, 24);
            button.DisplayStyle = ToolStripItemDisplayStyle.Image;
            button.Image = Resources.JumpToAffectedComponent;
            button.ToolTipText = "Jumps to affected event component in the canvas";

            //Register event handlers
            button.Click += OnJumpButtonClick;
            button.Enabled = true;

            GH_Canvas canvas = Instances.ActiveCanvas;
            if (canvas != null)
            {
                // Register for canvas changes (new documents, etc.)
                canvas.DocumentChanged += OnCanvasDocumentChanged;
                canvas.MouseClick += OnCanvasMouseClick;

                if (canvas.Document != null)
                {
                    canvas.Document.ObjectsDeleted += OnDocumentObjectsChanged;
                    canvas.Document.ObjectsAdded += OnDocumentObjectsChanged;
                    canvas.Document.SolutionEnd += OnSolutionEnd;
                }
            }

            // Set initial state
            UpdateButtonStates();
        }

        // Event handlers for updating button states
        private void OnCanvasMouseClick(object sender, MouseEventArgs e)
        {
            UpdateButtonStates();
        }

        private void OnSolutionEnd(object sender, GH_SolutionEventArgs e)
        {
            UpdateButtonStates();
        }

        private void OnCanvasDocumentChanged(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e)
        {
            UpdateButtonStates();

            // Register for object changes on the new document
            if (sender.Document != null)
            {
                sender.Document.ObjectsDeleted += OnDocumentObjectsChanged;
                sender.Document.ObjectsAdded += OnDocumentObjectsChanged;
            }
        }

        private void OnDocumentObjectsChanged(object sender, GH_DocObjectEventArgs e)
        {
            UpdateButtonStates();
        }

        /// <summary>
        /// Called when the jump button is clicked. Navigates from or to the event component of the selection.
        /// </summary>
        private void OnJumpButtonClick(object sender, EventArgs e)
        {
            GH_Canvas activeCanvas = Instances.ActiveCanvas;
            if (activeCanvas?.Document is null)
                return;

            // Only the first selected object is acted on. With several selected, the result
            // depends on selection order.
            IGH_DocumentObject selectedObject = activeCanvas.Document.SelectedObjects().FirstOrDefault();

            if (selectedObject is null)
                return;

            // The event-component check comes first. An event component that is also driven by
            // another event therefore jumps to its own targets, not to its parent, unless it has
            // no targets.
            if (selectedObject is Motion.Animation.EventComponent eventComponent
                && (eventComponent.sirBBTS9pH?.Any() == true || !IsControlledByEvent(eventComponent)))
            {
                // Selected component is the event component itself
                JumpToControlledComponent(eventComponent, activeCanvas);
                return;
            }

            //But we need the event component that controls the selected object
            if (IsControlledByEvent(selectedObject))
            {
                JumpToParentEvent(selectedObject, activeCanvas);
            }
        }

        /// <summary>
        /// Lets the user pick one of the components controlled by the event component and jumps to it.
        /// </summary>
        private void JumpToControlledComponent(Motion.Animation.EventComponent eventComponent, GH_Canvas canvas)
        {
            // Both a null and an empty sirBBTS9pH count as having nothing to jump to.
            if (eventComponent.sirBBTS9pH is null || !eventComponent.sirBBTS9pH.Any())
            {
                ShowTemporaryMessage(canvas, "No component selected for jumping.");
                return;
            }

            // Show selection dialog
            JumpToComponentDialog dialog = new JumpToComponentDialog(eventComponent.sirBBTS9pH);
            // The WPF dialog returns a nullable bool. Only an explicit true is treated as a
            // confirmed choice; false and null both mean cancelled.
            bool? result = dialog.ShowDialog();

            if (result == true && dialog.SelectedComponent != null)
            {
                MotilityUtils.FocusOnObject(dialog.SelectedComponent);
            }
        }

        /// <summary>
        /// Jumps to the event component that controls the given object.
        /// </summary>
        private void JumpToParentEvent(IGH_DocumentObject selectedObject, GH_Canvas canvas)
        {
            // If several event components list the same object, the first one in document order
            // wins.
            Motion.Animation.EventComponent parentEvent = canvas.Document.Objects.OfType<Motion.Animation.EventComponent>()
                .FirstOrDefault(evt => evt.sirBBTS9pH?.Contains(selectedObject) == true);

            //If no event component was found, the selected component is invalid.
            if (parentEvent is null)
            {
                ShowTemporaryMessage(canvas, "No event component found for the selected component.");
                return;
            }

            MotilityUtils.FocusOnObject(parentEvent);
        }

        /// <summary>
        /// Updates the button state based on current selection and canvas state.
        /// </summary>
        private void UpdateButtonStates()
        {
            try
            {
                GH_Canvas activeCanvas = Instances.ActiveCanvas;

                // Disable the button when there is no canvas or no open document, since a click
                // would have nothing to act on.
                if (activeCanvas?.Document is null)
                {
                    button.Enabled = false;
                    return;
                }

                List<IGH_DocumentObject> selectedObjects = activeCanvas.Document.SelectedObjects();
                if (selectedObjects is null)
                {
                    button.Enabled = false;
                    return;
                }

                // Update enabled state
                button.Enabled = selectedObjects.Any(HasJumpTarget);

                // Repaint the owning strip so the change in enabled state shows right away.
                ToolStrip owner = button.Owner;
                if (owner != null)
                {
                    owner.Invalidate();
                }
            }
            catch
            {
                // If the state check fails, the button is left enabled so it stays usable.
                button.Enabled = true;
            }
        }

        /// <summary>
        /// Checks if the selected object is an event component that controls something or is controlled by one.
        /// </summary>
        private bool HasJumpTarget(IGH_DocumentObject selectedObject)
        {
            // If it's already an event component and it controls something, it's enabled
            if (selectedObject is Motion.Animation.EventComponent eventComponent)
            {
                // Through the null-conditional, a null sirBBTS9pH gives a null count, so the
                // comparison is false and the check falls through to the driven-by-event test.
                if (eventComponent.sirBBTS9pH?.Count() > 0)
                    return true;
            }

            return IsControlledByEvent(selectedObject);
        }

        /// <summary>
        /// Checks if the object is controlled by any event component of its document.
        /// </summary>
        private bool IsControlledByEvent(IGH_DocumentObject selectedObject)
        {
            if (selectedObject is null)
                return false;

            // The object's own document is used rather than the active canvas document, so the
            // lookup matches the document the object belongs to.
            GH_Document GHDocument = selectedObject.OnPingDocument();

            if (GHDocument is null)
                return false;

            // Check if selected object is controlled by any event component
            bool isControlled = GHDocument.Objects.OfType<Motion.Animation.EventComponent>()
                .Any(evt => evt.sirBBTS9pH?.Contains(selectedObject) == true);

            return isControlled;
        }

        public override GH_LoadingInstruction PriorityLoad()
        {
            // Button creation waits for the first canvas, because the document editor and its
            // toolbars do not exist yet while plugins are loading.
            Instances.CanvasCreated += OnCanvasCreated;
            return GH_LoadingInstruction.Proceed;
        }
    }
}
