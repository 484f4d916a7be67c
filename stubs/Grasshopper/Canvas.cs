// Stand-in for the host (Grasshopper's canvas and editor window): only the members the plug-in calls.
// The canvas is a Windows Forms control that paints its document's objects, hands the mouse to the
// object under it and keeps whether Escape is held; the editor is a form whose first child control holds
// the host toolbar and the canvas.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.Canvas
{
    public enum GH_CanvasChannel { Groups, Wires, Objects, Overlay, First = Groups, Last = Overlay }
    public enum GH_Palette { Normal, Hidden, Locked, Warning, Error, Black, Grey, White, Blue, Pink, Brown, Transparent }
    public enum GH_WireDirection { left, right }
    public enum GH_WireType { generic, item, list, tree, faint, dotted, wireless }

    public class GH_Viewport
    {
        public float Zoom { get; set; } = 1f;
        public PointF Tx { get; set; }
        public Rectangle ScreenPort { get; set; } = new Rectangle(0, 0, 800, 600);
        /// <summary>The canvas point at the centre of the control; setting it pans the canvas there.</summary>
        public PointF MidPoint
        {
            get => UnprojectPoint(new PointF(ScreenPort.Width / 2f, ScreenPort.Height / 2f));
            set => Tx = new PointF(ScreenPort.Width / 2f / Zoom - value.X, ScreenPort.Height / 2f / Zoom - value.Y);
        }
        /// <summary>From canvas coordinates to control coordinates.</summary>
        public PointF ProjectPoint(PointF pt) => new PointF((pt.X + Tx.X) * Zoom, (pt.Y + Tx.Y) * Zoom);
        /// <summary>From control coordinates to canvas coordinates.</summary>
        public PointF UnprojectPoint(PointF pt) => new PointF(pt.X / Zoom - Tx.X, pt.Y / Zoom - Tx.Y);
        public PointF ClientToControl(PointF pt) => ProjectPoint(pt);
        /// <summary>Whether the canvas rectangle, grown by the padding, shows on screen.</summary>
        public bool IsVisible(ref RectangleF rec, float padding)
        {
            var visible = RectangleF.FromLTRB(UnprojectPoint(PointF.Empty).X, UnprojectPoint(PointF.Empty).Y,
                UnprojectPoint(new PointF(ScreenPort.Width, ScreenPort.Height)).X, UnprojectPoint(new PointF(ScreenPort.Width, ScreenPort.Height)).Y);
            var grown = RectangleF.Inflate(rec, padding, padding);
            return visible.IntersectsWith(grown);
        }
    }

    public enum GH_NamedViewType { center, rectangle }

    /// <summary>A stored view of the canvas: a point it centres on and a zoom.</summary>
    public class GH_NamedView
    {
        public GH_NamedView(string name, PointF point, float zoom, GH_NamedViewType type) { Name = name; Point = point; Zoom = zoom; Type = type; }
        public string Name { get; set; }
        public PointF Point { get; }
        public float Zoom { get; }
        public GH_NamedViewType Type { get; }
        /// <summary>
        /// The duration is ignored here, so zoom and centre jump at once; Grasshopper animates the
        /// view to its target over that many milliseconds.
        /// </summary>
        public void SetToViewport(GH_Canvas canvas, int duration)
        {
            canvas.Viewport.Zoom = Zoom;
            canvas.Viewport.MidPoint = Point;
            canvas.Invalidate();
        }
    }

    public class GH_Painter
    {
        private readonly GH_Canvas canvas;
        internal GH_Painter(GH_Canvas canvas) { this.canvas = canvas; }
        public void DrawConnection(PointF from, PointF to, GH_WireDirection fromDir, GH_WireDirection toDir, bool selectedFrom, bool selectedTo, GH_WireType type)
        {
            // Every wire in this stub is the same 2-pixel Bezier, black, or lime green when either
            // end is selected; the directions and wire type are ignored, whereas Grasshopper draws
            // generic, list, tree, faint and dotted wires each in its own style.
            using (var pen = new Pen(selectedFrom || selectedTo ? Color.LimeGreen : Color.Black, 2f))
                canvas.Graphics?.DrawBezier(pen, from, new PointF(from.X + 40, from.Y), new PointF(to.X - 40, to.Y), to);
        }
    }

    public class GH_CanvasDocumentChangedEventArgs : EventArgs
    {
    }

    public class GH_Canvas : Control
    {
        public delegate void CanvasPrePaintObjectsEventHandler(GH_Canvas sender);
        public delegate void CanvasPostPaintObjectsEventHandler(GH_Canvas sender);
        public delegate void DocumentChangedEventHandler(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e);

        private GH_Document document;

        public GH_Canvas()
        {
            Painter = new GH_Painter(this);
            DoubleBuffered = true;
        }

        public GH_Viewport Viewport { get; } = new GH_Viewport();
        public GH_Painter Painter { get; }
        /// <summary>The graphics of the paint in progress.</summary>
        public Graphics Graphics { get; private set; }

        public event CanvasPrePaintObjectsEventHandler CanvasPrePaintObjects;
        public event CanvasPostPaintObjectsEventHandler CanvasPostPaintObjects;
        public event DocumentChangedEventHandler DocumentChanged;

        public GH_Document Document
        {
            get => document;
            set
            {
                if (document == value) return;
                document = value;
                DocumentChanged?.Invoke(this, new GH_CanvasDocumentChangedEventArgs());
                Invalidate();
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Viewport.ScreenPort = ClientRectangle;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            PaintTo(e.Graphics);
        }

        /// <summary>Paints the document's objects channel by channel, raising the paint events.</summary>
        public void PaintTo(Graphics graphics)
        {
            Graphics = graphics;
            try
            {
                graphics.Clear(Color.FromArgb(212, 208, 200));
                graphics.Transform = new Matrix(Viewport.Zoom, 0, 0, Viewport.Zoom, Viewport.Tx.X * Viewport.Zoom, Viewport.Tx.Y * Viewport.Zoom);
                CanvasPrePaintObjects?.Invoke(this);
                if (document != null)
                    foreach (GH_CanvasChannel channel in new[] { GH_CanvasChannel.Groups, GH_CanvasChannel.Wires, GH_CanvasChannel.Objects, GH_CanvasChannel.Overlay })
                        foreach (var obj in document.Objects.ToList()) obj.Attributes.RenderToCanvas(this, channel);
                CanvasPostPaintObjects?.Invoke(this);
            }
            finally { Graphics = null; }
        }

        /// <summary>
        /// Hands the mouse to the top-most object under it: the last drawn whose bounds hold the canvas
        /// point, groups lying beneath the other objects.
        /// </summary>
        private void Respond(MouseEventArgs e, Func<IGH_Attributes, GH_CanvasMouseEvent, GH_ObjectResponse> respond)
        {
            var point = Viewport.UnprojectPoint(e.Location);
            var attributes = document?.Objects.OrderBy(o => !(o is Grasshopper.Kernel.Special.GH_Group)).Select(o => o.Attributes)
                .LastOrDefault(a => { a.PerformLayout(); return a.Bounds.Contains(point); });
            if (attributes != null) respond(attributes, new GH_CanvasMouseEvent(Viewport, e));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Respond(e, (a, ce) => a.RespondToMouseDown(this, ce));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Respond(e, (a, ce) => a.RespondToMouseMove(this, ce));
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            Respond(e, (a, ce) => a.RespondToMouseDoubleClick(this, ce));
        }

        /// <summary>The stand-in's keyboard state: Escape is held from its key down on the canvas to its key up.</summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape) GH_Document.EscapeHeld = true;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.KeyCode == Keys.Escape) GH_Document.EscapeHeld = false;
        }
    }

    public static class GH_FontServer
    {
        public static Font Standard { get; } = new Font(FontFamily.GenericSansSerif, 8f);
        public static Font StandardAdjusted { get; } = new Font(FontFamily.GenericSansSerif, 8f);
        public static Font Small { get; } = new Font(FontFamily.GenericSansSerif, 6f);
        public static int StringWidth(string text, Font font) => TextRenderer.MeasureText(text ?? "", font).Width;
        public static Size MeasureString(string text, Font font) => TextRenderer.MeasureText(text ?? "", font);
    }

    public static class GH_TextRenderingConstants
    {
        public static StringFormat CenterCenter => new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
    }

    public static class GH_GraphicsUtil
    {
        public static void RenderCenteredText(Graphics graphics, string text, Font font, Color colour, PointF center)
        {
            using (var brush = new SolidBrush(colour))
                graphics.DrawString(text, font, brush, center, GH_TextRenderingConstants.CenterCenter);
        }
    }

    /// <summary>A rounded box with text, drawn in a palette's colours.</summary>
    public class GH_Capsule : IDisposable
    {
        private readonly RectangleF box;
        private readonly GH_Palette palette;
        private readonly string text;
        private PointF? outputGrip, inputGrip;

        private GH_Capsule(RectangleF box, GH_Palette palette, string text) { this.box = box; this.palette = palette; this.text = text; }
        public static GH_Capsule CreateCapsule(RectangleF box, GH_Palette palette) => new GH_Capsule(box, palette, null);
        /// <summary>
        /// Radii and highlight are ignored here and Render draws a square-cornered rectangle;
        /// Grasshopper's capsules have rounded corners and a highlight band.
        /// </summary>
        public static GH_Capsule CreateCapsule(RectangleF box, GH_Palette palette, int[] radii, int highlight) => new GH_Capsule(box, palette, null);
        public static GH_Capsule CreateTextCapsule(RectangleF box, RectangleF textbox, GH_Palette palette, string text) => new GH_Capsule(box, palette, text);
        public static GH_Capsule CreateTextCapsule(RectangleF box, RectangleF textbox, GH_Palette palette, string text, int radius, int highlight) => new GH_Capsule(box, palette, text);
        /// <summary>
        /// The text box and font are dropped in this stub, so text is always centred in the whole
        /// box in the standard font, unlike Grasshopper, which places it in the given text box.
        /// </summary>
        public static GH_Capsule CreateTextCapsule(RectangleF box, RectangleF textbox, GH_Palette palette, string text, Font font, int radius, int highlight) => new GH_Capsule(box, palette, text);

        public void AddOutputGrip(PointF grip) { outputGrip = grip; }
        public void AddInputGrip(float y) { inputGrip = new PointF(box.Left, y); }
        public void AddOutputGrip(float y) { outputGrip = new PointF(box.Right, y); }

        private Color Fill
        {
            get
            {
                switch (palette)
                {
                    case GH_Palette.Black: return Color.FromArgb(60, 60, 60);
                    case GH_Palette.Grey: return Color.Gray;
                    case GH_Palette.Blue: return Color.SteelBlue;
                    case GH_Palette.Warning: return Color.Orange;
                    case GH_Palette.Error: return Color.Red;
                    case GH_Palette.Locked: return Color.LightGray;
                    default: return Color.WhiteSmoke;
                }
            }
        }

        public void Render(Graphics graphics, bool selected, bool locked, bool hidden)
        {
            if (graphics == null) return;
            using (var brush = new SolidBrush(locked ? Color.LightGray : selected ? Color.LightGreen : Fill))
                graphics.FillRectangle(brush, box);
            graphics.DrawRectangle(Pens.Black, box.X, box.Y, box.Width, box.Height);
            if (inputGrip.HasValue) graphics.FillEllipse(Brushes.Black, inputGrip.Value.X - 3, inputGrip.Value.Y - 3, 6, 6);
            if (outputGrip.HasValue) graphics.FillEllipse(Brushes.Black, outputGrip.Value.X - 3, outputGrip.Value.Y - 3, 6, 6);
            if (text != null) GH_GraphicsUtil.RenderCenteredText(graphics, text, GH_FontServer.Standard, Color.Black, new PointF(box.X + box.Width / 2, box.Y + box.Height / 2));
        }
        /// <summary>Draws the box in its palette's colour and the text in the given colour.</summary>
        public void Render(Graphics graphics, Color colour)
        {
            if (graphics == null) return;
            using (var brush = new SolidBrush(Fill)) graphics.FillRectangle(brush, box);
            if (text != null) GH_GraphicsUtil.RenderCenteredText(graphics, text, GH_FontServer.Standard, colour, new PointF(box.X + box.Width / 2, box.Y + box.Height / 2));
        }
        /// <summary>
        /// Dispose does nothing in this stub; Grasshopper's capsule frees the drawing resources it
        /// holds here.
        /// </summary>
        public void Dispose() { }
    }
}

