using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Motion.Animation;

namespace Motion.Toolbar
{
    /// <summary>
    /// Wires connectable objects into event operations and keeps them grouped.
    /// </summary>
    public class EventOperationConnectionManager
    {
        private readonly GH_Document doc;

        public EventOperationConnectionManager(GH_Document doc)
        {
            this.doc = doc;
        }

        /// <summary>
        /// Maps each group of the document to the given objects it holds; groups holding none are
        /// left out.
        /// </summary>
        public Dictionary<GH_Group, List<ConnectableObject>> GroupConnectablesByGroup(List<ConnectableObject> connectables)
        {
            var mapping = new Dictionary<GH_Group, List<ConnectableObject>>();
            foreach (var group in doc.Objects.OfType<GH_Group>())
            {
                var members = connectables.Where(c => group.ObjectIDs.Contains(c.Object.InstanceGuid)).ToList();
                if (members.Count > 0)
                    mapping[group] = members;
            }
            return mapping;
        }

        /// <summary>
        /// The first event operation that is a member of the group, else the first that a member
        /// of the group feeds, or null.
        /// </summary>
        public EventOperation FindEventOperationInGroup(GH_Group group)
        {
            var operations = doc.Objects.OfType<EventOperation>().ToList();
            return operations.FirstOrDefault(op => group.ObjectIDs.Contains(op.InstanceGuid))
                ?? operations.FirstOrDefault(op => op.Params.Input.SelectMany(p => p.Sources)
                    .Any(source => group.ObjectIDs.Contains(source.Attributes.GetTopLevel.DocObject.InstanceGuid)));
        }

        /// <summary>
        /// Wires each object's output into the operation's first input unless it is already wired.
        /// Returns true when a wire was added.
        /// </summary>
        public bool ConnectObjectsToEventOperation(List<ConnectableObject> connectables, EventOperation eventOperation)
        {
            bool connected = false;
            IGH_Param input = eventOperation.Params.Input[0];
            foreach (var connectable in connectables)
            {
                if (input.Sources.Contains(connectable.Output))
                    continue;
                input.AddSource(connectable.Output);
                connected = true;
            }
            return connected;
        }

        /// <summary>
        /// Adds the operation, the objects and their event components to the first group holding
        /// one of them, or to a new group when none does.
        /// </summary>
        public void AddToExistingGroupOrCreate(EventOperation eventOperation, List<ConnectableObject> connectables)
        {
            var objectsToGroup = new List<IGH_DocumentObject> { eventOperation };
            objectsToGroup.AddRange(connectables.Select(c => c.Object));
            objectsToGroup.AddRange(connectables.SelectMany(c => c.GetRelatedEventComponents()));

            var group = doc.Objects.OfType<GH_Group>().FirstOrDefault(g => objectsToGroup.Any(obj => g.ObjectIDs.Contains(obj.InstanceGuid)));
            if (group == null)
            {
                group = new GH_Group { NickName = MOTION.DEFAULT_GROUP_NAME };
                group.CreateAttributes();
                group.Colour = Color.FromArgb(60, 150, 150, 150);
                doc.AddObject(group, false);
            }

            foreach (var obj in objectsToGroup)
            {
                if (!group.ObjectIDs.Contains(obj.InstanceGuid))
                    group.AddObject(obj.InstanceGuid);
            }
        }

        /// <summary>
        /// The mean pivot of the objects.
        /// </summary>
        public PointF CalculateAveragePosition(List<IGH_DocumentObject> objects)
        {
            return new PointF(objects.Average(obj => obj.Attributes.Pivot.X), objects.Average(obj => obj.Attributes.Pivot.Y));
        }

        /// <summary>
        /// The event operation every object already feeds, or null.
        /// </summary>
        public EventOperation GetCommonConnectedEventOperation(List<ConnectableObject> connectables)
        {
            var operations = connectables
                .Select(c => c.GetRecipients().Select(r => r.Attributes.GetTopLevel.DocObject).OfType<EventOperation>().ToList())
                .ToList();
            return operations.FirstOrDefault()?.FirstOrDefault(op => operations.All(ops => ops.Contains(op)));
        }
    }
}
