// Stand-in for the host (Grasshopper's slider animator): only the members the plug-in calls.
// The settings a plug-in sets are kept in the fields its subclass reads; there is no dialog.
using System.Drawing;

namespace Grasshopper.Kernel.Special
{
    public class GH_SliderAnimator
    {
        protected GH_NumberSlider m_owner;
        protected string m_folder;
        protected string m_fileTemplate = "Frame_{0:00000}.png";
        protected Size m_resolution = new Size(640, 480);
        protected int m_frameCount = 100;
        protected int m_frameIndex;
        protected double m_currentValue;

        public GH_SliderAnimator(GH_NumberSlider owner) { m_owner = owner; }

        public int Width { get => m_resolution.Width; set => m_resolution.Width = value; }
        public int Height { get => m_resolution.Height; set => m_resolution.Height = value; }
        public string Folder { get => m_folder; set => m_folder = value; }
        public int FrameCount { get => m_frameCount; set => m_frameCount = value; }

        /// <summary>The host asks for the settings in a dialog; the stand-in keeps the ones set and accepts.</summary>
        public bool SetupAnimationProperties() => true;

        /// <summary>The host stores the settings with the slider for its next dialog; the stand-in has none.</summary>
        public void SetAnimationData() { }
    }
}
