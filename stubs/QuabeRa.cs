/// <summary>Stand-in for the QuabeRa framework: configuration, shell and viewer windows, view-model bases, business objects and the database service.</summary>
using DevExpress.Mvvm;
using DevExpress.Xpo;
using DevExpress.XtraEditors;
using QuabeRa.Core.Configuration;
using QuabeRa.Data;
using QuabeRa.Diagram.BusinessObjects;
using QuabeRa.Diagram.Core.BusinessObjects;
using QuabeRa.Diagram.Documents.Enums;
using QuabeRa.Diagram.Documents.Services;
using QuabeRa.Diagram.Documents.ViewModels;
using QuabeRa.ModuleBase.BusinessObjects;
using QuabeRa.ModuleBase.Interfaces;
using QuabeRa.Xtreme.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telerik.Windows.Controls;

namespace QuabeRa.Core.Configuration
{
    public class SoftwareConfiguration
    {
        private readonly string storageDirectory;

        public SoftwareConfiguration(string storageDirectory)
        {
            this.storageDirectory = storageDirectory;
        }

        public string DatabasePath => Path.Combine(StorageDirectory(), "database.mapx");

        public string Profile { get; }

        public string StorageDirectory() => Directory.CreateDirectory(storageDirectory).FullName;
    }

    public class VersionConfiguration
    {
    }
}

namespace QuabeRa.Core.Forms
{
    public abstract class MainForm : XtraForm, IMainViewModel
    {
        private readonly TabControl modules = new TabControl { Dock = DockStyle.Fill };

        public MainForm()
        {
            var tools = new ToolStrip();
            tools.Items.Add("Open...", null, (sender, e) => Open());
            tools.Items.Add("Help", null, (sender, e) => ShowHelp());
            Controls.Add(modules);
            Controls.Add(tools);
            Text = GetSoftwareCaption();
        }

        public MainForm(string id)
            : this()
        {
            Name = id;
        }

        public void StartTransition() => SuspendLayout();

        public void EndTransition() => ResumeLayout();

        public void ShowModule(object module)
        {
            var transitions = this as ISupportTransitions;
            transitions?.StartTransition();
            ((ISupportParentViewModel)module).ParentViewModel = this;
            var page = new TabPage(module.GetType().Name);
            page.Controls.Add(module as Control ?? new ModuleView(module));
            modules.TabPages.Add(page);
            modules.SelectedTab = page;
            transitions?.EndTransition();
        }

        protected abstract string GetSoftwareCaption();

        protected abstract string GetViewerCaption();

        protected abstract string GetFileNameFilter();

        protected abstract void ShowHelp();

        protected void ShowHelp(string url) => Process.Start("xdg-open", url);

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData != Keys.F1)
            {
                return base.ProcessCmdKey(ref msg, keyData);
            }
            ShowHelp();
            return true;
        }

        private void Open()
        {
            using (var dialog = new OpenFileDialog { Filter = GetFileNameFilter() })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    var viewer = (Form)Activator.CreateInstance(GetType().Assembly.GetTypes().First(type => type.IsSubclassOf(typeof(ViewerForm))), dialog.FileName);
                    viewer.Text = GetViewerCaption();
                    viewer.Show();
                }
            }
        }
    }

    public class ModuleView : UserControl
    {
        public ModuleView(object module)
        {
            var items = new BindingSource { DataSource = (module as MindmapDocumentViewModelBase)?.Diagram.Items ?? module.GetType().GetProperty("Items").GetValue(module) };
            var list = new ListBox { Dock = DockStyle.Fill, DataSource = items, DisplayMember = "Name" };
            var selectedItem = module.GetType().GetProperty("SelectedItem");
            list.SelectedIndexChanged += (sender, e) => selectedItem?.SetValue(module, list.SelectedItem);
            var commands = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            foreach (var method in module.GetType().GetMethods().Where(method => method.DeclaringType != typeof(object) && !method.IsSpecialName && method.ReturnType == typeof(void) && method.GetParameters().Length == 0))
            {
                var button = new Button { Text = method.Name, AutoSize = true };
                button.Click += (sender, e) =>
                {
                    method.Invoke(module, null);
                    items.ResetBindings(false);
                };
                commands.Controls.Add(button);
            }
            Controls.Add(list);
            Controls.Add(commands);
            Dock = DockStyle.Fill;
        }
    }
}

namespace QuabeRa.Core.Helper
{
    public static class ViewModelHelper
    {
        public static void SetModuleParameters(object module, object parent, object parameter)
        {
            ((ISupportParentViewModel)module).ParentViewModel = parent;
            ((ISupportParameter)module).Parameter = parameter;
        }
    }
}

namespace QuabeRa.Data
{
    public class DefaultConnectionManager
    {
        public static DefaultConnectionManager Instance { get; } = new DefaultConnectionManager();

        public string DatabasePath { get; set; }

        public UnitOfWork GetSession() => new UnitOfWork(DatabasePath);
    }
}

