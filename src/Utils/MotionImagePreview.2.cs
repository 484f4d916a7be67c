/*
 * Grasshopper component with no outputs that previews geometry in Rhino viewports, shaded with a
 * chosen display material. Each solution starts on iteration 0 by resetting the stored list and
 * clipping box. Every later valid, previewable item is appended with its shader and colour, and
 * its bounds are merged in. The two draw overrides then read that shared list: a selected
 * component uses Grasshopper's selection colour and material, and an unselected one uses each
 * item's own. The context-menu flag only decides whether item-coloured wires are drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Rhino.Display;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Components;
using Grasshopper.Kernel.Parameters;
using System.Linq;
using Grasshopper.Rhinoceros.Model;
using Rhino;
using Motion.Properties;

namespace Motion.Utils
{
    public class MotionImagePreview : GH_Component
    {
        /// <summary>
        /// Filled by SolveInstance across all iterations of one solution and read by both draw
        /// overrides; it is null after ClearData until the next solve, which is why the draw
        /// methods check it.
        /// </summary>
        private List<GH_CustomPreviewItem> CustomPreviewList;
        /// <summary>
        /// Grows by the union of each accepted item's bounding box and is returned as ClippingBox
        /// so viewport clipping planes include the previews.
        /// </summary>
        private BoundingBox _clippingBox;

        /// <summary>
        /// Only the unselected wire pass reads this; selected components draw their wires with it
        /// on or off.
        /// </summary>
        public bool IsShowSurfaceBoundary { get; private set; } = true;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Image", "I", "图片", GH_ParamAccess.item);
            var shaderParam = new Param_OGLShader();
            // Persistent data gives the material input a WhiteSmoke value even when nothing is
            // wired in.
            shaderParam.SetPersistentData(new GH_Material(System.Drawing.Color.WhiteSmoke));
            pManager.AddParameter(shaderParam, "DiaplayMaterial (optional)", "M", "自定义DisplayMaterial材质（可选）", GH_ParamAccess.item);
            pManager[1].Optional = true;
        }
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            // ExpireSolution(true) recomputes and redraws so the flipped flag shows at once; the
            // item's check mark mirrors the current flag.
            var booleanSwitch = Menu_AppendItem(menu, "Display Surface Boundary", (sender, e) =>
            {
                IsShowSurfaceBoundary = !IsShowSurfaceBoundary;
                ExpireSolution(true);
            }, true, IsShowSurfaceBoundary);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Iteration 0 marks a new solution, so resetting here stops items from the previous
            // solution from piling up.
            if (DA.Iteration == 0)
            {
                CustomPreviewList = new List<GH_CustomPreviewItem>();
                _clippingBox = BoundingBox.Empty;
            }

            IGH_GeometricGoo geoGoo = null;
            object material = null;
            if (!DA.GetData(0, ref geoGoo))
            {
                return;
            }

            // The return value is ignored; material stays null when nothing arrives, and the next
            // line covers that.
            DA.GetData(1, ref material);
            // A wire that gives no material falls back to the same WhiteSmoke as the default.
            var dMat = material as GH_Material ?? new GH_Material(System.Drawing.Color.WhiteSmoke);
            if (!geoGoo.IsValid)
            {
                return;
            }

            // Only goo that can draw itself in a viewport can be stored, since the draw overrides
            // call its wire and mesh methods.
            if (!(geoGoo is IGH_PreviewData))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, geoGoo.TypeName + " is not suitable here.");
                return;
            }

            var item = new GH_CustomPreviewItem
            {
                Geometry = (IGH_PreviewData)geoGoo,
            };
            item.Shader = dMat.Value;
            // The diffuse colour is what the unselected wire pass uses, so wires match the shaded
            // surface.
            item.Colour = dMat.Value.Diffuse;
            item.Material = dMat;
            CustomPreviewList.Add(item);
            // Unioning into BoundingBox.Empty yields the first item's box, then expands with each
            // later item.
            _clippingBox.Union(geoGoo.Boundingbox);
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (CustomPreviewList == null || args.Document.IsRenderMeshPipelineViewport(args.Display))
            {
                return;
            }
            if (Attributes.Selected)
            {
                var selectedWireArgs = new GH_PreviewWireArgs(args.Viewport, args.Display, args.WireColour_Selected, args.DefaultCurveThickness);
                foreach (var previewItem in CustomPreviewList)
                {
                    // Mesh edges are drawn only when Grasshopper's global mesh-edge preview
                    // setting is on; other geometry is drawn regardless.
                    if (!(previewItem.Geometry is GH_Mesh) || Grasshopper.CentralSettings.PreviewMeshEdges)
                    {
                        previewItem.Geometry.DrawViewportWires(selectedWireArgs);
                    }
                }
                // Returning here keeps item-coloured wires from being drawn over the
                // selection-coloured ones.
                return;
            }
            if(IsShowSurfaceBoundary)
            {
                foreach (var previewItem in CustomPreviewList)
                {
                    if (!(previewItem.Geometry is GH_Mesh) || Grasshopper.CentralSettings.PreviewMeshEdges)
                    {
                        var previewWireArgs = new GH_PreviewWireArgs(args.Viewport, args.Display, previewItem.Colour, args.DefaultCurveThickness);
                        previewItem.Geometry.DrawViewportWires(previewWireArgs);
                    }
                }
            }
        }
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (CustomPreviewList == null || args.Document.IsRenderMeshPipelineViewport(args.Display))
            {
                return;
            }
            if (Attributes.Selected)
            {
                // While selected, every item shares the selection material instead of its own
                // shader.
                var selectedMeshArgs = new GH_PreviewMeshArgs(args.Viewport, args.Display, args.ShadeMaterial_Selected, args.MeshingParameters);
                foreach (var previewItem in CustomPreviewList)
                {
                    previewItem.Geometry.DrawViewportMeshes(selectedMeshArgs);
                }
            }
            else
            {
                foreach (var previewItem in CustomPreviewList)
                {
                    var previewMeshArgs = new GH_PreviewMeshArgs(args.Viewport, args.Display, previewItem.Shader, args.MeshingParameters);
                    previewItem.Geometry.DrawViewportMeshes(previewMeshArgs);
                }
            }
        }
        public override void ClearData()
        {
            base.ClearData();
            // Null rather than empty, so both draw overrides skip drawing until SolveInstance
            // rebuilds the list.
            CustomPreviewList = null;
            _clippingBox = BoundingBox.Empty;
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            base.RemovedFromDocument(document);
        }

        public override BoundingBox ClippingBox => _clippingBox;
        protected override Bitmap Icon => Resources.MotionImagePreview;
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        /// <summary>
        /// The fixed GUID is how Grasshopper matches saved component instances to this type.
        /// </summary>
        public override Guid ComponentGuid => new Guid("1557cc25-dd27-4f64-9c78-986a64701ca2");
    }
}
