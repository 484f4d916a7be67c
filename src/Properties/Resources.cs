// Placeholder for the plug-in's icons, whose art is not in the repo: each is a blank 24x24 bitmap.
using System.Drawing;

namespace Motion.Properties
{
    /// <summary>
    /// Every icon property builds a new bitmap on each read, so two reads never share an instance
    /// and the caller owns, and may dispose, what it gets.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// A new 24 by 24 bitmap has every pixel zero, so it is fully transparent. Its size equals
        /// the ImageScalingSize the toolbar buttons set, so the toolbar does not rescale it.
        /// </summary>
        private static Bitmap Blank() => new Bitmap(24, 24);

        /// <summary>
        /// All properties below call the same method, so each icon is the same empty image under a
        /// different name.
        /// </summary>
        internal static Bitmap AddScribble => Blank();
        internal static Bitmap AdjustSearchCount => Blank();
        internal static Bitmap ArrangeTabComponents => Blank();
        internal static Bitmap CameraPointsButton => Blank();
        internal static Bitmap ClickFinder => Blank();
        internal static Bitmap ColorAlpha => Blank();
        internal static Bitmap ConnectToEventOperation => Blank();
        internal static Bitmap CreateMultipleEvents => Blank();
        internal static Bitmap CreateUnionSlider => Blank();
        /// <summary>
        /// These three are distinct properties, but each returns the same empty image.
        /// </summary>
        internal static Bitmap ExportSliderAnimation => Blank();
        internal static Bitmap ExportSliderAnimation_Internal => Blank();
        internal static Bitmap ExportSliderAnimation_InternalTip => Blank();
        internal static Bitmap FilletEdgeIndex => Blank();
        internal static Bitmap GetViewportFOV => Blank();
        internal static Bitmap ImageTransformSettings => Blank();
        internal static Bitmap IntervalLock => Blank();
        internal static Bitmap IntervalSwitcher => Blank();
        internal static Bitmap JumpToAffectedComponent => Blank();
        internal static Bitmap MotionImagePreview => Blank();
        internal static Bitmap MotionImageSelector => Blank();
        internal static Bitmap MotionText => Blank();
        internal static Bitmap Motion_Logo => Blank();
        internal static Bitmap NamedViewSwitch2 => Blank();
        internal static Bitmap PointOnView => Blank();
        internal static Bitmap RangeSelector => Blank();
        internal static Bitmap SliderLock => Blank();
        /// <summary>
        /// One icon for each of the five toolbar positions the custom toolbar handles: bottom,
        /// left, on the host toolbar, right and top.
        /// </summary>
        internal static Bitmap ToolbarPositionManagerBottom => Blank();
        internal static Bitmap ToolbarPositionManagerLeft => Blank();
        internal static Bitmap ToolbarPositionManagerOnToolbar => Blank();
        internal static Bitmap ToolbarPositionManagerRight => Blank();
        internal static Bitmap ToolbarPositionManagerTop => Blank();
        /// <summary>
        /// Adding an icon means adding one more property that calls Blank.
        /// </summary>
        internal static Bitmap ZDepth => Blank();
    }
}
