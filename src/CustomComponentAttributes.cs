/*
 * Double-clicking this component on the canvas opens its slider control window by calling the
 * owner's OpenControlWindow with null arguments. The click is reported as handled whatever the
 * owner's type.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

public class CustomComponentAttributes : GH_ComponentAttributes
{
    public CustomComponentAttributes(IGH_Component component )
        : base( component )
    {

    }

    public override GH_ObjectResponse RespondToMouseDoubleClick(
        GH_Canvas  sender,
        GH_CanvasMouseEvent e
    )
    {
        if (Owner is SliderControlWinformComponent sliderControl)
        {
            sliderControl.OpenControlWindow(
                null, null
            );
        }

        return GH_ObjectResponse.Handled;
    }
}
