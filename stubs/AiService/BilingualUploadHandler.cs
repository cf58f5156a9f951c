// Stand-in for the LANVELIO AI web service: the bilingual-file job that GptFileExporter uploads in
// parts to {ServerResponse.LANVELIOAIServerIP}uploadbil/, described by GPTFileDetailsClient and cut
// by FileChunker. Every route needs the header X-Api-Key: <API key> (missing or empty: 401).
//
// POST uploadbil/start                  body: GPTFileDetailsClient as JSON, with "FileHashcode" (MD5 of
//                                       the whole file, 32 hex characters, as GetFileHashcode gives it),
//                                       "TotalParts2Upload" (FileChunker.CountFileParts), "GPTTaskType"
//                                       (GPTTaskTypeEnum as a number) and "UserGlossary" ("source => target" lines)
//     answer: the same JSON with "FileIdOnServer" set and "FileProcessStage": 1 (Uploading)
// POST uploadbil/part?fileid=<id>&index=<i>   body: the bytes of part i (FileChunker.ReadFilePart)
//     parts come in order from 0; every part but the last has the size of part 0, the last is no
//     larger (it may be empty). After the last part the file is reassembled and its MD5 compared
//     with FileHashcode (a mismatch is 400 and the upload starts again from part 0); then the result
//     is built and the answer has "FileProcessStage": 10 (Completed) and "TotalParts2Download".
//     answer: the job's JSON as for start
// GET uploadbil/status?fileid=<id>      answer: the job's JSON
// GET uploadbil/download?fileid=<id>&index=<i>   answer: the bytes of result part i (parts of the
//                                       size of upload part 0), once the job is Completed
// A part out of order or of the wrong size: 400 or 409, plain text; an unknown fileid: 404.
//
// The file is UTF-8 text, one paragraph a line: "source<TAB>target", or "source" alone, whose target
// is the source with the UserGlossary entries put in place (TermPairs). The result is UTF-8 text with
// each paragraph's two sides joined as the GPTTaskType bits say: Paired_TwoColumns a tab,
// Paired_SeparatedBySoftreturn a vertical tab, Paired_SeparatedByCharOnly a space, otherwise a line
// break (Paired_ParaByPara); Paired_TargetPrecedingSource puts the target first. Empty lines stay.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace AiService
{
    internal sealed class BilingualUploadHandler
    {
        /// <summary>
        /// The plug-in's GPTFileProcessingStage, in its order.
        /// </summary>
        private enum FileProcessingStage
        {
            Waiting4Uploading, Uploading, SourceFileUploaded, Uploaded, Processing, Downloading,
            IntermediateDownloaded, PartiallyCompleted, IntermediateUploaded, IntermediateFinalDownloading, Completed,
        }

        /// <summary>
        /// The GPTTaskTypeEnum bits that decide the layout.
        /// </summary>
        private const int PairedTwoColumns = 32, PairedSeparatedByCharOnly = 64, PairedSeparatedBySoftreturn = 128, PairedTargetPrecedingSource = 1024;

        private readonly ConcurrentDictionary<string, UploadJob> jobs = new ConcurrentDictionary<string, UploadJob>();

        private sealed class UploadJob
        {
            public JObject Details;
            public readonly List<byte[]> Parts = new List<byte[]>();
            public byte[] Result;
            public int PartSize;
            public FileProcessingStage Stage
            {
                get => (FileProcessingStage)(int)Details["FileProcessStage"];
                set => Details["FileProcessStage"] = (int)value;
            }
        }

        public JObject Start(JObject details)
        {
            if (!Regex.IsMatch((string)details["FileHashcode"] ?? string.Empty, "^[0-9A-Fa-f]{32}$"))
                throw new ServiceException(400, "FileHashcode must be the file's MD5 as 32 hex characters.");
            if (((int?)details["TotalParts2Upload"] ?? 0) < 1)
                throw new ServiceException(400, "TotalParts2Upload must be at least 1.");
            var job = new UploadJob { Details = details };
            string fileId = Guid.NewGuid().ToString("N");
            details["FileIdOnServer"] = fileId;
            details["TotalParts2Download"] = 0;
            job.Stage = FileProcessingStage.Uploading;
            jobs[fileId] = job;
            return (JObject)details.DeepClone();
        }

        public JObject ReceivePart(string fileId, int index, byte[] part)
        {
            UploadJob job = Find(fileId);
            lock (job)
            {
                int total = (int)job.Details["TotalParts2Upload"];
                if (job.Stage != FileProcessingStage.Uploading)
                    throw new ServiceException(409, "All " + total + " parts of " + fileId + " have arrived already.");
                if (index != job.Parts.Count)
                    throw new ServiceException(409, "Part " + index + " is out of order: part " + job.Parts.Count + " of " + total + " comes next.");
                bool last = index == total - 1;
                if (!last && part.Length == 0)
                    throw new ServiceException(400, "Part " + index + " is empty, but only the last part may be.");
                if (index > 0 && (last ? part.Length > job.Parts[0].Length : part.Length != job.Parts[0].Length))
                    throw new ServiceException(400, "Part " + index + " has " + part.Length + " bytes; part 0 has " + job.Parts[0].Length + ".");
                job.Parts.Add(part);
                if (last)
                    Complete(job);
                return (JObject)job.Details.DeepClone();
            }
        }

        public JObject Status(string fileId)
        {
            UploadJob job = Find(fileId);
            lock (job)
                return (JObject)job.Details.DeepClone();
        }

        public byte[] DownloadPart(string fileId, int index)
        {
            UploadJob job = Find(fileId);
            lock (job)
            {
                if (job.Stage != FileProcessingStage.Completed)
                    throw new ServiceException(409, "The result of " + fileId + " is not ready: its parts have not all arrived.");
                if (index >= (int)job.Details["TotalParts2Download"])
                    throw new ServiceException(400, "The result has " + job.Details["TotalParts2Download"] + " parts; there is no part " + index + ".");
                int start = index * job.PartSize;
                var part = new byte[Math.Min(job.PartSize, job.Result.Length - start)];
                Array.Copy(job.Result, start, part, 0, part.Length);
                return part;
            }
        }

        private UploadJob Find(string fileId)
        {
            if (string.IsNullOrEmpty(fileId) || !jobs.TryGetValue(fileId, out UploadJob job))
                throw new ServiceException(404, "No upload with fileid \"" + fileId + "\".");
            return job;
        }

        private static void Complete(UploadJob job)
        {
            byte[] file = job.Parts.SelectMany(part => part).ToArray();
            string hash;
            using (MD5 md5 = MD5.Create())
                hash = BitConverter.ToString(md5.ComputeHash(file)).Replace("-", "");
            if (!hash.Equals((string)job.Details["FileHashcode"], StringComparison.OrdinalIgnoreCase))
            {
                job.Parts.Clear();
                throw new ServiceException(400, "The parts reassemble to MD5 " + hash + ", not FileHashcode " + job.Details["FileHashcode"] + "; send them again from part 0.");
            }
            job.Result = BuildBilingual(file, job.Details);
            job.PartSize = job.Parts[0].Length > 0 ? job.Parts[0].Length : Math.Max(1, job.Result.Length);
            job.Details["TotalParts2Download"] = Math.Max(1, (job.Result.Length + job.PartSize - 1) / job.PartSize);
            job.Stage = FileProcessingStage.Completed;
        }

        private static byte[] BuildBilingual(byte[] file, JObject details)
        {
            string text;
            using (var reader = new StreamReader(new MemoryStream(file), Encoding.UTF8, true))
                text = reader.ReadToEnd();
            var glossary = new TermPairs();
            glossary.Add((string)details["UserGlossary"], true);
            int taskType = (int?)details["GPTTaskType"] ?? 0;
            string lineBreak = text.Contains("\r\n") ? "\r\n" : "\n";
            string separator = (taskType & PairedTwoColumns) != 0 ? "\t"
                : (taskType & PairedSeparatedBySoftreturn) != 0 ? "\v"
                : (taskType & PairedSeparatedByCharOnly) != 0 ? " "
                : lineBreak;
            IEnumerable<string> paragraphs = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Select(line =>
            {
                if (line.Trim().Length == 0)
                    return line;
                int tab = line.IndexOf('\t');
                string source = tab < 0 ? line : line.Substring(0, tab);
                string target = tab < 0 ? glossary.Apply(line) : line.Substring(tab + 1);
                return (taskType & PairedTargetPrecedingSource) != 0 ? target + separator + source : source + separator + target;
            });
            return new UTF8Encoding(false).GetBytes(string.Join(lineBreak, paragraphs));
        }
    }
}
