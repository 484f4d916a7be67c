/*
 * Tests the plug-in's toolbar and its buttons. Each test calls TestHost.StartPlugin, which starts
 * the plug-in only once, so every test shares the same toolbar and items. A button is found by the
 * type of the object in its item's Tag and driven through PerformClick or its protected mouse
 * handlers. MessagePixel paints the canvas off-screen to detect the colour of a button's temporary
 * message. Tests that change the toolbar's position, items or visibility put them back so later
 * tests find it as started.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Motion.Animation;
using Motion.Toolbar;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;

namespace Motion.Tests
{
    public class ToolbarTests
    {
        /// <summary>
        /// ToolbarOrder is a non-public instance property of each button object, read by
        /// reflection.
        /// </summary>
        private static int Order(ToolStripItem item) =>
            (int)item.Tag.GetType().GetProperty("ToolbarOrder", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(item.Tag);

        /// <summary>The colour painted where the buttons' temporary messages show.</summary>
        private static Color MessagePixel()
        {
            // Painting into an off-screen 800 by 600 bitmap lets the colour be read without
            // showing the window.
            using (var bitmap = new Bitmap(800, 600))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                Instances.ActiveCanvas.PaintTo(graphics);
                // The pixel at (340, 55) is sampled as the place the summary above names.
                return bitmap.GetPixel(340, 55);
            }
        }

        [Fact]
        public void Start_PutsEveryButtonOnTheLeftToolbarSortedByOrder()
        {
            var toolbar = TestHost.StartPlugin();
            var firstEditor = toolbar.Parent.Parent;
            // The toolbar's container is the editor's first control.
            Assert.Same(firstEditor.Controls[0], toolbar.Parent);
            Assert.Equal(DockStyle.Left, toolbar.Dock);
            var items = toolbar.Items.Cast<ToolStripItem>().ToList();
            // The toolbar spans the editor's full client height, and no item is pushed to the
            // overflow.
            Assert.Equal(firstEditor.ClientSize.Height, toolbar.Height);
            Assert.DoesNotContain(items, i => i.IsOnOverflow);
            foreach (var type in new[] { typeof(ToolbarPositionManagerButton), typeof(CreateUnionSliderButton), typeof(ClickFinderButton), typeof(NamedViewSwitch), typeof(CameraPointsButton) })
                Assert.Contains(items, i => i.Tag.GetType() == type);
            var orders = items.Select(Order).ToList();
            // The orders equal their sorted copy, so they never decrease along the toolbar.
            Assert.Equal(orders.OrderBy(o => o), orders);
        }

        [Fact]
        public void PositionManager_MovesTheButtonsSavesAndReappliesThePosition()
        {
            var toolbar = TestHost.StartPlugin();
            // A new document and editor, so the restart below raises CanvasCreated on a fresh
            // canvas.
            TestHost.NewDocument();
            var buttons = toolbar.Items.Cast<ToolStripItem>().ToList();
            // A snapshot of the started items, put back at the end.
            var started = buttons.ToArray();
            var item = TestHost.Item<ToolbarPositionManagerButton>();
            // Opens the button's menu with a right mouse-down, takes the one visible drop-down and
            // clicks item index; per the asserts, 2 docks right, 1 docks left and 4 moves to the
            // host toolbar.
            void Choose(int index)
            {
                TestHost.Raise(item, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 2, 2, 0));
                var menu = TestHost.OpenDropDowns().Single();
                menu.Items[index].PerformClick();
                menu.Close();
            }
            // ApplicationData follows XDG_CONFIG_HOME, which TestHost points at a per-run folder;
            // Single asserts that exactly one settings file mentions ToolbarSettings.
            string SettingsFile() => Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "*", SearchOption.AllDirectories)
                .Single(f => File.ReadAllText(f).Contains("ToolbarSettings"));
            string Saved() => File.ReadAllText(SettingsFile());

            Choose(2);
            Assert.Equal(DockStyle.Right, toolbar.Dock);
            Assert.Equal(buttons.Count, toolbar.Items.Count);
            Assert.Contains("<Position>Right</Position>", Saved());

            // The next start reads the saved position back and applies it.
            Choose(1);
            Assert.Equal(DockStyle.Left, toolbar.Dock);
            Assert.Contains("<Position>Left</Position>", Saved());
            // Every "Left" in the file becomes "Right", as if the saved position had been Right at
            // the last exit.
            File.WriteAllText(SettingsFile(), Saved().Replace("Left", "Right"));
            // PriorityLoad followed by CanvasCreated repeats the host's start sequence, and the
            // pump gives what runs after canvas creation time to finish.
            new ToolbarPositionManagerButton().PriorityLoad();
            Instances.RaiseCanvasCreated(Instances.ActiveCanvas);
            TestHost.Pump(1300);
            Assert.Equal(DockStyle.Right, toolbar.Dock);
            // The restart adds one item to the toolbar; the next line removes it so the item list
            // matches the snapshot again.
            Assert.Equal(buttons.Count + 1, toolbar.Items.Count);
            toolbar.Items.Remove(toolbar.Items.Cast<ToolStripItem>().Single(i => !buttons.Contains(i)));

            // On the host toolbar: the custom toolbar hides and the position is saved.
            Choose(4);
            // On the host toolbar the custom toolbar is hidden.
            Assert.False(toolbar.Visible);
            Assert.Contains("<Position>OnToolbar</Position>", Saved());

            // Restores the items, the visibility and the left position for later tests.
            toolbar.Items.AddRange(started);
            toolbar.Visible = true;
            CustomMotionToolbar.SetPosition(ToolbarPosition.Left);
        }

        [Fact]
        public void CameraPoints_AddsTheCameraLocationAndTargetAtTheCanvasCentre()
        {
            TestHost.StartPlugin();
            var doc = TestHost.NewDocument();
            // Read before the click so the camera values compare with what the button used.
            var viewport = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport;
            TestHost.Item<CameraPointsButton>().PerformClick();

            var points = doc.Objects.OfType<Param_Point>().ToList();
            // Two point parameters: the first holds the camera location and the second the target.
            Assert.Equal(2, points.Count);
            Assert.Equal(viewport.CameraLocation, (Point3d)points[0].VolatileData.AllData(true).Single().ScriptVariable());
            Assert.Equal(viewport.CameraTarget, (Point3d)points[1].VolatileData.AllData(true).Single().ScriptVariable());
            var canvas = Instances.ActiveCanvas;
            // The canvas centre in canvas coordinates; the points are placed 30 units above and
            // below it.
            var centre = canvas.Viewport.UnprojectPoint(new PointF(canvas.Width / 2, canvas.Height / 2));
            Assert.Equal(new PointF(centre.X, centre.Y - 30f), points[0].Attributes.Pivot);
            Assert.Equal(new PointF(centre.X, centre.Y + 30f), points[1].Attributes.Pivot);
        }

        [Fact]
        public void ClickFinder_BoxesPreviewedGeometryAndPicksTheObjectUnderTheCursor()
        {
            TestHost.StartPlugin();
            var doc = TestHost.NewDocument();
            // Two previewed points 30 apart on x, with their parameters 200 canvas units apart
            // vertically.
            var near = doc.Add(new Param_Point(), 100, 100);
            near.SetPersistentData(new Point3d(0, 0, 0));
            var far = doc.Add(new Param_Point(), 100, 300);
            far.SetPersistentData(new Point3d(30, 0, 0));
            doc.Solve();
            var item = (ToolStripButton)TestHost.Item<ClickFinderButton>();
            var scene = BoundingBox.Empty;
            // Captures the scene box from the pipeline event during a redraw.
            EventHandler<CalculateBoundingBoxEventArgs> collect = (s, e) => scene = e.BoundingBox;
            // Counts handlers on the private static DrawForeground delegate, or 0 when none are
            // attached.
            int attached() => ((Delegate)typeof(DisplayPipeline).GetField("DrawForeground", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))?.GetInvocationList().Length ?? 0;

            // Switched on with a second view open: the pipeline events are static, so the handlers are attached once.
            var second = Rhino.RhinoDoc.ActiveDoc.Views.Add("Top", DefinedViewportProjection.Top, new Rectangle(0, 0, 400, 300), false);
            // Turning the mode on while two views are open still attaches a single handler.
            item.PerformClick();
            second.Close();
            Assert.True(item.Checked);
            Assert.Equal(1, attached());
            DisplayPipeline.CalculateBoundingBox += collect;
            Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
            DisplayPipeline.CalculateBoundingBox -= collect;
            // Each point is boxed 1 unit out on every axis: (0,0,0) gives a minimum of (-1,-1,-1)
            // and (30,0,0) a maximum of (31,1,1).
            Assert.Equal(new Point3d(-1, -1, -1), scene.Min);
            Assert.Equal(new Point3d(31, 1, 1), scene.Max);

            // A left press with the cursor at the middle of the view picks the box at the origin.
            var mouseState = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("MouseState", BindingFlags.Static | BindingFlags.NonPublic);
            var bounds = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ScreenRectangle;
            Cursor.Position = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
            mouseState.SetValue(null, MouseButtons.Left);
            try { TestHost.Pump(200); }
            finally { mouseState.SetValue(null, MouseButtons.None); }
            Assert.False(item.Checked);
            Assert.Equal(new[] { near }, doc.SelectedObjects());
            Assert.Equal(2f, Instances.ActiveCanvas.Viewport.Zoom);
            // The pick selects only the near parameter, zooms the canvas to 2 and centres it on
            // the parameter's pivot x, to three decimals.
            Assert.Equal(near.Attributes.Pivot.X, Instances.ActiveCanvas.Viewport.MidPoint.X, 3);
            // The pick ends the mode with its handlers detached, so toggling again leaves none.
            Assert.Equal(0, attached());

            // Switching on and straight off again leaves the mode off with no handler attached.
            item.PerformClick();
            item.PerformClick();
            Assert.False(item.Checked);
            Assert.Equal(0, attached());
        }

        [Fact]
        public void CreateUnionSlider_UnitesAndReleasesTheSelectedSliders()
        {
            TestHost.StartPlugin();
            var doc = TestHost.NewDocument();
            var item = TestHost.Item<CreateUnionSliderButton>();
            // Three sliders with domains 0 to 10, 5 to 40 and -5 to 3.
            var a = doc.Slider(0, 10, 1, new MotionSlider());
            var b = doc.Slider(5, 40, 6, new MotionSlider());
            var c = doc.Slider(-5, 3, 0, new MotionSlider());
            // With nothing selected no union is made, and the message colour shows instead.
            TestHost.Raise(item, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            Assert.Empty(doc.Objects.OfType<MotionUnionSlider>());
            Assert.Equal(Color.SteelBlue.ToArgb(), MessagePixel().ToArgb());

            a.Attributes.Selected = b.Attributes.Selected = true;
            TestHost.Raise(item, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            var union = doc.Objects.OfType<MotionUnionSlider>().Single();
            Assert.Equal(-5m, union.Slider.Minimum);
            // The asserts fix the union's domain at -5 to 40.
            Assert.Equal(40m, union.Slider.Maximum);
            Assert.Equal(new[] { a, b }, union.GetControlledSliders());
            // At 20 slider a ends at 10, its maximum, and b takes 20.
            union.Slider.Value = 20;
            Assert.Equal(10m, a.Slider.Value);
            Assert.Equal(20m, b.Slider.Value);

            // With one of its sliders selected again, the existing controller takes the others.
            doc.DeselectAll();
            a.Attributes.Selected = c.Attributes.Selected = true;
            // Slider a already belongs to the union, so that union takes c as well instead of a
            // second union being made.
            TestHost.Raise(item, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            Assert.Single(doc.Objects.OfType<MotionUnionSlider>());
            Assert.Equal(new[] { a, b, c }, union.GetControlledSliders());

            // A right mouse-up releases the still-selected a and c, leaving b as the only
            // controlled slider.
            TestHost.Raise(item, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0));
            Assert.Equal(new[] { b }, union.GetControlledSliders());
            Assert.False(a.IsControlled);
        }

        [Fact]
        public void NamedViewSwitch_PersistsItsToggleAndStepsThroughNamedViews()
        {
            TestHost.StartPlugin();
            var doc = TestHost.NewDocument();
            var editor = Instances.DocumentEditor;
            var item = TestHost.Item<NamedViewSwitch>();
            bool on = NamedViewSwitch.IsActiveState;
            // Switches off first if the state left by earlier runs is on, so the next click always
            // turns it on.
            if (on) item.PerformClick();
            item.PerformClick();
            Assert.True(NamedViewSwitch.IsActiveState);
            // A fresh instance reads SwitchState as true, so the toggle is kept beyond the
            // instance that set it.
            Assert.True(new NamedViewSwitch().GetType().GetField("SwitchState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(new NamedViewSwitch()) is true);

            // Ctrl plus the key, raised through the editor's own OnKeyDown.
            void Key(Keys key) => TestHost.Raise(editor, "OnKeyDown", new KeyEventArgs(Keys.Control | key));
            Key(Keys.Oemplus);
            // With no named views, stepping shows the message instead.
            Assert.Equal(Color.SteelBlue.ToArgb(), MessagePixel().ToArgb());

            var views = new[] { new PointF(0, 0), new PointF(500, 0), new PointF(0, 500) };
            // Three named views centred on (0,0), (500,0) and (0,500) at zoom 1.
            foreach (var point in views) doc.Properties.Views.Add(new GH_NamedView("", point, 1f, GH_NamedViewType.center));
            var port = Instances.ActiveCanvas.Viewport;
            // Plus goes from view 0 to view 1, x 500; minus goes back to view 0; minus again wraps
            // to the last view, y 500; plus then wraps to the first view, x 0.
            Key(Keys.Oemplus);
            Assert.Equal(500f, port.MidPoint.X, 3);
            Key(Keys.OemMinus);
            Assert.Equal(0f, port.MidPoint.X, 3);
            Key(Keys.OemMinus);
            Assert.Equal(500f, port.MidPoint.Y, 3);
            Key(Keys.Oemplus);
            Assert.Equal(0f, port.MidPoint.Y, 3);

            item.PerformClick();
            Assert.False(NamedViewSwitch.IsActiveState);
            Key(Keys.Oemplus);
            // With the switch off, Ctrl+plus leaves the canvas where it was.
            Assert.Equal(0f, port.MidPoint.X, 3);
        }
    }
}
