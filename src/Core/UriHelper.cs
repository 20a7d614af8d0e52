/*
 * Joins a base address and a path segment with exactly one slash between them.
 */
namespace Melnovo.Connect.Sdk.Core
{
    public static class UriHelper
    {
        public static string AppendPathSegment(string uri, string segment)
        {
            return uri.TrimEnd('/') + "/" + segment.TrimStart('/');
        }
    }
}
