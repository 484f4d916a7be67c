/*
 * Adds a toolbar toggle to the Grasshopper document editor that, while on, lets Ctrl with plus or
 * minus step forward or back through the active document's named views. PriorityLoad hooks canvas
 * creation, and the first canvas builds the button and, if the saved state is on, subscribes the
 * key handler. Clicking the button flips the state, recolours the button, adds or removes the key
 * handler and writes the state to an XML file, which the constructor reads back. The static
 * isActive flag holds the persisted state, while each instance keeps its own SwitchState copy and
 * a wrap-around index into a list of view names rebuilt on every key press.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D; // Added for Matrix class
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Motion.Settings;

namespace Motion.Toolbar
{
    [Serializable]
    public class NamedViewSwitch : MotionToolbarButton
    {
        /// <summary>
        /// The settings file sits under the roaming application data folder. Save creates the
        /// folder when it is missing, and Load skips reading when the file does not exist.
        /// </summary>
        private readonly static string SettingsPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "McNeel", "Rhinoceros", "Motion.xml");

        protected override int ToolbarOrder { get => 100; }
        private ToolStripButton btnNamedViewSwitch;

        /// <summary>
        /// Names of the active canvas document's views, cleared and refilled by ReloadNamedViews.
        /// Only its Count is used, to bound the index.
        /// </summary>
        private List<string> NamedViews = new List<string>();
        /// <summary>
        /// Index of the last view switched to. It is not reset when the list changes, but the
        /// modulo arithmetic in Editor_KeyDown still yields a value inside the current count.
        /// </summary>
        private int currentNamedView = 0;

        /// <summary>
        /// Per-instance toggle read by the key and click handlers, kept equal to the static
        /// isActive after loading, clicking and button setup.
        /// </summary>
        private bool SwitchState = false;
        /// <summary>
        /// Assigning through the setter writes the file at once. The click handler sets the backing
        /// field directly and relies on ApplySwitchState to save.
        /// </summary>
        public static bool IsActiveState { get => isActive; private set { isActive = value; Save(); } }
        private static bool isActive = false;

        /// <summary>
        /// Load must run before SwitchState is copied, otherwise the button would start off
        /// regardless of the saved file.
        /// </summary>
        public NamedViewSwitch()
        {
            Load();
            SwitchState = isActive;
        }

        private void AddToToolBars()
        {
            InitializeToolbarGroup();

            btnNamedViewSwitch = new ToolStripButton();
            SetButtonImage();

            ReloadNamedViews();

            AddButtonToToolbars(btnNamedViewSwitch);
        }

        public override GH_LoadingInstruction PriorityLoad()
        {
            // Setup waits for a canvas because the document editor and its toolbars are needed
            // before the button can be added.
            Grasshopper.Instances.CanvasCreated += CanvasCreated;
            return GH_LoadingInstruction.Proceed;
        }

        private void CanvasCreated(GH_Canvas canvas)
        {
            // Unsubscribing first means the setup runs only for the first canvas created.
            Grasshopper.Instances.CanvasCreated -= CanvasCreated;

            var editor = Grasshopper.Instances.DocumentEditor;
            if (editor == null) return;

            // This method will run after the toolbars are loaded.
            AddToToolBars();

            // Restores the saved on state by hooking key presses directly, not through
            // ApplySwitchState, so the file is not rewritten at startup.
            if (SwitchState)
            {
                editor.KeyDown += Editor_KeyDown;
            }
        }

        private void SetButtonImage()
        {
            btnNamedViewSwitch.Text = "Display Transparency";
            btnNamedViewSwitch.Image = Properties.Resources.NamedViewSwitch2;
            btnNamedViewSwitch.Size = new Size(24, 24);
            btnNamedViewSwitch.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnNamedViewSwitch.ToolTipText = "Named View Switch";
            btnNamedViewSwitch.Click += btnNamedViewSwitch_Click;
            SwitchState = isActive;
            // Yellow marks the switch as on and white as off. ApplySwitchState uses the same two
            // colours.
            btnNamedViewSwitch.BackColor = SwitchState ? Color.FromArgb(250, 250, 80) : Color.FromArgb(255, 255, 255);
        }

        private void ReloadNamedViews()
        {
            NamedViews.Clear();
            // With no active document the list stays empty, which makes Editor_KeyDown take its
            // no-views branch.
            if (Grasshopper.Instances.ActiveCanvas?.Document == null) return;
            foreach (var view in Grasshopper.Instances.ActiveCanvas.Document.Properties.Views)
            {
                NamedViews.Add(view.Name);
            }
        }

        private void btnNamedViewSwitch_Click(object sender, EventArgs e)
        {
            SwitchState = !SwitchState;
            // Writing the field directly skips the property setter's Save, so ApplySwitchState
            // saves exactly once at its end.
            isActive = SwitchState;

            ApplySwitchState();
        }

        private void ApplySwitchState()
        {
            if (SwitchState)
            {
                btnNamedViewSwitch.BackColor = Color.FromArgb(250, 250, 80);
                Grasshopper.Instances.DocumentEditor.KeyDown += Editor_KeyDown;
            }
            else
            {
                btnNamedViewSwitch.BackColor = Color.FromArgb(255, 255, 255);
                Grasshopper.Instances.DocumentEditor.KeyDown -= Editor_KeyDown;
            }
            Save();
        }

        private void Editor_KeyDown(object sender, KeyEventArgs e)
        {
            // The list is refreshed before the state check, so views added to or removed from the
            // document are picked up on the next key press.
            ReloadNamedViews();
            if (!SwitchState) return;

            // With no views, only Ctrl with plus shows a notice. Ctrl with minus and all other
            // keys are ignored.
            if (NamedViews.Count <= 0)
            {
                var canvas = Grasshopper.Instances.ActiveCanvas;
                bool IncreasePressed = e.Control && (e.KeyCode == Keys.Oemplus || e.KeyCode == Keys.Add);
                if (canvas != null && IncreasePressed)
                {
                    ShowTemporaryNotice(canvas, "No named views");
                }
                return;
            }

            if (!e.Control) return;

            bool nextViewPressed = e.KeyCode == Keys.Oemplus || e.KeyCode == Keys.Add;
            bool previousViewPressed = e.KeyCode == Keys.OemMinus || e.KeyCode == Keys.Subtract;

            if (nextViewPressed)
            {
                // Example with three views: from index 2, next gives (2+1)%3 = 0.
                currentNamedView = (currentNamedView + 1) % NamedViews.Count;
                SwitchToNamedView(currentNamedView);
            }
            else if (previousViewPressed)
            {
                // Adding Count before the modulo keeps the result non-negative: from index 0 with
                // three views, (0-1+3)%3 = 2.
                currentNamedView = (currentNamedView - 1 + NamedViews.Count) % NamedViews.Count;
                SwitchToNamedView(currentNamedView);
            }
        }

        private void SwitchToNamedView(int viewIndex)
        {
            try
            {
                // Ensure the Grasshopper canvas and document are accessible
                var canvas = Grasshopper.Instances.ActiveCanvas;
                if (canvas?.Document == null) return;

                var namedViews = Grasshopper.Instances.ActiveCanvas.Document.Properties.Views;

                // The index came from the list built in Editor_KeyDown, so it is checked again
                // against the live view collection.
                if (viewIndex < 0 || viewIndex >= namedViews.Count) return;

                // Restore the specified named view
                namedViews[viewIndex].SetToViewport(Grasshopper.Instances.ActiveCanvas, 200);
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so a failed switch does not propagate out
                // of the key handler.
                MotionPlugIn.LogError("Error switching to named view " + ex.ToString());
            }
        }

        private void ShowTemporaryNotice(GH_Canvas canvas, string text)
        {
            // Declared before it is assigned so the timer lambda can later remove this same
            // delegate.
            GH_Canvas.CanvasPrePaintObjectsEventHandler paintHandler = null;
            paintHandler = (GH_Canvas canvasArg) =>
            {
                Graphics gr = canvas.Graphics;
                if (gr == null) return;

                Matrix transform = gr.Transform;
                // Resetting the transform draws the notice in control pixel coordinates,
                // unaffected by canvas pan and zoom. The saved transform is put back afterwards.
                gr.ResetTransform();

                SizeF size = new SizeF(30, 30);
                float x = size.Width + 300;
                float y = 50;
                // This gives a rectangle at (330, 50) sized 330 by 60, which Inflate grows to
                // (324, 47) sized 342 by 66.
                RectangleF bounds = new RectangleF(x, y, size.Width + 300, size.Height + 30);

                bounds.Inflate(6, 3);

                GH_Capsule capsule = GH_Capsule.CreateTextCapsule(bounds, bounds, GH_Palette.Blue, text);
                capsule.Render(gr, Color.FromArgb(255, 255, 255, 0));

                capsule.Dispose();

                gr.Transform = transform;
            };
            canvas.CanvasPrePaintObjects += paintHandler;
            canvas.Refresh();

            // A Windows Forms timer ticks on the UI thread, where the handler is removed and the
            // canvas repainted after 1500 ms. The timer stops and disposes itself on its first
            // tick.
            var timer = new System.Windows.Forms.Timer();
            timer.Interval = 1500;
            timer.Tick += (sender, e) =>
            {
                canvas.CanvasPrePaintObjects -= paintHandler;
                canvas.Refresh();
                timer.Stop();
                timer.Dispose();
            };
            timer.Start();
        }

        /// <summary>
        /// Serialises only isActive into a NamedViewSwitchData. A failure is logged and otherwise
        /// ignored, leaving the in-memory state unchanged.
        /// </summary>
        private static void Save()
        {
            try
            {
                string directory = System.IO.Path.GetDirectoryName(SettingsPath);
                if (!System.IO.Directory.Exists(directory))
                {
                    System.IO.Directory.CreateDirectory(directory);
                }
                var settingsData = new NamedViewSwitchData(isActive);
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(NamedViewSwitchData));
                using (var writer = new System.IO.StreamWriter(SettingsPath))
                    serializer.Serialize(writer, settingsData);
            }
            catch (Exception err)
            {
                MotionPlugIn.LogError("Unable to Save DisplayTransparencySetting " + err.ToString());
                return;
            }
        }

        /// <summary>
        /// If the file is missing or unreadable, or deserialises to null, isActive keeps its
        /// current value, which is false by default.
        /// </summary>
        private static void Load()
        {
            try
            {
                if (!System.IO.File.Exists(SettingsPath))
                    return;
                NamedViewSwitchData data = null;
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(NamedViewSwitchData));
                using (var reader = new System.IO.StreamReader(SettingsPath))
                    data = (NamedViewSwitchData)serializer.Deserialize(reader);
                if (data != null)
                {
                    isActive = data.IsActive;
                }
            }
            catch (Exception err)
            {
                MotionPlugIn.LogError("Unable to Load Grid_Settings " + err.ToString());
                return;
            }
        }

    }

}
