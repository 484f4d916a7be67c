using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using Motion.General;

namespace Motion.Animation
{
    /// <summary>
    /// Canvas attributes for the EventOperation component.
    /// Shows the current and mapped event values and lists the upstream events on double click.
    /// </summary>
    public class EventOperationAttributes : GH_ComponentAttributes
    {
        public new EventOperation Owner;

        public EventOperationAttributes(EventOperation owner) : base(owner)
        {
            Owner = owner;
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // The base handler runs first, but its response is not used, so this method's own
            // return value decides whether the double click is handled.
            base.RespondToMouseDoubleClick(sender, e);

            // Check if there are event components in upstream
            var eventsAvailable = false;

            if (Owner != null)
            {
                // Input 0 carries the events; with no wires into it there is nothing to list and
                // the click is left to other handlers.
                eventsAvailable = Owner.Params.Input[0].SourceCount > 0;
            }

            if (!eventsAvailable)
                return GH_ObjectResponse.Ignore;

            var upstreamEvents = new List<(EventComponent, string, double, double)>();
            // Gather events if there are events
            foreach (var srcParam in Owner.Params.Input[0].Sources)
            {
                var parentObj = srcParam.Attributes.GetTopLevel.DocObject;
                EventComponent eventComp = null;

                // A graph mapper is followed through its first source only, so when several events
                // feed one mapper, only the first one appears in the list.
                if (parentObj is GH_GraphMapper mapper)
                {
                    // First Item from this one
                    if (mapper.Sources.Count > 0)
                    {
                        var mapperSource = mapper.Sources[0];
                        var upstreamObj = mapperSource.Attributes.GetTopLevel?.DocObject;
                        eventComp = upstreamObj as EventComponent;
                    }
                }
                else if (parentObj is GH_Component component)
                {
                    // Follow the component's input back to the event component
                    var inputIndex = component.NickName == LookupString(18176) ? 2 : 0;
                    var inputParam = component.Params.Input[inputIndex];

                    if (inputParam.Sources.Count > 0)
                    {
                        var upstreamObj = inputParam.Sources[0].Attributes.GetTopLevel?.DocObject;
                        eventComp = upstreamObj as EventComponent;
                    }
                }

                // Sources that cannot be traced back to an event component are skipped instead of
                // ending the whole search.
                if (eventComp == null)
                {
                    continue;
                }

                // Create display string for event component
                if (!ExtractTimeRange(eventComp.NickName, out var timeStart, out var timeEnd))
                {
                    continue;
                }

                upstreamEvents.Add((eventComp, eventComp.NickName, timeStart, timeEnd));
            }

            if (!upstreamEvents.Any())
                return GH_ObjectResponse.Ignore;

            // Sort events by time range for better organization
            upstreamEvents.Sort((a, b) =>
            {
                var firstCompare = a.Item3.CompareTo(b.Item3);
                return firstCompare != 0 ? firstCompare : a.Item4.CompareTo(b.Item4);
            });

            var menu = new ToolStripDropDown();

            foreach (var (comp, displayString, timeStart, timeEnd) in upstreamEvents)
            {
                var menuItem = new ToolStripMenuItem(displayString);
                // Each menu item captures its own event component, so picking an item focuses the
                // event it shows.
                menuItem.Click += (s, args) =>
                {
                    MotilityUtils.FocusOnObject(comp);
                };
                menu.Items.Add(menuItem);
            }

            // The pivot is in canvas coordinates, so it is turned into control coordinates before
            // the menu is positioned on the canvas control.
            var pivot = sender.Viewport.ClientToControl(this.Pivot);
            menu.Show(sender, new System.Drawing.Point((int)pivot.X, (int)(pivot.Y)), ToolStripDropDownDirection.Default);

            return GH_ObjectResponse.Handled;
        }

        /// <summary>
        /// Parse time range from event string. Format: "startTime-endTime"
        /// </summary>
        private bool ExtractTimeRange(string eventStr, out double startTime, out double endTime)
        {
            endTime = startTime = 0;

            // Splitting on '-' means a negative start or end time gives more than two parts, so
            // that event is left out of the menu; "2-5" parses to start 2 and end 5.
            var parts = eventStr.Split('-');

            if (parts.Length != 2)
                return false;

            return double.TryParse(parts[0], out startTime) && double.TryParse(parts[1], out endTime);
        }

        private static string LookupString(int id)
        {
            return ResourceStrings.StringTable.CekqA1xtlS(id);
        }

        /// <summary>
        /// Custom display for EventOperation component
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // Call parent rendering first (this handles the basic component rendering)
            base.Render(canvas, graphics, channel);

            // Add custom display only for the Wires channel
            if (channel != GH_CanvasChannel.Wires)
                return;

            var operationOwner = Owner;

            // Check if component has custom display data to show
            var shouldShowDisplay = operationOwner != null; // Show if component is initialized

            if (!shouldShowDisplay)
                return;

            Color brushColor;
            string statusText;
            Font statusFont;

            brushColor = Color.Firebrick;
            statusFont = new Font(FontFamily.GenericMonospace, 8.0f, FontStyle.Regular);

            var currentValue = operationOwner.CurrentEventValue;
            statusText = $"{currentValue:F3}";

            // Calculate left side position for status display
            var rect = Bounds;
            // The current value is drawn in a 30-pixel-wide box ending at the component's left
            // edge, 5 pixels above its top.
            var statusX = rect.Left - 30; // Position status text on left side
            var statusY = rect.Top - 5;

            // Draw the numeric value
            using (var valueBrush = new SolidBrush(brushColor))
            {
                var valueTextArea = new RectangleF(statusX, statusY, 30, statusFont.Height);

                graphics.DrawString(statusText, statusFont, valueBrush, valueTextArea);
            }

            // Always display after-mapping value on the left side  
            var mapped = operationOwner.CurrentMappedEventValue;
            // Values above 1000 are cast to int, which drops the fraction, so 1234.7 shows as
            // "1234"; smaller values are rounded by F0, so 12.5 shows as "13".
            var mappedText = mapped > 1000.0 ? $"{(int)mapped}" : $"{mapped:F0}";
            rect = Bounds;
            var mappedLeftAreaX = rect.Left + 5;
            var mappedTextArea = new RectangleF(mappedLeftAreaX, statusY, 100,
                statusFont.Height);

            using (var mappedBrush = new SolidBrush(Color.FromArgb(76, 175, 80)))
            {
                graphics.DrawString(mappedText, statusFont, mappedBrush, mappedTextArea);
            }
            statusFont.Dispose();
        }
    }
}
