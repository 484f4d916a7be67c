/*
 * Draws a Grasshopper floating parameter as a grey text capsule sized to its nickname, with the
 * owner's state tags to its left. For a MotionSender it adds a grey "Input" label and, while
 * selected in seconds input mode, a frame count and duration read from the nickname.
 * Double-clicking a MotionSender adds an EventComponent wired to it, then schedules
 * BuildConnections. BuildConnections adds one more object chosen by the DoubleClickGraphType
 * setting and wires it to the event's first output. A later scheduled callback expires that object
 * and the event so both recompute.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Graphs;
using Grasshopper.Kernel.Special;
using Motion.Toolbar;
using Rhino.Geometry;

namespace Motion.Animation
{
    public class RemoteParamAttributes : GH_FloatingParamAttributes
    {
        // Text box of the capsule and the state tags of the owner
        private Rectangle _textBox;
        private GH_StateTagList _stateTags;

        // Hover zones
        private RectangleF _captureBox;
        private RectangleF _gripBox;

        private bool _highlighted;

        public bool IsCollapsed { get; private set; }

        /// <summary>
        /// Starts expanded and not highlighted; the highlight flag is then changed only by
        /// RespondToMouseMove.
        /// </summary>
        public RemoteParamAttributes(IGH_Param owner) : base(owner)
        {
            IsCollapsed = false;
            _highlighted = false;
        }

        /// <summary>
        /// State tags get the first chance at the tooltip; the base tooltip is used only when no
        /// tags exist or none of them produced a valid tooltip at this point.
        /// </summary>
        public override void SetupTooltip(PointF point, GH_TooltipDisplayEventArgs e)
        {
            if (_stateTags != null)
            {
                _stateTags.TooltipSetup(point, e);
                if (e.Valid)
                {
                    return;
                }
            }
            base.SetupTooltip(point, e);
        }

        /// <summary>
        /// Recomputes the geometry around Pivot. The width is the nickname width plus 10, but at
        /// least 50: a 30-unit name gives 50, and a 70-unit name gives 80. The capsule is 20 high
        /// and centred on Pivot in both directions.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();
            Size nameSize = GH_FontServer.MeasureString(Owner.NickName, GH_FontServer.Standard);
            float width = Math.Max(nameSize.Width + 10, 50);
            Bounds = new RectangleF(Pivot.X - 0.5f * width, Pivot.Y - 10f, width, 20f);
            Bounds = GH_Convert.ToRectangle(Bounds);
            // The text box is taken before the state tags widen Bounds, so the capsule's text
            // stays in the original 20-high box while the outline may grow.
            _textBox = GH_Convert.ToRectangle(Bounds);

            _stateTags = Owner.StateTags;
            // An empty tag list is turned into null, so later code only has to test for null.
            if (_stateTags.Count == 0)
            {
                _stateTags = null;
            }
            if (_stateTags != null)
            {
                _stateTags.Layout(GH_Convert.ToRectangle(Bounds), GH_StateTagLayoutDirection.Left);
                Rectangle tagBox = _stateTags.BoundingBox;
                if (!tagBox.IsEmpty)
                {
                    // Adds 3 units on each side of the tags so they don't touch the capsule edge
                    // before merging them into Bounds.
                    tagBox.Inflate(3, 0);
                    Bounds = RectangleF.Union(Bounds, tagBox);
                }
            }

            if (Owner is MotionSender)
            {
                RectangleF labelBox = new RectangleF(Bounds.X, Bounds.Y, 10f, 1f);
                Bounds = RectangleF.Union(Bounds, labelBox);
            }
        }

        /// <summary>
        /// Lets the base class render first, then draws only on the Objects channel, skipping
        /// objects outside the viewport (tested with a 10-unit margin).
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel != GH_CanvasChannel.Objects)
            {
                return;
            }
            GH_Viewport viewport = canvas.Viewport;
            RectangleF bounds = Bounds;
            if (!viewport.IsVisible(ref bounds, 10f))
            {
                return;
            }
            // IsVisible takes the rectangle by ref, so whatever it leaves in bounds is written
            // back to Bounds before drawing.
            Bounds = bounds;
            Render(canvas, graphics, Bounds);
            RenderStateTags(graphics);
            // The frame and duration text appears only when the sender settings are in seconds
            // input mode.
            if (MotionSenderSettings.IsSecondsInputMode())
            {
                RenderDuration(canvas, graphics);
            }
        }

        /// <summary>
        /// The capsule draws selected, locked and hidden states from the owner. Hidden counts only
        /// when the owner implements IGH_PreviewObject. The grips are placed at the heights of the
        /// input and output grips.
        /// </summary>
        private void Render(GH_Canvas canvas, Graphics graphics, RectangleF bounds)
        {
            GH_Capsule capsule = null;
            try
            {
                capsule = GH_Capsule.CreateTextCapsule(bounds, _textBox, GH_Palette.Grey, Owner.NickName);
                capsule.AddInputGrip(InputGrip.Y);
                capsule.AddOutputGrip(OutputGrip.Y);
                IGH_PreviewObject previewObject = Owner as IGH_PreviewObject;
                bool hidden = previewObject != null && previewObject.Hidden;
                capsule.Render(graphics, Selected, Owner.Locked, hidden);
            }
            finally
            {
                if (capsule != null)
                {
                    capsule.Dispose();
                }
            }

            PointF labelLocation = GetLabelLocation(bounds);
            // PointF.Empty is the "no label" value that GetLabelLocation returns for owners other
            // than MotionSender.
            if (labelLocation != PointF.Empty)
            {
                RenderInputLabel(canvas, graphics, labelLocation);
            }
        }

        private PointF GetLabelLocation(RectangleF bounds)
        {
            if (!(Owner is MotionSender))
            {
                return PointF.Empty;
            }
            // Places the label 10 units left of the capsule and 2 units below the output grip
            // height.
            return new PointF(bounds.X - 10f, OutputGrip.Y + 2f);
        }

        private void RenderStateTags(Graphics graphics)
        {
            if (_stateTags != null)
            {
                _stateTags.RenderStateTags(graphics);
            }
        }

        /// <summary>
        /// Reads a range written as "start-end" in the nickname. "0-99" gives 99 - 0 + 1 = 100
        /// frames, and at 30 frames per second 100 / 30 rounds to 3.33 seconds. Both numbers go to
        /// a resource format string.
        /// </summary>
        private void RenderDuration(GH_Canvas canvas, Graphics graphics)
        {
            if (!Selected)
            {
                return;
            }
            MotionSender motionSender = Owner as MotionSender;
            if (motionSender == null)
            {
                return;
            }
            // A negative start such as "-5-10" splits into three parts, so it fails the two-part
            // test below and draws nothing.
            string[] rangeParts = motionSender.NickName.Split(new char[] { '-' });
            double start, end;
            // Nicknames not of that form, and unset or invalid ranges, draw nothing. Only the frame
            // count and duration are skipped; the capsule is already drawn.
            if (rangeParts.Length != 2 || !double.TryParse(rangeParts[0], out start) || !double.TryParse(rangeParts[1], out end))
            {
                return;
            }
            Interval range = new Interval(start, end);
            if (range == Interval.Unset || !range.IsValid)
            {
                return;
            }
            if (graphics == null)
            {
                return;
            }

            // Adding 1 counts both endpoints as frames. Rounding absorbs fractional endpoints.
            double frames = Math.Round(range.T1 - range.T0 + 1.0);
            string text = string.Format(GetResourceText(20852), frames, Math.Round(frames / MotionSenderSettings.FramesPerSecond, 2));
            // The text is anchored 80 units left of the right edge and 5 units below the bottom.
            // It is measured with the adjusted standard font and padded by 6 and 3, then drawn in
            // an 8-point font of the same family.
            PointF location = new PointF(Bounds.Right - 80f, Bounds.Bottom + 5f);
            SizeF size = GH_FontServer.MeasureString(text, GH_FontServer.StandardAdjusted);
            RectangleF textRect = new RectangleF(location, size);
            textRect.Inflate(6f, 3f);
            using (Font font = new Font(GH_FontServer.Standard.FontFamily, 8f))
            using (SolidBrush textBrush = new SolidBrush(Color.Black))
            {
                graphics.DrawString(text, font, textBrush, textRect);
            }
        }

        /// <summary>
        /// Draws the word "Input" centred on the given point in grey. The font is disposed after
        /// each draw.
        /// </summary>
        private void RenderInputLabel(GH_Canvas canvas, Graphics graphics, PointF location)
        {
            if (Owner is MotionSender)
            {
                Color color = Color.Gray;
                using (Font font = new Font("Microsoft Sans Serif", 10f))
                {
                    GH_GraphicsUtil.RenderCenteredText(graphics, "Input", font, color, new PointF(location.X, location.Y));
                }
            }
        }

        /// <summary>
        /// While any mouse button is down, the base class handles the move. Otherwise the union of
        /// the capture and grip boxes decides whether the mouse is captured.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            Point location = GH_Convert.ToPoint(e.CanvasLocation);
            if (e.Button != MouseButtons.None)
            {
                return base.RespondToMouseMove(sender, e);
            }

            RectangleF hotZone = RectangleF.Union(_captureBox, _gripBox);
            if (hotZone.Contains(location))
            {
                // The canvas is invalidated only when the highlight state flips, not on every move
                // inside or outside the zone.
                if (!_highlighted)
                {
                    _highlighted = true;
                    sender.Invalidate();
                }
                return GH_ObjectResponse.Capture;
            }

            if (_highlighted)
            {
                _highlighted = false;
                sender.Invalidate();
            }
            return GH_ObjectResponse.Release;
        }

        /// <summary>
        /// Needs the owner to be in a document; without one the click is ignored. Owners that are
        /// not MotionSender fall back to the base double-click behaviour.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            SenderHolder holder = new SenderHolder();
            GH_Document document = Owner.OnPingDocument();
            if (document == null)
            {
                return GH_ObjectResponse.Ignore;
            }

            holder.Sender = Owner as MotionSender;
            if (holder.Sender == null)
            {
                return base.RespondToMouseDoubleClick(sender, e);
            }

            ComponentState state = new ComponentState();
            state.SenderHolder = holder;
            // Attributes must exist before the pivot can be set. The event is placed 300 units
            // right of and 10 units below the sender.
            state.Event = new EventComponent();
            state.Event.CreateAttributes();
            PointF ownerPivot = Owner.Attributes.Pivot;
            state.Event.Attributes.Pivot = new PointF(ownerPivot.X + 300f, ownerPivot.Y + 10f);
            // The int.MaxValue index places the new event last among the document's objects.
            document.AddObject(state.Event, false, int.MaxValue);

            // The event's first input is wired to the sender with the wire hidden, and the event
            // is also linked to the sender directly.
            IGH_Param eventInput = state.Event.Params.Input[0];
            eventInput.AddSource(state.SenderHolder.Sender);
            eventInput.WireDisplay = GH_ParamWireDisplay.hidden;
            state.Event.LinkToSender(state.SenderHolder.Sender);

            // The downstream object is added from a scheduled callback 5 ms later rather than
            // inside this mouse handler. The canvas is refreshed now so the event shows at once.
            document.ScheduleSolution(5, state.BuildConnections);
            sender.Refresh();
            return GH_ObjectResponse.Handled;
        }

        /// <summary>
        /// Looks up the text for a numeric id through ResourceStrings.StringTable.CekqA1xtlS.
        /// </summary>
        private static string GetResourceText(int id)
        {
            return ResourceStrings.StringTable.CekqA1xtlS(id);
        }

        private sealed class SenderHolder
        {
            public MotionSender Sender;
        }

        /// <summary>
        /// Carries the sender and the new event into the scheduled BuildConnections callback.
        /// </summary>
        private sealed class ComponentState
        {
            public SenderHolder SenderHolder;
            public EventComponent Event;

            /// <summary>
            /// Compares the DoubleClickGraphType setting with four resource strings; at most one
            /// branch runs. Each branch emits an object by a GUID from the resources and places it
            /// relative to the event. It wires it to the event's first output, selects it and the
            /// event instead of the sender, and schedules its expire callback 10 ms later. If
            /// emitting or the cast fails, or no string matches, only the event remains.
            /// </summary>
            internal void BuildConnections(GH_Document doc)
            {
                GraphNodes nodes = new GraphNodes();
                nodes.Owner = this;
                string graphType = (string)MotionSenderSettings.DoubleClickGraphType;

                if (graphType == GetResourceText(23328))
                {
                    nodes.GraphMapper = Instances.ComponentServer.EmitObject(new Guid(GetResourceText(26558))) as GH_GraphMapper;
                    if (nodes.GraphMapper == null)
                    {
                        return;
                    }
                    nodes.GraphMapper.CreateAttributes();
                    PointF eventPivot = Event.Attributes.Pivot;
                    nodes.GraphMapper.Attributes.Pivot = new PointF(eventPivot.X + 100f, eventPivot.Y - 75f);
                    doc.AddObject(nodes.GraphMapper, false, int.MaxValue);
                    nodes.GraphMapper.AddSource(Event.Params.Output[0]);

                    // Emits a Bezier graph by its type id. If none is returned, the mapper keeps
                    // whatever container it already had.
                    IGH_Graph graph = Instances.ComponentServer.EmitGraph(new GH_BezierGraph().GraphTypeID);
                    if (graph != null)
                    {
                        graph.PrepareForUse();
                        GH_GraphContainer container = nodes.GraphMapper.Container;
                        // The container is detached while its graph and domains are changed, then
                        // assigned back.
                        nodes.GraphMapper.Container = null;
                        if (container == null)
                        {
                            container = new GH_GraphContainer(graph);
                        }
                        else
                        {
                            container.Graph = graph;
                        }
                        // Sets both the input and output domains of the mapper's graph to 0 to 1.
                        container.X0 = 0.0;
                        container.X1 = 1.0;
                        container.Y0 = 0.0;
                        container.Y1 = 1.0;
                        nodes.GraphMapper.Container = container;
                    }

                    nodes.GraphMapper.WireDisplay = GH_ParamWireDisplay.faint;
                    SenderHolder.Sender.Attributes.Selected = false;
                    nodes.GraphMapper.Attributes.Selected = true;
                    Event.Attributes.Selected = true;
                    doc.ScheduleSolution(10, nodes.ExpireMapperOnSolve);
                    return;
                }

                if (graphType == GetResourceText(23596))
                {
                    nodes.SourceComponent = Instances.ComponentServer.EmitObject(new Guid(GetResourceText(26634))) as GH_Component;
                    if (nodes.SourceComponent == null)
                    {
                        return;
                    }
                    nodes.SourceComponent.CreateAttributes();
                    PointF eventPivot = Event.Attributes.Pivot;
                    nodes.SourceComponent.Attributes.Pivot = new PointF(eventPivot.X + 100f, eventPivot.Y - 57f);
                    doc.AddObject(nodes.SourceComponent, false, int.MaxValue);
                    nodes.SourceComponent.Params.Input[0].AddSource(Event.Params.Output[0]);
                    nodes.SourceComponent.Params.Input[0].WireDisplay = GH_ParamWireDisplay.faint;
                    SenderHolder.Sender.Attributes.Selected = false;
                    nodes.SourceComponent.Attributes.Selected = true;
                    Event.Attributes.Selected = true;
                    doc.ScheduleSolution(10, nodes.ExpireSourceOnSolve);
                    return;
                }

                if (graphType == GetResourceText(23660))
                {
                    nodes.TargetComponent = Instances.ComponentServer.EmitObject(new Guid(GetResourceText(26710))) as GH_Component;
                    if (nodes.TargetComponent == null)
                    {
                        return;
                    }
                    nodes.TargetComponent.CreateAttributes();
                    PointF eventPivot = Event.Attributes.Pivot;
                    nodes.TargetComponent.Attributes.Pivot = new PointF(eventPivot.X + 200f, eventPivot.Y - 25f);
                    doc.AddObject(nodes.TargetComponent, false, int.MaxValue);
                    // This branch feeds the event into input index 2 of the new component, not
                    // input 0.
                    nodes.TargetComponent.Params.Input[2].AddSource(Event.Params.Output[0]);
                    nodes.TargetComponent.Params.Input[2].WireDisplay = GH_ParamWireDisplay.faint;
                    SenderHolder.Sender.Attributes.Selected = false;
                    nodes.TargetComponent.Attributes.Selected = true;
                    Event.Attributes.Selected = true;
                    doc.ScheduleSolution(10, nodes.ExpireTargetOnSolve);
                    return;
                }

                if (graphType == GetResourceText(23622))
                {
                    nodes.ResultComponent = Instances.ComponentServer.EmitObject(new Guid(GetResourceText(26786))) as GH_Component;
                    if (nodes.ResultComponent == null)
                    {
                        return;
                    }
                    nodes.ResultComponent.CreateAttributes();
                    PointF eventPivot = Event.Attributes.Pivot;
                    nodes.ResultComponent.Attributes.Pivot = new PointF(eventPivot.X + 100f, eventPivot.Y - 15f);
                    doc.AddObject(nodes.ResultComponent, false, int.MaxValue);
                    nodes.ResultComponent.Params.Input[0].AddSource(Event.Params.Output[0]);
                    nodes.ResultComponent.Params.Input[0].WireDisplay = GH_ParamWireDisplay.faint;
                    SenderHolder.Sender.Attributes.Selected = false;
                    nodes.ResultComponent.Attributes.Selected = true;
                    Event.Attributes.Selected = true;
                    doc.ScheduleSolution(10, nodes.ExpireResultOnSolve);
                }
            }
        }

        /// <summary>
        /// Only the field set by the branch that ran in BuildConnections is non-null, and only that
        /// branch's matching Expire callback is scheduled. Owner links back to the state so the
        /// callbacks can reach the event.
        /// </summary>
        private sealed class GraphNodes
        {
            public GH_GraphMapper GraphMapper;
            public GH_Component SourceComponent;
            public GH_Component TargetComponent;
            public GH_Component ResultComponent;
            public ComponentState Owner;

            /// <summary>
            /// Expires the added object and then the event, passing true to ExpireSolution so both
            /// are recomputed in the scheduled solution.
            /// </summary>
            internal void ExpireMapperOnSolve(GH_Document d)
            {
                GraphMapper.ExpireSolution(true);
                Owner.Event.ExpireSolution(true);
            }

            internal void ExpireSourceOnSolve(GH_Document d)
            {
                SourceComponent.ExpireSolution(true);
                Owner.Event.ExpireSolution(true);
            }

            internal void ExpireTargetOnSolve(GH_Document d)
            {
                TargetComponent.ExpireSolution(true);
                Owner.Event.ExpireSolution(true);
            }

            internal void ExpireResultOnSolve(GH_Document d)
            {
                ResultComponent.ExpireSolution(true);
                Owner.Event.ExpireSolution(true);
            }
        }
    }
}
