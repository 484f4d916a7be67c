/*
 * Finds the number slider wired into the third input and emits a minimum and maximum. These come
 * from the boolean-selected interval or from the slider's own bounds, along with a step count and
 * the slider itself. The slider is found from the canvas wiring first and from the incoming data
 * second. The first object fed by the slider output is also locked while the interval is in use
 * and unlocked otherwise. Canvas selection is cleared whenever that lock state changes.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Canvas;
using Rhino;
using Rhino.Geometry;

namespace Motion.Utils
{
    public class IntervalSwitcher : GH_Component
    {
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Number", "N", "Number to switch", GH_ParamAccess.item, false);
            pManager.AddIntervalParameter("Type", "T", "Type of the switch (0 = number, 1 = interval)", GH_ParamAccess.item);
            pManager.AddGenericParameter("Sldr", "S", "Number slider with bounds", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Number", "Number", "Number output", GH_ParamAccess.item);
            pManager.AddNumberParameter("Interval", "Interval", "Interval output", GH_ParamAccess.item);
            pManager.AddNumberParameter("E", "E", "Error output", GH_ParamAccess.item);
            pManager.AddGenericParameter("Slider", "Sldr", "Number slider", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool useInterval = false;
            Interval inputInterval = Interval.Unset;
            object sliderObject = null;

            // If any of the three inputs has no readable value, the solve ends with no outputs
            // set. The interval input has no default, so leaving it unconnected stops the solve
            // even when the boolean is false.
            if (!DA.GetData(0, ref useInterval))
                return;
            if (!DA.GetData(1, ref inputInterval))
                return;
            if (!DA.GetData(2, ref sliderObject))
                return;

            Grasshopper.Kernel.Special.GH_NumberSlider slider = null;

            // The first wired source is checked because on the canvas a slider is itself the
            // source parameter, not just the value it sends.
            IList<IGH_Param> sliderSources = Params.Input[2].Sources;

            if (sliderSources.Count > 0)
            {
                IGH_Param sliderInput = sliderSources[0];

                if (sliderInput is Grasshopper.Kernel.Special.GH_NumberSlider)
                {
                    slider = (Grasshopper.Kernel.Special.GH_NumberSlider)sliderInput;
                }
                else
                {
                    // When the source is a parameter owned by a larger object, its top-level
                    // attributes reach that owning object. Null-conditional steps keep a missing
                    // attribute chain from throwing.
                    var docObject = sliderInput.Attributes?.GetTopLevel?.DocObject;

                    if (docObject is Grasshopper.Kernel.Special.GH_NumberSlider topLevelSlider)
                    {
                        slider = topLevelSlider;
                    }
                    else if (sliderObject is Grasshopper.Kernel.Special.GH_NumberSlider)
                    {
                        slider = (Grasshopper.Kernel.Special.GH_NumberSlider)sliderObject;
                    }
                    else if (sliderObject is GH_ObjectWrapper wrapper && wrapper.Value is Grasshopper.Kernel.Special.GH_NumberSlider)
                    {
                        slider = (Grasshopper.Kernel.Special.GH_NumberSlider)wrapper.Value;
                    }
                }
            }

            // No slider found by any route ends the solve here with an error, leaving all outputs
            // unset.
            if (slider == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid interval: No Solution.");
                return;
            }

            double minValue = 0d;
            double maxValue = 0d;

            if (useInterval)
            {
                // An invalid interval only warns, so the solve continues with both bounds left at
                // 0.
                if (!inputInterval.IsValid)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Interval is not valid.");
                }
                else
                {
                    minValue = inputInterval.T0;
                    maxValue = inputInterval.T1;
                }
            }
            else
            {
                minValue = Convert.ToDouble(slider.Slider.Minimum);
                maxValue = Convert.ToDouble(slider.Slider.Maximum);
            }

            // The step count always uses the slider's own bounds, whichever source min and max
            // came from. For example, a slider from 2 to 10 gives 10 − 2 + 1 = 9, computed in
            // decimal and then converted.
            double stepCount = Convert.ToDouble(slider.Slider.Maximum - slider.Slider.Minimum + decimal.One);

            IList<IGH_Param> recipients = Params.Output[3].Recipients;

            bool isUpdateNeeded = false;

            if (recipients.Count > 0)
            {
                // Only the first recipient of the slider output is considered.
                GH_ActiveObject activeObj = recipients[0].Attributes?.GetTopLevel?.DocObject as GH_ActiveObject;

                // The lock is written only when it differs from the boolean, so the canvas is
                // touched only on a toggle and not on every solve.
                if (activeObj != null && activeObj.Locked != useInterval)
                {
                    activeObj.Locked = useInterval;
                    isUpdateNeeded = true;
                }
            }

            if (isUpdateNeeded)
            {
                var canvas = Instances.ActiveCanvas;
                if (canvas != null) {
                    var document = canvas.Document;
                    if (document != null) {
                        document.DeselectAll();
                    }
                }
            }

            // Output 0 receives the step count, output 1 the minimum, output 2 the maximum and
            // output 3 the resolved slider.
            DA.SetData(0, stepCount);
            DA.SetData(1, minValue);
            DA.SetData(2, maxValue);
            DA.SetData(3, slider);
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override Bitmap Icon => Motion.Properties.Resources.IntervalSwitcher;

        public override Guid ComponentGuid => new Guid("0eaf2b2d-0dfe-4e81-bbb4-4a5d3abb12f3");
    }
}
