namespace Motion
{
    /// <summary>
    /// Names shared by the toolbar buttons.
    /// </summary>
    public static class MOTION
    {
        /// <summary>
        /// Nickname of the group made around objects newly connected to an event operation.
        /// </summary>
        public const string DEFAULT_GROUP_NAME = "Event Group";
    }
}
