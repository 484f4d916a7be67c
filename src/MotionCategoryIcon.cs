/*
 * Runs when Grasshopper loads the assembly: registers the logo and the symbol letter for the
 * Motion category tab, then lets loading proceed.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Motion.Properties;

namespace Motion
{
    public class MotionCategoryIcon : GH_AssemblyPriority
    {
        public override GH_LoadingInstruction PriorityLoad()
        {
            Instances.ComponentServer.AddCategoryIcon("Motion", Resources.Motion_Logo);
            Instances.ComponentServer.AddCategorySymbolName("Motion", 'M');
            return GH_LoadingInstruction.Proceed;
        }
    }
}
