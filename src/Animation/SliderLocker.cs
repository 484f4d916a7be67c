using System;
using System.Linq;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Data;

using Rhino;
using Rhino.Geometry;

using Motion.Animation;

namespace Motion.Animation
{
    public class SliderLocker : GH_Component
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override System.Drawing.Bitmap Icon
        {
          get
          {
            return Motion.Properties.Resources.SliderLock;
          }
        }
        /// <summary>
        /// Saved documents find this component by this id, so it must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("8e852200-1011-11ee-807f-e90e9fcd2175");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Slider", "Slider", "Slider to display & modify values of", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Initial Value", "V", "Initial value of the GH_NumberSlider", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Stays false unless both type checks pass and the value lies within the limits.
            bool doLockOutput = false;

            // hide the wire of the input
            Params.Input[0].WireDisplay = Grasshopper.Kernel.GH_ParamWireDisplay.hidden;

            // find the GH_NumberSlider in the document
            IGH_DocumentObject sliderObject = OnPingDocument().Objects.FirstOrDefault(o => o.ToString().Contains("GH_NumberSlider"));

            // Only the first document object whose text contains GH_NumberSlider is used; with none
            // the output stays false.
            bool isNumberSlider = sliderObject != null && sliderObject.GetType().ToString().Contains("GH_NumberSlider");

            if (isNumberSlider)
            {
                GH_NumberSlider numberSlider = (GH_NumberSlider)sliderObject;

                // object connected to the input
                IGH_DocumentObject sourceObject = Params.Input[0].Sources[0].Attributes.GetTopLevel.DocObject;

                bool sourceIsNumberSlider = sourceObject.GetType().ToString().Contains("GH_NumberSlider");

                if (sourceIsNumberSlider)
                {
                    IGH_Param sourceParam = (IGH_Param)sourceObject;

                    double sliderValue = (double)numberSlider.Slider.Value;

                    // Limits are read as "min-max", e.g. "2-5" gives 2 and 5, both inclusive; a
                    // nickname not of that form (no '-', text, or a negative limit) gives false.
                    string[] limitParts = sourceParam.NickName.Split('-');
                    double min, max;

                    // check if set value is between defined limits
                    doLockOutput = limitParts.Length == 2 && double.TryParse(limitParts[0], out min) && double.TryParse(limitParts[1], out max) && sliderValue >= min && sliderValue <= max;
                }
            }

            // Shows "True" or "False" on the component, matching the output.
            Message = doLockOutput.ToString();

            DA.SetData(0, doLockOutput);
        }
    }
}
