/*
 * A hidden component remembers the number slider wired into its one input and opens a ControlForm
 * for it from the context menu or a double-click. SolveInstance sets the shared _slider field,
 * which OpenControlWindow checks before showing the form.
 */
using System;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;


public class SliderControlWinformComponent : GH_Component
{
    public override Guid ComponentGuid => new Guid("81dcc26a-a396-420e-9e79-947ca5af5a15");

    public override GH_Exposure Exposure => GH_Exposure.hidden;

    /// <summary>
    /// Stays null until a solve finds a slider.
    /// </summary>
    private GH_NumberSlider? _slider = null;

    protected override void RegisterInputParams(
        GH_Component.GH_InputParamManager pManager
    )
    {
        pManager.AddGenericParameter("Slider", "S", "Slider to associate with", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(
        GH_Component.GH_OutputParamManager pManager
    )
    {

    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        if (Params.Input[0].Sources.Count > 0)
        {
            // Only the first source is read. A source that is not a slider gives null here, while
            // removing every source leaves the old value, which OpenControlWindow's Contains check
            // then rejects.
            _slider = Params.Input[0].Sources[0] as GH_NumberSlider;
        }
    }

    public override void AppendAdditionalMenuItems(
        ToolStripDropDown menu
    )
    {
        base.AppendAdditionalMenuItems(menu);

        Menu_AppendItem(menu, "Start Simulation", OpenControlWindow, true);
    }

    public override void CreateAttributes()
    {
        // The custom attributes send canvas double-clicks to OpenControlWindow.
        m_attributes = new CustomComponentAttributes(this);
    }

    /// <summary>
    /// The signature fits the menu click handler. The attributes pass nulls, and neither argument
    /// is read.
    /// </summary>
    public void OpenControlWindow(Object sender, EventArgs e)
    {
        // Null means no solve has found a number slider on the input, and a slider no longer
        // wired in is stale, so the user gets a message instead of a window.
        if(_slider is not null && Params.Input[0].Sources.Contains(_slider))
        {
            ControlForm controlForm = new ControlForm(_slider);

            controlForm.Show();
        }
        else
        {
            MessageBox.Show("No Number Slider selected.");
        }
        
    }
}
