// Stand-in for the host (RhinoCommon): only the members the plug-in calls.
// Views and viewports with a real perspective camera; no renderer: a redraw raises the
// pipeline events, captures give plain bitmaps of the asked size.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class RhinoView
    {
        internal RhinoView(RhinoDoc document, RhinoViewport viewport)
        {
            Document = document;
            ActiveViewport = viewport;
        }

        internal RhinoDoc Document { get; }

        public RhinoViewport ActiveViewport { get; }

        /// <summary>Screen rectangle of the view: its parent window's client area starts at (100, 50).</summary>
        public Rectangle ScreenRectangle => new Rectangle(new Point(100, 50), ActiveViewport.Size);

        private Rhino.Render.RealtimeDisplayMode realtime;

        /// <summary>The view's realtime renderer (one kept per view) while its display mode is a raytraced one; otherwise null.</summary>
        public Rhino.Render.RealtimeDisplayMode RealtimeDisplayMode =>
            ActiveViewport.DisplayMode.EnglishName.StartsWith("Raytraced") ? realtime ?? (realtime = new Rhino.Render.RealtimeDisplayMode()) : null;

        /// <summary>Takes the view out of its document's view table.</summary>
        public bool Close() => Document.Views.Remove(this);

        /// <summary>Raises the pipeline events for this view, unless the document's redraw is disabled.</summary>
        public void Redraw()
        {
            if (Document.Views.RedrawEnabled)
                DisplayPipeline.DrawFrame(ActiveViewport);
        }
    }

    /// <summary>
    /// A perspective camera: location, target, world Z as up, a 35 mm lens length and a pixel
    /// size. The near plane is 1 unit and the far plane 1000 units from the camera; the shorter
    /// side of the near rectangle spans near * 24 / lens (the 24 mm side of a 35 mm frame).
    /// </summary>
    public class RhinoViewport
    {
        internal const double FrustumNear = 1.0;
        internal const double FrustumFar = 1000.0;

        internal RhinoViewport(string name, Point3d location, Point3d target, Size size)
        {
            Name = name;
            CameraLocation = location;
            CameraTarget = target;
            Size = size;
        }

        public string Name { get; }
        public Size Size { get; set; }
        public Point3d CameraLocation { get; private set; }
        public Point3d CameraTarget { get; private set; }
        public double Camera35mmLensLength { get; set; } = 50.0;
        public DisplayModeDescription DisplayMode { get; set; } = new DisplayModeDescription("Shaded");


        /// <summary>The line through a client pixel, from the near plane (From) to the far plane (To).</summary>
        public bool GetFrustumLine(double screenX, double screenY, out Line worldLine)
        {
            worldLine = default(Line);
            if (!GetCameraFrame(out _, out _, out _) || Size.Width <= 0 || Size.Height <= 0) return false;
            Vector3d ray = RayThroughPixel(screenX, screenY);
            worldLine = new Line(CameraLocation + ray * FrustumNear, CameraLocation + ray * FrustumFar);
            return true;
        }

        /// <summary>Client pixel coordinates (origin top left) of a world point.</summary>
        public Point2d WorldToClient(Point3d worldPoint)
        {
            if (!GetCameraFrame(out Vector3d dir, out Vector3d x, out Vector3d y)) return new Point2d(0, 0);
            GetNearRectangle(out double right, out double top);
            Vector3d d = worldPoint - CameraLocation;
            double depth = Vector3d.Multiply(d, dir);
            if (depth == 0) depth = double.Epsilon;
            double u = Vector3d.Multiply(d, x) * FrustumNear / depth / right;
            double v = Vector3d.Multiply(d, y) * FrustumNear / depth / top;
            return new Point2d((u + 1) / 2 * Size.Width, (1 - v) / 2 * Size.Height);
        }

        /// <summary>Half width (right) and half height (top) of the frustum on the near plane.</summary>
        internal void GetNearRectangle(out double right, out double top)
        {
            double w = Math.Max(1, Size.Width), h = Math.Max(1, Size.Height);
            double halfShort = FrustumNear * 12.0 / Camera35mmLensLength;
            if (w >= h) { top = halfShort; right = halfShort * w / h; }
            else { right = halfShort; top = halfShort * h / w; }
        }

        /// <summary>View direction and the screen's right and up directions, all unit length.</summary>
        internal bool GetCameraFrame(out Vector3d direction, out Vector3d xAxis, out Vector3d yAxis)
        {
            direction = CameraTarget - CameraLocation;
            xAxis = yAxis = default(Vector3d);
            if (!direction.Unitize()) return false;
            xAxis = Vector3d.CrossProduct(direction, Vector3d.ZAxis);
            if (!xAxis.Unitize())
            {
                xAxis = Vector3d.CrossProduct(direction, Vector3d.YAxis);
                xAxis.Unitize();
            }
            yAxis = Vector3d.CrossProduct(xAxis, direction);
            return true;
        }

        /// <summary>Direction through a client pixel, scaled so that its component along the view direction is 1.</summary>
        internal Vector3d RayThroughPixel(double screenX, double screenY)
        {
            GetCameraFrame(out Vector3d dir, out Vector3d x, out Vector3d y);
            GetNearRectangle(out double right, out double top);
            double u = screenX / Math.Max(1, Size.Width) * 2 - 1;
            double v = 1 - screenY / Math.Max(1, Size.Height) * 2;
            return dir + x * (u * right / FrustumNear) + y * (v * top / FrustumNear);
        }
    }

    /// <summary>A copy of a viewport's projection.</summary>
    public class ViewportInfo
    {
        private readonly double right, top;
        private readonly bool valid;

        public ViewportInfo(RhinoViewport rhinoViewport)
        {
            valid = rhinoViewport.GetCameraFrame(out _, out _, out _);
            rhinoViewport.GetNearRectangle(out right, out top);
        }

        /// <summary>Symmetric frustum: left = -right, bottom = -top, measured on the near plane.</summary>
        public bool GetFrustum(out double left, out double right, out double bottom, out double top, out double near, out double far)
        {
            right = this.right; left = -this.right;
            top = this.top; bottom = -this.top;
            near = RhinoViewport.FrustumNear; far = RhinoViewport.FrustumFar;
            return valid;
        }
    }

    public class DisplayModeDescription
    {
        internal DisplayModeDescription(string englishName) { EnglishName = englishName; }

        public string EnglishName { get; }

        /// <summary>A display mode of that name; the stand-in does not keep a list of modes.</summary>
        public static DisplayModeDescription FindByName(string englishName) => new DisplayModeDescription(englishName);
    }

    public enum DefinedViewportProjection { None = 0, Top = 1 }

    public class DisplayMaterial
    {
        public DisplayMaterial(Color diffuse, double transparency)
        {
            Diffuse = diffuse;
            Transparency = transparency;
        }

        public Color Diffuse { get; set; }
        public double Transparency { get; set; }
    }

    public class DrawEventArgs : EventArgs
    {
        internal DrawEventArgs(DisplayPipeline display) { Display = display; }

        public DisplayPipeline Display { get; }
        public RhinoViewport Viewport => Display.Viewport;
    }

    public class CalculateBoundingBoxEventArgs : DrawEventArgs
    {
        private BoundingBox box = BoundingBox.Empty;

        internal CalculateBoundingBoxEventArgs(DisplayPipeline display) : base(display) { }

        /// <summary>Union of every box the handlers included.</summary>
        public BoundingBox BoundingBox => box;

        public void IncludeBoundingBox(BoundingBox box) => this.box.Union(box);
    }

    /// <summary>Drawing calls are accepted and dropped: there is no renderer.</summary>
    public class DisplayPipeline
    {
        internal DisplayPipeline(RhinoViewport viewport) { Viewport = viewport; }

        public RhinoViewport Viewport { get; }

        public static event EventHandler<CalculateBoundingBoxEventArgs> CalculateBoundingBox;
        public static event EventHandler<DrawEventArgs> DrawForeground;

        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) { }
        public void DrawMeshWires(Mesh mesh, Color color, int thickness) { }

        /// <summary>One frame of a view: bounding-box pass, then foreground pass.</summary>
        internal static void DrawFrame(RhinoViewport viewport)
        {
            var pipeline = new DisplayPipeline(viewport);
            CalculateBoundingBox?.Invoke(pipeline, new CalculateBoundingBoxEventArgs(pipeline));
            DrawForeground?.Invoke(pipeline, new DrawEventArgs(pipeline));
        }
    }

    /// <summary>Captures a view: draws one frame (raising the pipeline events) into a blank bitmap.</summary>
    public class ViewCapture
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public bool ScaleScreenItems { get; set; }
        public bool DrawAxes { get; set; }
        public bool DrawGrid { get; set; }
        public bool DrawGridAxes { get; set; }
        public bool TransparentBackground { get; set; }
        public int RealtimePasses { get; set; }

        /// <summary>A Width x Height bitmap (the view's size where they are not positive) of the background colour.</summary>
        public Bitmap CaptureToBitmap(RhinoView sourceView)
        {
            if (sourceView == null) return null;
            int w = Width > 0 ? Width : sourceView.ActiveViewport.Size.Width;
            int h = Height > 0 ? Height : sourceView.ActiveViewport.Size.Height;
            if (w <= 0 || h <= 0) return null;
            DisplayPipeline.DrawFrame(sourceView.ActiveViewport);
            var bitmap = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bitmap))
                g.Clear(TransparentBackground ? Color.Transparent : Color.FromArgb(160, 160, 160));
            return bitmap;
        }
    }

    /// <summary>
    /// Depth of a viewport's pixels. The scene is taken to be the plane through the camera target
    /// square to the view direction, so depth is least at the centre (the camera-target distance)
    /// and grows towards the corners.
    /// </summary>
    public class ZBufferCapture : IDisposable
    {
        private readonly RhinoViewport viewport;
        private readonly Size size;

        public ZBufferCapture(RhinoViewport viewport)
        {
            this.viewport = viewport;
            size = viewport.Size;
        }

        /// <summary>The scene point seen through the centre of pixel (x, y).</summary>
        public Point3d WorldPointAt(int x, int y)
        {
            viewport.GetCameraFrame(out Vector3d dir, out _, out _);
            double distance = Vector3d.Multiply(viewport.CameraTarget - viewport.CameraLocation, dir);
            return viewport.CameraLocation + viewport.RayThroughPixel(x + 0.5, y + 0.5) * distance;
        }

        /// <summary>A bitmap of the captured size: nearest depth white, farthest black.</summary>
        public Bitmap GrayscaleDib()
        {
            int w = Math.Max(1, size.Width), h = Math.Max(1, size.Height);
            var depth = new double[w * h];
            double min = double.MaxValue, max = double.MinValue;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    double d = WorldPointAt(x, y).DistanceTo(viewport.CameraLocation);
                    depth[y * w + x] = d;
                    min = Math.Min(min, d); max = Math.Max(max, d);
                }

            var bitmap = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            var row = new byte[data.Stride];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    double f = max > min ? (depth[y * w + x] - min) / (max - min) : 0;
                    byte g = (byte)Math.Round(255 * (1 - f));
                    row[x * 3] = row[x * 3 + 1] = row[x * 3 + 2] = g;
                }
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }

        public void Dispose() { }
    }
}

namespace Rhino.Render
{
    /// <summary>Settings of a realtime renderer, kept by a view in a raytraced display mode; nothing renders.</summary>
    public class RealtimeDisplayMode
    {
        public int Passes { get; set; }
        public bool ShowCaptureProgress { get; set; }
        public bool UseRealtimeDisplay { get; set; }
    }
}
