/*
 * Replaces a component's double-click handling on the Grasshopper canvas, opening the owner's
 * control window when the owner is a SliderControlWPFComponent.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

using Rhino.Geometry;
using Rhino.Display;

namespace Motion.Animation
{
    public class CustomWPFComponentAttributes : GH_ComponentAttributes
    {
        public CustomWPFComponentAttributes(IGH_Component component) : base(component)
        {

        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // custom functionality on mouseDoubleClick
            SliderControlWPFComponent sliderControl = Owner as SliderControlWPFComponent;
            if (sliderControl != null)
            {
                sliderControl.OpenControlWindow(null, null); // this component has a method to open a window
            }

            // Handled is returned even for other owners, and the base handler is never called, so
            // the default double-click behaviour does not run.
            return GH_ObjectResponse.Handled;
        }
    }
}
