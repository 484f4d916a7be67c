/*
 * Reads the time interval of a motion sender wired into its input by parsing the sender's nickname
 * as "start-end". The wire itself is inspected rather than the data flowing along it. A nickname
 * such as "0-99" gives the interval 0 to 99.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;

namespace Motion.Animation
{
    /// <summary>
    /// Gives the time interval of the motion sender wired into it.
    /// </summary>
    public class TimeInterval : GH_Component
    {
        public TimeInterval()
            : base("Time Interval", "Interval", "The time interval of a motion sender", "Motion", "Animation")
        {
        }

        public override Guid ComponentGuid => new Guid("9c3b5e7d-2a4f-4c6e-b8d1-6e2a4c8f0d57");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Sender", "S", "A motion sender", GH_ParamAccess.item);
            // Being optional, an unwired input still lets SolveInstance run, so the missing sender
            // is reported as a warning.
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntervalParameter("Interval", "I", "The sender's time interval", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Of all wires, the first whose source is a motion sender wins; other sources are
            // ignored.
            MotionSender sender = Params.Input[0].Sources.OfType<MotionSender>().FirstOrDefault();
            if (sender == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No motion sender is wired in.");
                return;
            }
            // The default nickname "0-1" gives 0 to 1.
            DA.SetData(0, MotionSender.ParseInterval(sender.SelectedTimeIntervalStr));
        }
    }
}
