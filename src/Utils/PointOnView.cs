/*
 * Takes a pair of 2D coordinates, a center point and an optional view name, then finds the named
 * or active Rhino view and outputs two points on the plane z = 0. The first is the center
 * flattened. The second scales the center's X and Y by the ratio of each coordinate to the
 * viewport's width and height.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Motion.Properties;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Motion.Utils
{
    public class PointOnView : GH_Component
    {
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("ViewName", "VN", "可选，视图名称\n1、通过 ViewName 指定一个名字\n2、没有输入视图名称则默认为鼠标所在的视图。", GH_ParamAccess.item);
            pManager.AddNumberParameter("Coordinate", "C", "相机位置的2D坐标\n使用(x,y)表达，单位与模型空间一致\n坐标起始点是目标点", GH_ParamAccess.list);
            pManager.AddPointParameter("Center", "C", "圆心(相机目标点)", GH_ParamAccess.item);
            pManager[0].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Point", "P", "用户窗口点", GH_ParamAccess.item);
            pManager.AddPointParameter("entryPs", "entryPs", "用于聚焦的入口点", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            #region 变量
            List<double> coordinates = new List<double>();//接收2D坐标
            Point3d center = new Point3d();//模型空间中圆心的位置坐标
            RhinoViewport viewport = null;
            string viewName = "";
            #endregion

            #region 输入
            // Without a view name the active view, the one the mouse last worked in, is used. If
            // any other input is missing, the solve stops here and no output is set.
            if (!DA.GetData(0, ref viewName))
            {
                viewName = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView?.ActiveViewport.Name;
            }
            if (!DA.GetDataList(1, coordinates))
            {
                return;
            }
            if (!DA.GetData(2, ref center))
            {
                return;
            }
            // Only the first two items are read, as x and y, and any extra items are ignored.
            if (coordinates.Count < 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid number of coordinate components");
                return;
            }
            // Takes the first view whose viewport name matches; a null viewName from a missing
            // active view normally matches nothing and ends in the error below.
            RhinoView view = Rhino.RhinoDoc.ActiveDoc.Views.FirstOrDefault(v => v.ActiveViewport.Name == viewName);

            if (view != null)
            {
                viewport = view.ActiveViewport;
            }
            if (viewport == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "View not found");
                return;
            }
            #endregion

            #region 获取视口 et 视口宽高
            // Viewport size is in pixels.
            Size size = viewport.Size;
            double W = size.Width;
            double H = size.Height;
            #endregion

            #region 计算x,y的比值
            double ratio_x = coordinates[0] / W;
            double ratio_y = coordinates[1] / H;
            #endregion

            #region 计算用户窗口点坐标
            Point3d windowPoint = new Point3d(center.X, center.Y, 0);
            // Only X and Y are scaled and Z is dropped. For example, an 800×600 viewport with
            // coordinates (400, 300) gives ratios 0.5 and 0.5, so center (10, 20, 5) yields entry
            // point (5, 10, 0) and window point (10, 20, 0).
            Point3d entryPoint = new Point3d(center.X * ratio_x, center.Y * ratio_y, 0);
            #endregion

            #region 输出
            DA.SetData(0, windowPoint);
            DA.SetData(1, entryPoint);

            #endregion
        }

        protected override Bitmap Icon => Resources.PointOnView;

        /// <summary>
        /// Grasshopper identifies this component in saved definitions by this fixed id, so changing
        /// it breaks existing files.
        /// </summary>
        public override Guid ComponentGuid => new Guid("bad260ea-ee8c-4489-901e-ee007432dce8");

        /// <summary>
        /// Places the component in the fourth section of its panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

    }
}
