/*
 * Gets the field of view of a named Rhino viewport as a Grasshopper component. It reads a viewport
 * name (default "Perspective"), finds that view in the active document, takes its active viewport
 * and reads the viewing frustum. It outputs horizontal and vertical angles in radians. Each lookup
 * that fails ends the solve with a runtime message and no outputs; only a frustum failure still
 * outputs zeros.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Display;

using Rhino.DocObjects;

namespace Motion.Utils
{
    public class GetViewportFOV : GH_Component
    {
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // description: Viewport name, e.g. Perspective, Front, Left, etc.
            pManager.AddTextParameter("ViewportName", "V", "Viewport name, e.g. Perspective, Front, Left, etc.", GH_ParamAccess.item, "Perspective");
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("FOVhorizontal", "FOV-H", "Horizontal field of view", GH_ParamAccess.item);
            pManager.AddNumberParameter("FOVvertical", "FOV-V", "Vertical field of view", GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // get input data
            string viewportName = null;
            RhinoDoc doc;

            RhinoView view;
            RhinoViewport viewport;

            // With no input data the solve ends silently and both outputs stay empty.
            if (!DA.GetData(0, ref viewportName))
            {
                return;
            }

            // get active document
            doc = Rhino.RhinoDoc.ActiveDoc;
            if (doc == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Active document does not exist.");
                return;
            }

            // get the view, where it can return multiple types of views
            view = doc.Views.Find(viewportName, true);
            if (view == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Viewport {viewportName} is not found.");
                return;
            }

            // get viewport
            viewport = view.ActiveViewport;
            if (viewport == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Active viewport of {viewportName} does not exist.");
                return;
            }
            // ViewportInfo copies the viewport's camera settings, so the frustum is read from that
            // copy and not from the live view.
            var info = new ViewportInfo(viewport);

            // get the frustum parameters
            double left, right, bottom, top, near, far;
            bool success = info.GetFrustum(out left, out right, out bottom, out top, out near, out far);
            if (!success)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Failed to get the frustum parameters of {viewportName}.");
                // The zeros are set so downstream components still get a value when the frustum
                // cannot be read.
                DA.SetData(0, 0.0);
                DA.SetData(1, 0.0);
                return;
            }

            // Each angle is twice the half angle whose tangent is the near rectangle's half side
            // over the near distance.
            var hFOVrad = 2.0 * Math.Atan(right / near);
            var vFOVrad = 2.0 * Math.Atan(top / near);

            // Both outputs are in radians: with right equal to near, atan(1) is π/4 and the
            // horizontal angle is π/2, that is 90 degrees.
            DA.SetData(0, hFOVrad);
            DA.SetData(1, vFOVrad);
        }

        protected override Bitmap Icon
        {
            get { return Motion.Properties.Resources.GetViewportFOV; }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component in saved definitions by this GUID, so changing
            // it breaks existing files.
            get { return new Guid("2C19C668-0AC9-4286-83E4-1C9058FDEE42"); }
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quarternary; }
        }
    }
}
