/*
 * Gathers up to three transforms (camera plane, image transform B, image transform A) into one
 * ordered list for downstream use. Any transform input left unconnected falls back to the identity
 * transform, so the output always has three items. The number input at index 0 is registered with
 * a default of 0.0.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace Motion.Utils
{
    public class ImageTransformSettings : GH_Component
    {
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Pan", "Pan", "Pan (X -> Image width[-1, 1], Y -> Image height[-1, 1] )", GH_ParamAccess.item, 0.0);
            pManager.AddTransformParameter("Camera plane", "CP", "Camera plane transform", GH_ParamAccess.item);
            pManager.AddTransformParameter("Image transform B", "ITB", "Image transform B", GH_ParamAccess.item);
            pManager.AddTransformParameter("Image transform A", "ITA", "Image transform A", GH_ParamAccess.item);
            // Only the three transform inputs are optional.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTransformParameter("Image transform", "IT", "Transformation matrix including Pan", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The identity defaults stay in place when an optional input has no data, so an absent
            // transform leaves geometry unchanged.
            Transform cameraPlane = Transform.Identity;
            Transform transformB = Transform.Identity;
            Transform transformA = Transform.Identity;

            // Inputs are read by name, so these strings must match the registered names exactly;
            // the order of the reads has no effect.
            DA.GetData<Transform>("Image transform B", ref transformB);
            DA.GetData<Transform>("Camera plane", ref cameraPlane);
            DA.GetData<Transform>("Image transform A", ref transformA);

            // Downstream code depends on this order: index 0 is the camera plane, 1 is B and 2 is
            // A.
            DA.SetDataList(0, new List<Transform>
            {
                cameraPlane,
                transformB,
                transformA
            });
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Motion.Properties.Resources.ImageTransformSettings; }
        }
        public override System.Guid ComponentGuid
        {
            // This GUID is how saved definitions find the component, so it must stay fixed.
            get { return new System.Guid("75D00E18-3536-415E-8BCA-E5F957A19AFC"); }
        }
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary; }
        }
    }
}
