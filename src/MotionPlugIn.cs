namespace Motion
{
    /// <summary>
    /// Plug-in wide services.
    /// </summary>
    internal static class MotionPlugIn
    {
        /// <summary>
        /// Writes the error to the Rhino command line.
        /// </summary>
        internal static void LogError(string message)
        {
            Rhino.RhinoApp.WriteLine("Motion: " + message);
        }
    }
}
