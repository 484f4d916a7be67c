/*
 * Sets a color's alpha channel from a number input, read either as 0–1 or 0–255 depending on the
 * useUnitRange flag. A context menu item flips the flag, which is saved by Write and restored by
 * Read. The flag also drives the component message and the second input's description.
 * SolveInstance reads both inputs, clamps and rounds the number to an alpha byte, and locks or
 * unlocks the objects wired into the color input. It then outputs the color with only its alpha
 * replaced.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Motion.Properties;

namespace Motion.Utils {
    public partial class ColorAlpha : GH_Component {
        internal static void EnsureInitialized() {
            ResourceStrings.LdAZldQdRTRidZixZo.XQRg83wprU();
        }

        /// <summary>
        /// Returns object, so every caller here casts the result to string.
        /// </summary>
        internal static object GetString(int a)
        {
            return ResourceStrings.LdAZldQdRTRidZixZo.PpygAJtujV(a);
        }

        public override Guid ComponentGuid => new Guid(
            (string)GetString(7808)
        );

        protected override Bitmap Icon => Resources.ColorAlpha;

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            pManager.AddColorParameter((string)GetString(7884), (string)GetString(7592),
                (string)GetString(7898), GH_ParamAccess.item);
            // The description is chosen from useUnitRange at registration time;
            // UpdateValueParameter refreshes it later.
            pManager.AddNumberParameter((string)GetString(7716), (string)GetString(7906),
                GetValueDescription(), GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddColorParameter((string)GetString(7884), (string)GetString(7592),
                (string)GetString(7912), GH_ParamAccess.item);
        }

        private string GetValueDescription()
        {
            if (useUnitRange)
                return (string)GetString(7994);
            return (string)GetString(7966);
        }

        /// <summary>
        /// Reapplies the name, nickname and description to the second input so its text matches the
        /// current range. Returns quietly if that input is missing or is not a Param_Number.
        /// </summary>
        private void UpdateValueParameter()
        {
            Param_Number param = null;
            if (Params.Input.Count > 1)
                param = Params.Input[1] as Param_Number;
            if (param == null)
                return;

            param.NickName = (string)GetString(7906);
            param.Name = (string)GetString(7716);
            param.Description = GetValueDescription();
        }

        private void UpdateMessage()
        {
            Message = useUnitRange
                ? (string)GetString(8032)
                : (string)GetString(8018);
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendItem(menu, (string)GetString(8042), OnToggleRange);
        }

        private void OnToggleRange(object sender, EventArgs e) {
            // The undo record is taken before the flag flips, so undoing restores the previous
            // range mode.
            RecordUndoEvent((string)GetString(8068));
            useUnitRange = !useUnitRange;
            UpdateMessage();
            UpdateValueParameter();
            // Recomputes so existing inputs are reinterpreted under the new range.
            ExpireSolution(true);
        }

        protected override void SolveInstance(IGH_DataAccess DA) {
            Color color;
            double value;
            // If either input is missing, no output is set; && skips reading the number when the
            // color fails.
            if (!TryGetInputs(DA, out color, out value))
                return;

            var alpha = ComputeAlpha(value, useUnitRange);
            UpdateSourceLocks(value, useUnitRange);
            var result = WithAlpha(color, alpha);
            DA.SetData(0, result);
        }

        private bool TryGetInputs(IGH_DataAccess access, out Color color, out double value)
        {
            color = Color.Empty;
            value = 0.0;
            return access.GetData(0, ref color) && access.GetData(1, ref value);
        }

        /// <summary>
        /// Unit mode: 0.5 gives 127.5, and Math.Round's default round-half-to-even makes it 128.
        /// Byte mode: 300 clamps to 255, and -3 gives 0.
        /// </summary>
        private int ComputeAlpha(double value, bool unitRange) {
            var scaled = unitRange ? AlphaFromUnit(value) : AlphaFromByte(value);
            return (int)Math.Round(Math.Max(0.0, Math.Min(255.0, scaled)));
        }

        private double AlphaFromUnit(double value) {
            if (value <= 0.0)
                return 0.0;
            return Math.Max(0.0, Math.Min(1.0, value)) * 255.0;
        }

        private double AlphaFromByte(double value)
        {
            if (value <= 0.0)
                return 0.0;
            return Math.Max(0.0, Math.Min(255.0, value));
        }

        /// <summary>
        /// A value of zero or less locks every source object of the color input; a positive value
        /// unlocks them. Only objects whose state differs are touched, and changed records whether
        /// any were.
        /// </summary>
        private void UpdateSourceLocks(double value, bool unitRange)
        {
            var locked = value <= 0.0;
            var changed = false;
            for (var i = 0; i < Params.Input[0].Sources.Count; i++)
            {
                var activeObject = Params.Input[0].Sources[i].Attributes.GetTopLevel.DocObject as GH_ActiveObject;
                if (activeObject != null && activeObject.Locked != locked)
                {
                    activeObject.Locked = locked;
                    changed = true;
                }
            }

            // When no lock state changed, the document call below is skipped entirely.
            if (!changed)
                return;

            var canvas = Instances.ActiveCanvas;
            if (canvas == null)
                return;

            var document = canvas.Document;
            if (document == null)
                return;

            // Reached only when a lock state changed and an active canvas with a document exists.
            InstanceHolder13.erIVkPEVk(document, InstanceHolder13.Slot08);
        }

        private Color WithAlpha(Color color, int alpha)
        {
            // Alpha is already within 0–255, so FromArgb receives a valid byte; red, green and
            // blue are kept unchanged.
            return Color.FromArgb(alpha, color.R, color.G, color.B);
        }

        public override bool Write(GH_IWriter writer) {
            // Read uses the same key to restore the flag.
            writer.SetBoolean((string)GetString(8106), useUnitRange);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader) {
            useUnitRange = reader.GetBoolean((string)GetString(8106));
            // Refreshing the message and input text here makes a loaded component show its saved
            // mode before it next solves.
            UpdateMessage();
            UpdateValueParameter();
            return base.Read(reader);
        }
    }
}
