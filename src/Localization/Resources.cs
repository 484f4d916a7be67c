/*
 * Fixed English texts for the union-slider button. In the message texts, {0} and {1} stand for the
 * union range's ends and {2} for a slider count, ready for formatting.
 */
namespace Motion.Localization
{
    /// <summary>
    /// Texts of the toolbar buttons.
    /// </summary>
    internal static class Resources
    {
        internal static string CreateUnionSlider_Button_TooltipText => "Create union slider: left click unites the selected motion sliders, right click releases them";

        internal static string CreateUnionSlider_Button_Message_NoSelectedSlider => "No motion slider selected";

        /// <summary>
        /// Used when an existing union slider takes on more sliders, as against the next text for a
        /// new one.
        /// </summary>
        internal static string CreateUnionSlider_Button_Message_UnionSliderIntegrated => "Union slider {0}-{1} now also controls {2} slider(s)";

        internal static string CreateUnionSlider_Button_Message_UnionSliderCreated => "Union slider {0}-{1} created for {2} slider(s)";

        internal static string CreateUnionSlider_Button_Message_SlidersReleased => "{0} slider(s) released";
    }
}
