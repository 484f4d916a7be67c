/*
 * Reports whether an animator number lies inside any of a list of intervals and locks or unlocks
 * the other active objects in this component's group to match. When the result changes, it
 * schedules a solution that sets every collected object's Locked flag to the opposite of the tick
 * and then expires it. Group members are gathered once the component is added or on the first
 * change, and cleared on removal. If placed with no animator wired in, it connects the document's
 * first MotionSlider with a hidden wire.
 */
#region Usings
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel.Special;

using Rhino.Geometry;

using Grasshopper.Kernel;
using System.Drawing;
#endregion

namespace Motion.Animation
{
	public partial class IntervalLock : GH_Component
	{
		/// <summary>
		/// Null until the first solve, so the first result always counts as a change.
		/// </summary>
		private bool? lastTick;
		/// <summary>
		/// The other active objects sharing a group with this component; the component itself is
		/// excluded.
		/// </summary>
		private List<IGH_ActiveObject> groupObjects = new List<IGH_ActiveObject>();

		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			pManager.AddNumberParameter("Animator", "An", "The animator", GH_ParamAccess.item);
			pManager.AddIntervalParameter("Range", "Rg", "Interval that is allowed to tick", GH_ParamAccess.list);
		}

		protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
		{
			pManager.AddBooleanParameter("Tick", "Tk", "Tick", GH_ParamAccess.item);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			try
			{
				double time = default;
				List<Interval> domains = new List<Interval>();
				if (!DA.GetData(0, ref time)) return;

				if (!DA.GetDataList(1, domains)) return;

				// Ends are included: time 5 with ranges [0,2] and [4,6] gives true, and an empty
				// list gives false.
				bool newTick = domains.Any(domain => domain.IncludesParameter(time));
				DA.SetData(0, newTick);

				// The first result and then only a change in it reaches the group, so objects are not
				// re-locked and re-expired on every solve while the time stays in or out of the ranges.
				if (newTick == lastTick) return;
				lastTick = newTick;
				previous = newTick;

				// Searches only while empty, so a group with no other active objects is searched
				// again on each change.
				if (groupObjects.Count == 0) CollectGroupObjects();

				var doc = OnPingDocument();
				// Objects are unlocked while ticking and locked outside the ranges.
				doc?.ScheduleSolution(1, d => LockObjects(!newTick));
			}
			catch (Exception ex)
			{
				Rhino.RhinoApp.WriteLine("Interval lock failed: " + ex.Message);
			}
		}

		private void CollectGroupObjects()
		{
			var document = OnPingDocument();
			if (document == null) return;

			// Only the first group holding this component is used.
			var group = document.Objects
				.OfType<GH_Group>()
				.FirstOrDefault(g => g.ObjectIDs.Contains(InstanceGuid));
			if (group == null) return;

			groupObjects = group.ObjectIDs
				.Select(id => document.FindObject(id, true))
				.Where(o => o != null && o != this && o is IGH_ActiveObject)
				.Cast<IGH_ActiveObject>()
				.ToList();
		}

		private void LockObjects(bool locked)
		{
			try
			{
				// All locks are set in one pass before any object is expired in the second.
				groupObjects.ToList().ForEach(o => o.Locked = locked);
				groupObjects.ToList().ForEach(o => o.ExpireSolution(false));
			}
			catch (Exception ex)
			{
				Rhino.RhinoApp.WriteLine("Could not update locked objects: " + ex.Message);
			}
		}

		public override void AddedToDocument(GH_Document document)
		{
			base.AddedToDocument(document);

			// An input the user already wired is left alone.
			if (Params.Input[0].Sources.Count > 0) return;

			var doc = OnPingDocument();
			if (doc == null) return;

			var slider = doc.Objects.OfType<MotionSlider>().FirstOrDefault();
			if (slider != null)
			{
				var input = Params.Input[0];
				input.AddSource(slider);
				input.WireDisplay = GH_ParamWireDisplay.hidden;

				ExpireSolution(true);
			}

			// Membership is read in a later scheduled solution rather than right away.
			document.ScheduleSolution(5, d => CollectGroupObjects());
		}

		public override void RemovedFromDocument(GH_Document document)
		{
			// An empty list makes the next change collect the group again.
			groupObjects.Clear();

			base.RemovedFromDocument(document);
		}

		public override GH_Exposure Exposure => GH_Exposure.tertiary;

		protected override Bitmap Icon => Properties.Resources.IntervalLock;

		/// <summary>
		/// Gets the unique ID for this component. Do not change this ID after release.
		/// </summary>
		public override Guid ComponentGuid => new Guid("c7af209e-2405-4826-94e4-72c30fcfbd0f");
	}
}
