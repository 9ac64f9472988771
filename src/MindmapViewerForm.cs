/*
 * A viewer form for mindmaps. It implements ISupportTransitions explicitly, so calls made through
 * that interface go straight to the ViewerForm base's StartTransition and EndTransition.
 */
using QuabeRa.ModuleBase.Interfaces;
using QuabeRa.Xtreme.Common;

namespace MindmapXtreme.UI
{
    public class MindmapViewerForm : ViewerForm, IMainForm, ISupportTransitions
    {
        public MindmapViewerForm()
        {

        }

        public MindmapViewerForm(string id)
            : base(id)
        {
        }

        void ISupportTransitions.StartTransition()
        {
            base.StartTransition();
        }

        void ISupportTransitions.EndTransition()
        {
            base.EndTransition();
        }
    }
}
