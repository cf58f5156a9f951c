using Newtonsoft.Json;
using static RevisionTracking.RevisionTrackingService;

namespace RevisionStorage
{
    internal static class RevisionFileStore
    {
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        private static string GetRevisionFilePath(string path)
        {
            // Appends to the full path and keeps any existing extension, so doc.sdlxliff becomes
            // doc.sdlxliff.revt.
            return path += ".revt";
        }
    }
}
