/*
 * Tests the slider-animation export component end to end. Setup builds a fresh document holding a
 * 0-to-max MotionSlider and an export component that writes 64 by 48 frames into a new temporary
 * folder. Click presses the component's button through the canvas's own mouse-down handler, as a
 * user would. Run records every slider value while it pumps the message loop until the component's
 * message reports saved or cancelled. The folders list is shared by all helpers in an instance,
 * and Dispose empties it after the test. The tests cover full and ranged exports, Escape
 * cancellation, export from another view, the boolean trigger input, the input checks and the
 * right-click folder opener.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Motion.Animation;
using Motion.Export;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;

namespace Motion.Tests
{
    /// <summary>
    /// xUnit builds one instance per test method and disposes it afterwards, so each test's
    /// temporary folders are removed when that test ends.
    /// </summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// Holds every folder Setup creates, so a test that calls Setup several times still leaves
        /// nothing behind.
        /// </summary>
        private readonly List<string> folders = new List<string>();

        /// <summary>
        /// The recursive delete also removes the frame files and any helper files a test writes
        /// inside a folder.
        /// </summary>
        public void Dispose() => folders.ForEach(f => Directory.Delete(f, true));

        /// <summary>A 0–max MotionSlider auto-wired into a new export component, 64 x 48 frames into a new temporary folder.</summary>
        private (GH_Document, MotionSlider, ExportSliderAnimation, string) Setup(int max)
        {
            // NewDocument also creates a new editor and makes its canvas the active one, which
            // Click later projects through.
            var doc = TestHost.NewDocument();
            // The slider starts at 2, inside its domain, so the checks test can tell that a
            // refused export never moved it.
            var slider = doc.Slider(0, max, 2, new MotionSlider());
            // Placed at x 300 so the component's bounds, and with them its button, sit apart from
            // the slider at the origin.
            var export = doc.Add(new ExportSliderAnimation(), 300, 0);
            // The "N" format gives 32 hex digits with no dashes, so each call gets a unique folder
            // name.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            folders.Add(folder);
            // Inputs 1 and 2 give the frame size that the first test checks against a saved image;
            // input 3 is the folder, whose absence the checks test warns about.
            export.Set(1, 64);
            export.Set(2, 48);
            export.Set(3, folder);
            // Solving applies the persistent data set above before any click reads it.
            doc.Solve();
            return (doc, slider, export, folder);
        }

        /// <summary>A mouse down on the canvas control over the button under the component, as a user's click arrives.</summary>
        private static void Click(ExportSliderAnimation export, MouseButtons button)
        {
            // The bounds are in canvas coordinates; the chosen point is centred horizontally and
            // lies 5 units above the bottom edge, where the button is.
            var box = export.Attributes.Bounds;
            // ProjectPoint converts the canvas point to control pixels, which is what
            // MouseEventArgs carries.
            var at = Instances.ActiveCanvas.Viewport.ProjectPoint(new PointF(box.X + box.Width / 2, box.Bottom - 5));
            // Going through the canvas's OnMouseDown lets the component's attributes hit-test the
            // event the same way as a real click.
            TestHost.Raise(Instances.ActiveCanvas, "OnMouseDown", new MouseEventArgs(button, 1, (int)at.X, (int)at.Y, 0));
        }

        /// <summary>Pumps until the export shows its end or cancel message; returns the slider values it went through.</summary>
        private static List<decimal> Run(MotionSlider slider, ExportSliderAnimation export, Action start)
        {
            var seen = new List<decimal>();
            // The handler is attached before start runs, so the first value the export sets is
            // recorded too.
            slider.Slider.ValueChanged += (s, e) => seen.Add(slider.Slider.Value);
            start();
            // At most 200 pumps of 50 ms, about 10 seconds; a null message counts as empty, and
            // the loop stops at the first "Saved in" or "Cancelled" prefix.
            for (int i = 0; i < 200 && !(export.Message ?? "").StartsWith("Saved in") && !(export.Message ?? "").StartsWith("Cancelled"); i++) TestHost.Pump(50);
            return seen;
        }

        /// <summary>
        /// Sorting makes the comparison independent of directory listing order; the zero-padded
        /// frame names sort in number order.
        /// </summary>
        private static string[] Files(string folder) => Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray();

        [Fact]
        public void ExportClick_WritesOneFramePerSliderValue()
        {
            // With max 4 the slider steps through 0, 1, 2, 3 and 4, one file each, numbered by
            // slider value.
            var (doc, slider, export, folder) = Setup(4);
            var seen = Run(slider, export, () => Click(export, MouseButtons.Left));
            Assert.StartsWith("Saved in", export.Message);
            Assert.Equal(new[] { "Frame_00000.png", "Frame_00001.png", "Frame_00002.png", "Frame_00003.png", "Frame_00004.png" }, Files(folder));
            // The trailing 0 shows that the slider is left at the start of the exported range, not
            // at its initial 2.
            Assert.Equal(new decimal[] { 0, 1, 2, 3, 4, 0 }, seen);
            // Image.FromFile keeps the file open until disposal; the using releases it before
            // Dispose deletes the folder.
            using (var image = Image.FromFile(Path.Combine(folder, "Frame_00004.png")))
                Assert.Equal(new Size(64, 48), image.Size);

            (doc, slider, export, folder) = Setup(4);
            // Input 7 limits the export to values 1 to 3, so the files start at Frame_00001
            // because names follow slider values, not a frame count.
            export.Set(7, new Interval(1, 3));
            doc.Solve();
            seen = Run(slider, export, () => Click(export, MouseButtons.Left));
            Assert.Equal(new[] { "Frame_00001.png", "Frame_00002.png", "Frame_00003.png" }, Files(folder));
            // The trailing 1 is the range start the slider returns to.
            Assert.Equal(new decimal[] { 1, 2, 3, 1 }, seen);

            // Escape held down during the export cancels it after the frame in progress.
            (doc, slider, export, folder) = Setup(4);
            // The key-down is raised before the click, so Escape is already held when the first
            // frame starts; the finally releases it so the key state doesn't carry into later
            // tests.
            TestHost.Raise(Instances.ActiveCanvas, "OnKeyDown", new KeyEventArgs(Keys.Escape));
            try { Run(slider, export, () => Click(export, MouseButtons.Left)); }
            finally { TestHost.Raise(Instances.ActiveCanvas, "OnKeyUp", new KeyEventArgs(Keys.Escape)); }
            Assert.StartsWith("Cancelled after", export.Message);
            // Only the frame in progress, value 0, is written before the cancel takes effect.
            Assert.Equal(new[] { "Frame_00000.png" }, Files(folder));
        }

        [Fact]
        public void ExportOfAnotherView_ChecksThatViewsDisplayModeAndRestoresItsPasses()
        {
            // The last argument false keeps the view docked; the export is then aimed at this view
            // rather than at the active one.
            var top = RhinoDoc.ActiveDoc.Views.Add("Top", DefinedViewportProjection.Top, new Rectangle(0, 0, 400, 300), false);
            // Kept so the finally can put its display mode back.
            var active = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport;
            try
            {
                // A Cycles capture (progress on) of a raytraced view while the active view is shaded.
                top.ActiveViewport.DisplayMode = DisplayModeDescription.FindByName("Raytraced");
                // Set to 50 before the export, so the check afterwards shows the export leaves
                // this view's pass count as it found it.
                top.RealtimeDisplayMode.Passes = 50;
                var (doc, slider, export, folder) = Setup(2);
                export.Set(0, "Top");
                // Input 5 is the option the comment above calls progress.
                export.Set(5, true);
                doc.Solve();
                Run(slider, export, () => Click(export, MouseButtons.Left));
                Assert.StartsWith("Saved in", export.Message);
                // Setup(2) gives values 0, 1 and 2, so three frames.
                Assert.Equal(3, Files(folder).Length);
                Assert.Equal(50, top.RealtimeDisplayMode.Passes);

                // A plain capture of a shaded view while the active view is raytraced.
                top.ActiveViewport.DisplayMode = DisplayModeDescription.FindByName("Shaded");
                // The modes are now swapped, so this checks that the export follows the captured
                // view's mode rather than the active one's.
                active.DisplayMode = DisplayModeDescription.FindByName("Raytraced");
                (doc, slider, export, folder) = Setup(2);
                export.Set(0, "Top");
                doc.Solve();
                Run(slider, export, () => Click(export, MouseButtons.Left));
                Assert.StartsWith("Saved in", export.Message);
                Assert.Equal(3, Files(folder).Length);
            }
            finally
            {
                // Closing the extra view and restoring Shaded leaves the Rhino views as later
                // tests expect.
                top.Close();
                active.DisplayMode = DisplayModeDescription.FindByName("Shaded");
            }
        }

        [Fact]
        public void ExportInputTrue_StartsTheSameExport()
        {
            var (doc, slider, export, folder) = Setup(3);
            Run(slider, export, () =>
            {
                // Input 8 set to true and then solved starts the export; it is set back to false
                // at once so a later solution doesn't start it again.
                export.Set(8, true);
                doc.Solve();
                export.Set(8, false);
            });
            Assert.StartsWith("Saved in", export.Message);
            // Setup(3) gives values 0 to 3, so four frames, the same as a button click would
            // write.
            Assert.Equal(new[] { "Frame_00000.png", "Frame_00001.png", "Frame_00002.png", "Frame_00003.png" }, Files(folder));
        }

        [Fact]
        public void ExportChecks_WarnAndWriteNothing()
        {
            // Each entry holds an input index, the bad value for it and the one warning expected;
            // 2 - 6 reaches past the slider's maximum of 4, and 3 - 1 is reversed.
            var checks = new (int, object, string)[]
            {
                (3, "/no/such/folder", "Folder does not exist: /no/such/folder"),
                (0, "Nowhere", "View not found: Nowhere"),
                (7, new Interval(2, 6), "The range 2 - 6 is outside the slider domain 0 - 4"),
                (7, new Interval(3, 1), "The range start is bigger than its end"),
            };
            foreach (var (input, value, warning) in checks)
            {
                // A fresh setup for each case keeps exactly one bad input at a time.
                var (doc, slider, export, folder) = Setup(4);
                export.Set(input, value);
                doc.Solve();
                Click(export, MouseButtons.Left);
                // A fixed 200 ms pump, because a refused export never shows the end or cancel
                // message Run waits for.
                TestHost.Pump(200);
                Assert.Equal(warning, export.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());
                Assert.Empty(Files(folder));
                // The slider still holds its initial 2, so no frame step ran.
                Assert.Equal(2m, slider.Slider.Value);
            }
        }

        [Fact]
        public void OpenClick_OpensAnExistingFolderOrRemarksItIsMissing()
        {
            var (doc, slider, export, folder) = Setup(4);
            // An opener named explorer.exe on the search path, writing down what it is given.
            var bin = Directory.CreateDirectory(Path.Combine(folder, "bin")).FullName;
            var log = Path.Combine(folder, "opened.txt");
            File.WriteAllText(Path.Combine(bin, "explorer.exe"), "#!/bin/sh\necho \"$@\" > '" + log + "'\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "explorer.exe")).WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            // Putting bin first on PATH makes this script the explorer.exe that is found.
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            try
            {
                Click(export, MouseButtons.Right);
                // Polls up to 100 times at 50 ms each until the script has written its log.
                for (int i = 0; i < 100 && !File.Exists(log); i++) TestHost.Pump(50);
            }
            finally { Environment.SetEnvironmentVariable("PATH", path); }
            // Trim removes the newline that echo adds.
            Assert.Equal(folder, File.ReadAllText(log).Trim());
            Assert.Empty(export.RuntimeMessages(GH_RuntimeMessageLevel.Remark));

            // A folder path that doesn't exist; no pump follows because the remark is expected
            // straight from the click.
            export.Set(3, Path.Combine(folder, "missing"));
            doc.Solve();
            Click(export, MouseButtons.Right);
            Assert.Equal("The specified folder does not exist", export.RuntimeMessages(GH_RuntimeMessageLevel.Remark).Single());
            // The remark is given without the missing folder being created.
            Assert.False(Directory.Exists(Path.Combine(folder, "missing")));
        }
    }
}
