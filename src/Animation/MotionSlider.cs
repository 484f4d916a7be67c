using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Special;

namespace Motion.Animation
{
    /// <summary>
    /// A number slider that drives an animation. As a main controller of a union it hands its
    /// value to each slider it controls.
    /// </summary>
    public class MotionSlider : GH_NumberSlider
    {
        private readonly List<MotionSlider> controlledSliders = new List<MotionSlider>();

        public MotionSlider()
        {
            Name = "Motion Slider";
            NickName = "Motion";
            Category = "Motion";
            SubCategory = "Animation";
            Slider.ValueChanged += DriveControlledSliders;
        }

        public override Guid ComponentGuid => new Guid("5b0f3c8e-6d2a-4b6e-9f41-2a7d8c3e1f60");

        public bool IsMainController { get; set; }

        /// <summary>
        /// True while a main controller lists this slider.
        /// </summary>
        public bool IsControlled { get; private set; }

        public bool HasControlledSliders => controlledSliders.Count > 0;

        public void SetRange(decimal min, decimal max)
        {
            Slider.Minimum = min;
            Slider.Maximum = max;
        }

        public void AddControlledSlider(MotionSlider slider)
        {
            if (slider == this || controlledSliders.Contains(slider)) return;
            controlledSliders.Add(slider);
            slider.IsControlled = true;
        }

        public void RemoveControlledSlider(MotionSlider slider)
        {
            if (controlledSliders.Remove(slider)) slider.IsControlled = false;
        }

        public List<MotionSlider> GetControlledSliders() => controlledSliders.ToList();

        public override void CreateAttributes()
        {
            m_attributes = new MotionSliderAttributes(this);
        }

        /// <summary>
        /// Each controlled slider takes the controller's value, which its own range holds, and
        /// recomputes.
        /// </summary>
        private void DriveControlledSliders(object sender, EventArgs e)
        {
            if (!IsMainController) return;
            foreach (var slider in controlledSliders)
            {
                slider.Slider.Value = Slider.Value;
                slider.ExpireSolution(true);
            }
        }
    }

    public class MotionSliderAttributes : GH_NumberSliderAttributes
    {
        public MotionSliderAttributes(MotionSlider owner) : base(owner)
        {
        }
    }
}
