/*
 * The main application form, which gives the base MainForm what is specific to the mindmap product
 * through overrides: the software and viewer captions, the open-file filter and the help location.
 * One constructor leaves setup to the base and the other passes an id on to it.
 */
using DevExpress.XtraSplashScreen;
using QuabeRa.Core;
using QuabeRa.Core.Forms;
using QuabeRa.ModuleBase.Interfaces;
using QuabeRa.Xtreme.Common;

namespace MindmapXtreme.UI
{
    public class MindmapMainForm : MainForm, IMainForm, ISupportTransitions
    {
        public MindmapMainForm()
        {

        }

        public MindmapMainForm(string id)
            : base(id)
        {
        }



        protected override string GetSoftwareCaption()
        {
            return "MindmapXtreme";
        }

        protected override string GetViewerCaption()
        {
            return "MindmapXtreme Viewer";
        }

        protected override string GetFileNameFilter()
        {
            // The filter is a pair of description and pattern separated by a bar, so file dialogs
            // offer only .mapx files.
            return "Mindmap Files (*.mapx)|*.mapx";
        }

        protected override void ShowHelp()
        {
            this.ShowHelp("http://docs.example/docs/xtreme/");
        }
    }
}