namespace QuabeRa.Data.Helper
{
    public static class ConnectionHelper
    {
        public static UnitOfWork GetSession(string path, bool create, string profile) => new UnitOfWork(path);
    }
}

namespace QuabeRa.ModuleBase.Interfaces
{
    public interface IMainForm
    {
    }

    public interface IDefaultModuleViewModel
    {
    }

    public interface IModuleViewModelObject
    {
    }

    public interface ISupportTransitions
    {
        void StartTransition();

        void EndTransition();
    }

    public interface IMainViewModel
    {
        void ShowModule(object module);
    }
}

namespace QuabeRa.ModuleBase.BusinessObjects
{
    public interface IMainObject
    {
        string Name { get; set; }
    }
}

namespace QuabeRa.ModuleBase.ViewModels
{
    public class ViewModelBase : ISupportParentViewModel
    {
        private Form dialog;

        public object ParentViewModel { get; set; }

        protected void ShowDialog(Form form)
        {
            dialog = form;
            form.ShowDialog();
        }

        protected void CloseDialog() => dialog.Dispose();
    }

    public abstract class ListViewModel<T> : ViewModelBase where T : XPCustomObject
    {
        protected UnitOfWork uow;

        public ListViewModel()
        {
            uow = DefaultConnectionManager.Instance.GetSession();
            Items = new XPCollection<T>(uow);
        }

        public List<T> Items { get; }

        public object SelectedItem { get; set; }

        public abstract void SaveAs();

        public abstract void Print();

        public void Open()
        {
            if (SelectedItem == null)
            {
                return;
            }
            var moduleType = GetType().Assembly.GetTypes().First(type => type.IsClass && typeof(IDefaultModuleViewModel).IsAssignableFrom(type));
            ((IMainViewModel)ParentViewModel).ShowModule(Activator.CreateInstance(moduleType, SelectedItem));
        }

        public void Save()
        {
            Items.ForEach(item => item.Save());
            uow.CommitChanges();
        }

        protected void AddObject(T item) => Items.Add(item);
    }
}

namespace QuabeRa.ModuleBase.Controls
{
    public class PrintControl : UserControl
    {
        public void Initialize(Image image) => Controls.Add(new PictureBox { Dock = DockStyle.Fill, Image = image, SizeMode = PictureBoxSizeMode.Zoom });
    }
}

namespace QuabeRa.Xtreme.Common
{
    public class ViewerForm : XtraForm
    {
        private readonly string fileName;

        public ViewerForm()
        {
        }

        public ViewerForm(string id)
        {
            fileName = id;
        }

        protected void StartTransition() => SuspendLayout();

        protected void EndTransition() => ResumeLayout();

        protected override void OnLoad(EventArgs e)
        {
            var transitions = this as ISupportTransitions;
            transitions?.StartTransition();
            var thumbnail = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
            var mindmaps = new ListBox { Dock = DockStyle.Left, DisplayMember = "Name" };
            mindmaps.SelectedIndexChanged += (sender, args) => thumbnail.Image = Image.FromStream(new MemoryStream(((DiagramObject)mindmaps.SelectedItem).Thumbnail));
            mindmaps.DataSource = new XPCollection<DiagramObject>(new Session(fileName));
            Controls.Add(thumbnail);
            Controls.Add(mindmaps);
            transitions?.EndTransition();
            base.OnLoad(e);
        }
    }
}

namespace QuabeRa.Xtreme.Common.Controls
{
    public class NameEditDialog : XtraForm
    {
        private readonly TextBox name = new TextBox { Dock = DockStyle.Top };

