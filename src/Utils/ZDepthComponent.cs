/*
 * Samples the depth buffer of a chosen Rhino viewport and outputs the minimum, maximum and mean
 * camera-to-surface distance. It can also switch Rhino's z-buffer display and save a grayscale
 * depth image at enlarged resolution. SolveInstance reads the inputs and resolves the view,
 * falling back to the active one. It then scans every pixel through ZBufferCapture before handling
 * the display switch and the bake. The display switch depends on previousShowZBuffer carrying over
 * between solutions.
 */
using Grasshopper.Kernel;
using Rhino;
using System;
using System.IO;

namespace Motion.Utils
{
    public class ZDepthComponent : GH_Component
    {
        /// <summary>
        /// _ShowZBuffer flips the display rather than setting it, so the command runs only when the
        /// input differs from this remembered state. It stays in step only while nothing else flips
        /// the display.
        /// </summary>
        private bool previousShowZBuffer = false;

        protected override System.Drawing.Bitmap Icon => Motion.Properties.Resources.ZDepth;

        public override Guid ComponentGuid => new Guid("d3f4b5c6-7f8e-4a9b-8c2d-3e4f5a6b7c8d");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Z-Buffer", "ZBuffer", "Toggle the z-buffer display", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Bake", "Bake", "Bake an image of the depth", GH_ParamAccess.item);
            pManager.AddTextParameter("Filepath", "Path", "Filepath", GH_ParamAccess.item, Environment.ExpandEnvironmentVariables(@"%USERPROFILE%\Desktop\"));
            pManager.AddNumberParameter("Scale", "Scale", "Resolution multiplier for the baked image", GH_ParamAccess.item, 2.0);
            pManager.AddTextParameter("Viewport Name", "View", "Name of the viewport to use for viewing perspective.", GH_ParamAccess.item, "Perspective");
            pManager.AddIntegerParameter("Index", "Index", "Number used in the image file name", GH_ParamAccess.item, 0);

            // Only the Z-Buffer input is required; the others fall back to the defaults given when
            // they were registered.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Min Depth", "Min Depth", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("Max Depth", "Max Depth", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("Average Depth", "Average Depth", "", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool showZBuffer = false;
            bool bakeValue = false;
            string filepath = "";
            double scale = 2;
            string viewportName = "Perspective";
            int frameIndex = 0;

            // minDepth starts at 1000000, so any sampled distance below that replaces it; if every
            // distance is larger, 1000000 is reported as the minimum.
            double minDepth = 1000000;
            double maxDepth = 0;
            double averageDepth = 0;
            double totalDepth = 0;
            int numRays = 0;

            DA.GetData(0, ref showZBuffer);
            DA.GetData(1, ref bakeValue);
            DA.GetData(2, ref filepath);
            DA.GetData(3, ref scale);
            DA.GetData(4, ref viewportName);
            DA.GetData(5, ref frameIndex);

            // A scale below 1 is raised to 1, so baking never shrinks the viewport; for example
            // 0.5 becomes 1.
            scale = Math.Max(1, scale);

            var doc = RhinoDoc.ActiveDoc; // Get the active Rhino document

            Rhino.Display.RhinoView captureView = null; // The viewport to capture
            // An empty name uses the active view, and a name that is not found also falls back to
            // it after a warning.
            if (string.IsNullOrEmpty(viewportName))
            {
                captureView = doc.Views.ActiveView;
            }
            else
            {
                captureView = doc.Views.Find(viewportName, false);
            }

            if (captureView == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Viewport " + viewportName + " was not found, generating from the active view.");
                captureView = doc.Views.ActiveView;
            }

            Rhino.Display.RhinoViewport viewport = captureView.ActiveViewport;
            Rhino.Geometry.Point3d cameraLocation = viewport.CameraLocation;
            using (Rhino.Display.ZBufferCapture zBuffer = new Rhino.Display.ZBufferCapture(viewport))
            {
                // WorldPointAt turns each pixel's stored depth back into a world point, and its
                // distance from the camera is the sampled depth.
                for (int i = 0; i < viewport.Size.Width; i++)
                {
                    for (int j = 0; j < viewport.Size.Height; j++)
                    {
                        Rhino.Geometry.Point3d point = zBuffer.WorldPointAt(i, j);
                        double depth = point.DistanceTo(cameraLocation);
                        // A zero distance ends the solve at once, so no outputs are set and
                        // neither the display switch nor the bake runs.
                        if (depth == 0)
                        {
                            return;
                        }

                        numRays = numRays + 1;
                        totalDepth = totalDepth + depth;

                        if (depth < minDepth)
                        {
                            minDepth = depth;
                        }

                        if (depth > maxDepth)
                        {
                            maxDepth = depth;
                        }
                    }
                }
            }

            // With a zero-sized viewport numRays stays 0, and 0 divided by 0 gives NaN as the
            // average.
            averageDepth = totalDepth / numRays;

            DA.SetData(0, minDepth);
            DA.SetData(1, maxDepth);
            DA.SetData(2, averageDepth);

            if (showZBuffer != previousShowZBuffer)
            {
                RhinoApp.RunScript("_ShowZBuffer", false);
                previousShowZBuffer = showZBuffer;
            }

            if (!bakeValue)
            {
                return;
            }

            // The size is saved so that the finally block restores it even if capture or saving
            // throws. For example, 800x600 at scale 2 is rendered at 1600x1200.
            System.Drawing.Size originalSize = viewport.Size;
            try
            {
                viewport.Size = new System.Drawing.Size((int)(originalSize.Width * scale), (int)(originalSize.Height * scale));
                captureView.Redraw();

                using (Rhino.Display.ZBufferCapture capture = new Rhino.Display.ZBufferCapture(viewport))
                using (System.Drawing.Bitmap image = capture.GrayscaleDib())
                {
                    // A trailing separator makes GetDirectoryName return the folder itself rather
                    // than its parent; for example "C:\out" becomes "C:\out\", which gives
                    // "C:\out".
                    if (!filepath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !filepath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                    {
                        filepath = filepath + Path.DirectorySeparatorChar;
                    }

                    if (!Directory.Exists(Path.GetDirectoryName(filepath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(filepath));
                    }

                    // Index 12 gives ZDepth_Mask12.jpg; reusing an index overwrites the earlier
                    // file.
                    string fileName = string.Format("ZDepth_Mask{0}.jpg", frameIndex);
                    string imagePath = Path.Combine(filepath, fileName);
                    image.Save(imagePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
            }
            catch (Exception ex)
            {
                // The error is shown on the component instead of being thrown, and the viewport
                // size is still restored afterwards.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to bake the image: " + ex.Message);
            }
            finally
            {
                viewport.Size = originalSize;
                captureView.Redraw();
            }
        }
    }
}
