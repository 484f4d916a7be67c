using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Motion.Animation;
using Motion.Properties;

namespace Motion.Toolbar
{
    /// <summary>
    /// Toolbar button that allows connecting proxies, triggers, and animators to an event operation
    /// </summary>
    public class ConnectToEventOperationButton : MotionToolbarButton
    {
        protected override int ToolbarOrder => 50;
        
        private ToolStripButton _connectToEventButton;
        
        public override GH_LoadingInstruction PriorityLoad()
        {
            // Setup waits for a canvas to exist, because the toolbar buttons need the document
            // editor.
            Instances.CanvasCreated += OnCanvasCreated;
            return GH_LoadingInstruction.Proceed;
        }
        
        private void OnCanvasCreated(GH_Canvas canvas)
        {
            // Unsubscribes at once, so the buttons are created for the first canvas only and never
            // added twice.
            Instances.CanvasCreated -= OnCanvasCreated;
            
            // Without a document editor no buttons are created. Since the handler is already
            // removed, they are not retried on a later canvas.
            if (Instances.DocumentEditor != null)
            {
                CreateButtonControls();
            }
        }
        
        /// <summary>
        /// Creates and registers toolbar button controls for event operation connection
        /// </summary>
        private void CreateButtonControls()
        {
            InitializeToolbarGroup();
            
            _connectToEventButton = new ToolStripButton
            {
                Text = "Connect to EventOperation",
                Size = new System.Drawing.Size(24, 24),
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Image = Resources.ConnectToEventOperation,
                ToolTipText = "Select proxies, triggers, or animators on canvas, then click this button to connect them to an event operation"
            };
            _connectToEventButton.Click += ConnectToEventButton_Click;
            
            AddButtonToToolbars(_connectToEventButton);
        }
        
