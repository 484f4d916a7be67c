/*
 * Declares two enums naming toolbar placements and the kind of toolbar.
 */
namespace Motion.Toolbar
{
    public enum ToolbarPosition { Top, Left, Right, Bottom, OnToolbar };
    public enum ToolbarType { GrasshopperDefault, CustomMotion}
}
