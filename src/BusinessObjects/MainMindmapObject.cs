/*
 * Serializable diagram record tied to a session; it adds no members, and the Name it inherits from
 * DiagramObject serves IMainObject.
 */
using DevExpress.Xpo;
using QuabeRa.Diagram.Core.BusinessObjects;
using QuabeRa.ModuleBase.BusinessObjects;
using QuabeRa.ModuleBase.Interfaces;
using System;

namespace MindmapXtreme.UI.BusinessObjects
{
    [Serializable]
    public class MainMindmapObject : DiagramObject, IMainObject, IModuleViewModelObject
    {
        public MainMindmapObject(Session session)
            : base(session)
        {
        }
    }
}
