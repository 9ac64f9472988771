/// <summary>Stand-in for Telerik's diagram control (a renderer): it only holds the documents of the open mindmap.</summary>
using System.Collections;

namespace Telerik.Windows.Controls
{
    public class RadDiagram
    {
        public IList Items { get; set; }
    }
}
