/*
 * Draws two numeric labels just above an EventOperation component, after the standard component
 * rendering: the current event value at the top right and the mapped event value at the top left.
 * Both values are read from the owner on each redraw, so this class keeps no state of its own.
 */
using System;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Motion.General;
using System.Windows.Forms;

namespace Motion.Animation
{
  public class EventOperationAttributes : GH_ComponentAttributes
  {
    public EventOperationAttributes(IGH_Component owner) : base(owner)
    {
    }

    protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
    {
      //Call base rendering
      base.Render(canvas, graphics, channel);

      EventOperation owner = (EventOperation)Owner;

      // Labels are drawn only in the Wires channel, so they appear once per redraw rather than in
      // every channel pass.
      if (channel != GH_CanvasChannel.Wires)
        return;

      if (owner == null)
        return;

      // Event / Time
      using Font font = new Font(FontFamily.GenericSansSerif, 8f);

      // Both label boxes start 5 units above the component's top edge, and the text is centred in
      // them.
      var eventButton1 = new RectangleF(Bounds.Right - 30f, Bounds.Top - 5f, 30, font.Height);

      string eventDisplayed = string.Format("{0:0.000}", owner.CurrentEventValue);

      System.Drawing.SolidBrush brush = new SolidBrush(GH_Skin.canvas_grid);

      try { graphics.DrawString(eventDisplayed, font, brush, eventButton1, GH_TextRenderingConstants.CenterCenter); }
      finally { if (brush != null) brush.Dispose(); }

      double mappedTime = owner.CurrentMappedEventValue * 1;
      string timeDisplayed;
      // Large values drop their decimals: 1234.56 shows as 1235, while 12.3456 shows as 12.346.
      // Exactly 1000 still shows three decimals.
      if (mappedTime > 1000.0)
        timeDisplayed = string.Format("{0}", (int)Math.Round(mappedTime));
      else
        timeDisplayed = string.Format("{0:0.000}", mappedTime);

      var eventButton3 = new RectangleF(Bounds.Left + 5f, Bounds.Top - 5f, 100, font.Height);

      System.Drawing.SolidBrush brush2 = new SolidBrush(GH_Skin.canvas_grey);

      try { graphics.DrawString(timeDisplayed, font, brush2, eventButton3, GH_TextRenderingConstants.CenterCenter); }
      finally { if (brush2 != null) brush2.Dispose(); }
    }
  }

}
