/*
 * Tests the utility components one at a time. Each test makes a fresh document, adds a component,
 * gives it inputs through TestHost.Set (persistent data, then expiry) or by wiring sliders and
 * parameters, solves, and reads its outputs with Out. Some tests measure against Rhino's active
 * document views, and those that write files use temporary folders they delete afterwards. Private
 * types declared here register components under a tab of their own or record what a preview draws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Motion.Animation;
using Motion.Utils;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;

namespace Motion.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void FilletEdgeIndex_GivesTheChainsOfEdgesCarryingFilletPoints()
        {
            var doc = TestHost.NewDocument();
            // A 10 by 20 by 30 box whose first four edges make one chain.
            var box = Brep.CreateFromBox(new BoundingBox(new Point3d(0, 0, 0), new Point3d(10, 20, 30)));
            var edge = box.Edges[0];
            var component = doc.Add(new FilletEdgeIndexComponent());
            component.Set(0, box);
            // Two points on edge 0, at its midpoint and a quarter of the way along.
            component.Set(1, edge.PointAt(edge.GetLength() / 2), edge.PointAtStart + (edge.PointAtEnd - edge.PointAtStart) * 0.25);
            // With input 2 at 2 the two points are enough to give the chain 0 to 3; at 3 they are
            // not, and nothing is output.
            component.Set(2, 2);
            // The tolerance is left empty: the document's is used.
            doc.Solve();
            // Outputs come back as objects, so each is converted to an int.
            var chain = component.Out(0).Select(Convert.ToInt32).ToList();
            Assert.Equal(new[] { 0, 1, 2, 3 }, chain);

            component.Set(2, 3);
            doc.Solve();
            Assert.Empty(component.Out(0));

            // Two edges of the same chain each carrying enough points give the chain once.
            var next = box.Edges[1];
            // Edges 0 and 1 each carry two points; both belong to the chain 0 to 3, which is
            // output once and not twice.
            component.Set(1, edge.PointAt(edge.GetLength() / 2), edge.PointAtStart + (edge.PointAtEnd - edge.PointAtStart) * 0.25,
                next.PointAt(next.GetLength() / 2), next.PointAtStart + (next.PointAtEnd - next.PointAtStart) * 0.25);
            component.Set(2, 2);
            doc.Solve();
            Assert.Equal(new[] { 0, 1, 2, 3 }, component.Out(0).Select(Convert.ToInt32));
        }

        [Fact]
        public void AddScribble_AddsANoteAboveTheComponentOrBesideEachGroup()
        {
            var doc = TestHost.NewDocument();
            // Placed at (100, 500) so the note's position can be compared with the pivot.
            var component = doc.Add(new AddScribble(), 100, 500);
            component.Set(1, true);
            component.Set(2, "Hello world.");
            doc.Solve();
            var single = doc.Objects.OfType<GH_Scribble>().Single();
            // The note text gets a space after each word, including the last.
            Assert.Equal("Hello world. ", single.Text);
            Assert.Equal(component.Attributes.Pivot.X, single.Attributes.Pivot.X);
            // A smaller Y is higher on the canvas, so the note is above the component at the same
            // x.
            Assert.True(single.Attributes.Pivot.Y < component.Attributes.Pivot.Y);

            var slider = doc.Slider(0, 1, 0.5m);
            var groups = new[] { doc.Add(new GH_Group()), doc.Add(new GH_Group()) };
            // Both groups hold the same slider, so they share the first group's bounds.
            foreach (var group in groups) group.AddObject(slider.InstanceGuid);
            var groupBox = groups[0].Attributes.Bounds;
            // Expired so the rerun sees the groups.
            component.ExpireSolution(false);
            doc.Solve();
            // Skip(1) leaves out the note from the first solution.
            var added = doc.Objects.OfType<GH_Scribble>().Skip(1).ToList();
            // Each new note is added to its group as the group's last object.
            Assert.Equal(groups.Select(g => g.ObjectIDs.Last()), added.Select(s => s.InstanceGuid));
            foreach (var scribble in added)
            {
                // Layout is run so the notes' bounds are computed before they are compared.
                scribble.Attributes.PerformLayout();
                Assert.True(scribble.Attributes.Bounds.Right < groupBox.Left && scribble.Attributes.Bounds.Bottom < groupBox.Top);
            }
        }

        [Fact]
        public void AdjustSearchCount_StoresTheSharedSearchCount()
        {
            var doc = TestHost.NewDocument();
            var component = doc.Add(new AdjustSearchCountComponent());
            component.Params.Input[0].AddSource(doc.Slider(0, 100, 12));
            try
            {
                doc.Solve();
                // SearchCounts is static and shared, so the finally puts 30 back for other tests.
                Assert.Equal(12, AdjustSearchCountComponent.SearchCounts);
            }
            finally { AdjustSearchCountComponent.SearchCounts = 30; }
        }

        [Fact]
        public void ColorAlpha_SetsAlphaOnTheChosenScaleAndLocksRecipientsAtZero()
        {
            var doc = TestHost.NewDocument();
            var other = doc.Add(new Param_Number());
            // Used at the end to check that the rest of the document stays solved.
            other.SetPersistentData(1.0);
            var component = doc.Add(new ColorAlpha());
            var recipient = doc.Add(new Param_Colour());
            recipient.AddSource(component.Params.Output[0]);
            component.Set(0, Color.FromArgb(10, 20, 30));
            var alpha = doc.Slider(0, 255, 0.6m);
            component.Params.Input[1].AddSource(alpha);
            Func<Color> result = () => (Color)component.Out(0).Single();
            doc.Solve();
            // The slider's 0.6 on the default scale gives alpha 0.6 × 255 = 153.
            Assert.Equal(Color.FromArgb(153, 10, 20, 30), result());

            // The last menu item switches to the 0 to 255 scale, where 0.6 gives an alpha of 1.
            component.ClickLastMenuItem();
            Assert.Equal(1, result().A);
            var saved = new GH_LooseChunk("saved");
            // The state written here and read back below carries the chosen scale.
            component.Write(saved);
            // The first undo record restores the earlier scale, giving 153 again.
            doc.UndoServer.UndoRecords[0].Action.Undo(doc);
            Assert.Equal(153, result().A);
            component.Read(saved);
            component.ExpireSolution(true);
            Assert.Equal(1, result().A);

            Assert.False(recipient.Locked);
            alpha.Slider.Value = 0;
            // An alpha of 0 locks the wired recipient.
            Assert.Equal(0, result().A);
            Assert.True(recipient.Locked);
            // The flip leaves the rest of the document solved, and its own new solution settles.
            Assert.Equal(new object[] { 1.0 }, other.VolatileData.AllData(true).Select(g => g.ScriptVariable()));
            // Pumping lets any scheduled solution run; the alpha stays 0 and the recipient stays
            // locked.
            TestHost.Pump();
            Assert.Equal(0, result().A);
            Assert.True(recipient.Locked);
        }

        private class ArrangedA : GH_PersistentParam<GH_Number>
        {
            public ArrangedA() : this("A") { }
            protected ArrangedA(string panel) : base("Arranged", "Ar", "", "ArrangeTab", panel) { }
            /// <summary>
            /// The GUID comes from the runtime type, so ArrangedA and ArrangedB get different
            /// component IDs.
            /// </summary>
            public override Guid ComponentGuid => GetType().GUID;
        }
        private class ArrangedB : ArrangedA { public ArrangedB() : base("B") { } }

        [Fact]
        public void ComponentArrange_PlacesATabsComponentsInColumnsOfTenGroupedByPanel()
        {
            // Eleven proxies of panel A and one of panel B under the same tab.
            for (int i = 0; i < 11; i++) Instances.ComponentServer.AddProxy(new GH_ObjectProxy(typeof(ArrangedA)));
            Instances.ComponentServer.AddProxy(new GH_ObjectProxy(typeof(ArrangedB)));
            var doc = TestHost.NewDocument();
            var component = doc.Add(new ComponentArrange());
            component.Set(0, "ArrangeTab");
            doc.Solve();
            var placed = doc.Objects.OfType<ArrangedA>().ToList();
            var columns = placed.GroupBy(o => o.Attributes.Pivot.X).ToList();
            // The 11 A objects fill a column of ten and one of one, and B gets a column of its
            // own.
            Assert.Equal(new[] { 10, 1, 1 }, columns.Select(c => c.Count()));
            Assert.Equal(new[] { "A", "A", "B" }, columns.Select(c => c.First().SubCategory));
            // Columns follow left to right in increasing x.
            Assert.Equal(columns.Select(c => c.Key).OrderBy(x => x), columns.Select(c => c.Key));
            var panels = placed.GroupBy(o => o.SubCategory).Select(p => p.Select(o => o.InstanceGuid).ToList());
            // One group per panel, holding that panel's objects in order.
            Assert.Equal(panels, doc.Objects.OfType<GH_Group>().Select(g => g.ObjectIDs));

            // A recompute places nothing a second time.
            component.ExpireSolution(false);
            doc.Solve();
            // A second solution adds no more objects and no more groups.
            Assert.Equal(placed, doc.Objects.OfType<ArrangedA>());
            Assert.Equal(panels, doc.Objects.OfType<GH_Group>().Select(g => g.ObjectIDs));
        }

        [Fact]
        public void GetViewportFOV_GivesTheViewAnglesOfANamedView()
        {
            var doc = TestHost.NewDocument();
            var component = doc.Add(new GetViewportFOV());
            doc.Solve();
            double horizontal = (double)component.Out(0).Single(), vertical = (double)component.Out(1).Single();
            var viewport = RhinoDoc.ActiveDoc.Views.Find("Perspective", false).ActiveViewport;
            // The ratio of the half-angle tangents equals the view's aspect ratio.
            Assert.Equal((double)viewport.Size.Width / viewport.Size.Height, Math.Tan(horizontal / 2) / Math.Tan(vertical / 2), 9);
            // The vertical half-angle tangent is 12 over the 35 mm lens length.
            Assert.Equal(12 / viewport.Camera35mmLensLength, Math.Tan(vertical / 2), 9);
        }

        [Fact]
        public void ImageTransformSettings_GivesTheThreeTransformList()
        {
            var doc = TestHost.NewDocument();
            var component = doc.Add(new ImageTransformSettings());
            component.Set(0, 0.5);
            doc.Solve();
            // With only input 0 set, all three transforms are the identity.
            Assert.Equal(new object[] { Transform.Identity, Transform.Identity, Transform.Identity }, component.Out(0));

            // Builds a translation by writing the offset into the fourth column of the given
            // axis's row.
            Transform Move(int axis, double by) { var move = Transform.Identity; move[axis, 3] = by; return move; }
            component.Set(1, Move(0, 1));
            component.Set(2, Move(1, 2));
            component.Set(3, Move(2, 3));
            doc.Solve();
            // The three transforms come out in the order of inputs 1 to 3.
            Assert.Equal(new object[] { Move(0, 1), Move(1, 2), Move(2, 3) }, component.Out(0));
        }

        [Fact]
        public void IntervalSwitcher_TakesBoundsFromSliderOrIntervalAndLocksTheFirstRecipient()
        {
            var doc = TestHost.NewDocument();
            var component = doc.Add(new IntervalSwitcher());
            var slider = doc.Slider(2, 7, 3);
            component.Params.Input[2].AddSource(slider);
            component.Set(1, new Interval(10, 20));
            var first = doc.Add(new Param_GenericObject());
            var second = doc.Add(new Param_GenericObject());
            first.AddSource(component.Params.Output[3]);
            second.AddSource(component.Params.Output[3]);
            Func<IEnumerable<object>> outputs = () => Enumerable.Range(0, 4).Select(i => component.Out(i).Single());
            doc.Solve();
            // With input 0 off, outputs 1 and 2 are the slider's bounds 2 and 7, and output 3 is
            // the slider itself.
            Assert.Equal(new object[] { 6.0, 2.0, 7.0, slider }, outputs());
            Assert.False(first.Locked);

            component.Set(0, true);
            doc.Solve();
            // With input 0 on, the bounds come from the interval, 10 and 20.
            Assert.Equal(new object[] { 6.0, 10.0, 20.0, slider }, outputs());
            Assert.True(first.Locked);
            // Only the first recipient of output 3 is locked.
            Assert.False(second.Locked);
        }

        /// <summary>A mesh that notes each material and wire colour a preview draws it with.</summary>
        private class DrawnMesh : GH_Mesh, IGH_PreviewData
        {
            /// <summary>
            /// The list is shared with the test, which reads what each draw call recorded.
            /// </summary>
            private readonly List<object> drawn;
            public DrawnMesh(Mesh mesh, List<object> drawn) : base(mesh) { this.drawn = drawn; }
            /// <summary>
            /// These methods hide the base ones; since the class re-implements IGH_PreviewData,
            /// calls through the interface reach them.
            /// </summary>
            public new void DrawViewportMeshes(GH_PreviewMeshArgs args) => drawn.Add(args.Material);
            public new void DrawViewportWires(GH_PreviewWireArgs args) => drawn.Add(args.Color);
        }

        private class PreviewArgs : IGH_PreviewArgs
        {
            /// <summary>
            /// Only the document is set; the display, viewport and materials are null.
            /// </summary>
            public GH_Document Document { get; set; }
            public DisplayPipeline Display => null;
            public RhinoViewport Viewport => null;
            public Color WireColour => Color.Black;
            public Color WireColour_Selected => Color.Lime;
            public DisplayMaterial ShadeMaterial => null;
            public DisplayMaterial ShadeMaterial_Selected => null;
            public int DefaultCurveThickness => 1;
            public MeshingParameters MeshingParameters => null;
        }

        [Fact]
        public void MotionImagePreview_ShadesWithTheMaterialAndTheMenuTogglesBoundaryWires()
        {
            var doc = TestHost.NewDocument();
            var component = doc.Add(new MotionImagePreview());
            var drawn = new List<object>();
            var box = new BoundingBox(new Point3d(0, 0, 0), new Point3d(1, 2, 3));
            var material = new DisplayMaterial(Color.Red, 0.5);
            component.Set(0, new DrawnMesh(Mesh.CreateFromBox(box, 1, 1, 1), drawn));
            component.Set(1, new GH_Material(material));
            doc.Solve();
            // The clipping box equals the mesh's box.
            Assert.Equal(box, component.ClippingBox);
            var args = new PreviewArgs { Document = doc };
            component.DrawViewportMeshes(args);
            component.DrawViewportWires(args);
            // By default the meshes are shaded with the given material and no wires are drawn.
            Assert.Equal(new object[] { material }, drawn);

            // The last menu item turns boundary wires on, drawn in the material's diffuse colour.
            component.ClickLastMenuItem();
            drawn.Clear();
            component.DrawViewportWires(args);
            Assert.Equal(new object[] { material.Diffuse }, drawn);

            // A wired material input that gives no material shades white.
            component.Params.Input[1].AddSource(doc.Add(new Param_OGLShader()));
            doc.Solve();
            drawn.Clear();
            component.DrawViewportMeshes(args);
            Assert.Equal(Color.White, ((DisplayMaterial)drawn.Single()).Diffuse);
        }

        [Fact]
        public void MotionImageSelector_PicksAnImageByIndexOrSlider()
        {
            var folder = Path.Combine(Path.GetTempPath(), "motionimagesselector");
            Directory.CreateDirectory(folder);
            var files = new[] { "c1.bmp", "a2.jpg", "b10.png" }.Select(f => Path.Combine(folder, f)).ToList();
            // notes.txt isn't an image and is left out of the list.
            foreach (var file in files.Append(Path.Combine(folder, "notes.txt"))) File.WriteAllText(file, "");
            try
            {
                var doc = TestHost.NewDocument();
                var component = doc.Add(new MotionImageSelector());
                component.Set(0, folder);
                component.Set(1, 1);
                doc.Solve();
                // The list is ordered by the number in each name, 1, 2 and 10, not alphabetically.
                Assert.Equal(files, component.Out(1));
                // Index 1 picks a2.jpg.
                Assert.Equal(files[1], component.Out(0).Single());

                var slider = doc.Slider(0, 1, 0);
                component.Params.Input[2].AddSource(slider);
                // The value change solves again; 1, the top of the 0 to 1 range, picks the last of
                // the three files.
                slider.Slider.Value = 1;
                Assert.Equal(files[2], component.Out(0).Single());
            }
            finally { Directory.Delete(folder, true); }
        }

        [Fact]
        public void MotionText_GivesMeshesOutlinesAndTheBoundingRectangle()
        {
            var doc = TestHost.NewDocument();
            var component = doc.Add(new Utils.MotionText());
            component.Set(0, "AB C");
            doc.Solve();
            var meshes = component.Out(0).Cast<Mesh>().ToList();
            var outlines = component.Out(1).Cast<Curve>().ToList();
            // The space gives no mesh, so "AB C" yields three.
            Assert.Equal(3, meshes.Count);
            Assert.All(outlines, c => Assert.True(c.IsClosed));
            // Each outline has the same bounding box as its mesh.
            Assert.Equal(meshes.Select(m => m.GetBoundingBox(true)), outlines.Select(c => c.GetBoundingBox(true)));
            var all = new BoundingBox(outlines.SelectMany(c => c.GetBoundingBox(true).GetCorners()));
            var rectangle = (Rectangle3d)component.Out(2).Single();
            // The rectangle spans every outline's box.
            Assert.Equal(new Interval(all.Min.X, all.Max.X), rectangle.X);
            Assert.Equal(new Interval(all.Min.Y, all.Max.Y), rectangle.Y);

            // Off the world origin the rectangle keeps its plane coordinates.
            var offset = new Plane(new Point3d(10, 20, 3), Vector3d.XAxis, Vector3d.YAxis);
            component.Set(1, offset);
            doc.Solve();
            var moved = (Rectangle3d)component.Out(2).Single();
            // The plane origin moves while the rectangle's coordinates within the plane stay the
            // same.
            Assert.Equal(offset.Origin, moved.Plane.Origin);
            Assert.Equal(rectangle.X.Min, moved.X.Min, 9);
            Assert.Equal(rectangle.Y.Max, moved.Y.Max, 9);
        }

        [Fact]
        public void PointOnView_GivesPointsFromTheViewSizeRatios()
        {
            var doc = TestHost.NewDocument();
            var component = doc.Add(new PointOnView());
            component.Set(0, "Perspective");
            component.Set(1, 200.0, 300.0);
            component.Set(2, new Point3d(40, 20, 5));
            doc.Solve();
            var size = RhinoDoc.ActiveDoc.Views.Find("Perspective", false).ActiveViewport.Size;
            // Output 0 drops the z of the given point.
            Assert.Equal(new Point3d(40, 20, 0), component.Out(0).Single());
            // Output 1 scales x by 200 over the view width and y by 300 over its height.
            Assert.Equal(new Point3d(40 * 200.0 / size.Width, 20 * 300.0 / size.Height, 0), component.Out(1).Single());

            // Without a view name the active view is used.
            component.Set(0);
            doc.Solve();
            size = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Size;
            Assert.Equal(new Point3d(40 * 200.0 / size.Width, 20 * 300.0 / size.Height, 0), component.Out(1).Single());
        }

        [Fact]
        public void ZDepth_GivesDepthRangeAndBakesADepthImage()
        {
            // The folder is not created here, so the component writes into a folder that didn't
            // exist before.
            var folder = Path.Combine(Path.GetTempPath(), "motionzdepth" + Guid.NewGuid().ToString("N"));
            var viewport = RhinoDoc.ActiveDoc.Views.Find("Perspective", false).ActiveViewport;
            var size = viewport.Size;
            var doc = TestHost.NewDocument();
            var component = doc.Add(new ZDepthComponent());
            component.Set(0, false);
            component.Set(1, true);
            component.Set(2, folder);
            component.Set(3, 1.5);
            component.Set(5, 3);
            doc.Solve();
            double min = (double)component.Out(0).Single(), max = (double)component.Out(1).Single(), average = (double)component.Out(2).Single();
            // The minimum depth is the distance from the camera to its target, to three decimals.
            Assert.Equal(viewport.CameraLocation.DistanceTo(viewport.CameraTarget), min, 3);
            Assert.True(min < average && average < max);
            using (var image = new Bitmap(Path.Combine(folder, "ZDepth_Mask3.jpg")))
                Assert.Equal(new Size(size.Width * 3 / 2, size.Height * 3 / 2), image.Size);
            // The viewport keeps its size after the capture.
            Assert.Equal(size, viewport.Size);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SliderLocker_TellsWhetherTheSliderValueLiesInItsNicknameRange()
        {
            var doc = TestHost.NewDocument();
            var slider = doc.Slider(0, 10, 3);
            // The nickname "2-5" is read as the range.
            slider.NickName = "2-5";
            var component = doc.Add(new SliderLocker());
            component.Params.Input[0].AddSource(slider);
            doc.Solve();
            Assert.Equal(new object[] { true }, component.Out(0));
            // 6 lies outside 2 to 5; the value change solves again without Solve.
            slider.Slider.Value = 6;
            Assert.Equal(new object[] { false }, component.Out(0));
        }

        [Fact]
        public void MotionCategoryIcon_GivesTheCategoryItsIconAndLetter()
        {
            // PriorityLoad returns Proceed after registering the category's icon and symbol.
            Assert.Equal(GH_LoadingInstruction.Proceed, new MotionCategoryIcon().PriorityLoad());
            Assert.NotNull(Instances.ComponentServer.CategoryIcons["Motion"]);
            Assert.Equal('M', Instances.ComponentServer.CategorySymbols["Motion"]);
        }

        [Fact]
        public void AddScribble_WrapsWordsAtTheWidthUnlessItIsZero()
        {
            var doc = TestHost.NewDocument();
            var component = doc.Add(new AddScribble());
            component.Set(1, true);
            component.Set(2, "ab cd efghij klmnopqrst");
            // A width of 10: each word carries a trailing space, and a word that doesn't fit
            // starts a new line.
            component.Set(6, 10);
            doc.Solve();
            // "ab cd " fits, "efghij" doesn't fit after it, and the 10-letter word sits alone on
            // the last line.
            Assert.Equal(string.Join(Environment.NewLine, "ab cd ", "efghij ", "klmnopqrst "), doc.Objects.OfType<GH_Scribble>().Last().Text);
            component.Set(6, 0);
            doc.Solve();
            // At width 0 the text is kept as given, with no trailing space.
            Assert.Equal("ab cd efghij klmnopqrst", doc.Objects.OfType<GH_Scribble>().Last().Text);
        }

        [Fact]
        public void IntervalSwitcher_WarnsOnAnInvalidIntervalAndFailsWithoutASlider()
        {
            var doc = TestHost.NewDocument();
            var component = doc.Add(new IntervalSwitcher());
            var slider = doc.Slider(2, 7, 3);
            component.Params.Input[2].AddSource(slider);
            component.Set(0, true);
            component.Set(1, Interval.Unset);
            doc.Solve();
            // An unset interval with the switch on gives bounds 0 and 0 and a warning, while
            // output 0 stays 6.
            Assert.Equal(new object[] { 6.0, 0.0, 0.0 }, Enumerable.Range(0, 3).Select(i => component.Out(i).Single()));
            Assert.Single(component.RuntimeMessages(GH_RuntimeMessageLevel.Warning));

            var number = doc.Add(new Param_Number());
            number.SetPersistentData(3.0);
            component.Params.Input[2].RemoveSource(slider);
            component.Params.Input[2].AddSource(number);
            component.ExpireSolution(false);
            doc.Solve();
            // A plain number instead of a slider gives no output 3 and one error.
            Assert.Empty(component.Out(3));
            Assert.Single(component.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        }

        [Fact]
        public void MotionImageSelector_WrapsNegativeIndicesTakesASingleFileAndWarnsWithoutImages()
        {
            var folder = Path.Combine(Path.GetTempPath(), "motionimageswrap");
            Directory.CreateDirectory(folder);
            var files = new[] { "c1.png", "a2.png", "b10.png" }.Select(f => Path.Combine(folder, f)).ToList();
            foreach (var file in files) File.WriteAllText(file, "");
            try
            {
                var doc = TestHost.NewDocument();
                var component = doc.Add(new MotionImageSelector());
                component.Set(0, folder);
                // With three files, -3 wraps to index 0.
                component.Set(1, -3);
                doc.Solve();
                Assert.Equal(files[0], component.Out(0).Single());
                // A path to a single file gives that file.
                component.Set(0, files[1]);
                doc.Solve();
                Assert.Equal(files[1], component.Out(0).Single());
                component.Set(0, Path.Combine(folder, "none"));
                doc.Solve();
                // A path with no images gives no output and one warning.
                Assert.Empty(component.Out(0));
                Assert.Single(component.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            }
            finally { Directory.Delete(folder, true); }
        }

        [Fact]
        public void MotionText_ColoursMeshesOnlyWhenGivenAndJustifiesLeftTop()
        {
            var doc = TestHost.NewDocument();
            var component = doc.Add(new Utils.MotionText());
            component.Set(0, "AB");
            doc.Solve();
            // Without a colour the meshes have no vertex colours.
            Assert.All(component.Out(0).Cast<Mesh>(), m => Assert.Equal(0, m.VertexColors.Count));

            component.Set(8, Color.Red);
            component.Set(6, 0);
            component.Set(7, 0);
            doc.Solve();
            // With red set, every vertex gets a colour.
            Assert.All(component.Out(0).Cast<Mesh>(), m => Assert.Equal(m.Vertices.Count, m.VertexColors.Count));
            var rectangle = (Rectangle3d)component.Out(2).Single();
            // Inputs 6 and 7 set to 0 justify left and top, so the rectangle starts at x 0 and
            // ends at y 0.
            Assert.Equal(0, rectangle.X.Min);
            Assert.Equal(0, rectangle.Y.Max);
        }

        [Fact]
        public void UnknownViewNames_WarnOrFailOrFallBackToTheActiveView()
        {
            var doc = TestHost.NewDocument();
            var fov = doc.Add(new GetViewportFOV());
            fov.Set(0, "Nowhere");
            var point = doc.Add(new PointOnView());
            point.Set(0, "Nowhere");
            point.Set(1, 1.0, 1.0);
            point.Set(2, Point3d.Origin);
            var depth = doc.Add(new ZDepthComponent());
            depth.Set(0, false);
            depth.Set(4, "Nowhere");
            doc.Solve();
            Assert.Empty(fov.Out(0));
            // An unknown view gives GetViewportFOV no output and a warning.
            Assert.Single(fov.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Empty(point.Out(0));
            // PointOnView gives no output and an error.
            Assert.Single(point.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            var active = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport;
            // ZDepth falls back to the active view, whose camera distance becomes the minimum, and
            // warns once.
            Assert.Equal(active.CameraLocation.DistanceTo(active.CameraTarget), (double)depth.Out(0).Single(), 3);
            Assert.Single(depth.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
        }
    }
}
