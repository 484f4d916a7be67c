namespace Motion.Toolbar
{
    /// <summary>
    /// Settings of the motion senders.
    /// </summary>
    public static class MotionSenderSettings
    {
        public static bool SecondsInputMode { get; set; }

        public static int FramesPerSecond { get; set; } = 24;

        /// <summary>
        /// The companion object a double-click on a sender adds: one of the four graph types that
        /// the sender's attributes compare it with.
        /// </summary>
        public static object DoubleClickGraphType { get; set; } = ResourceStrings.StringTable.CekqA1xtlS(23328);

        public static bool IsSecondsInputMode() => SecondsInputMode;
    }
}
