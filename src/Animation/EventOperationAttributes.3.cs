/*
 * Gives an event-operation component a double-click menu and two value labels. Double-clicking
 * walks the wires into its first input, finds event components reached through a graph mapper or
 * one component upstream, and lists them in a sorted pop-up menu. Picking an entry jumps to that
 * event component. Rendering adds the current event value and its mapped value as small labels
 * above the component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;

namespace Motion.Animation;

public class EventOperationAttributes : GH_ComponentAttributes
{
  public EventOperationAttributes(IGH_Component owner) : base(owner)
  {
  }

  public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
  {
    base.RespondToMouseDoubleClick(sender, e);
    // Nothing feeds the first input, so the click is ignored after the base handler has run.
    if (Owner == null || Owner.Params.Input[0].SourceCount == 0)
      return GH_ObjectResponse.Ignore;

    List<(EventComponent Component, string Name, double Start, double End)> list = new();
    foreach (var input in Owner.Params.Input[0].Sources)
    {
      var docObject = input.Attributes.GetTopLevel.DocObject;
      if (docObject is GH_GraphMapper mapper)
      {
        if (mapper.Sources.Count > 0
            && mapper.Sources[0].Attributes.GetTopLevel.DocObject is EventComponent source)
        {
          // An event counts only when its name is two numbers joined by a dash: "0.5-2" gives
          // start 0.5 and end 2, while "1-2-3" or "a-b" is skipped.
          var parts = source.Name.Split('-');
          if (parts.Length == 2
              && double.TryParse(parts[0], out double start)
              && double.TryParse(parts[1], out double end))
            list.Add((source, source.Name, start, end));
        }
      }
      else if (docObject is GH_Component component)
      {
        // For any other component, only the first source of its own first input is checked.
        if (component.Params.Input[0].Sources.Count > 0
            && component.Params.Input[0].Sources[0].Attributes.GetTopLevel.DocObject is EventComponent eventComponent)
        {
          var parts = eventComponent.Name.Split('-');
          if (parts.Length == 2
              && double.TryParse(parts[0], out double start)
              && double.TryParse(parts[1], out double end))
            list.Add((eventComponent, eventComponent.Name, start, end));
        }
      }
    }

    if (!list.Any())
      return GH_ObjectResponse.Ignore;

    // The list is sorted by start, and entries with equal starts by end, so "0-2" comes before
    // "0-3" and both come before "1-2".
    list.Sort((x, y) =>
    {
      int compare = x.Start.CompareTo(y.Start);
      return compare != 0 ? compare : x.End.CompareTo(y.End);
    });

    ToolStripDropDown dropDown = new();
    foreach (var item in list)
    {
      var op = item.Component;
      ToolStripMenuItem opMenu = new(item.Name);
      // Each menu item's click calls GoComponent on the event component it was built for.
      opMenu.Click += (s, args) => op.GoComponent(op);
      dropDown.Items.Add(opMenu);
    }

    // Pivot is in canvas coordinates, so it is projected to control pixels to open the menu at the
    // component.
    System.Drawing.PointF location = sender.Viewport.ProjectPoint(Pivot);
    dropDown.Show(sender, new System.Drawing.Point((int)location.X, (int)location.Y));
    return GH_ObjectResponse.Handled;
  }

  protected override void Render(GH_Canvas canvas, System.Drawing.Graphics graphics, GH_CanvasChannel channel)
  {
    base.Render(canvas, graphics, channel);
    // The labels are drawn only in the wires pass, after the base rendering.
    if (channel != GH_CanvasChannel.Wires)
      return;

    if (Owner is EventOperation ope)
    {
      using var font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 8f);

      var strEvent = string.Format("({0:0.###})", ope.CurrentEventValue);
      // The event value sits in a box 30 units wide at the top-right, 5 units above the top edge.
      System.Drawing.RectangleF rectEventValue = new(Bounds.Right - 30, Bounds.Top - 5, 30, font.Height);
      using (System.Drawing.SolidBrush eventBrush = new(System.Drawing.Color.DarkSlateGray))
      {
        graphics.DrawString(strEvent, font, eventBrush, rectEventValue);
      }

      var value = ope.CurrentMappedEventValue;
      string str = string.Format("({0:0.###})", value);
      // Mapped values above 1000 are rounded to whole numbers, so 1234.567 shows as "(1235)"
      // instead of "(1234.567)".
      if (value > 1000)
        str = string.Format("({0})", (int)Math.Round(value));

      System.Drawing.RectangleF rect = new(Bounds.X + 5, Bounds.Y - 5, 100, font.Height);
      using (System.Drawing.SolidBrush solidBrush = new(System.Drawing.Color.Gray))
      {
        graphics.DrawString(str, font, solidBrush, rect);
      }
    }
  }
}
