/*
 * Checks the animation components through a live host document: union and motion sliders, senders,
 * event components, event operations, the interval lock, the motility helpers and the
 * remote-components undo action. Each test starts from a fresh TestHost.NewDocument, wires objects
 * with Add and AddSource, then moves a slider value or solves the document and reads outputs,
 * nicknames, selection and viewport state. Paint renders the active canvas offscreen, so drawing
 * code runs and the layout it sets can be checked. Chain builds the slider, sender, event and
 * operation pipeline that most tests share. One test switches the static seconds-input setting and
 * restores it in finally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Motion.Animation;
using Motion.General;
using Motion.Motility;
using Rhino.Geometry;
using Xunit;

namespace Motion.Tests
{
    public class AnimationTests
    {
        /// <summary>
        /// Draws the active canvas onto a throwaway 800 by 600 bitmap. Tests call it to make
        /// drawing and layout run, and wrap it in Record.Exception to show that drawing does not
        /// throw.
        /// </summary>
        private static void Paint()
        {
            using (var bitmap = new Bitmap(800, 600))
            using (var graphics = Graphics.FromImage(bitmap))
                Instances.ActiveCanvas.PaintTo(graphics);
        }

        /// <summary>
        /// A left-button event with a click count of 2, i.e. a double-click, at the point truncated
        /// to whole pixels.
        /// </summary>
        private static MouseEventArgs Click(PointF at) => new MouseEventArgs(MouseButtons.Left, 2, (int)at.X, (int)at.Y, 0);

        /// <summary>Slider → sender → event → operation, as the double-click and the user wire it.</summary>
        private static (GH_Document, MotionSlider, MotionSender, EventComponent, EventOperation) Chain(string interval)
        {
            // The slider runs 0 to 100 and starts at 25. The sender's nickname is the interval, so
            // with "0-50" the event reads 25 as (25 - 0) / 50 = 0.5.
            var doc = TestHost.NewDocument();
            var slider = doc.Slider(0, 100, 25, new MotionSlider());
            var sender = doc.Add(new MotionSender { NickName = interval }, 100, 0);
            sender.AddSource(slider);
            var ev = doc.Add(new EventComponent(), 300, 0);
            ev.Params.Input[0].AddSource(sender);
            // The next test expects the event's nickname to equal the sender's after this call.
            ev.LinkToSender(sender);
            var op = doc.Add(new EventOperation(), 500, 0);
            op.Params.Input[0].AddSource(ev.Params.Output[0]);
            return (doc, slider, sender, ev, op);
        }

        [Fact]
        public void UnionSlider_DrivesItsControlledSlidersWithinTheirRanges()
        {
            // The union spans 0 to 10. The wide slider shares that range, while the narrow one
            // stops at 5 and also feeds an event named "0-5".
            var doc = TestHost.NewDocument();
            var wide = doc.Slider(0, 10, 1, new MotionSlider());
            var narrow = doc.Slider(0, 5, 1, new MotionSlider());
            var ev = doc.Add(new EventComponent { NickName = "0-5" }, 300, 0);
            ev.Params.Input[0].AddSource(narrow);
            var union = doc.Add(new MotionUnionSlider(0, 10));
            union.CenterUnionSlider();
            union.IsMainController = true;
            union.AddControlledSlider(wide);
            union.AddControlledSlider(narrow);
            Assert.True(narrow.IsControlled);

            // Driving the union to 8 moves the wide slider to 8 but clamps the narrow one at its
            // maximum 5. The event then reads 5 in 0-5 as (5 - 0) / 5 = 1.0.
            union.Slider.Value = 8;
            Assert.Equal(8m, wide.Slider.Value);
            Assert.Equal(5m, narrow.Slider.Value);
            Assert.Equal(1.0, ev.Out(0).Single());

            // Once released, the narrow slider keeps its last value 5 while the wide one follows
            // the union to 2.
            union.RemoveControlledSlider(narrow);
            union.Slider.Value = 2;
            Assert.Equal(2m, wide.Slider.Value);
            Assert.Equal(5m, narrow.Slider.Value);

            // Slider bounds are laid out during drawing, so the 2-unit offset from the component's
            // top is only checked after Paint.
            Paint();
            Assert.Equal(union.Attributes.Bounds.Top + 2, union.Slider.Bounds.Top);
            Assert.Equal("Union", union.NickName);
        }

        [Fact]
        public void EventChain_ComputesEventAndMappedValues()
        {
            // With the slider at 25 the event gives 0.5, and the operation maps it into 10-20 as
            // 10 + 0.5 * (20 - 10) = 15.
            var (doc, slider, sender, ev, op) = Chain("0-50");
            op.Set(1, new Interval(10, 20));
            doc.Solve();
            Assert.Equal("0-50", ev.NickName);
            Assert.Equal(0.5, ev.Out(0).Single());
            Assert.Equal(0.5, op.CurrentEventValue);
            Assert.Equal(15.0, op.CurrentMappedEventValue);
            Assert.Equal(15.0, op.Out(0).Single());

            // 80 lies past the sender's end of 50, so the event value clamps to 1.0.
            slider.Slider.Value = 80;
            Assert.Equal(1.0, op.CurrentEventValue);
            Paint();

            // A graph mapper behind the event maps its own copy: the event and its other recipients keep the event's value.
            var mapper = doc.Add(new GH_GraphMapper { Container = new Grasshopper.Kernel.Graphs.GH_GraphContainer(new Grasshopper.Kernel.Graphs.GH_BezierGraph()) }, 400, 100);
            mapper.AddSource(ev.Params.Output[0]);
            // At 20 the event gives 20 / 50 = 0.4. The mapper's curve turns its copy into 0.352,
            // while the event and the operation still see 0.4.
            slider.Slider.Value = 20;
            Assert.Equal(0.4, (double)ev.Out(0).Single(), 6);
            Assert.Equal(0.4, op.CurrentEventValue, 6);
            Assert.Equal(0.352, mapper.VolatileData.AllData(true).Cast<Grasshopper.Kernel.Types.GH_Number>().Single().Value, 6);
        }

        [Fact]
        public void EventOperationDoubleClick_ListsUpstreamEventsSortedAndFocusesThePick()
        {
            // The late event ("20-40") reads slider 25 as (25 - 20) / 20 = 0.25. The early one
            // ("0-10") clamps 25 to 1.0. The operation reaches the early event through the mapper
            // and the late one through the other operation, and the expected value is their sum.
            var (doc, slider, sender, late, op) = Chain("20-40");
            var early = doc.Add(new EventComponent(), 300, 200);
            early.Params.Input[0].AddSource(sender);
            early.NickName = "0-10";
            var mapper = doc.Add(new GH_GraphMapper(), 400, 200);
            mapper.AddSource(early.Params.Output[0]);
            op.Params.Input[0].AddSource(mapper);
            var fed = doc.Add(new EventOperation(), 400, 0);
            fed.Params.Input[0].AddSource(late.Params.Output[0]);
            op.Params.Input[0].RemoveSource(late.Params.Output[0]);
            op.Params.Input[0].AddSource(fed.Params.Output[0]);
            doc.Solve();
            Assert.Equal(0.25 + 1.0, op.CurrentEventValue);

            var canvas = Instances.ActiveCanvas;
            // The double-click is aimed at the operation's pivot. It must return Handled and leave
            // exactly one drop-down open. That menu lists the upstream events by nickname, "0-10"
            // before "20-40", even though "20-40" was wired first.
            Assert.Equal(GH_ObjectResponse.Handled, op.Attributes.RespondToMouseDoubleClick(canvas, new GH_CanvasMouseEvent(canvas.Viewport, Click(op.Attributes.Pivot))));
            var menu = TestHost.OpenDropDowns().Single();
            Assert.Equal(new[] { "0-10", "20-40" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text));

            // Picking an entry replaces the selection with that event. It also centres the
            // viewport on the event's pivot, to three decimals in canvas coordinates, and sets the
            // zoom to 1.5.
            menu.Items[0].PerformClick();
            menu.Close();
            Assert.Equal(new[] { early }, doc.SelectedObjects());
            var centre = canvas.Viewport.UnprojectPoint(new PointF(canvas.Viewport.ScreenPort.Width / 2f, canvas.Viewport.ScreenPort.Height / 2f));
            Assert.Equal(early.Attributes.Pivot.X, centre.X, 3);
            Assert.Equal(1.5f, canvas.Viewport.Zoom);
        }

        [Fact]
        public void SenderDoubleClick_AddsALinkedEventToTheRight()
        {
            var doc = TestHost.NewDocument();
            // Slider 30 inside the sender's 20-40 range gives (30 - 20) / 20 = 0.5 once the new
            // event is solved.
            var slider = doc.Slider(0, 100, 30, new MotionSlider());
            var sender = doc.Add(new MotionSender { NickName = "20-40" }, 100, 100);
            sender.AddSource(slider);
            var canvas = Instances.ActiveCanvas;
            Paint();
            var tip = new GH_TooltipDisplayEventArgs();
            sender.Attributes.SetupTooltip(sender.Attributes.Pivot, tip);
            Assert.Equal("Motion Sender", tip.Title);

            // The double-click goes to the canvas, not the component, at the sender's pivot
            // converted to screen coordinates by ProjectPoint.
            TestHost.Raise(canvas, "OnMouseDoubleClick", Click(canvas.Viewport.ProjectPoint(sender.Attributes.Pivot)));
            var ev = doc.Objects.OfType<EventComponent>().Single();
            Assert.Equal(sender.Attributes.Pivot.X + 300f, ev.Attributes.Pivot.X);
            Assert.Equal("20-40", ev.NickName);
            Assert.Same(sender, ev.Params.Input[0].Sources.Single());
            Assert.Equal(GH_ParamWireDisplay.hidden, ev.Params.Input[0].WireDisplay);

            // Pump lets queued work run. Afterwards the document holds just the slider, the sender
            // and the one new event, and the event has computed its value.
            TestHost.Pump(200);
            Assert.Equal(3, doc.ObjectCount);
            Assert.Equal(0.5, ev.Out(0).Single());

            // In seconds mode a selected sender shows its duration; a nickname that is no range, and a
            // selected remote parameter that is no sender, draw without it.
            Motion.Toolbar.MotionSenderSettings.SecondsInputMode = true;
            try
            {
                sender.Attributes.Selected = true;
                Paint();
                sender.NickName = "intro";
                Assert.Null(Record.Exception(Paint));
                sender.Attributes.Selected = false;
                doc.Add(new RemoteParam(), 100, 200).Attributes.Selected = true;
                Assert.Null(Record.Exception(Paint));
            }
            finally
            {
                // The setting is static and shared, so it is reset even when an assert above
                // fails.
                Motion.Toolbar.MotionSenderSettings.SecondsInputMode = false;
            }
        }

        [Fact]
        public void IntervalLock_AutoWiresAndLocksItsGroupOutsideTheRanges()
        {
            var doc = TestHost.NewDocument();
            var slider = doc.Slider(0, 100, 5, new MotionSlider());
            var member = doc.Add(new EventComponent(), 300, 0);
            // Adding the lock wires it to the document's only slider by itself, with the wire
            // hidden.
            var locker = doc.Add(new IntervalLock(), 100, 0);
            Assert.Same(slider, locker.Params.Input[0].Sources.Single());
            Assert.Equal(GH_ParamWireDisplay.hidden, locker.Params.Input[0].WireDisplay);

            var group = new GH_Group();
            group.AddObject(locker.InstanceGuid);
            group.AddObject(member.InstanceGuid);
            doc.Add(group);
            // Two ranges, 10-20 and 50-60. Values 5 and 30 lie outside both and lock the group
            // members. Values 15 and 55 lie inside one range and unlock them.
            locker.Set(1, new Interval(10, 20), new Interval(50, 60));
            doc.Solve();
            // Each value change is followed by a Pump before the lock's output and the member's
            // Locked flag are read.
            TestHost.Pump(100);
            // The first result reaches the group even when the time starts outside the ranges.
            Assert.Equal(false, locker.Out(0).Single());
            Assert.True(member.Locked);

            slider.Slider.Value = 15;
            TestHost.Pump(100);
            Assert.Equal(true, locker.Out(0).Single());
            Assert.False(member.Locked);

            slider.Slider.Value = 30;
            TestHost.Pump(100);
            Assert.Equal(false, locker.Out(0).Single());
            Assert.True(member.Locked);

            slider.Slider.Value = 55;
            TestHost.Pump(100);
            Assert.Equal(true, locker.Out(0).Single());
            Assert.False(member.Locked);
        }

        [Fact]
        public void MotilityUtils_WorkOnTheDocument()
        {
            var (doc, slider, sender, ev, op) = Chain("0-50");
            var second = doc.Add(new MotionSender { NickName = "50-100" });
            doc.Add(new MotionSender { NickName = "0-50" });
            // Three senders but two keys: the duplicate "0-50" is counted once, and the keys come
            // back in sorted order.
            Assert.Equal(new[] { "0-50", "50-100" }, MotilityUtils.GetAllKeys(doc));

            // Here the call renames the boundary: every key ending or starting at 50 now uses 60,
            // so "0-50" becomes "0-60" and "50-100" becomes "60-100". With true, the whole key
            // "0-60" is replaced by "5-6".
            MotilityUtils.UpdateRemoteParams("50", "60", false);
            Assert.Equal(new[] { "0-60", "60-100" }, MotilityUtils.GetAllKeys(doc));
            MotilityUtils.UpdateRemoteParams("0-60", "5-6", true);
            Assert.Equal("5-6", sender.NickName);

            // The wire is removed on both ends: the input loses the sender, and the sender no
            // longer lists that input as a recipient.
            MotilityUtils.RemoveSources(ev.Params.Input[0], new List<IGH_Param> { sender });
            Assert.Empty(ev.Params.Input[0].Sources);
            Assert.DoesNotContain(ev.Params.Input[0], sender.Recipients);

            // The sender selected beforehand shows that focusing replaces the selection rather
            // than adding to it.
            second.Attributes.Selected = true;
            MotilityUtils.FocusOnObject(ev);
            Assert.Equal(new[] { ev }, doc.SelectedObjects());
        }

        [Fact]
        public void RemoteComponentsUndoAction_UndoRedoAndWriteRead()
        {
            var (doc, slider, sender, ev, op) = Chain("0-50");
            // The action records the sender's wires in both directions: from the slider upstream
            // and to the event downstream. Writing happens before removal, while those wires still
            // exist.
            var action = new RemoteComponentsUndoAction(new List<IGH_DocumentObject> { sender }, doc);
            var chunk = new GH_LooseChunk("undo");
            Assert.True(action.Write(chunk));

            doc.RemoveObject(sender, false);
            action.Undo(doc);
            Assert.Contains(sender, doc.Objects);
            Assert.Same(slider, sender.Sources.Single());
            Assert.Same(sender, ev.Params.Input[0].Sources.Single());

            action.Redo(doc);
            Assert.DoesNotContain(sender, doc.Objects);
            Assert.Empty(ev.Params.Input[0].Sources);

            // The sender is put back so that a second action, built with an empty list, can
            // restore it from the chunk alone through Read.
            doc.AddObject(sender, false);
            var read = new RemoteComponentsUndoAction(new List<IGH_DocumentObject>(), doc);
            Assert.True(read.Read(chunk));
            doc.RemoveObject(sender, false);
            read.Undo(doc);
            Assert.Same(slider, sender.Sources.Single());
            Assert.Same(sender, ev.Params.Input[0].Sources.Single());

            // Twelve parameters each wired to the same twelve: entry 1's twelfth wire and entry 11's second keep their own keys.
            var wired = Enumerable.Range(0, 12).Select(i => (IGH_DocumentObject)doc.Add(new Param_GenericObject())).ToList();
            var recipients = Enumerable.Range(0, 12).Select(i => doc.Add(new Param_GenericObject())).ToList();
            // Every recipient gets all twelve wired parameters as sources, in list order. After
            // write, read, removal and undo, the final check needs that same order back for each
            // of them.
            foreach (var recipient in recipients) wired.ForEach(p => recipient.AddSource((IGH_Param)p));
            chunk = new GH_LooseChunk("undo");
            Assert.True(new RemoteComponentsUndoAction(wired, doc).Write(chunk));
            read = new RemoteComponentsUndoAction(new List<IGH_DocumentObject>(), doc);
            Assert.True(read.Read(chunk));
            wired.ForEach(p => doc.RemoveObject(p, false));
            read.Undo(doc);
            foreach (var recipient in recipients) Assert.Equal(wired, recipient.Sources);
        }
    }
}
