/*
 * A view model for a single mindmap document module, tied to MainMindmapObject through
 * GetObjectType. Edit opens a name dialog on the current object. SaveAsProject clones the diagram
 * data into the default session, shows a name dialog and then commits the copy. ShowMergeDocuments
 * opens a DocumentMergeModule through the parent main view model, but only when at least one
 * mindmap document is open. RegisterControlServices adds a diagram document service only when none
 * has been set.
 */
using DevExpress.Mvvm;
using DevExpress.Xpo;
using MindmapXtreme.UI.BusinessObjects;
using MindmapXtreme.UI.Interfaces;
using QuabeRa.Diagram.Documents.ViewModels;
using QuabeRa.ModuleBase.Interfaces;
using System;
using System.Linq;
using QuabeRa.Diagram.Core.BusinessObjects;
using Telerik.Windows.Controls;
using QuabeRa.ModuleBase.BusinessObjects;
using QuabeRa.ModuleBase.ViewModels;
using QuabeRa.Data;
using QuabeRa.Data.Helper;
using QuabeRa.Diagram.Documents.Enums;
using QuabeRa.Diagram.Documents.Forms;
using QuabeRa.Diagram.Documents.Services;
using System.Drawing.Imaging;
using QuabeRa.Diagram.BusinessObjects;
using QuabeRa.Core.Helper;
using QuabeRa.Xtreme.Common.Interfaces;
using QuabeRa.Xtreme.Common.Modules;

namespace MindmapXtreme.UI.ViewModels
{
    public class MainModuleViewModel : MindmapDocumentViewModelBase, IDefaultModuleViewModel, IMindmapXtremeViewModel, IDocumentMergeModuleViewModel
    {
        private ResearchForm researchForm;

        public MainModuleViewModel()
        {
        }

        public MainModuleViewModel(IModuleViewModelObject viewModelObject)
            : base(viewModelObject)
        {

        }

        /// <summary>
        /// Returns null when the parent view model is not an IMainViewModel.
        /// </summary>
        public IMainViewModel MainViewModel { get { return ParentViewModel as IMainViewModel; } }


        public override void New()
        {
        }

        public override void Edit()
        {
            var diag = new QuabeRa.Xtreme.Common.Controls.NameEditDialog();
            // The cast throws if ViewModelObject does not implement IMainObject.
            diag.Entity = (IMainObject)ViewModelObject;
            ShowDialog(diag);
        }

        protected override void RegisterControlServices()
        {
            base.RegisterControlServices();

            // The base registration runs first, so a document service it has already set is kept
            // and not replaced.
            if (DocumentService == null)
            {
                DocumentService = new DiagramDocumentServices(Diagram, this);
            }
        }

        protected override Type GetObjectType()
        {
            return typeof(MainMindmapObject);
        }

        public override void SaveAsProject()
        {
            // The as cast gives null when the clone is not a MainMindmapObject, and then no dialog
            // is shown and nothing is saved.
            var copy = DiagramData.Clone(DefaultConnectionManager.Instance.GetSession()) as MainMindmapObject;

            if (copy != null)
            {
                var diag = new QuabeRa.Xtreme.Common.Controls.NameEditDialog();
                diag.Entity = copy;
                ShowDialog(diag);

                // The copy is saved and its transaction committed after the dialog returns,
                // whatever way the dialog was closed.
                copy.Save();
                copy.Session.CommitTransaction();
            }
        }

        public void ShowMergeDocuments()
        {
            if (DocumentService.GetDocuments(ContentTypeEnum.Mindmap).Count() > 0)
            {
                var frm = new DocumentMergeModule();
                // Module parameters are set on the merge module before it is shown, so it opens
                // with the parent and this view model as its context.
                ViewModelHelper.SetModuleParameters(frm, ParentViewModel, this);

                MainViewModel.ShowModule(frm);
            }
        }
    }
}
