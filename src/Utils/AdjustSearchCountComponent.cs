/*
 * Lets a canvas input set one integer that the rest of the plug-in reads from a static property.
 * The component has no outputs: its whole effect is the write to that property during a solve.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace Motion.Utils
{

    public partial class AdjustSearchCountComponent : GH_Component
    {
        /// <summary>
        /// The search count shared by the plug-in; 30 until a component sets it.
        /// </summary>
        public static int SearchCounts { get; set; } = 30;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Int", "I", "Input Number", GH_ParamAccess.item, 30);

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int inputInt = 0;

            // GetData returns false when no value can be read, and the stored count is then left
            // as it was.
            bool inputError = !DA.GetData(0, ref inputInt);

            if (!inputError)
            {
                // Any integer is stored unchanged, zero or negative included, and it applies
                // plug-in wide to every reader of the property.
                SearchCounts = inputInt;
            }
        }


        protected override System.Drawing.Bitmap Icon => Motion.Properties.Resources.AdjustSearchCount;

        public override Guid ComponentGuid => new Guid("b5866de6-4740-4e4a-be16-701624acd355");
    }
}
