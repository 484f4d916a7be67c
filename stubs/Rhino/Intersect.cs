// Stand-in for the host (RhinoCommon): only the members the plug-in calls.
using System;

namespace Rhino.Geometry.Intersect
{
    public static class Intersection
    {
        /// <summary>
        /// Where the infinite line through line.From and line.To passes through the box grown by
        /// tolerance. lineParameters are line parameters (0 at From, 1 at To), Min first.
        /// </summary>
        public static bool LineBox(Line line, BoundingBox box, double tolerance, out Interval lineParameters)
        {
            lineParameters = Interval.Unset;
            if (!box.IsValid) return false;
            double[] from = { line.From.X, line.From.Y, line.From.Z };
            double[] dir = { line.Direction.X, line.Direction.Y, line.Direction.Z };
            double[] min = { box.Min.X - tolerance, box.Min.Y - tolerance, box.Min.Z - tolerance };
            double[] max = { box.Max.X + tolerance, box.Max.Y + tolerance, box.Max.Z + tolerance };

            double t0 = double.NegativeInfinity, t1 = double.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                if (dir[axis] == 0)
                {
                    if (from[axis] < min[axis] || from[axis] > max[axis]) return false;
                    continue;
                }
                double a = (min[axis] - from[axis]) / dir[axis];
                double b = (max[axis] - from[axis]) / dir[axis];
                t0 = Math.Max(t0, Math.Min(a, b));
                t1 = Math.Min(t1, Math.Max(a, b));
            }
            if (t0 > t1 || double.IsInfinity(t0) || double.IsInfinity(t1)) return false;
            lineParameters = new Interval(t0, t1);
            return true;
        }
    }
}
