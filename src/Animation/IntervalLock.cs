/*
 * Keeps the active objects that share a Grasshopper group with this component in a list and sets
 * their lock state together. When objects are added or changed, the handler unlocks and expires
 * the members it tracked before, collects the group's current members again, and, if any exist,
 * schedules a solution that sets each one's Locked flag to the negation of previous. When a
 * tracked object is deleted, only the list is rebuilt and lock states are left as they are.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Undo.Actions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing; // zum Zeichnen/Anzeigen der Komponente
using System.Drawing.Imaging;
using System.Resources;
using Motion.Properties;
using System.Windows.Media;
using System.Windows;
using Grasshopper.Kernel.Undo;
using Grasshopper.GUI;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Rhino.Geometry;
using Rhino.Render;
using System.Drawing.Drawing2D;
using Grasshopper.Kernel.Data;
using Rhino;

namespace Motion.Animation
{
    public partial class IntervalLock : GH_Component
    {

        /// <summary>
        /// Tick last computed by the solution, negated to lock the members when they are rechecked.
        /// </summary>
        private bool previous;//variable to track whether I've just switched to or from a domain.
        private List<IGH_ActiveObject> activeObjects = new List<IGH_ActiveObject>();//the list of active objects in the cluster.
        /// <summary>
        /// Holds the InstanceGuid of the group containing this component, or null when it is in no
        /// group.
        /// </summary>
        private Guid? groupId = null;

        public IntervalLock()
          : base("IntervalLock", "Lock", "Chaining each member of a cluster to a unique domain.", "Interval", "Lock")
        {
        }

        private void ObjectsAddedOrChanged(Object sender, GH_DocObjectEventArgs e)
        {
            var document = OnPingDocument();
            if (document == null)
                return;

            // If the component sits in several groups, only the first one in document order
            // counts.
            var group = document.Objects.OfType<GH_Group>().FirstOrDefault(g => g.ObjectIDs.Contains(InstanceGuid));

            // Tracked members are unlocked and expired before the list is cleared, so an object
            // that has left the group is not left locked.
            foreach (var activeObject in activeObjects)
            {
                if (activeObject == null) continue;
                activeObject.Locked = false;
                activeObject.ExpireSolution(false);
            }
            activeObjects.Clear();

            this.groupId = (group != null) ? group.InstanceGuid : (Guid?)null;

            if (group != null)
            {
                // The component itself is excluded so it never locks itself.
                activeObjects = group.ObjectIDs.Select(id => document.FindObject(id, true))
                    .Where(obj => obj != null && obj != this && obj is IGH_ActiveObject)
                    .Cast<IGH_ActiveObject>()
                    .ToList(); // component is also ActiveObject
            }

            if (activeObjects.Count > 0)
            {
                var doc = OnPingDocument();
                // Locking runs in the scheduled callback, one millisecond later, rather than
                // inside the event handler.
                if (doc != null)
                    doc.ScheduleSolution(1, d => LockActiveObjects(!previous));
            }
        }

        private void Deleted(Object sender, GH_DocObjectEventArgs e)
        {
            // For example, deleting one grouped slider whose InstanceGuid is in the list triggers
            // a refresh; deleting an object outside the group does nothing.
            if (activeObjects.Any(comp => e.Objects.Any(obj => obj.InstanceGuid == comp.InstanceGuid))) // if it was part of the activeObjects list
            {
                var doc = OnPingDocument();
                if (doc != null)
                    doc.ScheduleSolution(5, d => RefreshActiveObjects());
            }
        }

        /// <summary>
        /// Rebuilds the list without touching lock state, and leaves it empty with groupId null
        /// when no group contains the component.
        /// </summary>
        private void RefreshActiveObjects()
        {
            activeObjects.Clear();

            var document = OnPingDocument();
            if (document == null)
                return;

            var group = document.Objects.OfType<GH_Group>().FirstOrDefault(g => g.ObjectIDs.Contains(InstanceGuid));
            if (group == null)
            {
                groupId = null;
                return;
            }

            groupId = group.InstanceGuid;
            activeObjects = group.ObjectIDs
                .Select(id => document.FindObject(id, true))
                .Where(obj => obj != null && obj != this && obj is IGH_ActiveObject)
                .Cast<IGH_ActiveObject>()
                .ToList();
        }

        private void LockActiveObjects(Boolean locked)
        {
            try
            {
                // Iterates over copies, and sets every lock before expiring any object; on an
                // exception, the error is written to the Rhino command line and later objects may
                // keep their old state.
                activeObjects.ToList().ForEach(o => o.Locked = locked);
                activeObjects.ToList().ForEach(o => o.ExpireSolution(false));
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine("Error while accessing component: " + e.Message);
            }
        }
    }
}
