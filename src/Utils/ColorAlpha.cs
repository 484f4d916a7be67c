/*
 * Sets a colour's alpha channel from a number in a Grasshopper component. A mode flag decides
 * whether that number is read on a 0 to 1 scale or a 0 to 255 scale. The flag is flipped from the
 * context menu and saved and loaded with the document, and the component message and the alpha
 * input description are refreshed to match it. Each solve reads both inputs, converts the alpha to
 * a byte, locks or unlocks the objects fed by the output, and then rebuilds the colour with the
 * new alpha.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using GH_IO.Serialization;

namespace Motion.Utils
{
    public class ColorAlpha : GH_Component
    {
        public override Guid ComponentGuid => new("C88B701B-496E-4A79-915C-6721E9B386EA");

        protected override Bitmap Icon => Properties.Resources.ColorAlpha;

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        /// <summary>
        /// When true, Alpha is read on a 0 to 1 scale; when false, on a 0 to 255 scale. It starts
        /// true, is toggled by ChangeMode and is restored by Read.
        /// </summary>
        private bool premultiplied = true;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddColourParameter("Color", "C", "Color", GH_ParamAccess.item);
            pManager.AddNumberParameter("Alpha", "A", this.GetFormat(), GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddColourParameter("Color", "C", "Resulting Color", GH_ParamAccess.item);
        }

        private string GetFormat() => this.premultiplied ? "Straight" : "Premultiplied";

        private void ChangeMode()
        {
            // The undo event is recorded before the flip, so undoing returns to the previous mode;
            // the final ExpireSolution recomputes the output with the new scale.
            this.RecordUndoEvent("Alpha Mode");
            this.premultiplied = !this.premultiplied;
            this.UpdateMessage();
            this.UpdateAlphaInput();
            this.ExpireSolution(true);
        }

        private void UpdateMessage()
        {
            this.Message = this.premultiplied ? "O" : "I";
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendItem(menu, "Premultiplied", new EventHandler(OnPremultipliedClicked), true);
        }

        private void OnPremultipliedClicked(object sender, EventArgs e)
        {
            this.ChangeMode();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // If either input has no data, the solve stops here without setting the output.
            if (!this.TryGetInputs(DA, out Color color, out double alpha))
                return;

            // The flag picks the scale, so in 0 to 1 mode an input of 0.5 gives 128, while in 0 to
            // 255 mode an input of 300 gives 255.
            int alphaByte = this.ComputeAlpha(alpha, this.premultiplied);

            // This runs on every solve that got both inputs, before the output is set, and sees
            // the raw alpha rather than the byte.
            this.UpdateRecipientLocks(alpha, this.premultiplied);

            color = this.WithAlpha(color, alphaByte);

            DA.SetData(0, color);
        }

        private bool TryGetInputs(IGH_DataAccess DA, out Color color, out double alpha)
        {
            color = Color.Transparent;
            alpha = 0.0;
            if (!DA.GetData(0, ref color))
                return false;
            return DA.GetData(1, ref alpha);
        }

        private int ComputeAlpha(double alpha, bool normalized)
        {
            double scaled;
            if (normalized)
            {
                scaled = this.NormalizedToByte(alpha);
            }
            else
            {
                scaled = this.ClampByte(alpha);
            }
            // The result is clamped again and rounded to even, so 127.5 becomes 128.
            return (int)Math.Round(Math.Max(0.0, Math.Min(255.0, scaled)));
        }

        private double NormalizedToByte(double alpha)
        {
            if (alpha <= 0.0)
                return 0.0;
            // Inputs above 1 are capped, so 2.0 gives 255.0 and 0.5 gives 127.5.
            return Math.Max(0.0, Math.Min(1.0, alpha)) * 255.0;
        }

        private double ClampByte(double alpha)
        {
            if (alpha <= 0.0)
                return 0.0;
            return Math.Max(0.0, Math.Min(255.0, alpha));
        }

        private void UpdateRecipientLocks(double alpha, bool normalized)
        {
            // Any alpha of zero or less locks the recipients, whichever scale is active, and any
            // positive alpha unlocks them.
            bool locked = alpha <= 0.0;
            bool changed = false;

            for (int i = 0; i < this.Params.Output[0].Recipients.Count; i++)
            {
                // Locking acts on each recipient's top-level document object, such as a whole
                // component rather than one of its parameters; recipients that are not active
                // objects are skipped.
                GH_ActiveObject owner = this.Params.Output[0].Recipients[i].Attributes.GetTopLevel.DocObject as GH_ActiveObject;

                if (owner == null) continue;

                if (owner.Locked != locked)
                {
                    owner.Locked = locked;
                    changed = true;
                }
            }

            // Only when at least one lock state flipped does this component's own document
            // schedule a new solution, after the running one, that expires this component and so
            // its recipients. A solve that leaves every lock unchanged requests no further solution.
            if (!changed) return;

            GH_Document document = this.OnPingDocument();
            if (document == null) return;

            document.ScheduleSolution(1, d => this.ExpireSolution(false));
        }

        /// <summary>
        /// Red, green and blue are kept from the input colour, and only its alpha is replaced.
        /// </summary>
        private Color WithAlpha(Color color, int alpha) => System.Drawing.Color.FromArgb(alpha, color.R, color.G, color.B);

        public override bool Write(GH_IWriter writer)
        {
            // The key must match the one read in Read.
            writer.SetBoolean("Premultiplied", this.premultiplied);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // The message and the alpha description are refreshed so that a loaded component shows
            // the saved mode before its next solve.
            this.premultiplied = reader.GetBoolean("Premultiplied");
            this.UpdateMessage();
            this.UpdateAlphaInput();
            return base.Read(reader);
        }

        private void UpdateAlphaInput()
        {
            // This does nothing unless a second input exists and is a number parameter; otherwise
            // it resets that input's name and nickname and sets its description from GetFormat.
            if (this.Params.Input.Count <= 1) return;

            Param_Number alphaParam = this.Params.Input[1] as Param_Number;

            if (alphaParam is null) return;

            alphaParam.NickName = "A";
            alphaParam.Name = "Alpha";
            alphaParam.Description = this.GetFormat();
        }
    }
}
