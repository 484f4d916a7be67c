/*
 * Collects one geometry item and an optional material per solve iteration into a preview list,
 * then draws that list in Rhino viewports. SolveInstance clears the list and bounding box on
 * iteration zero and appends each previewable item with its material, falling back to white.
 * DrawViewportMeshes shades items with their own material, or with the selection material while
 * the component is selected. DrawViewportWires draws edges in the selection colour when selected;
 * otherwise it draws them only when the context-menu toggle is on, in each item's diffuse colour.
 * ClearData sets the list to null, so both draw methods skip until the next solve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Rhino.Display;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Components;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

namespace Motion.Utils
{
    public class MotionImagePreview : GH_Component
    {
        // private members
        private List<GH_CustomPreviewItem> m_previewData;
        /// <summary>
        /// Union of every collected item's bounding box, returned as ClippingBox so the viewport
        /// clipping range includes the previewed geometry.
        /// </summary>
        private BoundingBox m_bbox;
        private readonly string m_toggleTrue = "⌫ Hide Surface ADGM Boundary";
        private readonly string m_toggleFalse = "⌦ Show Surface ADGM Boundary";

        /// <summary>
        /// Defaults to false, so boundary wires stay hidden until the menu item is clicked.
        /// </summary>
        bool m_isShowSurfaceBoundary;
        public bool IsShowSurfaceBoundary
        {
            get { return m_isShowSurfaceBoundary; }
            private set { m_isShowSurfaceBoundary = value; }
        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry", "G",
                "Geometry to preview.", GH_ParamAccess.item);

            var shaderParam = new Param_OGLShader();
            // The persistent white material is used when nothing is connected to the material
            // input; SolveInstance falls back to white when a wire gives no material.
            shaderParam.SetPersistentData(new GH_Material(UT_Display.WhiteMaterial));
            pManager.AddParameter(shaderParam, "Material", "M",
                "Material used to render the geometry.", GH_ParamAccess.item);
            // Optional lets the component solve with geometry alone.
            pManager[1].Optional = true;
        }
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendSeparator(menu);
            // The check mark mirrors the current flag each time the menu is built.
            ToolStripMenuItem tMenuShowSurfaceBoundary = Menu_AppendItem(menu,
                "Show Surface ADGM Boundary",
                MenuClicked_ToggleShowSurfaceBoundary, enabled: true, IsShowSurfaceBoundary);
        }
        private void MenuClicked_ToggleShowSurfaceBoundary(object sender, EventArgs e)
        {
            IsShowSurfaceBoundary = !IsShowSurfaceBoundary;
            // Expiring forces a new solve and redraw, so the wire preview follows the flag at
            // once.
            ExpireSolution(true);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // No output.
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Preview settings
            if (DA.Iteration == 0)
            {
                // Only the first iteration resets the list, so later iterations of the same solve
                // append instead of discarding earlier items.
                m_previewData = new List<GH_CustomPreviewItem>();
                m_bbox = BoundingBox.Empty;
            }

            // Input value
            IGH_GeometricGoo inp_geo = null;
            object _inp_mat = null;
            if (!DA.GetData(0, ref inp_geo))
                return;
            DA.GetData(1, ref _inp_mat);
            // Any value that is not a GH_Material, including nothing at all, becomes the white
            // material.
            GH_Material inp_mat = _inp_mat as GH_Material ?? new GH_Material(UT_Display.WhiteMaterial);

            // Invalid geometry is dropped silently; only types that cannot preview raise a
            // warning.
            if (!inp_geo.IsValid)
                return;
            if (!(inp_geo is IGH_PreviewData))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    inp_geo.TypeName + " does not support previews.");
                return;
            }

            // Set mesh
            var previewMesh = new GH_CustomPreviewItem();
            previewMesh.Geometry = inp_geo as IGH_PreviewData;
            previewMesh.Shader = inp_mat.Value;
            previewMesh.Colour = inp_mat.Value.Diffuse;
            previewMesh.Material = inp_mat;
            m_previewData.Add(previewMesh);
            // Starting from BoundingBox.Empty, the first union simply takes that item's box.
            m_bbox.Union(inp_geo.Boundingbox);
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            // A null list means no solve has run since the last ClearData.
            if (m_previewData == null || args.Document.IsRenderMeshPipelineViewport(args.Display))
                return;

            // Draw selected wire
            if (Attributes.Selected)
            {
                GH_PreviewWireArgs ghArgs = new GH_PreviewWireArgs(
                    args.Viewport, args.Display, args.WireColour_Selected,
                    args.DefaultCurveThickness);
                foreach (var item in m_previewData)
                {
                    // Mesh edges follow the global Grasshopper mesh-edge preview setting.
                    if (item.Geometry is GH_Mesh && !CentralSettings.PreviewMeshEdges)
                        continue;
                    item.Geometry.DrawViewportWires(ghArgs);
                }
                // Returning here means selection wires replace the boundary wires rather than
                // being drawn on top of them.
                return;
            }

            // Draw wire ADGM Boundary
            if (!IsShowSurfaceBoundary)
                return;

            foreach (var item in m_previewData)
            {
                if (item.Geometry is GH_Mesh && !CentralSettings.PreviewMeshEdges)
                    continue;
                // Arguments are built per item because each item draws in its own material's
                // diffuse colour.
                GH_PreviewWireArgs ghArgs = new GH_PreviewWireArgs(
                    args.Viewport, args.Display, item.Colour,
                    args.DefaultCurveThickness);
                item.Geometry.DrawViewportWires(ghArgs);
            }
        }
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (m_previewData == null || args.Document.IsRenderMeshPipelineViewport(args.Display))
                return;

            // Draw selected Mesh
            if (Attributes.Selected)
            {
                // One argument set serves every item, since they all share the selection material.
                var ghArgs = new GH_PreviewMeshArgs(
                    args.Viewport, args.Display, args.ShadeMaterial_Selected, args.MeshingParameters);
                foreach (var item in m_previewData)
                    item.Geometry.DrawViewportMeshes(ghArgs);
            }
            // Draw Mesh
            else
            {
                foreach (var item in m_previewData)
                {
                    GH_PreviewMeshArgs ghArgs = new GH_PreviewMeshArgs(
                        args.Viewport, args.Display,
                        item.Shader,
                        args.MeshingParameters);
                    item.Geometry.DrawViewportMeshes(ghArgs);
                }
            }
        }
        public override void ClearData()
        {
            m_bbox = BoundingBox.Empty;
            // Null rather than empty so the draw methods return early.
            m_previewData = null;
            base.ClearData();
        }
        public override void RemovedFromDocument(GH_Document document)
        {
            base.RemovedFromDocument(document);
        }

        // Overrides
        public override BoundingBox ClippingBox { get { return m_bbox; } }
        protected override Bitmap Icon { get { return Motion.Properties.Resources.MotionImagePreview; } }
        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }
        /// <summary>
        /// This GUID identifies the component in saved definitions, so changing it breaks files
        /// that use it.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("D8A66BE6-642B-46EC-A149-CF13FEB477E5"); } }
    }
}
