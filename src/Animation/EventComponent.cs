/*
 * Turns an incoming time into progress through the "start-end" interval held in this component's
 * nickname, clamped to 0–1. It also lists the objects its output controls. LinkToSender copies a
 * sender's nickname and expires the solution, so the next SolveInstance reads the new interval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;

namespace Motion.Animation
{
    /// <summary>
    /// Turns the time from a sender into the event's progress through the "start-end" interval of
    /// its nickname, held to 0–1.
    /// </summary>
    public class EventComponent : GH_Component
    {
        public EventComponent()
            : base("Event", "0-1", "Progress of the time through the event's interval", "Motion", "Animation")
        {
        }

        public override Guid ComponentGuid => new Guid("b6e1d3a9-4c2f-4e8b-9a7d-3c5e1f2b8d46");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Time", "T", "Time from a sender", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Event", "E", "Progress through the interval, 0 to 1", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double time = 0;
            if (!DA.GetData(0, ref time)) return;

            // The interval is read from the nickname on every solve, so a renamed nickname applies
            // on the next solve.
            Interval interval = MotionSender.ParseInterval(NickName);
            // A zero-length interval acts as a step, which also avoids dividing by zero: time at
            // or past the point gives 1, earlier gives 0. Otherwise, with 10-20 and time 15,
            // progress is (15-10)/(20-10) = 0.5.
            double progress = interval.T1 == interval.T0
                ? (time >= interval.T1 ? 1 : 0)
                : (time - interval.T0) / (interval.T1 - interval.T0);
            // A time of 25 in 10-20 gives 1.5, which is clamped to 1, and a time of 5 gives -0.5,
            // clamped to 0.
            DA.SetData(0, Math.Max(0, Math.Min(1, progress)));
        }

        /// <summary>
        /// Takes the sender's interval.
        /// </summary>
        public void LinkToSender(MotionSender sender)
        {
            NickName = sender.SelectedTimeIntervalStr;
            // The argument false expires the component without starting a recompute from this
            // call.
            ExpireSolution(false);
        }

        /// <summary>
        /// The document objects this event controls: the top-level owners of the recipients of its
        /// output, followed through graph mappers.
        /// </summary>
        public List<IGH_DocumentObject> sirBBTS9pH
        {
            get
            {
                var controlled = new List<IGH_DocumentObject>();
                foreach (IGH_Param recipient in Params.Output[0].Recipients)
                {
                    IGH_DocumentObject owner = recipient.Attributes.GetTopLevel.DocObject;
                    // A graph mapper is looked through, so the owners of its recipients are listed
                    // instead of the mapper.
                    if (owner is GH_GraphMapper mapper)
                        controlled.AddRange(mapper.Recipients.Select(r => r.Attributes.GetTopLevel.DocObject));
                    else
                        controlled.Add(owner);
                }
                // Several wires can reach the same object, so duplicates are removed.
                return controlled.Distinct().ToList();
            }
        }
    }
}
