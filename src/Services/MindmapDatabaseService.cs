/*
 * Moves mindmap data from an older database file into the configured database, as one step of the
 * base DatabaseService's update flow. PerformVersionUpdate runs only when extreme.mapx exists in
 * the storage directory and the configured database file does not. It opens a session on each file
 * and copies every old mindmap with its children, then the search items and the first system
 * record, into the new session. It commits once, closes both sessions and then tries to delete the
 * old file. CheckDatabaseUpdate calls UpdateBrand only when no MindmapXtreme.exe sits in the
 * startup folder.
 */
using DevExpress.Xpo;
using DevExpress.XtraEditors;
using DevExpress.XtraSplashScreen;
using MindmapXtreme.UI.BusinessObjects;
using MindmapXtreme.UI.ViewModels;
using QuabeRa.Core;
using QuabeRa.Core.Configuration;
using QuabeRa.Core.Forms;
using QuabeRa.Data;
using QuabeRa.Data.Helper;
using QuabeRa.Diagram.BusinessObjects;
using QuabeRa.Diagram.Core.BusinessObjects;
using QuabeRa.Modules.Mindmap.BusinessObjects;
using QuabeRa.Xtreme.Common.BusinessObjects;
using QuabeRa.Xtreme.Common.Services;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace MindmapXtreme.UI.Services
{
    public class MindmapDatabaseService : DatabaseService
    {

        public MindmapDatabaseService(SoftwareConfiguration config, VersionConfiguration version) : base(config, version)
        {
        }


        protected override void CheckDatabaseUpdate()
        {
            if (!File.Exists(Path.Combine(Application.StartupPath, "MindmapXtreme.exe")))
            {
                UpdateBrand();
            }
        }

        public override void PerformVersionUpdate()
        {
            var fileName = Path.Combine(config.StorageDirectory(), "extreme.mapx");
            if (File.Exists(fileName))
            {
                // Because the new database must not exist yet, a migration that has already
                // produced it is not run a second time.
                if (!File.Exists(config.DatabasePath))
                {
                    if (SplashScreenManager.Default.IsSplashFormVisible)
                    {
                        SplashScreenManager.Default.SendCommand(SplashScreenFormBase.SplashScreenCommand.Description, "Please wait while software is updated.");
                    }

                    // UpdateOldDatabase works on the old file before any session is opened on it
                    // here.
                    UpdateOldDatabase(fileName);


                    var oldUnit = ConnectionHelper.GetSession(fileName, false, config.Profile);
                    var newUnit = ConnectionHelper.GetSession(config.DatabasePath, true, config.Profile);

                    foreach (var item in new XPCollection<OldMainMindmapObject>(oldUnit))
                    {
                        var newObj = new MainMindmapObject(newUnit);
                        // UpdateMindmap copies from the old object first, and then Category, Name
                        // and Description are set on top of what it wrote.
                        UpdateMindmap(item, newObj);

                        newObj.Category = item.Category;
                        newObj.Name = item.Name;
                        newObj.Description = item.Description;

                        foreach (var obj in item.Children)
                        {
                            // Children that UpdateChild turns into null are skipped and are not
                            // saved.
                            var newChild = UpdateChild(obj, newUnit);
                            if (newChild != null)
                                ((XPCustomObject)newChild).Save();
                        }

                        newObj.Save();
                    }

                    UpdateSearchItems(oldUnit, newUnit);

                    // With null criteria the first SystemObject found is returned, so at most one
                    // system record is carried over.
                    var existingSystem = oldUnit.FindObject<SystemObject>(null);
                    if (existingSystem != null)
                    {
                        var systemObj = new SystemObject(newUnit);
                        // The Oid is copied, so the new system record keeps the identifier of the
                        // old one.
                        systemObj.Oid = existingSystem.Oid;
                        systemObj.Attempts = existingSystem.Attempts;
                        systemObj.Email = existingSystem.Email;
                        systemObj.LastDate = existingSystem.LastDate;
                        systemObj.TrialPeriod = existingSystem.TrialPeriod;
                        systemObj.Save();
                    }

                    // All objects created above are committed together in this single call.
                    newUnit.CommitChanges();

                    // Both connections are closed and both sessions disposed before File.Delete,
                    // so the old file is no longer held by its session.
                    oldUnit.Connection.Close();
                    oldUnit.Dispose();
                    newUnit.Connection.Close();
                    newUnit.Dispose();

                    // A failed delete is ignored, and the old file stays. The new database now
                    // exists, though, so the check above stops the migration from running again.
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