namespace Grasshopper.GUI
{
    using Grasshopper.GUI.Canvas;

    public class GH_CanvasMouseEvent
    {
        public GH_CanvasMouseEvent(GH_Viewport viewport, MouseEventArgs e)
        {
            ControlLocation = e.Location;
            CanvasLocation = viewport.UnprojectPoint(e.Location);
            Button = e.Button;
        }
        public GH_CanvasMouseEvent(Point controlLocation, PointF canvasLocation, MouseButtons button, int clicks, int delta)
        {
            ControlLocation = controlLocation;
            CanvasLocation = canvasLocation;
            Button = button;
        }
        public Point ControlLocation { get; }
        public PointF CanvasLocation { get; }
        public MouseButtons Button { get; }
    }

    public class GH_TooltipDisplayEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
        public Bitmap Icon { get; set; }
        public Bitmap Diagram { get; set; }
        public bool Valid => !string.IsNullOrEmpty(Title) || !string.IsNullOrEmpty(Text);
    }

    /// <summary>The host's editor window: its first child control, the main panel, holds the host toolbar at the top and the canvas filling the rest.</summary>
    public class GH_DocumentEditor : Form
    {
        public GH_DocumentEditor()
        {
            KeyPreview = true;
            Canvas = new GH_Canvas { Dock = DockStyle.Fill };
            var mainPanel = new Panel { Dock = DockStyle.Fill };
            // Docking runs from the last child to the first, so the canvas fills what the toolbars leave.
            mainPanel.Controls.Add(Canvas);
            mainPanel.Controls.Add(new ToolStrip { Dock = DockStyle.Top });
            Controls.Add(mainPanel);
        }
        public GH_Canvas Canvas { get; }
    }
}
