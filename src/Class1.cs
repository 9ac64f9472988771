/*
 * Declares an empty public class with no members.
 */
namespace MindmapXtreme.UI
{
    public class Class1
    {
    }
}