        /// <summary>
        /// Handles connect to event operation button click event
        /// Connects selected configuration objects to the nearest event operation or creates a new one
        /// </summary>
        private void ConnectToEventButton_Click(object sender, EventArgs e)
        {
            try
            {
                var doc = Instances.ActiveCanvas.Document;

                var selectedObjects = doc.SelectedObjects();
                var selector = new ConnectableObjectSelector(selectedObjects);
                var connectableObjects = selector.GetConnectableObjects();
        
                // Only the first selected EventOperation is used. Any others in the selection are
                // ignored.
                var existingEventOperation = selectedObjects.OfType<EventOperation>().FirstOrDefault();
        
                // This check comes before any document change, so an empty or unusable selection
                // leaves the canvas untouched.
                if (connectableObjects.Count == 0)
                {
                    ShowTemporaryMessage(Instances.ActiveCanvas, "No valid configuration objects selected");
                    return;
                }

                var connectionManager = new EventOperationConnectionManager(doc);
                var objectGroupMapping = connectionManager.GroupConnectablesByGroup(connectableObjects);
                
                var nonGroupedObjects = GetNonGroupedObjects(connectableObjects, objectGroupMapping);
                
                // Mixed selection: some items are already grouped and some are not. The loose
                // items join every group in the mapping, so with two groups each loose item ends
                // up in both.
                if (objectGroupMapping.Count > 0 && nonGroupedObjects.Count > 0)
                {
                    ProcessGroupedObjectConnection(objectGroupMapping, nonGroupedObjects, connectionManager);
                }
                else if (objectGroupMapping.Count == 0)
                {
                    // No selected item belongs to a group, so every connectable item counts as
                    // non-grouped here.
                    ProcessNonGroupedObjectConnection(nonGroupedObjects, connectionManager);
                }
                else if (existingEventOperation == null)
                {
                    ProcessGroupMatchedConnection(objectGroupMapping, connectionManager);
                }
                else
                {
                    // An EventOperation was selected along with the items, so it is used directly
                    // instead of any group's own EventOperation.
                    connectionManager.ConnectObjectsToEventOperation(connectableObjects, existingEventOperation);
                    connectionManager.AddToExistingGroupOrCreate(existingEventOperation, connectableObjects);
                }

                // Re-enables the document after the connections were made. This line is skipped
                // when an exception reaches the catch block.
                doc.Enabled = true;
            }
            catch (Exception ex)
            {
                // Any failure in the steps above is only shown as a canvas message. Changes made
                // before the failure stay in the document.
                ShowTemporaryMessage(Instances.ActiveCanvas, $"Error: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Processes grouped objects connection logic:
        /// Adds the non-grouped objects and their event components to each group,
        /// then connects them together with the group members to the group's event operation
        /// </summary>
        /// <param name="objectGroupMapping">Object to group mapping</param>
        /// <param name="nonGroupedObjects">Non-grouped objects list</param>
        /// <param name="connectionManager">Event operation connection manager</param>
        private void ProcessGroupedObjectConnection(Dictionary<GH_Group, List<ConnectableObject>> objectGroupMapping, List<ConnectableObject> nonGroupedObjects, EventOperationConnectionManager connectionManager)
        {
            var doc = Instances.ActiveCanvas.Document;
            bool hasAnyGroupConnection = false;
            
            foreach (var kvp in objectGroupMapping)
            {
                var groupObj = kvp.Key;
                var groupMembers = kvp.Value;
                
                foreach (var connectableObj in nonGroupedObjects)
                {
                    // The same loose item is added to every group in the mapping, not just to one
                    // of them.
                    groupObj.AddObject(connectableObj.Object.InstanceGuid);
                    
                    foreach (var eventComponent in connectableObj.GetRelatedEventComponents())
                    {
                        // Event components can be shared by several selected items, so a
                        // membership check keeps each ID from being added twice.
                        if (!groupObj.ObjectIDs.Contains(eventComponent.InstanceGuid))
                        {
                            groupObj.AddObject(eventComponent.InstanceGuid);
                        }
                    }
                }
                
                // Called after the loose items are added, so a new EventOperation is placed by the
                // average position of the group including them.
                var targetEventOperation = FindOrCreateEventOperationForGroup(groupObj, connectionManager);
                // Group members come first, then the loose items, which are connected to each
                // group's EventOperation in turn.
                var allObjectsToConnect = new List<ConnectableObject>(groupMembers);
                allObjectsToConnect.AddRange(nonGroupedObjects);

                var groupConnected = connectionManager.ConnectObjectsToEventOperation(allObjectsToConnect, targetEventOperation);
                // The success message needs only one group to connect.
                hasAnyGroupConnection |= groupConnected;
            }
            
            if (hasAnyGroupConnection)
            {
                ShowTemporaryMessage(Instances.ActiveCanvas, "Objects connected to corresponding group event operations");
            }
            else
            {
                ShowTemporaryMessage(Instances.ActiveCanvas, "No valid connections made");
            }
        }

        /// <summary>
        /// Finds the event operation belonging to a group or creates a new one next to its members
        /// </summary>
        /// <param name="group">Target group</param>
        /// <param name="connectionManager">Event operation connection manager</param>
        /// <returns>Found or created event operation</returns>
        private EventOperation FindOrCreateEventOperationForGroup(GH_Group group, EventOperationConnectionManager connectionManager)
        {
            var doc = Instances.ActiveCanvas.Document;
            
            var existingEventOperation = connectionManager.FindEventOperationInGroup(group);
            if (existingEventOperation != null)
            {
                return existingEventOperation;
            }
            
            // Builds the connectables from every object in the group, not only the selected ones,
            // so unselected members can supply an existing EventOperation.
            var groupConnectables = new ConnectableObjectSelector(
                doc.Objects.Where(obj => group.ObjectIDs.Contains(obj.InstanceGuid))
            ).GetConnectableObjects();
            
            foreach (var connectedObj in groupConnectables)
            {
                // Follows each recipient to its top-level owner, so a recipient that is a
                // parameter inside an EventOperation component still finds that component.
                var eventOperation = connectedObj.GetRecipients()
                    .Select(r => r.Attributes.GetTopLevel.DocObject)
                    .OfType<EventOperation>()
                    .FirstOrDefault();
                
                if (eventOperation != null)
                {
                    return eventOperation;
                }
            }
            
            var newEventOperation = new EventOperation();
            newEventOperation.CreateAttributes();
            
            // Places the new component 200 canvas units to the right of the members' average
            // position. For example, members at (100, 50) and (300, 150) average to (200, 100), so
            // the pivot becomes (400, 100).
            var pos = connectionManager.CalculateAveragePosition(groupConnectables.Select(obj => obj.Object).ToList());
            newEventOperation.Attributes.Pivot = new PointF(pos.X + 200, pos.Y);
            
            // Added without recording undo, the same as the other new objects here.
            doc.AddObject(newEventOperation, false);
            
            return newEventOperation;
        }
        
        /// <summary>
        /// Gets list of objects not belonging to any group
        /// </summary>
        /// <param name="allObjects">All objects</param>
        /// <param name="objectGroupMapping">Object to group mapping</param>
        /// <returns>List of non-grouped objects</returns>
        private List<ConnectableObject> GetNonGroupedObjects(List<ConnectableObject> allObjects, Dictionary<GH_Group, List<ConnectableObject>> objectGroupMapping)
        {
            // List.Contains on ConnectableObject decides membership, so this relies on that type's
            // equality. It is linear per item, which matters only for large selections.
            var groupedObjects = objectGroupMapping.SelectMany(kvp => kvp.Value).ToList();
            return allObjects.Where(obj => !groupedObjects.Contains(obj)).ToList();
        }
        
        /// <summary>
        /// Handles non-grouped objects connection:
        /// Reports when all of them already share an event operation, otherwise creates a new one and groups them with it
        /// </summary>
        /// <param name="nonGroupedObjects">Non-grouped object list</param>
        /// <param name="connectionManager">Event operation connection manager</param>
        private void ProcessNonGroupedObjectConnection(List<ConnectableObject> nonGroupedObjects, EventOperationConnectionManager connectionManager)
        {
            var doc = Instances.ActiveCanvas.Document;
            
            // Check if the non-grouped objects are already connected to the same event operation
            var connectedEventOperation = connectionManager.GetCommonConnectedEventOperation(nonGroupedObjects);
            
            // Nothing is changed when every loose item already shares one EventOperation. Only the
            // message is shown.
            if (connectedEventOperation != null)
            {
                ShowTemporaryMessage(Instances.ActiveCanvas, "All selected non-grouped elements are connected to the same event operation");
            }
            else
            {
                var eventOperation = new EventOperation();
                eventOperation.CreateAttributes();
                
                var pos = connectionManager.CalculateAveragePosition(nonGroupedObjects.Select(obj => obj.Object).ToList());
                eventOperation.Attributes.Pivot = new PointF(pos.X + 200, pos.Y);
                
                doc.AddObject(eventOperation, false);
                
                // The EventOperation is added to the document before connecting, so the wiring
                // targets a live document object.
                connectionManager.ConnectObjectsToEventOperation(nonGroupedObjects, eventOperation);
                // The new group holds the items and their event components but not the new
                // EventOperation itself.
                CreateGroupForNonGroupedObjects(nonGroupedObjects, connectionManager);
            }
        }

        /// <summary>
        /// Creates group for non-grouped objects connected to a new event operation
        /// </summary>
        /// <param name="nonGroupedObjects">Non-grouped objects</param>
        /// <param name="connectionManager">Event operation connection manager</param>
        private void CreateGroupForNonGroupedObjects(List<ConnectableObject> nonGroupedObjects, EventOperationConnectionManager connectionManager)
        {
            var doc = Instances.ActiveCanvas.Document;
            
            // Collect all event components from the non-grouped objects
            var allEventComponents = nonGroupedObjects
                .SelectMany(obj => obj.GetRelatedEventComponents())
                .Distinct()
                .ToList();
            
            // Create a new group
            var newGroup = new GH_Group
            {
                NickName = MOTION.DEFAULT_GROUP_NAME
            };
            newGroup.CreateAttributes();
            // A translucent grey, with alpha 60 out of 255.
            newGroup.Colour = System.Drawing.Color.FromArgb(60, 150, 150, 150);
            
            // Add all non-grouped objects to the group
            foreach (var obj in nonGroupedObjects)
            {
                newGroup.AddObject(obj.Object.InstanceGuid);
            }
            
            // Add all related event components to the group
            foreach (var eventComponent in allEventComponents)
            {
                newGroup.AddObject(eventComponent.InstanceGuid);
            }
            
            // Add the group to the document
            doc.AddObject(newGroup, false);
        }
        
        /// <summary>
        /// Processes connection with group matching logic:
        /// Connects to the event operation of other connected objects in the same group, or to the event operation found in the group
        /// Otherwise creates a new event operation for the selected group members
        /// </summary>
        /// <param name="objectGroupMapping">Groups to their objects mapping</param>
        /// <param name="connectionManager">Event operation connection manager</param>
        private void ProcessGroupMatchedConnection(Dictionary<GH_Group, List<ConnectableObject>> objectGroupMapping, EventOperationConnectionManager connectionManager)
        {
            var doc = Instances.ActiveCanvas.Document;
            bool hasAnyConnection = false;
            
            foreach (var kvp in objectGroupMapping)
            {
                var group = kvp.Key;
                var groupObjects = kvp.Value;
                
                EventOperation targetEventOperation = null;
                
                var allConnectedObjects = new ConnectableObjectSelector(
                    doc.Objects.Where(obj => group.ObjectIDs.Contains(obj.InstanceGuid))
                ).GetConnectableObjects();
                
                foreach (var connectedObj in allConnectedObjects)
                {
                    // Skips the selected items themselves, so the target comes from an unselected
                    // member of the same group that is already wired.
                    if (!groupObjects.Contains(connectedObj))
                    {
                        var eventOperation = connectedObj.GetRecipients()
                            .Select(r => r.Attributes.GetTopLevel.DocObject)
                            .OfType<EventOperation>()
                            .FirstOrDefault();
                        
                        if (eventOperation != null)
                        {
                            targetEventOperation = eventOperation;
                            // Uses the first EventOperation found, in document order, even if
                            // other members point to different ones.
                            break;
                        }
                    }
                }
                
                if (targetEventOperation != null)
                {
                    var connected = connectionManager.ConnectObjectsToEventOperation(groupObjects, targetEventOperation);
                    hasAnyConnection |= connected;
                }
                else
                {
                    // Check if there's already an event operation connected to members of this group
                    var existingEventOperation = connectionManager.FindEventOperationInGroup(group);
                    
                    if (existingEventOperation != null)
                    {
                        var connected = connectionManager.ConnectObjectsToEventOperation(groupObjects, existingEventOperation);
                        hasAnyConnection |= connected;
                    }
                    else
                    {
                        var newEventOperation = CreateNewEventOperationForGroup(groupObjects, group, connectionManager);
                        // CreateNewEventOperationForGroup always returns a new object, so this
                        // branch always counts as a connection whatever
                        // ConnectObjectsToEventOperation reported.
                        if (newEventOperation != null)
                        {
                            hasAnyConnection = true;
                        }
                    }
                }
            }
            
            if (hasAnyConnection)
            {
                ShowTemporaryMessage(Instances.ActiveCanvas, "Grouped objects connected to event operation");
            }
            else
            {
                ShowTemporaryMessage(Instances.ActiveCanvas, "No valid connections made");
            }
        }
        
        /// <summary>
        /// Creates a new event operation for group members and connects them to it
        /// </summary>
        /// <param name="groupMembers">Group member objects</param>
        /// <param name="group">Target group</param>
        /// <param name="connectionManager">Event operation connection manager</param>
        /// <returns>Created event operation</returns>
        private EventOperation CreateNewEventOperationForGroup(List<ConnectableObject> groupMembers, GH_Group group, EventOperationConnectionManager connectionManager)
        {
            var doc = Instances.ActiveCanvas.Document;
            var eventOperation = new EventOperation();
            eventOperation.CreateAttributes();
            
            var pos = connectionManager.CalculateAveragePosition(groupMembers.Select(obj => obj.Object).ToList());
            // Uses the same offset of 200 units to the right of the selected members' average
            // position.
            eventOperation.Attributes.Pivot = new PointF(pos.X + 200, pos.Y);
            
            doc.AddObject(eventOperation, false);
            
            // The result of connecting is not returned. The caller treats creation alone as
            // success.
            connectionManager.ConnectObjectsToEventOperation(groupMembers, eventOperation);
            
            return eventOperation;
        }
    }
}
