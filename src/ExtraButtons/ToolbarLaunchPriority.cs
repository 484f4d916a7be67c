using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Motion.Toolbar;
using System.Windows;
using System.Windows.Controls;
using System.Linq; // For LINQ methods

namespace ExtraButtons
{
    /// <summary>
    /// Initializes the custom toolbar UI elements when the Grasshopper application loads.
    /// </summary>
    public class ToolbarLaunchPriority : GH_AssemblyPriority
    {
        /// <summary>
        /// Runs while Grasshopper loads assemblies, before any canvas exists, so UI work is
        /// deferred to canvas creation.
        /// </summary>
        public override GH_LoadingInstruction PriorityLoad()
        {
            Instances.CanvasCreated += LaunchCustomUI;
            return GH_LoadingInstruction.Proceed;
        }

        /// <summary>
        /// Hook this function to the CanvasCreated event.
        /// Triggered when the first Canvas is loaded.
        /// </summary>
        /// <param name="canvas">GH_Canvas that is being loaded.</param>
        private void LaunchCustomUI(GH_Canvas canvas)
        {
            // Remove the event handler that triggered this method, free up resources.
            Instances.CanvasCreated -= LaunchCustomUI;

            // The canvas can exist before the document editor window does, so the editor may still
            // be null here.
            GH_DocumentEditor editor = Instances.DocumentEditor;
            if (editor == null)
            {
                // Yikes, there's no active document editor available.
                // We can't find an active document editor, we'll have to wait for something 
                // to happen (select a new tab in the main window for example).
                Instances.ActiveCanvas.DocumentChanged += EventProxyForDocChanged;
                return;
            }

            // The active document editor is available already, let's show some UI.
            ShowCustomUI(editor);
        }

        /// <summary>
        /// Unhooks itself on the first call, so a null editor at this point means the toolbar is
        /// never shown.
        /// </summary>
        private void EventProxyForDocChanged(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e)
        {
            // We only wanted to wait for the first change event
            Instances.ActiveCanvas.DocumentChanged -= EventProxyForDocChanged;

            GH_DocumentEditor editor = Instances.DocumentEditor;
            if (editor == null)
            {
                return;
            }

            // The active document editor is available now, let's show some UI.
            ShowCustomUI(editor);
        }

        private void ShowCustomUI(GH_DocumentEditor editor)
        {
            // Create an instance of the custom motion toolbar
            CustomMotionToolbar customMotionToolbar = new CustomMotionToolbar();

            // Set the desired position to Left
            CustomMotionToolbar.SetPosition(ToolbarPosition.Left);

            // The toolbar is added to the editor's first child control, so that control must
            // already exist. The new local instance is not the one added; the static
            // customMotionToolbar is.
            editor.Controls[0].Controls.Add(CustomMotionToolbar.customMotionToolbar);
        }
    }
}
