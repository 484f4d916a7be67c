/*
 * Fixed English texts for the message caption and the camera-points button's tooltip and messages.
 */
namespace Motion
{
    /// <summary>
    /// Texts shown by the toolbar buttons.
    /// </summary>
    internal static class MotionText
    {
        internal static string MotionButton_MessageCaption => "Motion";

        internal static string CameraPointsButton_Tooltip => "Add the active view's camera location and target as points";

        internal static string CameraPointsButton_NoCPlane => "There is no active view to read the camera from.";

        internal static string CameraPointsButton_SelectSetter => "Camera location and target added";
    }
}