        public NameEditDialog()
        {
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            ok.Click += (sender, e) => Entity.Name = name.Text;
            Controls.AddRange(new Control[] { name, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public IMainObject Entity { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            name.Text = Entity.Name;
            base.OnLoad(e);
        }
    }
}

namespace QuabeRa.Xtreme.Common.BusinessObjects
{
    [Serializable]
    public class SystemObject : XPObject
    {
        public SystemObject(Session session)
            : base(session)
        {
        }

        public int Attempts { get; set; }

        public string Email { get; set; }

        public DateTime LastDate { get; set; }

        public int TrialPeriod { get; set; }
    }
}

namespace QuabeRa.Xtreme.Common.Interfaces
{
    public interface IDocumentMergeModuleViewModel
    {
        void ShowMergeDocuments();
    }
}

namespace QuabeRa.Xtreme.Common.Modules
{
    public class DocumentMergeModule : UserControl, ISupportParentViewModel, ISupportParameter
    {
        private readonly ListBox documents = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Name" };
        private object parameter;

        public DocumentMergeModule()
        {
            Controls.Add(documents);
            Dock = DockStyle.Fill;
        }

        public object ParentViewModel { get; set; }

        public object Parameter
        {
            get { return parameter; }
            set
            {
                parameter = value;
                documents.DataSource = ((MindmapDocumentViewModelBase)value).DocumentService.GetDocuments(ContentTypeEnum.Mindmap).ToList();
            }
        }
    }
}

namespace QuabeRa.Xtreme.Common.Services
{
    public class DatabaseService
    {
        protected SoftwareConfiguration config;
        private readonly Dictionary<XPObject, DiagramObject> mindmaps = new Dictionary<XPObject, DiagramObject>();

        public DatabaseService(SoftwareConfiguration config, VersionConfiguration version)
        {
            this.config = config;
        }

        public void Initialize()
        {
            PerformVersionUpdate();
            CheckDatabaseUpdate();
            DefaultConnectionManager.Instance.DatabasePath = config.DatabasePath;
        }

        protected virtual void CheckDatabaseUpdate()
        {
        }

        public virtual void PerformVersionUpdate()
        {
        }

        protected void UpdateOldDatabase(string fileName) => Trace.WriteLine("UpdateOldDatabase " + fileName);

        protected void UpdateBrand() => Trace.WriteLine("UpdateBrand");

        protected void UpdateMindmap(DiagramObject oldMindmap, DiagramObject mindmap)
        {
            mindmap.Thumbnail = oldMindmap.Thumbnail;
            mindmaps[oldMindmap] = mindmap;
        }

        protected object UpdateChild(object child, Session session)
        {
            var document = child as DocumentObject;
            return document?.CopyTo(mindmaps[document.Parent]);
        }

        protected void UpdateSearchItems(Session oldSession, Session newSession)
        {
            foreach (var item in new XPCollection<SearchItem>(oldSession))
            {
                new SearchItem(newSession) { Text = item.Text }.Save();
            }
        }
    }
}

namespace QuabeRa.Diagram.Core.BusinessObjects
{
    [Serializable]
    public class DiagramObject : XPObject
    {
        public DiagramObject(Session session)
            : base(session)
        {
        }

        public string Name { get; set; }

        public string Category { get; set; }

        public string Description { get; set; }

        public byte[] Thumbnail { get; set; }

        public List<DocumentObject> Children { get; } = new List<DocumentObject>();

        public virtual object Clone(Session session)
        {
            var copy = (DiagramObject)Activator.CreateInstance(GetType(), session);
            copy.Name = Name;
            copy.Category = Category;
            copy.Description = Description;
            copy.Thumbnail = Thumbnail;
            Children.ForEach(document => document.CopyTo(copy));
            return copy;
        }
    }

    [Serializable]
    public class DocumentObject : XPObject
    {
        public DocumentObject(Session session)
            : base(session)
        {
        }

        public XPObject Parent { get; set; }

        public string Name { get; set; }

        public ContentTypeEnum ContentType { get; set; }

        public DocumentObject CopyTo(DiagramObject mindmap)
        {
            var copy = new DocumentObject(mindmap.Session) { Parent = mindmap, Name = Name, ContentType = ContentType };
            mindmap.Children.Add(copy);
            return copy;
        }
    }
}

namespace QuabeRa.Diagram.BusinessObjects
{
    [Serializable]
    public class SearchItem : XPObject
    {
        public SearchItem(Session session)
            : base(session)
        {
        }

        public string Text { get; set; }
    }
}

namespace QuabeRa.Modules.Mindmap.BusinessObjects
{
    [Serializable]
    public class OldMainMindmapObject : DiagramObject
    {
        public OldMainMindmapObject(Session session)
            : base(session)
        {
        }
    }
}

namespace QuabeRa.Diagram.Documents.Enums
{
    public enum ContentTypeEnum
    {
        Mindmap,
        Research
    }
}

namespace QuabeRa.Diagram.Documents.Forms
{
    public class ResearchForm : XtraForm
    {
    }
}

namespace QuabeRa.Diagram.Documents.Services
{
    public class DiagramDocumentServices
    {
        private readonly RadDiagram diagram;

        public DiagramDocumentServices(RadDiagram diagram, object viewModel)
        {
            this.diagram = diagram;
        }

        public IEnumerable<DocumentObject> GetDocuments(ContentTypeEnum type) => diagram.Items.OfType<DocumentObject>().Where(document => document.ContentType == type);
    }
}

namespace QuabeRa.Diagram.Documents.ViewModels
{
    public abstract class MindmapDocumentViewModelBase : QuabeRa.ModuleBase.ViewModels.ViewModelBase
    {
        private RadDiagram diagram;

        public MindmapDocumentViewModelBase()
        {
        }

        public MindmapDocumentViewModelBase(IModuleViewModelObject viewModelObject)
        {
            ViewModelObject = viewModelObject;
        }

        public IModuleViewModelObject ViewModelObject { get; set; }

        public DiagramObject DiagramData => ViewModelObject as DiagramObject;

        public RadDiagram Diagram
        {
            get
            {
                if (diagram == null)
                {
                    diagram = new RadDiagram { Items = DiagramData.Children };
                    RegisterControlServices();
                }
                return diagram;
            }
        }

        public DiagramDocumentServices DocumentService { get; set; }

        public abstract void New();

        public abstract void Edit();

        public abstract void SaveAsProject();

        protected virtual void RegisterControlServices()
        {
        }

        protected abstract Type GetObjectType();
    }
}
