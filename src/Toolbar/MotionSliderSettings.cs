namespace Motion.Toolbar
{
    /// <summary>
    /// Settings of the motion sliders.
    /// </summary>
    public static class MotionSliderSettings
    {
        public static bool SecondsInputMode { get; set; }

        public static int FramesPerSecond { get; set; } = 24;

        public static bool IsSecondsInputMode() => SecondsInputMode;
    }
}
