/*
 * Adds a checkable toolbar button that lets the user pick a Grasshopper canvas object by clicking
 * its geometry in the Rhino viewport. When the button is checked, FindAllObjects builds one
 * bounding box per visible preview object and merges them into a single mesh, which DrawPreview
 * paints in every viewport while a 50 ms timer pulses its colour. The same timer polls the left
 * mouse button. On a press it casts a ray through the cursor, CalculateClosestHit picks a box, and
 * SelectObject zooms the canvas to the matching object and selects it. The timer and the display
 * handlers share _clickFinderActive, boxMesh and clickFinderMaterial, so both shutdown paths clear
 * them together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Timer = System.Windows.Forms.Timer;
using Motion.Properties;
using Point3d = Rhino.Geometry.Point3d;

namespace Motion.Toolbar
{
    /// <summary>
    /// Implements IGH_PreviewObject so ClippingBox can report the highlighted region. The shading
    /// itself is drawn by the DrawForeground handler, not by the two Draw methods.
    /// </summary>
    public class ClickFinderButton : MotionToolbarButton, IGH_PreviewObject
    {
        ToolStripButton ClickFinderButtonToolbarButton;
        private bool _clickFinderActive = false;
        /// <summary>
        /// Index-aligned with allBoundingBoxes: the object at position i owns the box at position
        /// i, which is how a hit index from CalculateClosestHit becomes a canvas object.
        /// </summary>
        private List<IGH_DocumentObject> allObjects;
        private List<BoundingBox> allBoundingBoxes;
        /// <summary>
        /// Every box appended into one mesh so one shaded draw and one wire draw cover them all;
        /// set to null whenever the mode is switched off.
        /// </summary>
        private Mesh boxMesh;
        private Rhino.Display.DisplayMaterial clickFinderMaterial;
        private Color clickFinderColor;
        private Timer clickFinderTimer;

        protected override int ToolbarOrder => 60;

        public bool Hidden { get; set; }

        public bool IsPreviewCapable => true;

        /// <summary>
        /// Empty while no mesh exists, i.e. before the first activation and after each shutdown.
        /// </summary>
        public BoundingBox ClippingBox => boxMesh != null ? boxMesh.GetBoundingBox(true) : BoundingBox.Empty;

        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
        }

        public void DrawViewportWires(IGH_PreviewArgs args)
        {
        }

        private void InitializeClickFinderButton()
        {
            InitializeToolbarGroup();

            //Create "Click Finder" button
            ClickFinderButtonToolbarButton = new ToolStripButton();
            ConfigureClickFinderButton();
            AddButtonToToolbars(ClickFinderButtonToolbarButton);

            // Each 50 ms tick, about twenty a second, both checks the mouse and advances the
            // colour pulse.
            clickFinderTimer = new Timer { Interval = 50 };
            clickFinderTimer.Tick += ClickFinder;
        }

        public override GH_LoadingInstruction PriorityLoad()
        {

            // Initialization is deferred until a canvas exists, because the button is added to the
            // editor's toolbars.
            Grasshopper.Instances.CanvasCreated += OnCanvasCreated;

            return GH_LoadingInstruction.Proceed;
        }

        private void OnCanvasCreated(GH_Canvas canvas)
        {
            // Unsubscribing first makes this run once; if the editor is still null the method
            // returns and no button is created, with no retry.
            Grasshopper.Instances.CanvasCreated -= OnCanvasCreated;

            var editor = Instances.DocumentEditor;

            if (editor == null) return;

            InitializeClickFinderButton();
        }

        //Initializes Click Finder Button
        private void ConfigureClickFinderButton()
        {
            SetClickFinderButtonProperties();
            SetClickFinderButtonBehaviors();
            SetClickFinderButtonEvents();
        }

        //Sets "Click Finder" Button properties
        private void SetClickFinderButtonProperties()
        {
            ClickFinderButtonToolbarButton.ToolTipText = "Click Finder";
            ClickFinderButtonToolbarButton.Size = new System.Drawing.Size(24, 24);
            ClickFinderButtonToolbarButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            ClickFinderButtonToolbarButton.Image = Resources.ClickFinder;
        }

        //Sets button behavior
        private void SetClickFinderButtonBehaviors()
        {
            ClickFinderButtonToolbarButton.CheckOnClick = true;
        }

        //Set button events
        private void SetClickFinderButtonEvents()
        {
            ClickFinderButtonToolbarButton.Click += ToggleClickFinderMode;
        }

        //Initializes and enables click finder mode
        public void ToggleClickFinderMode(object sender, EventArgs e)
        {
            // With CheckOnClick set, Checked has already been flipped by the time Click fires, so
            // it holds the new mode.
            _clickFinderActive = ClickFinderButtonToolbarButton.Checked;

            if (_clickFinderActive)
            {
                // Runs before the timer starts, so the first tick finds allObjects and
                // allBoundingBoxes filled.
                FindAllObjects();
                clickFinderTimer.Start();

                // This opaque-looking material is replaced on the first tick without a click, when
                // the pulse takes over.
                clickFinderMaterial = new Rhino.Display.DisplayMaterial(System.Drawing.Color.FromArgb(128, 255, 255), 0.3);
                clickFinderColor = System.Drawing.Color.FromArgb(128, 255, 255);

                Rhino.RhinoDoc.ActiveDoc.Views.Redraw();

                // These are static pipeline events, so the handlers are attached once and apply to
                // every viewport.
                DisplayPipeline.CalculateBoundingBox += GetBoundingBox;
                DisplayPipeline.DrawForeground += DrawPreview;
            }

            else
            {
                clickFinderTimer.Stop();

                // The pipeline events are static, so without removing these handlers the boxes
                // would keep drawing after the mode is off.
                DisplayPipeline.CalculateBoundingBox -= GetBoundingBox;
                DisplayPipeline.DrawForeground -= DrawPreview;

                boxMesh = null;
                clickFinderMaterial = null;
                Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
            }
        }

        private void ClickFinder(object sender, EventArgs e)
        {
            // Polls the global button state rather than handling a canvas event, so a press
            // anywhere counts; FindClickedObject then discards cursors outside the active view.
            if (Control.MouseButtons == MouseButtons.Left)
            {
                bool cursorInView = FindClickedObject(out Line line);

                if (cursorInView == false) return;

                int hitIndex = CalculateClosestHit(line);

                if (hitIndex >= 0)
                {
                    // Only a real hit ends the mode; a click on empty space leaves it running.
                    SelectObject(allObjects[hitIndex]);

                    // Setting Checked in code does not raise Click, so the mode is shut down by
                    // hand here, display handlers included.
                    ClickFinderButtonToolbarButton.Checked = false;
                    _clickFinderActive = false;
                    clickFinderTimer.Stop();
                    DisplayPipeline.CalculateBoundingBox -= GetBoundingBox;
                    DisplayPipeline.DrawForeground -= DrawPreview;
                    boxMesh = null;
                    clickFinderMaterial = null;

                    Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
                    if (doc != null)
                    {
                        doc.Views.Redraw();
                    }
                }
            }
            else
            {
                //pulses the preview colour over time
                int alpha = Convert.ToInt32(255 * DateTime.Now.Millisecond / 1000.0);

                // alpha follows the millisecond part of the clock, rising from 0 to 254 over each
                // second and then dropping back; at 500 ms, 255 * 500 / 1000.0 = 127.5, which
                // Convert.ToInt32 rounds to 128.
                clickFinderMaterial = new Rhino.Display.DisplayMaterial(Color.FromArgb(alpha, 255, 255), 0.95);
                clickFinderColor = System.Drawing.Color.FromArgb(alpha, 128, 255, 255);

                Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
                if (doc != null)
                {
                    doc.Views.Redraw();
                }
            }
        }

        private void FindAllObjects()
        {
            // Rebuilt on each activation, so boxes reflect the current solution data.
            allObjects = new List<IGH_DocumentObject>();
            allBoundingBoxes = new List<BoundingBox>();
            boxMesh = new Mesh();

            foreach (IGH_DocumentObject documentObject in Instances.ActiveCanvas.Document.Objects)
            {
                // Objects with hidden previews get no box and cannot be picked.
                if (documentObject is IGH_PreviewObject previewObject && previewObject.Hidden == false)
                {
                    allObjects.Add(documentObject);

                    List<Point3d> points = new List<Point3d>();

                    // For components only output data is measured; inputs are ignored.
                    if (documentObject is IGH_Component component)
                    {
                        foreach (IGH_Param outputParam in component.Params.Output)
                        {
                            foreach (IGH_Goo goo in outputParam.VolatileData.AllData(true)) CollectPoints(goo, points);
                        }
                    }
                    else if (documentObject is IGH_Param param)
                    {
                        foreach (IGH_Goo goo in param.VolatileData.AllData(true)) CollectPoints(goo, points);
                    }

                    BoundingBox bbox;

                    if (points.Count > 0)
                    {
                        bbox = new BoundingBox(points);
                    }
                    else
                    {
                        // Used when the object holds none of the geometry types CollectPoints
                        // reads.
                        bbox = previewObject.ClippingBox;
                    }

                    // Flat or point-sized boxes are grown so the ray can hit them: a single point
                    // gives volume 0, and Inflate(1.0) turns it into a 2 × 2 × 2 cube of volume 8.
                    if (bbox.Volume < 0.1)
                    {
                        bbox.Inflate(1.0);
                    }

                    allBoundingBoxes.Add(bbox);

                    // A box whose mesh fails is still kept in allBoundingBoxes, so it stays
                    // pickable and the indices stay aligned; it just isn't drawn.
                    Mesh mesh = Mesh.CreateFromBox(bbox, 1, 1, 1);
                    if (mesh != null && mesh.IsValid)
                    {
                        mesh.Compact();
                        boxMesh.Append(mesh);
                    }
                }
            }

            // Welding with an angle of π merges coincident vertices across every edge angle.
            if (!boxMesh.IsValid)
            {
                boxMesh.Weld(Math.PI);
                boxMesh.Compact();
            }
        }

        /// <summary>
        /// Curves, surfaces and breps contribute only their eight bounding-box corners; meshes
        /// contribute every vertex. Unset points and other goo types add nothing.
        /// </summary>
        private void CollectPoints(IGH_Goo goo, List<Point3d> points)
        {
            if (goo is GH_Point ghPoint)
            {
                if (ghPoint.Value != Point3d.Unset)
                {
                    points.Add(ghPoint.Value);
                }
            }
            else if (goo is GH_Curve ghCurve)
            {
                if (ghCurve.Value != null) points.AddRange(ghCurve.Value.GetBoundingBox(false).GetCorners());
            }
            else if (goo is GH_Surface ghSurface)
            {
                if (ghSurface.Value != null) points.AddRange(ghSurface.Value.GetBoundingBox(false).GetCorners());
            }
            else if (goo is GH_Mesh ghMesh)
            {
                if (ghMesh.Value != null) points.AddRange(ghMesh.Value.Vertices.ToPoint3dArray());
            }
            else if (goo is GH_Brep ghBrep)
            {
                if (ghBrep.Value != null) points.AddRange(ghBrep.Value.GetBoundingBox(false).GetCorners());
            }
        }

        /// <summary>
        /// Returns false and a default line when the cursor is outside the active view; otherwise
        /// sets line to a ray through the cursor.
        /// </summary>
        private bool FindClickedObject(out Line line)
        {
            line = default(Line);
            bool cursorInView = false;

            Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;

            //gets active viewport
            Rhino.Display.RhinoView activeView = doc.Views.ActiveView;
            Rhino.Display.RhinoViewport viewport = activeView.ActiveViewport;

            //gets mouse cursor position
            System.Drawing.Point cursorPosition = Cursor.Position;
            // The bounds test uses strict inequalities, so a cursor exactly on the view border
            // counts as outside.
            System.Drawing.Rectangle rectangle = activeView.ScreenRectangle;

            //checks valid mouse position
            if (cursorPosition.X > rectangle.Left && cursorPosition.X < rectangle.Left + rectangle.Width && cursorPosition.Y > rectangle.Top && cursorPosition.Y < rectangle.Top + rectangle.Height)
            {
                //gets view relative mouse pos
                viewport.GetFrustumLine(cursorPosition.X - rectangle.Left, cursorPosition.Y - rectangle.Top, out Line frustumLine);
                // Starts at the frustum line's end point and points back along it, so the line
                // runs the reverse way over the same segment.
                line = new Line(frustumLine.PointAt(1.0), -frustumLine.Direction);
                cursorInView = true;
            }

            return cursorInView;
        }

        /// <summary>
        /// Returns the index into allBoundingBoxes of the chosen box, or -1 when the ray hits
        /// nothing.
        /// </summary>
        private int CalculateClosestHit(Line line)
        {
            int result = -1;
            double closestDistance = double.MaxValue;
            List<(int index, double distance)> intersections = new List<(int index, double distance)>();
            bool intersects;

            for (int i = 0; i < allBoundingBoxes.Count; i++)
            {
                intersects = Rhino.Geometry.Intersect.Intersection.LineBox(line, allBoundingBoxes[i], 0.01, out Interval lineParameters);

                // Only hits at a positive parameter count, i.e. past the ray's start in its own
                // direction; 0.01 is the tolerance passed to LineBox.
                if (intersects && lineParameters.Min > 0 && lineParameters.Min < double.MaxValue)
                {
                    intersections.Add((i, lineParameters.Min));
                }
            }

            // Several hits are ranked by screen distance, not depth: each box's twelve edges are
            // projected to the view and the box with the edge nearest the cursor wins. With a
            // cursor 5 px from an edge of box A and 20 px from box B, A is picked.
            if (intersections.Count > 1)
            {
                System.Drawing.Point cursorPosition = Cursor.Position;
                Rhino.Display.RhinoView activeView = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView;
                Rhino.Display.RhinoViewport viewport = activeView.ActiveViewport;
                System.Drawing.Rectangle rectangle = activeView.ScreenRectangle;
                closestDistance = double.MaxValue;

                foreach ((int index, double distance) intersection in intersections)
                {
                    Line[] edges = BoundingBoxEdges(allBoundingBoxes[intersection.index]);

                    foreach (var edge in edges)
                    {
                        Point2d edgeStart = viewport.WorldToClient(edge.From);
                        Point2d edgeEnd = viewport.WorldToClient(edge.To);
                        // Cursor in view-relative pixels, matching the client coordinates
                        // WorldToClient returns.
                        Point2d cursor = new Point2d(cursorPosition.X - rectangle.Left, cursorPosition.Y - rectangle.Top);
                        double distanceToEdge = DistanceToEdge(cursor, edgeStart, edgeEnd);

                        if (distanceToEdge < closestDistance)
                        {
                            closestDistance = distanceToEdge;
                            result = intersection.index;
                        }
                    }
                }
            }
            else if (intersections.Count == 1)
            {
                result = intersections[0].index;
            }

            return result;
        }

        /// <summary>
        /// The first four and last four corners form two opposite faces; the last four lines join
        /// them, giving all twelve box edges.
        /// </summary>
        private Line[] BoundingBoxEdges(BoundingBox boundingBox)
        {
            Point3d[] corners = boundingBox.GetCorners();
            return new Line[]
            {
        new Line(corners[0], corners[1]),
        new Line(corners[1], corners[2]),
        new Line(corners[2], corners[3]),
        new Line(corners[3], corners[0]),
        new Line(corners[4], corners[5]),
        new Line(corners[5], corners[6]),
        new Line(corners[6], corners[7]),
        new Line(corners[7], corners[4]),
        new Line(corners[0], corners[4]),
        new Line(corners[1], corners[5]),
        new Line(corners[2], corners[6]),
        new Line(corners[3], corners[7])
            };
        }

        private double DistanceToEdge(Point2d point, Point2d start, Point2d end)
        {
            double dx = end.X - start.X;
            double dy = end.Y - start.Y;

            // A zero-length edge would make the projection divide by zero, so it falls back to
            // point distance.
            if (dx == 0 && dy == 0)
            {
                return point.DistanceTo(start);
            }

            // This is the projection parameter along start→end. For example, start=(0,0),
            // end=(10,0) and point=(4,3) give dot=0.4, projection (4,0) and distance 3. Values
            // below 0 or above 1 clamp to the end points.
            double dot = ((point.X - start.X) * dx + (point.Y - start.Y) * dy) / (dx * dx + dy * dy);

            if (dot < 0)
            {
                return point.DistanceTo(start);
            }

            if (dot > 1)
            {
                return point.DistanceTo(end);
            }

            Point2d projection = new Point2d(start.X + (dot * dx), start.Y + (dot * dy));
            return point.DistanceTo(projection);
        }

        private void SelectObject(IGH_DocumentObject documentObject)
        {
            GH_Canvas canvas = Instances.ActiveCanvas;

            //zooms to clicked object
            canvas.Viewport.Zoom = 2f;
            // Zoom 2 and centring on the pivot bring the chosen object into view on the canvas.
            canvas.Viewport.MidPoint = documentObject.Attributes.Pivot;

            // Deselecting first leaves the picked object as the only selection.
            canvas.Document.DeselectAll();
            documentObject.Attributes.Selected = true;
            canvas.Refresh();
        }

        /// <summary>
        /// Adds the box mesh to each viewport's scene bounds so clipping doesn't cut off the drawn
        /// boxes.
        /// </summary>
        private void GetBoundingBox(object sender, CalculateBoundingBoxEventArgs e)
        {
            if (_clickFinderActive == true)
            {
                if (boxMesh != null)
                {
                    e.IncludeBoundingBox(boxMesh.GetBoundingBox(accurate: true));
                }
            }
        }

        private void DrawPreview(object sender, DrawEventArgs e)
        {

            // Both checks matter: a draw can arrive after shutdown has nulled the mesh or
            // material.
            if (_clickFinderActive == true && boxMesh != null && clickFinderMaterial != null)
            {
                e.Display.DrawMeshShaded(boxMesh, clickFinderMaterial);
                e.Display.DrawMeshWires(boxMesh, clickFinderColor, 3);
            }
        }
    }
}
