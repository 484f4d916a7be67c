/*
 * Draws a Motion slider with a dark, numeric-grip style and a readout of its value. The
 * constructor fills in the owner's names and category. Layout lets the base class lay the slider
 * out, then restyles it. Render draws a black framed capsule with an output grip, then the slider,
 * then a "value / maximum" label to its left; when seconds input mode is on, it adds a second
 * label with both numbers converted to seconds.
 */
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.GUI.Canvas;

namespace Motion.Animation
{
    public class MotionUnionSliderAttributes : MotionSliderAttributes
    {
        public MotionUnionSliderAttributes(MotionUnionSlider owner) : base(owner)
        {
            owner.Name = "Union Slider";
            owner.NickName = "Union";
            owner.Category = "Motion";
            owner.SubCategory = "Animation";
        }

        protected override void Layout()
        {
            // The base layout runs first; the style settings below are then applied to the slider
            // it laid out.
            base.Layout();

            // 设置联合滑块特有的深色样式
            Owner.Slider.DrawControlBorder = true;
            Owner.Slider.ControlEdgeColour = Color.White;
            Owner.Slider.DrawControlBackground = true;
            Owner.Slider.DrawControlShadow = false;
            Owner.Slider.ControlBackColour = Color.White;
            Owner.Slider.GripDisplay = GH_SliderGripDisplay.Numeric;
            Owner.Slider.TextColour = Color.White;
            Owner.Slider.GripEdgeColour = Color.White;
            Owner.Slider.RailFullColour = Color.Black;
            Owner.Slider.RailDisplay = GH_SliderRailDisplay.Filled;
            Owner.Slider.GripTopColour = Color.FromArgb(255, 40, 40, 40);
            Owner.Slider.GripBottomColour = Color.FromArgb(255, 40, 40, 40);
            // This replaces the black set a few lines above, so the filled rail ends up dark grey.
            Owner.Slider.RailFullColour = Color.FromArgb(255, 40, 40, 40);
            Owner.Slider.RailEmptyColour = Color.FromArgb(255, 230, 230, 230);
            Owner.Slider.Padding = new System.Windows.Forms.Padding(0, 0, 0, 0);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // Everything is drawn only in the objects pass, so the frame and labels are painted
            // once per repaint.
            if (channel != GH_CanvasChannel.Objects) return;

            // 绘制滑块框架和连接器
            int[] radii = new int[4];
            // Four zero radii give the capsule square corners around the slider bounds.
            using (GH_Capsule capsule = GH_Capsule.CreateCapsule(Owner.Slider.Bounds, GH_Palette.Black, radii, 5))
            {
                capsule.AddOutputGrip(OutputGrip.Y);
                capsule.Render(graphics, Selected, Owner.Locked, false);
            }

            Owner.Slider.Render(graphics);

            // 绘制数值显示在滑块左侧
            string rangeText = string.Format("{0} / {1}", Owner.Slider.Value, Owner.Slider.Maximum);
            Font font = GH_FontServer.StandardAdjusted;
            float textHeight = GH_FontServer.Standard.GetHeight();
            using (var textBrush = new SolidBrush(Color.White))
            {
                var bounds = Owner.Slider.Bounds;
                // This right-aligns the label 5 pixels left of the slider; a 40-pixel-wide string
                // against a slider starting at x=200 starts at x=155.
                float textX = bounds.Left - GH_FontServer.StringWidth(rangeText, font) - 5;
                // This centres the text vertically; a 20-pixel slider and 12-pixel text give Top +
                // 4.
                float textY = bounds.Top + (bounds.Height - textHeight) / 2f;
                graphics.DrawString(rangeText, font, textBrush, new PointF(textX, textY));

                if (Motion.Toolbar.MotionSliderSettings.IsSecondsInputMode())
                {
                    // Casting to double keeps fractions; at 24 frames per second, frame 30 shows
                    // as 1.25s.
                    double valueSeconds = (double)Owner.Slider.Value / Motion.Toolbar.MotionSliderSettings.FramesPerSecond;
                    double maximumSeconds = (double)Owner.Slider.Maximum / Motion.Toolbar.MotionSliderSettings.FramesPerSecond;
                    string secondsText = string.Format("{0}s / {1}s", valueSeconds, maximumSeconds);

                    // This 95-wide box ends 5 pixels before the value label, so right alignment
                    // places the seconds text just left of it.
                    var textRect = new RectangleF(textX - 100f, textY, 95f, textHeight);
                    using (var format = new StringFormat())
                    {
                        format.Alignment = StringAlignment.Far;
                        format.LineAlignment = StringAlignment.Center;
                        graphics.DrawString(secondsText, GH_FontServer.Small, textBrush, textRect, format);
                    }
                }
            }
        }
    }
}
