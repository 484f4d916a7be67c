using System;

namespace Motion.Animation
{
    /// <summary>
    /// A motion slider spanning the range of the sliders it unites.
    /// </summary>
    public class MotionUnionSlider : MotionSlider
    {
        public MotionUnionSlider(decimal min, decimal max)
        {
            SetRange(min, max);
        }

        public override Guid ComponentGuid => new Guid("0c7e2f4a-8b1d-4e3f-a6c5-9d2b7e1f3a84");

        public void CenterUnionSlider()
        {
            Slider.Value = (Slider.Minimum + Slider.Maximum) / 2;
        }

        public override void CreateAttributes()
        {
            m_attributes = new MotionUnionSliderAttributes(this);
        }
    }
}
