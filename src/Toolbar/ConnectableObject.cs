using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Motion.Animation;

namespace Motion.Toolbar
{
    /// <summary>
    /// An object that can feed an event operation: a graph mapper or a component fed by event
    /// components. Two for the same object are equal.
    /// </summary>
    public class ConnectableObject
    {
        public IGH_DocumentObject Object { get; }

        public ConnectableObject(IGH_DocumentObject obj)
        {
            Object = obj;
        }

        /// <summary>
        /// The parameter an event operation is wired from: the graph mapper itself, or the
        /// component's first output.
        /// </summary>
        internal IGH_Param Output => Object is GH_GraphMapper mapper ? (IGH_Param)mapper : ((IGH_Component)Object).Params.Output[0];

        /// <summary>
        /// The parameter the events come in through: the graph mapper itself, or the component's
        /// first input.
        /// </summary>
        private IGH_Param Input => Object is GH_GraphMapper mapper ? (IGH_Param)mapper : ((IGH_Component)Object).Params.Input[0];

        /// <summary>
        /// The event components feeding this object.
        /// </summary>
        public IEnumerable<EventComponent> GetRelatedEventComponents()
        {
            return Input.Sources.Select(s => s.Attributes.GetTopLevel.DocObject).OfType<EventComponent>().Distinct();
        }

        /// <summary>
        /// The recipients of the object's outputs.
        /// </summary>
        public IEnumerable<IGH_Param> GetRecipients()
        {
            if (Object is GH_GraphMapper mapper)
                return mapper.Recipients;
            return ((IGH_Component)Object).Params.Output.SelectMany(p => p.Recipients);
        }

        public override bool Equals(object obj)
        {
            return obj is ConnectableObject other && other.Object == Object;
        }

        public override int GetHashCode()
        {
            return Object.GetHashCode();
        }
    }

    /// <summary>
    /// Picks the objects that can feed an event operation: graph mappers whose first source comes
    /// from an event component, and components (other than event operations) whose first input
    /// does.
    /// </summary>
    public class ConnectableObjectSelector
    {
        private readonly IEnumerable<IGH_DocumentObject> objects;

        public ConnectableObjectSelector(IEnumerable<IGH_DocumentObject> objects)
        {
            this.objects = objects;
        }

        public List<ConnectableObject> GetConnectableObjects()
        {
            return objects.Where(IsConnectable).Select(obj => new ConnectableObject(obj)).ToList();
        }

        private static bool IsConnectable(IGH_DocumentObject obj)
        {
            IGH_Param input;
            if (obj is GH_GraphMapper mapper)
                input = mapper;
            else if (obj is IGH_Component component && !(obj is EventOperation) && component.Params.Input.Count > 0)
                input = component.Params.Input[0];
            else
                return false;
            return input.Sources.Count > 0 && input.Sources[0].Attributes.GetTopLevel.DocObject is EventComponent;
        }
    }
}
