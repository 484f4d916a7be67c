/*
 * Drives the two slider-control components through the canvas double-click. The Windows Forms test
 * wires a 0 to 10 slider at 5, opens the ControlForm and, after each control or button action,
 * reads the value the slider solved to. It then checks the context-menu path with no slider wired,
 * which shows a message box and opens no form. The WPF test checks that the component keeps the
 * wired slider in its private field, and that the double-click reaches window code that can't load
 * under Mono.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Motion.Animation;
using Xunit;

namespace Motion.Tests
{
    public class SliderControlTests
    {
        /// <summary>
        /// A left-button event with a click count of two, handed straight to the attributes'
        /// handler, so no canvas hit-testing takes place.
        /// </summary>
        private static GH_CanvasMouseEvent DoubleClick() =>
            new GH_CanvasMouseEvent(Instances.ActiveCanvas.Viewport, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));

        [Fact]
        public void SliderControlWinform_OpensTheFormWhoseControlsSetTheSlider()
        {
            var doc = TestHost.NewDocument();
            var slider = doc.Slider(0, 10, 5);
            var component = doc.Add(new SliderControlWinformComponent());
            component.Params.Input[0].AddSource(slider);
            doc.Solve();

            component.Attributes.RespondToMouseDoubleClick(Instances.ActiveCanvas, DoubleClick());
            // Single also asserts that exactly one control form opened.
            var form = Application.OpenForms.OfType<ControlForm>().Single();
            Func<string, Button> button = text => form.Controls.OfType<Button>().Single(b => b.Text == text);
            // Reads the slider's solved data, so each step checks both that the form set the
            // slider and that a solution ran.
            Func<double> solved = () => (double)slider.VolatileData.AllData(true).Single().ScriptVariable();

            var track = form.Controls.OfType<TrackBar>().Single();
            // Setting Value alone raises no Scroll event, so OnScroll is invoked by reflection, as
            // a drag would; 250 on the track gives 2.5 on the slider.
            track.Value = 250;
            typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(track, new object[] { EventArgs.Empty });
            Assert.Equal(2.5, solved());
            form.Controls.OfType<NumericUpDown>().Single().Value = 9.5m;
            Assert.Equal(9.5, solved());
            // In order the buttons leave the slider at 10, 9, 0 and 10, as the asserts record.
            button("OK").PerformClick();
            Assert.Equal(10, solved());
            button("Apply").PerformClick();
            Assert.Equal(9, solved());
            button("Cancel").PerformClick();
            Assert.Equal(0, solved());
            button("Slider Apply").PerformClick();
            Assert.Equal(10, solved());
            // Closed here so the later check that no ControlForm is open holds.
            form.Close();

            // With no slider wired, the menu item shows a message box (closed here by a timer).
            var lone = doc.Add(new SliderControlWinformComponent());
            doc.Solve();
            var menu = new ContextMenuStrip();
            lone.AppendAdditionalMenuItems(menu);
            string message = null;
            // The message box blocks PerformClick, so a timer, whose ticks still run inside the
            // box's own message loop, finds the modal form and closes it.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (box == null) return;
                timer.Stop();
                // msgbox_text is the private field that holds the text in Mono's message box.
                message = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
            };
            timer.Start();
            menu.Items.Cast<ToolStripItem>().Last().PerformClick();
            Assert.Equal("No Number Slider selected.", message);
            // The no-slider path opens no control form.
            Assert.Empty(Application.OpenForms.OfType<ControlForm>());
        }

        [Fact]
        public void SliderControlWPF_KeepsItsSliderAndRoutesTheDoubleClickToTheWindow()
        {
            var doc = TestHost.NewDocument();
            var slider = doc.Slider(0, 10, 5);
            var component = doc.Add(new SliderControlWPFComponent());
            component.Params.Input[0].AddSource(slider);
            doc.Solve();
            // Assert.Same shows the component keeps the wired slider object itself in _slider.
            Assert.Same(slider, typeof(SliderControlWPFComponent).GetField("_slider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(component));

            // WPF does not run under Mono: the double-click reaches OpenControlWindow, whose window can't load here.
            var error = Assert.Throws<TypeLoadException>(() => component.Attributes.RespondToMouseDoubleClick(Instances.ActiveCanvas, DoubleClick()));
            // The message names the WPF assembly that can't be loaded.
            Assert.Contains("PresentationFramework", error.Message);
        }
    }
}
