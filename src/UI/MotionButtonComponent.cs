using Grasshopper.Kernel;

namespace Motion.UI
{
    /// <summary>
    /// Base of the components drawn with a MotionButton under them.
    /// </summary>
    public abstract class MotionButtonComponent : GH_Component
    {
        /// <summary>
        /// Releases what a derived component still holds when it leaves its document.
        /// </summary>
        protected virtual void Dispose()
        {
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            Dispose();
            base.RemovedFromDocument(document);
        }
    }
}
