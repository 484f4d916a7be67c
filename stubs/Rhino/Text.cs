// Stand-in for the host (RhinoCommon): only the members the plug-in calls.
// Text has no font engine here: each visible character is a box 0.6 x 1.0 text heights.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    [Flags]
    public enum TextJustification
    {
        None = 0,
        Left = 1,
        Center = 2,
        Right = 4,
        Bottom = 65536,
        Middle = 131072,
        Top = 262144,
    }

    public class TextEntity
    {
        public string Text { get; set; } = "";
        public double TextHeight { get; set; } = 1.0;
        public Font Font { get; set; }
        public Plane Plane { get; set; } = Plane.WorldXY;
        public TextJustification Justification { get; set; } = TextJustification.None;

        /// <summary>One closed rectangle (a polyline of five points) per visible character.</summary>
        public Curve[] CreateCurves(DimensionStyle dimstyle, bool allowOpen, double smallCapsScale, double spacing)
            => CharacterBoxes(dimstyle, spacing).Select(c => (Curve)new PolylineCurve(c.Concat(new[] { c[0] }))).ToArray();

        /// <summary>One planar one-face brep per visible character, covering the character's box.</summary>
        public Brep[] CreateSurfaces(DimensionStyle dimstyle, double smallCapsScale, double spacing)
            => CharacterBoxes(dimstyle, spacing).Select(c => new Brep(new[] { c })).ToArray();

        /// <summary>
        /// Lays the characters out on the plane: advance 0.7 heights plus spacing, lines 1.6 heights
        /// apart; each line is placed by the Left/Center/Right flag (Left when none), the block by
        /// the Top/Middle/Bottom flag (Bottom when none). White space takes room but gets no box.
        /// </summary>
        private List<Point3d[]> CharacterBoxes(DimensionStyle dimstyle, double spacing)
        {
            double h = TextHeight > 0 ? TextHeight : (dimstyle != null && dimstyle.TextHeight > 0 ? dimstyle.TextHeight : 1.0);
            double w = 0.6 * h, advance = 0.7 * h + spacing, lineStep = 1.6 * h;
            string[] lines = (Text ?? "").Replace("\r", "").Split('\n');
            double blockHeight = h + (lines.Length - 1) * lineStep;

            double top; // plane y of the top of the first line
            if ((Justification & TextJustification.Top) != 0) top = 0;
            else if ((Justification & TextJustification.Middle) != 0) top = blockHeight / 2;
            else top = blockHeight;

            var boxes = new List<Point3d[]>();
            Plane plane = Plane;
            for (int l = 0; l < lines.Length; l++)
            {
                string line = lines[l];
                double width = line.Length == 0 ? 0 : (line.Length - 1) * advance + w;
                double x0;
                if ((Justification & TextJustification.Right) != 0) x0 = -width;
                else if ((Justification & TextJustification.Center) != 0) x0 = -width / 2;
                else x0 = 0;
                double y0 = top - h - l * lineStep;

                for (int i = 0; i < line.Length; i++)
                {
                    if (char.IsWhiteSpace(line[i])) continue;
                    double x = x0 + i * advance;
                    boxes.Add(new[]
                    {
                        plane.PointAt(x, y0), plane.PointAt(x + w, y0), plane.PointAt(x + w, y0 + h), plane.PointAt(x, y0 + h),
                    });
                }
            }
            return boxes;
        }
    }
}

namespace Rhino.DocObjects
{
    public class Font
    {
        public enum FontWeight
        {
            Thin = 1,
            Ultralight = 2,
            Light = 3,
            Normal = 4,
            Medium = 5,
            Semibold = 6,
            Bold = 7,
            Ultrabold = 8,
            Heavy = 9,
        }

        public enum FontStyle
        {
            Upright = 1,
            Italic = 2,
            Oblique = 3,
        }

        /// <summary>The stand-in draws every font alike, so nothing of the description is kept.</summary>
        public Font(string familyName, FontWeight weight, FontStyle style, bool underlined, bool strikethrough) { }
    }

    public enum TextHorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
    }

    public enum TextVerticalAlignment
    {
        Top = 0,
        MiddleOfTop = 1,
        BottomOfTop = 2,
        Middle = 3,
        MiddleOfBottom = 4,
        Bottom = 5,
        BottomOfBoundingBox = 6,
    }

    public class DimensionStyle
    {
        public double TextHeight { get; set; } = 1.0;
        public Font Font { get; set; }
        public TextHorizontalAlignment TextHorizontalAlignment { get; set; } = TextHorizontalAlignment.Left;
        public TextVerticalAlignment TextVerticalAlignment { get; set; } = TextVerticalAlignment.Top;
    }
}
