/*
 * Places a fresh instance of every installed, non-hidden component whose category matches the
 * given tab name onto the canvas, grouped by panel. Each solve scans the component server's
 * proxies, creates an instance of each and buckets the matches by subcategory. Each bucket then
 * gets a new named, tinted group, and its components are stacked in columns of ten, with panels
 * laid out side by side. Nothing is placed when the tab name is empty or Preserve Order is false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Motion.Properties;
using Rhino.Geometry;

namespace Motion.Utils
{
    /// <summary>
    /// Placing happens on every solve, but a panel whose group the document already holds is not
    /// placed again, so recomputing or reopening adds no second copy.
    /// </summary>
    public class ComponentArrange : GH_Component
    {
        /// <summary>
        /// Target for all added objects, refreshed from OnPingDocument on every solve that gets
        /// past the input checks.
        /// </summary>
        private GH_Document _document;
        protected override Bitmap Icon => Resources.ArrangeTabComponents;
        public override Guid ComponentGuid => new Guid("4a43e681-d5b2-4f3b-8207-99ce160fd680");
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Tab Name(s)", "Name(s)", "Tabs that should be individually arranged. Leave empty to arrange all tabs.\nInputting names that don't appear in grasshopper will automatically create new tabs.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Preserve Order", "O", "Whether tabs should be arranged according to the order in which they appear in the grasshopper document (ie creation order), or sorted alphabetically.", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string tabName = "";
            DA.GetData(0, ref tabName);
            // An empty or unset name ends the solve before anything is created or placed.
            if (tabName == "")
            {
                return;
            }
            bool preserveOrder = false;
            DA.GetData(1, ref preserveOrder);
            bool sortAlphabetically = !preserveOrder;
            // With Preserve Order off the solve also stops here, so placing only happens when it
            // is true.
            if (sortAlphabetically)
            {
                return;
            }

            _document = OnPingDocument();

            // Collect the components of the tab by panel
            Dictionary<string, List<IGH_DocumentObject>> tabComponents = new Dictionary<string, List<IGH_DocumentObject>>();

            foreach (IGH_ObjectProxy proxy in Instances.ComponentServer.ObjectProxies)
            {
                Type objType = proxy != null ? proxy.Type : null;
                if (objType == null)
                {
                    continue;
                }

                // Creating an instance can throw for some proxies; those proxies are skipped so
                // one failure does not end the whole scan.
                try
                {
                    IGH_DocumentObject instance = proxy.CreateInstance();

                    // Null instances, hidden components and one object excluded by name never
                    // enter any panel bucket.
                    if (instance == null || instance == this || instance.Exposure == GH_Exposure.hidden || instance.Name == "Galapagos")
                    {
                        continue;
                    }

                    if (instance.Category != tabName)
                    {
                        continue;
                    }

                    // The subcategory is the panel key, and it also forms the group name that the
                    // duplicate check below looks for.
                    string panelName = instance.SubCategory;

                    if (!tabComponents.ContainsKey(panelName))
                    {
                        tabComponents[panelName] = new List<IGH_DocumentObject>();
                    }

                    tabComponents[panelName].Add(instance);
                }
                catch
                {
                    continue;
                }
            }

            // Position for placing components
            PointF componentPosition = new PointF(200, 200);

            foreach (var panel in tabComponents)
            {
                var components = panel.Value;

                // The match is on group name alone, so a panel whose group was renamed or deleted
                // is placed again on the next solve.
                bool skipPanel = components.Count == 0 || _document.Objects.OfType<GH_Group>().Any(g => g.Name == $"{tabName} Grouping {panel.Key}");
                if (skipPanel)
                {
                    continue;
                }

                // Add a special group around the components of each panel
                var tabGroup = new GH_Group();
                tabGroup.Name = $"{tabName} Grouping {panel.Key}";
                tabGroup.Colour = Color.FromArgb(80, 173, 216, 230); // Light blue for tab groups
                _document.AddObject(tabGroup, false, int.MaxValue);

                foreach (var component in components)
                {
                    float width = 100f;
                    if (component.Attributes != null)
                    {
                        width = component.Attributes.Bounds.Width;
                    }

                    // The pivot sits half a width below the running Y, and the next component
                    // starts half a width plus an 80 gap further down; for width 100 the pivots
                    // fall at 250, 430, 610 and so on.
                    componentPosition.Y += width / 2;
                    _document.AddObject(component, false, _document.ObjectCount + 1);
                    component.Attributes.Pivot = componentPosition;

                    // Move position down for the next component
                    componentPosition.Y += (width / 2 + 80);

                    // Assign to the group
                    tabGroup.AddObject(component.InstanceGuid);

                    // With distinct instances IndexOf returns the loop position, so indexes 9, 19,
                    // 29 and so on each close a column of ten.
                    bool columnFull = components.IndexOf(component) % 10 == 9;

                    if (columnFull)
                    {
                        // Start a new column after every 10th element
                        componentPosition.X += 300;
                        componentPosition.Y = 200f;
                    }
                }

                // Move to the next panel's position
                componentPosition.X += 500;
                componentPosition.Y = 200f;
            }
        }
    }
}
