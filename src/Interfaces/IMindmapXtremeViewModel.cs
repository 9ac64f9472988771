/*
 * Declares no members, so implementing it adds no obligations.
 */
namespace MindmapXtreme.UI.Interfaces
{
    public interface IMindmapXtremeViewModel
    {
    }
}
