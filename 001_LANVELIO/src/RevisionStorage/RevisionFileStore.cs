/*
 * Saves and loads a file's revision list as JSON, in a file named after it with .revt appended;
 * Load gives an empty list when that file is missing.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using static RevisionTracking.RevisionTrackingService;

namespace RevisionStorage
{
    internal static class RevisionFileStore
    {
        /// <summary>
        /// Compact output, with null members left out; JSON members with no matching property are
        /// skipped instead of failing the read.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.None,
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        private static string GetRevisionFilePath(string path)
        {
            return path + ".revt";
        }

        /// <summary>
        /// Keeps a file's revisions beside it (doc.sdlxliff.revt).
        /// </summary>
        public static void Save(string sdlxliffPath, List<RevisionTrackingInfo> revisions)
        {
            Write(GetRevisionFilePath(sdlxliffPath), revisions);
        }

        /// <summary>
        /// The revisions kept beside the file; none when there is no revision file.
        /// </summary>
        public static List<RevisionTrackingInfo> Load(string sdlxliffPath)
        {
            return Read(GetRevisionFilePath(sdlxliffPath));
        }

        public static void Write(string revisionFilePath, List<RevisionTrackingInfo> revisions)
        {
            // Creates the folder first, so writing to a path whose folder does not exist yet
            // succeeds; an existing file is overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(revisionFilePath)));
            File.WriteAllText(revisionFilePath, JsonConvert.SerializeObject(revisions, SerializerSettings));
        }

        public static List<RevisionTrackingInfo> Read(string revisionFilePath)
        {
            // A missing file and a file holding JSON null both give an empty list, never null.
            return File.Exists(revisionFilePath)
                ? JsonConvert.DeserializeObject<List<RevisionTrackingInfo>>(File.ReadAllText(revisionFilePath), SerializerSettings) ?? new List<RevisionTrackingInfo>()
                : new List<RevisionTrackingInfo>();
        }
    }
}
