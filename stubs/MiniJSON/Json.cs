// Stand-in for MiniJSON: the game names the namespace in using directives and calls none of its members.
namespace MiniJSON
{
    internal static class MiniJSONNamespace { }
}
