using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Motion.Animation;
using Motion.Utils;
using Rhino.Geometry;
using Xunit;

namespace Motion.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void FilletEdgeIndex_GivesTheChainsOfEdgesCarryingFilletPoints()
        {
            var doc = TestHost.NewDocument();
            var box = Brep.CreateFromBox(new BoundingBox(new Point3d(0, 0, 0), new Point3d(10, 20, 30)));
            var edge = box.Edges[0];
            var component = doc.Add(new FilletEdgeIndexComponent());
            component.Set(0, box);
            component.Set(1, edge.PointAt(edge.GetLength() / 2), edge.PointAtStart + (edge.PointAtEnd - edge.PointAtStart) * 0.25);
            component.Set(2, 2);
            component.Set(3, 0.01);
            doc.Solve();
            var chain = component.Out(0).Select(Convert.ToInt32).ToList();
            Assert.Equal(new[] { 0, 1, 2, 3 }, chain);

            component.Set(2, 3);
            doc.Solve();
            Assert.Empty(component.Out(0));
        }
    }
}
