/*
 * Places the active Rhino view's camera location and target on the Grasshopper canvas from a
 * toolbar button. Priority loading only subscribes to canvas creation, and the first canvas event
 * builds the button when a document editor exists. A click reads the active viewport, wraps each
 * point in its own point parameter, puts them either side of the visible canvas centre, adds them
 * to the active document and starts a new solution. Any exception thrown during the click is shown
 * in a message box rather than passed on.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.Plugin;
using Motion.Toolbar;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;

namespace Motion.Toolbar
{
    // Toolbar button that reads the camera points of the active Rhino viewport and places them
    // on the canvas as two new point parameters. When no viewport is active, a message is shown.
    public class CameraPointsButton : MotionToolbarButton
    {
        #region Constructors

        public CameraPointsButton()
        {
        }

        #endregion

        #region Overrides

        private ToolStripButton cameraPointsButton;

        /// <summary>
        /// Returns a fixed 150 for the base class's ordering of toolbar buttons.
        /// </summary>
        protected override int ToolbarOrder
        {
            get => 150;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The click handler is attached only here, so the button does nothing until this method
        /// has run once.
        /// </summary>
        void InitCameraPointsToolbar()
        {
            InitializeToolbarGroup();
            this.cameraPointsButton = new ToolStripButton();
            this.cameraPointsButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.cameraPointsButton.Image = global::Motion.Properties.Resources.CameraPointsButton;
            this.cameraPointsButton.Name = "btnCameraPoints";
            this.cameraPointsButton.Size = new Size(24, 24);
            this.cameraPointsButton.ToolTipText = MotionText.CameraPointsButton_Tooltip;
            this.cameraPointsButton.Click += CameraPointsButton_Click;

            AddButtonToToolbars(this.cameraPointsButton);
        }

        public override Grasshopper.Kernel.GH_LoadingInstruction PriorityLoad()
        {
            // Building the button waits for the first canvas, and loading proceeds at once.
            Grasshopper.Instances.CanvasCreated += CameraPointsButton_CanvasCreated;

            return GH_LoadingInstruction.Proceed;
        }

        private void CameraPointsButton_CanvasCreated(GH_Canvas canvas)
        {
            // Removing the handler before anything else limits it to one run, so later canvases
            // add no duplicate button.
            Grasshopper.Instances.CanvasCreated -= CameraPointsButton_CanvasCreated;

            var editor = Grasshopper.Instances.DocumentEditor;
            // The handler is already gone, so without an editor the toolbar is never built.
            if (editor == null)
            {
                return;
            }

            // create the toolbar
            this.InitCameraPointsToolbar();
        }

        private void CameraPointsButton_Click(object sender, EventArgs e)
        {
            try
            {
                // With no open document the click does nothing, and a null ActiveCanvas throws
                // into the catch below.
                var ghDoc = Grasshopper.Instances.ActiveCanvas.Document;
                if (ghDoc == null)
                {
                    return;
                }

                RhinoView activeView = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView;

                if (activeView is null)
                {
                    MessageBox.Show(MotionText.CameraPointsButton_NoCPlane, MotionText.MotionButton_MessageCaption,
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                Point3d cameraLocation = activeView.ActiveViewport.CameraLocation;
                Point3d cameraTarget = activeView.ActiveViewport.CameraTarget;

                // Both parameters share one name, so only their position on the canvas shows which
                // point is which.
                var locationParam = new Grasshopper.Kernel.Parameters.Param_Point();
                var targetParam = new Grasshopper.Kernel.Parameters.Param_Point();
                locationParam.Name = "Point";
                targetParam.Name = "Point";
                // Attributes must exist before their pivots are set below.
                locationParam.CreateAttributes();
                targetParam.CreateAttributes();

                // Clearing first leaves exactly one point in each parameter's persistent data.
                locationParam.PersistentData.Clear();
                locationParam.PersistentData.Append(new GH_Point(cameraLocation));
                targetParam.PersistentData.Clear();
                targetParam.PersistentData.Append(new GH_Point(cameraTarget));

                var ghCanvas = Grasshopper.Instances.ActiveCanvas;
                var viewport = ghCanvas.Viewport;
                // Width and Height are integers, so halving truncates, and a width of 801 gives
                // 400 before the screen point becomes a canvas point.
                System.Drawing.PointF canvasCenter = viewport.UnprojectPoint(
                    new System.Drawing.PointF(ghCanvas.Width / 2, ghCanvas.Height / 2));

                // With a centre of (100, 200), the location sits at (100, 170), above the target
                // at (100, 230).
                locationParam.Attributes.Pivot = new System.Drawing.PointF(canvasCenter.X, canvasCenter.Y - 30f);
                targetParam.Attributes.Pivot = new System.Drawing.PointF(canvasCenter.X, canvasCenter.Y + 30f);

                ghDoc.AddObject(locationParam, false, int.MaxValue);
                ghDoc.AddObject(targetParam, false, int.MaxValue);

                ShowTemporaryMessage(
                    ghCanvas,
                    MotionText.CameraPointsButton_SelectSetter);

                // NewSolution(false) recomputes without expiring every object, so the new points
                // reach downstream components.
                ghDoc.NewSolution(false);
            }

            catch (Exception ex)
            {
                // The whole exception, stack trace included, is added to the message text.
                MessageBox.Show("Something has gone wrong... " + ex, MotionText.MotionButton_MessageCaption,
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        #endregion
    }
}
