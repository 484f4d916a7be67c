/*
 * A Grasshopper component that turns a text string into geometry. It reads text, plane, height,
 * font name, weight, style, alignment, colours, spacing and padding, builds a Rhino text entity
 * and dimension style from them, and asks Rhino for the text's surfaces and outline curves. Each
 * surface is meshed and traced along its edges, and the results go to two trees sharing one branch
 * per surface. The outline curves serve only to size a padded rectangle in the text plane. Every
 * user-facing string and the component id are fetched through LookupString by number.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Motion.Properties;


namespace Motion.Utils
{
    /// <summary>
    /// Besides meshes and edge curves, it outputs a frame rectangle; the curve and rectangle
    /// outputs have their previews switched off before each solve.
    /// </summary>
    public class MotionText : GH_Component, IGH_PreviewObject 
    {
        /// <summary>
        /// Runs before every solve, so the curve and rectangle outputs stay hidden even if the user
        /// turns their preview back on. The count checks keep indexing safe if outputs are ever
        /// fewer than three.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            if (this.Params.Output.Count > 1)
            {
                var curvesPreview = this.Params.Output[1] as IGH_PreviewObject;
                if (curvesPreview != null)
                {
                    curvesPreview.Hidden = true;
                }
            }

            if (this.Params.Output.Count > 2)
            {
                var rectanglePreview = this.Params.Output[2] as IGH_PreviewObject;
                if (rectanglePreview != null)
                {
                    rectanglePreview.Hidden = true;
                }
            }

            // The base call has to stay, since Grasshopper does its own per-solve preparation
            // there.
            base.BeforeSolveInstance();
        }
        
        /// <summary>
        /// Inputs by index: 0 text, 1 plane, 2 height, 3 font name, 4 weight, 5 style, 6 horizontal
        /// alignment, 7 vertical alignment, 8 colours (list), 9 spacing, 10 padding. SolveInstance
        /// reads them by these same indices, so reordering here must be matched there.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(LookupString(13094), LookupString(1144), LookupString(13106), GH_ParamAccess.item);
            pManager.AddPlaneParameter(LookupString(13118), LookupString(1028), LookupString(13132), GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddNumberParameter(LookupString(13150), LookupString(4182), LookupString(13166), GH_ParamAccess.item, 10.0);
            pManager.AddTextParameter(LookupString(13178), LookupString(4494), LookupString(13190), GH_ParamAccess.item, LookupString(13198));
            pManager.AddIntegerParameter(LookupString(13232), LookupString(13256), LookupString(13264), GH_ParamAccess.item, 4);
            pManager.AddIntegerParameter(LookupString(13276), LookupString(13298), LookupString(13306), GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter(LookupString(13318), LookupString(13342), LookupString(13350), GH_ParamAccess.item, 1);
            pManager.AddIntegerParameter(LookupString(13362), LookupString(13386), LookupString(13394), GH_ParamAccess.item, 3);
            pManager.AddColourParameter(LookupString(7884), LookupString(7592), LookupString(13406), GH_ParamAccess.list);
            pManager.AddNumberParameter(LookupString(13436), LookupString(13454), LookupString(13462), GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter(LookupString(13474), LookupString(13490), LookupString(13496), GH_ParamAccess.item, 0.0);

            // Only input 0, the text, stays required; every other input has a default or tolerates
            // being empty.
            for (int i = 1; i <= 10; i++)
            {
                pManager[i].Optional = true;
            }

            // Named values show as a pick menu on the integer input while still passing plain
            // integers; weight offers 1 to 9, matching the range SolveInstance accepts.
            var weightParam = pManager[4] as Param_Integer;
            if (weightParam != null)
            {
                weightParam.AddNamedValue(LookupString(13518), 1);
                weightParam.AddNamedValue(LookupString(13530), 2);
                weightParam.AddNamedValue(LookupString(13554), 3);
                weightParam.AddNamedValue(LookupString(13568), 4);
                weightParam.AddNamedValue(LookupString(13584), 5);
                weightParam.AddNamedValue(LookupString(13600), 6);
                weightParam.AddNamedValue(LookupString(13620), 7);
                weightParam.AddNamedValue(LookupString(13632), 8);
                weightParam.AddNamedValue(LookupString(13654), 9);
            }

            // Style offers 1 to 3, the same range SolveInstance tries as FontStyle values.
            var styleParam = pManager[5] as Param_Integer;
            if (styleParam != null)
            {
                styleParam.AddNamedValue(LookupString(13568), 1);
                styleParam.AddNamedValue(LookupString(13668), 2);
                styleParam.AddNamedValue(LookupString(13684), 3);
            }

            // Horizontal choices 0 to 2 feed both the justification switch and the
            // TextHorizontalAlignment cast.
            var horizontalParam = pManager[6] as Param_Integer;
            if (horizontalParam != null)
            {
                horizontalParam.AddNamedValue(LookupString(13702), 0);
                horizontalParam.AddNamedValue(LookupString(13714), 1);
                horizontalParam.AddNamedValue(LookupString(13730), 2);
            }

            // The vertical input is the last one set up, so the early return only skips its named
            // values. Its 0 to 6 values are read by the justification switch and the
            // TextVerticalAlignment cast.
            var verticalParam = pManager[7] as Param_Integer;
            if (verticalParam == null)
            {
                return;
            }

            verticalParam.AddNamedValue(LookupString(13744), 0);
            verticalParam.AddNamedValue(LookupString(13754), 1);
            verticalParam.AddNamedValue(LookupString(13780), 2);
            verticalParam.AddNamedValue(LookupString(13806), 3);
            verticalParam.AddNamedValue(LookupString(13822), 4);
            verticalParam.AddNamedValue(LookupString(13854), 5);
            verticalParam.AddNamedValue(LookupString(13870), 6);
        }
        
        /// <summary>
        /// Meshes and curves are trees with one branch per text surface; the rectangle is a single
        /// item for the whole text.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        { 
            pManager.AddMeshParameter(LookupString(13912), LookupString(10670), LookupString(13932), GH_ParamAccess.tree);
            pManager.AddCurveParameter(LookupString(13948), LookupString(7592), LookupString(13972), GH_ParamAccess.tree);
            pManager.AddRectangleParameter(LookupString(13988), LookupString(986), LookupString(14014), GH_ParamAccess.item);
        }
        
        /// <summary>
        /// The locals begin at the same defaults as the inputs. If no text arrives, the method
        /// returns before any output is set.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string text = "";
            Plane plane = Plane.WorldXY;
            double size = 10.0;
            int weightIndex = 4;
            int styleIndex = 1;
            string fontName = LookupString(13198);
            int horizontalIndex = 1;
            int verticalIndex = 3;
            var colours = new List<System.Drawing.Color>();
            double spacing = 0.0;
            double padding = 0.0;

            if (!DA.GetData(0, ref text))
            {
                return;
            }

            DA.GetData(1, ref plane);
            DA.GetData(2, ref size);
            DA.GetData(3, ref fontName);
            DA.GetData(4, ref weightIndex);
            DA.GetData(5, ref styleIndex);
            DA.GetData(6, ref horizontalIndex);
            DA.GetData(7, ref verticalIndex);
            DA.GetDataList(8, colours);
            DA.GetData(9, ref spacing);
            DA.GetData(10, ref padding);

            Rhino.DocObjects.Font.FontWeight weight = Rhino.DocObjects.Font.FontWeight.Normal;
            // Indices 1 to 9 are cast straight to FontWeight and kept only if the enum defines
            // that number; anything else, such as 0 or 12, leaves Normal.
            if (weightIndex >= 1 && weightIndex <= 9)
            {
                var requestedWeight = (Rhino.DocObjects.Font.FontWeight)weightIndex;
                if (Enum.IsDefined(typeof(Rhino.DocObjects.Font.FontWeight), requestedWeight))
                {
                    weight = requestedWeight;
                }
            }

            Rhino.DocObjects.Font.FontStyle style = Rhino.DocObjects.Font.FontStyle.Upright;
            // Only 1 to 3, the named values on the input, are tried as FontStyle values; anything
            // else stays Upright.
            if (styleIndex >= 1 && styleIndex <= 3)
            {
                var requestedStyle = (Rhino.DocObjects.Font.FontStyle)styleIndex;
                if (Enum.IsDefined(typeof(Rhino.DocObjects.Font.FontStyle), requestedStyle))
                {
                    style = requestedStyle;
                }
            }

            // The same font object goes to the text entity and to the dimension style, so both
            // describe one typeface; the two trailing flags are off.
            var font = new Rhino.DocObjects.Font(fontName, weight, style, false, false);

            var textEntity = new TextEntity();
            textEntity.Text = text;
            textEntity.TextHeight = size;
            textEntity.Font = font;
            textEntity.Plane = plane;

            // Justification combines one horizontal and one vertical flag. Horizontal 0, 1 and 2
            // give Left, Center and Right, and any other value gives Center.
            TextJustification justification = TextJustification.None;

            switch (horizontalIndex)
            {
                case 0:
                    justification |= TextJustification.Left;
                    break;
                case 1:
                    justification |= TextJustification.Center;
                    break;
                case 2:
                    justification |= TextJustification.Right;
                    break;
                default:
                    justification |= TextJustification.Center;
                    break;
            }

            // Vertical 0 gives Top; 1, 3 and 4 give Middle; 2, 5 and 6 give Bottom; any other
            // value gives Middle. So index 3 with horizontal 1 yields Center combined with Middle.
            switch (verticalIndex)
            {
                case 0:
                    justification |= TextJustification.Top;
                    break;
                case 1:
                    justification |= TextJustification.Middle;
                    break;
                case 2:
                    justification |= TextJustification.Bottom;
                    break;
                case 3:
                    justification |= TextJustification.Middle;
                    break;
                case 4:
                    justification |= TextJustification.Middle;
                    break;
                case 5:
                    justification |= TextJustification.Bottom;
                    break;
                case 6:
                    justification |= TextJustification.Bottom;
                    break;
                default:
                    justification |= TextJustification.Middle;
                    break;
            }

            textEntity.Justification = justification;

            // The dimension style's alignments come from the indices cast directly to the enums,
            // kept only when the enum defines that value. Otherwise they stay at Center and
            // Middle.
            TextHorizontalAlignment horizontalAlignment = TextHorizontalAlignment.Center;
            if (horizontalIndex >= 0 && horizontalIndex <= 2)
            {
                var requestedHorizontal = (TextHorizontalAlignment)horizontalIndex;
                if (Enum.IsDefined(typeof(TextHorizontalAlignment), requestedHorizontal))
                {
                    horizontalAlignment = requestedHorizontal;
                }
            }

            TextVerticalAlignment verticalAlignment = TextVerticalAlignment.Middle;
            if (verticalIndex >= 0 && verticalIndex <= 6)
            {
                var requestedVertical = (TextVerticalAlignment)verticalIndex;
                if (Enum.IsDefined(typeof(TextVerticalAlignment), requestedVertical))
                {
                    verticalAlignment = requestedVertical;
                }
            }

            var dimensionStyle = new DimensionStyle();
            dimensionStyle.TextHeight = size;
            dimensionStyle.Font = font;
            dimensionStyle.TextHorizontalAlignment = horizontalAlignment;
            dimensionStyle.TextVerticalAlignment = verticalAlignment;

            // Both calls take the dimension style, a scale of 1.0 and the spacing input as the
            // last argument. Only the surfaces feed the mesh and curve outputs; the outlines serve
            // only the rectangle below.
            Curve[] outlines = textEntity.CreateCurves(dimensionStyle, false, 1.0, spacing);
            Brep[] surfaces = textEntity.CreateSurfaces(dimensionStyle, 1.0, spacing);

            var meshes = new GH_Structure<GH_Mesh>();
            var curves = new GH_Structure<GH_Curve>();

            // Surface index i sets branch {i} in both trees, so meshes and curves for the same
            // surface line up. A null surface is skipped and leaves that branch empty in both
            // trees.
            if (surfaces != null)
            {
                for (int i = 0; i < surfaces.Length; i++)
                {
                    Brep surface = surfaces[i];
                    if (surface == null)
                    {
                        continue;
                    }

                    var path = new GH_Path(i);

                    // The edges of each surface are converted to NURBS and joined into closed
                    // loops, rather than reusing the outline curves.
                    var edges = surface.Edges;
                    if (edges != null)
                    {
                        var edgeCurves = new List<Curve>();
                        foreach (BrepEdge edge in edges)
                        {
                            if (edge == null)
                            {
                                continue;
                            }

                            NurbsCurve edgeCurve = edge.ToNurbsCurve();
                            if (edgeCurve != null)
                            {
                                edgeCurves.Add(edgeCurve);
                            }
                        }

                        if (edgeCurves.Count > 0)
                        {
                            // The join tolerance is 2.1 times the active document's absolute
                            // tolerance; at 0.001 that is 0.0021. If joining returns null, the
                            // unjoined edge curves are output instead, so the branch is not left
                            // empty.
                            Curve[] joined = Curve.JoinCurves(edgeCurves, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance * 2.1);
                            if (joined != null)
                            {
                                foreach (Curve joinedCurve in joined)
                                {
                                    if (joinedCurve != null)
                                    {
                                        curves.Append(new GH_Curve(joinedCurve), path);
                                    }
                                }
                            }
                            else
                            {
                                foreach (Curve edgeCurve in edgeCurves)
                                {
                                    curves.Append(new GH_Curve(edgeCurve), path);
                                }
                            }
                        }
                    }

                    // Meshing can return several pieces for one surface. One piece is used as is;
                    // several are appended into one new mesh and compacted. A surface whose mesh
                    // fails or has no vertices adds nothing to the mesh tree, though its curves
                    // may already be in place.
                    Mesh[] parts = Mesh.CreateFromBrep(surface, MeshingParameters.Default);
                    if (parts == null || parts.Length == 0)
                    {
                        continue;
                    }

                    Mesh mesh = parts[0];
                    if (parts.Length > 1)
                    {
                        mesh = new Mesh();
                        foreach (Mesh part in parts)
                        {
                            if (part != null)
                            {
                                mesh.Append(part);
                            }
                        }
                        mesh.Compact();
                    }

                    if (mesh == null || mesh.Vertices.Count == 0)
                    {
                        continue;
                    }

                    // Vertex colours are applied only when the colour input is wired or holds
                    // data, so unwired text keeps uncoloured meshes. Colours cycle by surface
                    // index: with 3 colours, surface 4 gets colours[1]. A wired but empty list
                    // gives white.
                    if (this.Params.Input[8].SourceCount > 0 || this.Params.Input[8].VolatileDataCount > 0)
                    {
                        System.Drawing.Color colour = System.Drawing.Color.White;
                        if (colours.Count > 0)
                        {
                            colour = colours[i % colours.Count];
                        }
                        mesh.VertexColors.CreateMonotoneMesh(colour);
                    }

                    meshes.Append(new GH_Mesh(mesh), path);
                }
            }

            // The rectangle stays Unset when there are no valid outline curves.
            Rectangle3d bounds = Rectangle3d.Unset;

            if (outlines != null && outlines.Length != 0)
            {
                // GetBoundingBox with a plane measures each outline in that plane's coordinates,
                // so the combined box is aligned to the text plane, not to world axes. The first
                // valid box seeds the union, and invalid boxes are skipped.
                Plane framePlane = plane;
                BoundingBox box = BoundingBox.Empty;
                bool firstBox = true;

                foreach (Curve outline in outlines)
                {
                    if (outline == null)
                    {
                        continue;
                    }

                    BoundingBox outlineBox = outline.GetBoundingBox(framePlane);
                    if (!outlineBox.IsValid)
                    {
                        continue;
                    }

                    if (firstBox)
                    {
                        box = outlineBox;
                        firstBox = false;
                    }
                    else
                    {
                        box.Union(outlineBox);
                    }
                }

                if (box.IsValid)
                {
                    Point3d[] corners = box.GetCorners();
                    Interval xRange = Interval.Unset;
                    Interval yRange = Interval.Unset;
                    bool firstCorner = true;

                    // The box lies in the plane's own frame, so each corner's X and Y are its plane
                    // coordinates and make the rectangle's intervals; all eight corners are used
                    // because the box may have depth.
                    foreach (Point3d corner in corners)
                    {
                        double s = corner.X, t = corner.Y;

                        if (firstCorner)
                        {
                            xRange = new Interval(s, s);
                            yRange = new Interval(t, t);
                            firstCorner = false;
                        }
                        else
                        {
                            xRange.Grow(s);
                            yRange.Grow(t);
                        }
                    }

                    // Padding widens both intervals on each side. An x range of 0 to 50 with
                    // padding 2 becomes -2 to 52. A negative padding shrinks the rectangle.
                    if (xRange.IsValid && yRange.IsValid)
                    {
                        xRange = new Interval(xRange.Min - padding, xRange.Max + padding);
                        yRange = new Interval(yRange.Min - padding, yRange.Max + padding);
                        bounds = new Rectangle3d(framePlane, xRange, yRange);
                    }
                }
            }

            // Output indices match RegisterOutputParams: 0 meshes, 1 curves, 2 rectangle.
            DA.SetDataTree(0, meshes);
            DA.SetDataTree(1, curves);
            DA.SetData(2, new GH_Rectangle(bounds));
        }

        /// <summary>
        /// Places the component in the fourth group of its toolbar panel.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quarternary; }
        }
        
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.MotionText;
            }
        }
        
        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this GUID, so the looked-up
        /// value must stay the same across builds.
        /// </summary>
        public override System.Guid ComponentGuid
        {
            get
            {
                return new System.Guid(LookupString(14034));
            }
        }
        
        /// <summary>
        /// All strings in this component go through this one lookup into the resource table, keyed
        /// by integer id.
        /// </summary>
        internal static string LookupString(int id)
        {
            return ResourceStrings.StringTable.CekqA1xtlS(id);
        }
    }
}
