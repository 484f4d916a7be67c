using System.Windows.Forms;

namespace Motion.Toolbar
{
    /// <summary>
    /// The plug-in's own toolbar, docked at an edge of the editor.
    /// </summary>
    public class CustomMotionToolbar
    {
        public static ToolStrip customMotionToolbar = new ToolStrip();

        public static ToolbarPosition CurrentPosition { get; private set; } = ToolbarPosition.Left;

        /// <summary>
        /// Docks the toolbar at the edge, stacking its buttons along it. OnToolbar only records the
        /// position; the buttons then sit on the host toolbar.
        /// </summary>
        public static void SetPosition(ToolbarPosition position)
        {
            CurrentPosition = position;
            switch (position)
            {
                case ToolbarPosition.Top:
                case ToolbarPosition.Bottom:
                    customMotionToolbar.Dock = position == ToolbarPosition.Top ? DockStyle.Top : DockStyle.Bottom;
                    customMotionToolbar.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
                    break;
                case ToolbarPosition.Left:
                case ToolbarPosition.Right:
                    customMotionToolbar.Dock = position == ToolbarPosition.Left ? DockStyle.Left : DockStyle.Right;
                    customMotionToolbar.LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
                    break;
            }
        }
    }
}
