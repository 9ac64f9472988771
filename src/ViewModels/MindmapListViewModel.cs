/*
 * A list view model over MainMindmapObject records that adds two actions for the selected item.
 * Save As clones the item, lets the user rename the copy in a dialog and then adds and saves it.
 * Print shows the item's stored thumbnail in a maximized preview window. Both actions do nothing
 * when no item is selected.
 */
using MindmapXtreme.UI.BusinessObjects;
using QuabeRa.ModuleBase.ViewModels;
using QuabeRa.Xtreme.Common.BusinessObjects;
using DevExpress.Xpo;
using QuabeRa.Modules.Mindmap.BusinessObjects;
using QuabeRa.Xtreme.Common;

namespace MindmapXtreme.UI.ViewModels
{
    public class MindmapListViewModel : ListViewModel<MainMindmapObject>
    {
        public MindmapListViewModel()
        {
        }

        public override void SaveAs()
        {
            if (SelectedItem != null)
            {
                // The clone is created in this list's unit of work, base.uow.
                var copy = (SelectedItem as MainMindmapObject).Clone(base.uow) as MainMindmapObject;

                if (copy != null)
                {
                    var diag = new QuabeRa.Xtreme.Common.Controls.NameEditDialog();
                    diag.Entity = copy;
                    ShowDialog(diag);
                    // CloseDialog runs after ShowDialog returns and before the copy is added to
                    // the list and saved.
                    CloseDialog();

                    base.AddObject(copy);
                    base.Save();
                }
            }
        }


        public override void Print()
        {
            var item = this.SelectedItem as MainMindmapObject;
            if (item == null)
            {
                return;
            }

            var print = new QuabeRa.ModuleBase.Controls.PrintControl();
            print.Dock = System.Windows.Forms.DockStyle.Fill;
            // Prints the stored Thumbnail image rather than rendering the diagram again.
            // The stream stays open, as the image reads it for as long as it is drawn.
            print.Initialize(System.Drawing.Image.FromStream(new System.IO.MemoryStream(item.Thumbnail)));

            var previewForm = new DevExpress.XtraEditors.XtraForm()
            {
                Controls = { print },
                WindowState = System.Windows.Forms.FormWindowState.Maximized
            };

            // Show is not modal, so Print returns while the preview window stays open.
            previewForm.Show();
        }
    }
}
