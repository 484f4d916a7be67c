using System.Windows.Forms;

namespace Motion
{
    /// <summary>
    /// Message boxes shown by the toolbar buttons.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// Shows the message in a warning box.
        /// </summary>
        public static void Warning(string message)
        {
            MessageBox.Show(message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
