/*
 * Checks the Motion toolbar buttons by loading each one into the shared static toolbar and
 * clicking its item against a fresh document. Helpers build sender, event and graph-mapper chains,
 * groups and selections. Results are read from the document, from the last temporary canvas
 * message (found by reflection), from message boxes, and from modal forms answered through
 * TestHost.OnModal. Each test removes its item from the toolbar at the end, because Load picks the
 * button's item with Single. One test registers a component proxy and removes it again in finally.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Motion.Animation;
using Motion.Toolbar;
using Motion.Views;
using Rhino.Geometry;
using Xunit;

namespace Motion.Tests
{
    public class EventButtonTests
    {
        /// <summary>Loads the button as the host does (priority, then CanvasCreated) and gives its toolbar item.</summary>
        private static ToolStripItem Load(MotionToolbarButton button)
        {
            // PriorityLoad runs before CanvasCreated is raised. The item is then found by its Tag,
            // which holds the button itself.
            button.PriorityLoad();
            Instances.RaiseCanvasCreated(Instances.ActiveCanvas);
            return CustomMotionToolbar.customMotionToolbar.Items.Cast<ToolStripItem>().Single(i => i.Tag == button);
        }

        /// <summary>The text of the last temporary message painted on the active canvas.</summary>
        private static string CanvasMessage()
        {
            // CanvasPostPaintObjects is a private delegate field on the canvas. Its last handler
            // is the most recently added message, and that handler's closure keeps the text in a
            // field named "message". GetValue gives null when no handler is attached, so call this
            // only after a message has been shown.
            var handlers = (Delegate)typeof(Grasshopper.GUI.Canvas.GH_Canvas).GetField("CanvasPostPaintObjects", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Instances.ActiveCanvas);
            var closure = handlers.GetInvocationList().Last().Target;
            return (string)closure.GetType().GetField("message").GetValue(closure);
        }

        private static void Select(GH_Document doc, params IGH_DocumentObject[] objects)
        {
            // Clearing first makes the selection exactly the given objects.
            doc.DeselectAll();
            foreach (var obj in objects) obj.Attributes.Selected = true;
        }

        /// <summary>Sender → event → graph mapper, the mapper at (x + 200, y).</summary>
        private static (GH_GraphMapper, EventComponent) Mapped(GH_Document doc, float x, float y)
        {
            // The sender sits at (x, y), the event at (x + 100, y) and the mapper at (x + 200, y).
            // The mapper's pivot is what the button places new operations from.
            var sender = doc.Add(new MotionSender(), x, y);
            var ev = doc.Add(new EventComponent(), x + 100, y);
            ev.Params.Input[0].AddSource(sender);
            var mapper = doc.Add(new GH_GraphMapper(), x + 200, y);
            mapper.AddSource(ev.Params.Output[0]);
            return (mapper, ev);
        }

        private static GH_Group Group(GH_Document doc, params IGH_DocumentObject[] members)
        {
            // The group joins the document before members are added by id, and its ObjectIDs keep
            // that order.
            var group = doc.Add(new GH_Group());
            foreach (var member in members) group.AddObject(member.InstanceGuid);
            return group;
        }

        /// <summary>
        /// Copied to an array so the comparison sees the wiring as it was when called.
        /// </summary>
        private static IGH_Param[] Sources(EventOperation op) => op.Params.Input[0].Sources.ToArray();

        [Fact]
        public void ConnectToEventOperation_WiresLooseGroupedOrSelectedOperations()
        {
            var doc = TestHost.NewDocument();
            var item = Load(new ConnectToEventOperationButton());

            // Nothing connectable selected: only the message.
            var (_, e0) = Mapped(doc, 0, 0);
            // A lone event component is not something the button connects, so the document keeps
            // its three objects (sender, event, mapper).
            Select(doc, e0);
            item.PerformClick();
            Assert.Equal("No valid configuration objects selected", CanvasMessage());
            Assert.Equal(3, doc.ObjectCount);

            // Loose mappers: a new operation 200 right of their mean pivot, wired, and a new group.
            doc = TestHost.NewDocument();
            // The mappers' pivots are (200, 0) and (200, 200). Their mean (200, 100) moved 200 to
            // the right gives the expected (400, 100).
            var (m1, e1) = Mapped(doc, 0, 0);
            var (m2, e2) = Mapped(doc, 0, 200);
            Select(doc, m1, m2);
            item.PerformClick();
            var op = doc.Objects.OfType<EventOperation>().Single();
            Assert.Equal(new PointF(400, 100), op.Attributes.Pivot);
            Assert.Equal(new IGH_Param[] { m1, m2 }, Sources(op));
            var group = doc.Objects.OfType<GH_Group>().Single();
            Assert.Equal(MOTION.DEFAULT_GROUP_NAME, group.NickName);
            // The new group takes the mappers and then their events, in that order. The senders
            // are left out.
            Assert.Equal(new[] { m1, m2, (IGH_DocumentObject)e1, e2 }.Select(o => o.InstanceGuid), group.ObjectIDs);
            // Clicked again, the operation their new group feeds is found, not made again.
            Select(doc, m1, m2);
            item.PerformClick();
            Assert.Same(op, doc.Objects.OfType<EventOperation>().Single());
            Assert.Equal("No valid connections made", CanvasMessage());

            // Grouped mappers: one joins its group's operation, the other gets a new one.
            doc = TestHost.NewDocument();
            (m1, e1) = Mapped(doc, 0, 0);
            // m1's group already has an operation. m2's group has none, so it gets a new one 200
            // right of the mapper at (200, 200), which is (400, 200).
            var op1 = doc.Add(new EventOperation(), 400, 0);
            var g1 = Group(doc, m1, e1, op1);
            (m2, e2) = Mapped(doc, 0, 200);
            Group(doc, m2, e2);
            Select(doc, m1, m2);
            item.PerformClick();
            Assert.Equal("Grouped objects connected to event operation", CanvasMessage());
            Assert.Equal(new IGH_Param[] { m1 }, Sources(op1));
            var op2 = doc.Objects.OfType<EventOperation>().Single(o => o != op1);
            Assert.Equal(new PointF(400, 200), op2.Attributes.Pivot);
            Assert.Equal(new IGH_Param[] { m2 }, Sources(op2));
            // A loose mapper selected with a grouped one joins that group and its operation.
            var (m3, e3) = Mapped(doc, 0, 400);
            Select(doc, m1, m3);
            item.PerformClick();
            Assert.Equal("Objects connected to corresponding group event operations", CanvasMessage());
            Assert.Equal(new IGH_Param[] { m1, m3 }, Sources(op1));
            Assert.Equal(new[] { m1, e1, op1, m3, (IGH_DocumentObject)e3 }.Select(o => o.InstanceGuid), g1.ObjectIDs);

            // A selected operation is used directly and joins the objects' group.
            doc = TestHost.NewDocument();
            (m1, e1) = Mapped(doc, 0, 0);
            group = Group(doc, m1, e1);
            // The operation is placed away from the group and is selected along with the mapper.
            // It is wired as it stands and added to the mapper's group.
            op = doc.Add(new EventOperation(), 600, 0);
            Select(doc, m1, op);
            item.PerformClick();
            Assert.Equal(new IGH_Param[] { m1 }, Sources(op));
            Assert.Contains(op.InstanceGuid, group.ObjectIDs);
            CustomMotionToolbar.customMotionToolbar.Items.Remove(item);
        }

        /// <summary>The graph mapper under the id the string table gives the sender's double-click.</summary>
        private class PlaceholderMapper : GH_GraphMapper
        {
            public override Guid ComponentGuid => new Guid(26558, 0, 0, new byte[8]);
        }

        [Fact]
        public void CreateMultipleEvents_AddsAnEventPerSelectedSender120Apart()
        {
            // The proxy lets the component server create PlaceholderMapper. It is removed in
            // finally so later tests do not see it.
            var proxy = new GH_ObjectProxy(typeof(PlaceholderMapper));
            Instances.ComponentServer.AddProxy(proxy);
            try
            {
                var doc = TestHost.NewDocument();
                var item = Load(new CreateMultipleEventsButton());
                var senders = new[] { doc.Add(new MotionSender { NickName = "0-10" }, 100, 100), doc.Add(new MotionSender { NickName = "10-20" }, 100, 300) };
                Select(doc, senders);
                item.PerformClick();
                // The events and mappers are created by queued work, so Pump must run before
                // anything is read.
                TestHost.Pump(300);

                // The expected pivots come from the senders at y 100 and 300. Events sit at x 400
                // and y = sender y + i * 120 + 10, giving 110 and 430. Mappers sit at x 500, 75
                // above their event, giving 35 and 355.
                for (int i = 0; i < 2; i++)
                {
                    var ev = doc.Objects.OfType<EventComponent>().Single(e => e.Params.Input[0].Sources.Single() == senders[i]);
                    Assert.Equal(senders[i].NickName, ev.NickName);
                    Assert.Equal(new PointF(400, senders[i].Attributes.Pivot.Y + i * 120 + 10), ev.Attributes.Pivot);
                    var mapper = doc.Objects.OfType<GH_GraphMapper>().Single(m => m.Sources.Single() == ev.Params.Output[0]);
                    Assert.Equal(new PointF(500, senders[i].Attributes.Pivot.Y + i * 120 - 65), mapper.Attributes.Pivot);
                }
                // The button clears the selection when it is done.
                Assert.Empty(doc.SelectedObjects());

                // An event component selected with the senders is not theirs and stays where it is.
                var other = doc.Add(new EventComponent(), 700, 700);
                Select(doc, doc.Add(new MotionSender { NickName = "20-30" }, 100, 500), doc.Add(new MotionSender { NickName = "30-40" }, 100, 700), other);
                item.PerformClick();
                TestHost.Pump(300);
                Assert.Equal(new PointF(700, 700), other.Attributes.Pivot);
                // Two mappers at x 500 come from the first run and two from this one. None was
                // made for the selected event component.
                Assert.Equal(4, doc.Objects.OfType<GH_GraphMapper>().Count(m => m.Attributes.Pivot.X == 500));

                // The last run cleared the selection, so this click finds no sender and only shows
                // the message.
                item.PerformClick();
                Assert.Equal("Please select one or more Motion Senders.", CanvasMessage());
                CustomMotionToolbar.customMotionToolbar.Items.Remove(item);
            }
            finally { Instances.ComponentServer.ObjectProxies.Remove(proxy); }
        }

        [Fact]
        public void JumpToAffectedComponent_EnablesForEventLinksAndJumps()
        {
            var doc = TestHost.NewDocument();
            var item = Load(new JumpToAffectedComponentButton());
            var sender = doc.Add(new MotionSender());
            var ev = doc.Add(new EventComponent(), 300, 0);
            ev.Params.Input[0].AddSource(sender);
            var idle = doc.Add(new EventComponent(), 300, 200);
            var op = doc.Add(new EventOperation(), 500, 0);
            op.Params.Input[0].AddSource(ev.Params.Output[0]);
            // A canvas click after selecting lets the button re-evaluate; Enabled is read
            // afterwards. It is expected to be on for the linked event and the operation, and off
            // for the bare sender and for the event that has no sender.
            Func<IGH_DocumentObject, bool> enabledFor = obj =>
            {
                Select(doc, obj);
                TestHost.Raise(Instances.ActiveCanvas, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                return item.Enabled;
            };
            Assert.Equal(new[] { false, true, false, true }, new IGH_DocumentObject[] { sender, ev, idle, op }.Select(enabledFor));

            // From the controlled operation to its event component.
            item.PerformClick();
            Assert.Equal(new[] { ev }, doc.SelectedObjects());
            Assert.Equal(ev.Attributes.Pivot, Instances.ActiveCanvas.Viewport.MidPoint);
            Assert.Equal(1.5f, Instances.ActiveCanvas.Viewport.Zoom);

            // From the event component the WPF dialog is offered, which can't load under Mono.
            var error = Assert.ThrowsAny<Exception>(() => item.PerformClick());
            Assert.Contains("PresentationFramework", error.Message);
            CustomMotionToolbar.customMotionToolbar.Items.Remove(item);
        }

        [Fact]
        public void RangeSelector_AddsAHiddenlyWiredTimeIntervalForThePickedInterval()
        {
            var doc = TestHost.NewDocument();
            var item = Load(new RangeSelectorButton());
            // An empty document has no interval to offer, so the click shows only the message box.
            Assert.Equal("Please select a time interval to use the range selector.", TestHost.MessageBoxText(item.PerformClick));

            // Two senders share "20-40". The one added first is fed by a slider at 30, and the
            // other is not.
            doc.Add(new MotionSender { NickName = "0-10" });
            var first = doc.Add(new MotionSender { NickName = "20-40" }, 0, 100);
            first.AddSource(doc.Slider(0, 100, 30, new MotionSlider()));
            doc.Add(new MotionSender { NickName = "20-40" }, 0, 200);
            var canvas = Instances.ActiveCanvas;
            // The viewport is shifted, so the canvas centre in document coordinates is offset by
            // (100, 50). The new component is placed at that centre.
            canvas.Viewport.Tx = new PointF(-100, -50);
            string[] listed = null;
            // OnModal clicks the item and answers the modal form that opens: it records the list
            // entries, selects the wanted one and presses the form's only button.
            void Pick(string picked) => TestHost.OnModal(item.PerformClick, form =>
            {
                var list = form.Controls.OfType<ListBox>().Single();
                listed = list.Items.Cast<string>().ToArray();
                list.SelectedItem = picked;
                form.Controls.OfType<Button>().Single().PerformClick();
            });
            Pick("20-40");
            // Duplicate nicknames are listed once, and the list is sorted.
            Assert.Equal(new[] { "0-10", "20-40" }, listed);
            var interval = doc.Objects.OfType<TimeInterval>().Single();
            Assert.Equal(new PointF(canvas.Width / 2 + 100, canvas.Height / 2 + 50), interval.Attributes.Pivot);
            // Of the two "20-40" senders, the interval is wired to the one added first.
            Assert.Same(first, interval.Params.Input[0].Sources.Single());
            Assert.Equal(GH_ParamWireDisplay.hidden, interval.Params.Input[0].WireDisplay);
            Assert.Equal(new Interval(20, 40), interval.Out(0).Single());

            // A sender that nothing feeds yet still gives its interval; with no sender the interval warns.
            Pick("0-10");
            var unfed = doc.Objects.OfType<TimeInterval>().Last();
            Assert.Equal(new Interval(0, 10), unfed.Out(0).Single());
            // With its only source removed and the document solved again, the interval reports a
            // warning in place of an interval.
            unfed.Params.Input[0].RemoveAllSources();
            doc.Solve();
            Assert.Equal("No motion sender is wired in.", unfed.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());

            // An error, here no active canvas, becomes the warning box.
            Instances.ActiveCanvas = null;
            Assert.Equal("An error occurred: Object reference not set to an instance of an object", TestHost.MessageBoxText(item.PerformClick));
            Instances.ActiveCanvas = canvas;
            CustomMotionToolbar.customMotionToolbar.Items.Remove(item);
        }

        [Fact]
        public void ScribbleControl_OpensTheWPFEditor()
        {
            TestHost.NewDocument();
            var item = Load(new ScribbleControlButton());
            // The click reaches the WPF editor window, which can't load under Mono: the handler fails
            // as it is compiled, before its try block could turn the error into the warning box.
            var error = Assert.ThrowsAny<Exception>(() => item.PerformClick());
            Assert.Contains("PresentationFramework", error.Message);
            // The item is removed so the next Load of this button still finds a single item.
            CustomMotionToolbar.customMotionToolbar.Items.Remove(item);
        }
    }
}
