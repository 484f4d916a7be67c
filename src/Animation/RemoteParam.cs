using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Motion.Animation
{
    /// <summary>
    /// A floating parameter that passes its data on.
    /// </summary>
    public class RemoteParam : GH_Param<IGH_Goo>
    {
        public RemoteParam()
            : base(new GH_InstanceDescription("Remote", "Remote", "Passes its data on", "Motion", "Animation"))
        {
        }

        public override Guid ComponentGuid => new Guid("3f1a6c2e-9b4d-4f7a-8e2c-5d6b1a9c7e31");

        public override void CreateAttributes()
        {
            m_attributes = new RemoteParamAttributes(this);
        }
    }

    /// <summary>
    /// A remote parameter passing the time on; its nickname is its time interval, "start-end".
    /// </summary>
    public class MotionSender : RemoteParam
    {
        public MotionSender()
        {
            Name = "Motion Sender";
            NickName = "0-1";
        }

        public override Guid ComponentGuid => new Guid("8d2e4b6a-1c3f-4a5e-b7d9-2f4a6c8e0b13");

        public string SelectedTimeIntervalStr => NickName;

        /// <summary>
        /// Reads a "start-end" text, e.g. "0-99" gives 0 to 99.
        /// </summary>
        public static Interval ParseInterval(string text)
        {
            string[] parts = text.Split('-');
            return new Interval(double.Parse(parts[0]), double.Parse(parts[1]));
        }
    }
}
