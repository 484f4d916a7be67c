// Stand-in for the host (Grasshopper's viewport preview): only the members the plug-in calls.
using System.Drawing;
using Rhino.Display;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;

namespace Grasshopper
{
    public static class CentralSettings
    {
        /// <summary>
        /// This setting starts at a fixed value and is held only in memory here, while Grasshopper
        /// reads and stores it with its saved preferences.
        /// </summary>
        public static bool PreviewMeshEdges { get; set; } = true;
    }
}

namespace Grasshopper.Kernel
{
    public class GH_PreviewWireArgs
    {
        public GH_PreviewWireArgs(RhinoViewport viewport, DisplayPipeline pipeline, Color colour, int thickness)
        {
            Viewport = viewport; Pipeline = pipeline; Color = colour; Thickness = thickness;
        }
        public RhinoViewport Viewport { get; }
        public DisplayPipeline Pipeline { get; }
        public Color Color { get; }
        public int Thickness { get; }
    }

    public class GH_PreviewMeshArgs
    {
        public GH_PreviewMeshArgs(RhinoViewport viewport, DisplayPipeline pipeline, DisplayMaterial material, MeshingParameters meshing)
        {
            Viewport = viewport; Pipeline = pipeline; Material = material; MeshingParameters = meshing;
        }
        public RhinoViewport Viewport { get; }
        public DisplayPipeline Pipeline { get; }
        public DisplayMaterial Material { get; }
        public MeshingParameters MeshingParameters { get; }
    }
}

namespace Grasshopper.Kernel.Components
{
    public class GH_CustomPreviewItem
    {
        public IGH_PreviewData Geometry;
        public DisplayMaterial Shader;
        public Color Colour;
        public GH_Material Material;
    }
}
