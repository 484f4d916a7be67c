using System.Drawing;
using Rhino.Display;

namespace Motion.Utils
{
    /// <summary>
    /// Display helpers shared by the preview components.
    /// </summary>
    internal static class UT_Display
    {
        /// <summary>
        /// A plain white material, the default shader of a preview.
        /// </summary>
        internal static DisplayMaterial WhiteMaterial => new DisplayMaterial(Color.White, 0.0);
    }
}
