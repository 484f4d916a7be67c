/*
 * Adds up a list of event numbers and maps the sum linearly into a domain, keeping both the raw
 * sum and the mapped value in public properties for the attributes to read. With events 0.2 and
 * 0.3 and domain 10 to 20, the sum 0.5 gives 15. The sum is not clamped, so a sum of 2 gives 30.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Motion.Animation
{
    /// <summary>
    /// Sums the incoming events and maps the sum into a domain.
    /// </summary>
    public class EventOperation : GH_Component
    {
        public EventOperation()
            : base("Event Operation", "EventOp", "Maps the sum of the incoming events into a domain", "Motion", "Animation")
        {
        }

        public override Guid ComponentGuid => new Guid("e4a7c1b3-5d9f-4b2e-8c6a-7f1d3b5e9a28");

        public double CurrentEventValue { get; private set; }

        public double CurrentMappedEventValue { get; private set; }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Events", "E", "Event values", GH_ParamAccess.list);
            pManager.AddIntervalParameter("Domain", "D", "Domain the events are mapped into", GH_ParamAccess.item, new Interval(0, 1));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Value", "V", "Mapped value", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var events = new List<double>();
            Interval domain = new Interval(0, 1);
            // With no events the method returns before setting output, and both properties keep
            // the values of the last solve.
            if (!DA.GetDataList(0, events)) return;
            // If the domain input gives nothing, the default 0 to 1 leaves the mapped value equal
            // to the sum.
            DA.GetData(1, ref domain);

            CurrentEventValue = events.Sum();
            // T0 plus the sum times the domain length; a reversed domain such as 20 to 10 maps 0.5
            // to 15 as well but runs the other way.
            CurrentMappedEventValue = domain.T0 + CurrentEventValue * (domain.T1 - domain.T0);
            DA.SetData(0, CurrentMappedEventValue);
        }

        public override void CreateAttributes()
        {
            m_attributes = new EventOperationAttributes(this);
        }
    }
}
