/// <summary>Stand-in for DevExpress: XtraForm, the splash screen, the MVVM interfaces and XPO, whose database is one file.</summary>
using DevExpress.XtraEditors;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
    }
}

namespace DevExpress.XtraSplashScreen
{
    public class SplashScreenManager
    {
        private static SplashScreenFormBase form;

        public static SplashScreenManager Default { get; } = new SplashScreenManager();

        public bool IsSplashFormVisible => form != null;

        public static void ShowForm(Type type)
        {
            form = (SplashScreenFormBase)Activator.CreateInstance(type);
            form.Show();
            Application.DoEvents();
        }

        public static void CloseForm()
        {
            form.Close();
            form = null;
        }

        /// <summary>
        /// The command is ignored and the argument's text replaces the splash label, whereas
        /// DevExpress passes both to the splash form's ProcessCommand override.
        /// </summary>
        public void SendCommand(Enum command, object argument)
        {
            form.Controls[0].Text = argument.ToString();
            Application.DoEvents();
        }
    }

    public class SplashScreenFormBase : XtraForm
    {
        public SplashScreenFormBase()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label { Dock = DockStyle.Fill, Text = "Loading...", TextAlign = ContentAlignment.MiddleCenter });
        }

        public enum SplashScreenCommand
        {
            Description
        }
    }
}

namespace DevExpress.Mvvm
{
    public interface ISupportParentViewModel
    {
        object ParentViewModel { get; set; }
    }

    public interface ISupportParameter
    {
        object Parameter { get; set; }
    }
}

namespace DevExpress.Xpo
{
    public class Session : IDisposable
    {
        private static readonly Dictionary<string, List<XPCustomObject>> databases = new Dictionary<string, List<XPCustomObject>>();
        private readonly string path;

        public Session(string path)
        {
            this.path = path;
        }

        public Session Connection => this;

        internal List<XPCustomObject> Objects
        {
            get
            {
                if (!databases.TryGetValue(path, out var objects))
                {
                    objects = databases[path] = new List<XPCustomObject>();
                    if (File.Exists(path))
                    {
                        using (var stream = File.OpenRead(path))
                        {
                            objects.AddRange((List<XPCustomObject>)new BinaryFormatter().Deserialize(stream));
                        }
                        objects.ForEach(item => item.Session = this);
                    }
                }
                return objects;
            }
        }

        /// <summary>
        /// The criteria argument is ignored and the first stored object of type T is returned,
        /// unlike XPO, whose FindObject returns only an object matching the criteria.
        /// </summary>
        public T FindObject<T>(object criteria) => Objects.OfType<T>().FirstOrDefault();

        public void CommitTransaction()
        {
            using (var stream = File.Create(path))
            {
                new BinaryFormatter().Serialize(stream, Objects);
            }
        }

        public void Close() => databases.Remove(path);

        public void Dispose() => Close();
    }

    public class UnitOfWork : Session
    {
        public UnitOfWork(string path)
            : base(path)
        {
        }

        public void CommitChanges() => CommitTransaction();
    }

    public class XPCollection<T> : List<T>
    {
        public XPCollection(Session session)
            : base(session.Objects.OfType<T>())
        {
        }
    }

    [Serializable]
    public class XPCustomObject
    {
        public XPCustomObject(Session session)
        {
            Session = session;
        }

        [field: NonSerialized]
        public Session Session { get; internal set; }

        public virtual void Save()
        {
            if (!Session.Objects.Contains(this))
            {
                Session.Objects.Add(this);
            }
        }
    }

    [Serializable]
    public class XPObject : XPCustomObject
    {
        public XPObject(Session session)
            : base(session)
        {
        }

        public int Oid { get; set; }

        public override void Save()
        {
            if (Oid == 0)
            {
                Oid = Session.Objects.OfType<XPObject>().Select(item => item.Oid).DefaultIfEmpty().Max() + 1;
            }
            base.Save();
        }
    }
}
