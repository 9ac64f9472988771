/*
 * Shows a splash screen while the database in the user's application-data MindmapXtreme folder is
 * prepared, then runs the main window with the mindmap list as its first module.
 */
using DevExpress.XtraSplashScreen;
using MindmapXtreme.UI.Services;
using MindmapXtreme.UI.ViewModels;
using QuabeRa.Core.Configuration;
using System;
using System.IO;
using System.Windows.Forms;

namespace MindmapXtreme.UI
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            SplashScreenManager.ShowForm(typeof(SplashScreenFormBase));
            var config = new SoftwareConfiguration(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MindmapXtreme"));
            new MindmapDatabaseService(config, new VersionConfiguration()).Initialize();
            SplashScreenManager.CloseForm();
            var form = new MindmapMainForm();
            // Built only after initialization, because the list model's constructor opens its
            // session from the database path set there.
            form.ShowModule(new MindmapListViewModel());
            Application.Run(form);
        }
    }
}
