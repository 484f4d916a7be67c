/*
 * Keeps the number slider wired into its one input and opens a control window for it from the
 * context menu. The slider is picked up only during a solve, so the window gets whatever the last
 * solve stored, which stays null until one has run with a wire.
 */
using System;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Motion.Toolbar;

namespace Motion.Animation
{
    public class SliderControlWPFComponent : GH_Component
    {
        public override Guid ComponentGuid => new Guid("307fd49c-78e5-4d47-b49b-85d13b60ff5a");

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        private GH_NumberSlider _slider = null;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Slider", "S", "Slider to associate with", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (Params.Input[0].Sources.Count > 0)
            {
                // Only the first wire counts; a source that is not a number slider leaves the
                // field null, and removing all wires keeps the previous slider.
                _slider = Params.Input[0].Sources[0] as GH_NumberSlider;
            }
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            // The item is always enabled, even when no slider has been picked up.
            Menu_AppendItem(menu, "Start Simulation", OpenControlWindow, true);
        }

        public override void CreateAttributes()
        {
            m_attributes = new CustomWPFComponentAttributes(this);
        }

        public void OpenControlWindow(Object sender, EventArgs e)
        {
            SliderControlWPF.ShowWindow(_slider);
        }
    }
}
