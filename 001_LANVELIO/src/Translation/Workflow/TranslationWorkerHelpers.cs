/*
 * Static helpers for the translation workflow. They check the start payload and open its project,
 * load the project's kept terms, and read files' segment pairs as plain text. They also record
 * file-type converter notes and write TM pairs as XML, prepared pairs as a PDF, and matching terms
 * as CSV. ReadSegmentPairs is the shared reader behind GenerateTranslationFile and
 * GetUpdatedTermsFromFile. CustomTerms and Messages are static state: InitializeCustomTerms must
 * run before GetUpdatedTermsFromFile can see a project's terms, and nothing here clears Messages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using BilingualProcessing;
using LANVELIO.AI.PrimeTranslate;
using LANVELIO.AI.PrimeTranslate.Models;
using Newtonsoft.Json;
using ProjectPaths;
using Sdl.FileTypeSupport.Framework.BilingualApi;
using Sdl.FileTypeSupport.Framework.Core.Utilities.IntegrationApi;
using Sdl.ProjectAutomation.FileBased;
using TranslationDtos;

namespace Translation.Workflow
{
    /// <summary>
    /// Checks the translation start and opens the project it names.
    /// </summary>
    internal static class ValidationHelper
    {
        /// <summary>
        /// Throws when the payload, its Files or every selection is missing; otherwise opens the
        /// single project at ProjectDir, so the result always holds exactly one entry.
        /// </summary>
        public static IEnumerable<(FileBasedProject, string)> GetProjects(TranslationBridge.TranslationStartPayload payload)
        {
            if (payload?.Files == null || !payload.Files.Any(f => f.Selected))
            {
                throw new InvalidOperationException(PluginResources.str_error_selectfiles);
            }
            var project = new FileBasedProject(payload.ProjectDir);
            return new List<(FileBasedProject, string)> { (project, project.FilePath) };
        }
    }

    /// <summary>
    /// The project's own terms (the glossary its earlier runs used) and its translations as plain
    /// source/target text.
    /// </summary>
    internal static class ProjectMonolingualTranslationWorker
    {
        /// <summary>
        /// Holds only the terms of the project last passed to InitializeCustomTerms, mapping source
        /// to target.
        /// </summary>
        public static Dictionary<string, string> CustomTerms = new Dictionary<string, string>();

        public static void InitializeCustomTerms(FileBasedProject project)
        {
            string path = ProjectPaths2.GetGlossaryUsedPath(project);
            // Replaced as a whole, never merged; a missing glossary file or a JSON null leaves it
            // empty.
            CustomTerms = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        /// <summary>
        /// The segment pairs of the chosen files' targets, as plain text, become the QA data's
        /// prepared pairs.
        /// </summary>
        public static void GenerateTranslationFile(QAData qaData, FileBasedProject project)
        {
            // Files are matched by file name only, ignoring case, so a chosen C:\a\doc.sdlxliff
            // picks every target file named doc.sdlxliff, in any folder or language.
            var chosen = new HashSet<string>((qaData.UserSelectedTranslatableFiles ?? new List<string>()).Select(Path.GetFileName), StringComparer.OrdinalIgnoreCase);
            // Replaces any earlier list; target files missing on disk are skipped.
            qaData.PreparedSegmentPairsList = project.GetTargetLanguageFiles()
                .Where(f => chosen.Contains(f.Name) && File.Exists(f.LocalFilePath))
                .SelectMany(f => ReadSegmentPairs(f.LocalFilePath)).ToList();
        }

        public static List<KeyValuePair<string, string>> ReadSegmentPairs(string filePath)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            var reader = new BilingualContentProcessor(null, filePath, false, null, null, (ids, info, factory, properties, batch) =>
            {
                // Each pair's Source and Target are taken as their ToString text, and a null
                // target becomes an empty string.
                pairs.AddRange(batch.Select(p => new KeyValuePair<string, string>(p.Source.ToString(), p.Target?.ToString() ?? string.Empty)));
                return System.Threading.Tasks.Task.CompletedTask;
            });
            var converter = DefaultFileTypeManager.CreateInstance(true).GetConverterToDefaultBilingual(filePath, filePath, null);
            converter.AddBilingualProcessor(reader);
            // Parse runs synchronously, and the callback does no asynchronous work, so pairs is
            // complete once Parse returns.
            converter.Parse();
            return pairs;
        }
    }

    /// <summary>
    /// The notes the file-type converter gave about the files of the current run.
    /// </summary>
    internal static class FileTypeMessages
    {
        internal class FileMessage
        {
            public string Code { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string Source { get; set; }
            public string ErrorLevel { get; set; }
            public int LineNumberInFile { get; set; }
            public string FileName { get; set; }
        }

        /// <summary>
        /// Only ever appended to here, so notes from every parsed file collect in this one list.
        /// </summary>
        public static readonly List<FileMessage> Messages = new List<FileMessage>();

        public static void OnMessage(object sender, Sdl.FileTypeSupport.Framework.IntegrationApi.MessageEventArgs e)
        {
            // ErrorLevel is always Note here, and LineNumberInFile is left at 0.
            Messages.Add(new FileMessage { Code = "FileType", Name = Path.GetFileName(e.FilePath), Description = e.Message, Source = sender?.GetType().Name, ErrorLevel = "Note", FileName = e.FilePath });
        }
    }

    /// <summary>
    /// The QA data's TM pairs as translation XML.
    /// </summary>
    internal static class TranslationXmlBuilder
    {
        public static void BuildTranslationXml(QAData qaData)
        {
            // One tu element for each TM unit, with plain source and target; a null TMList gives
            // an empty translations element.
            qaData.xmlTranslText = new XElement("translations", (qaData.TMList ?? new List<Sdl.LanguagePlatform.TranslationMemory.TranslationUnit>())
                .Select(tu => new XElement("tu", new XElement("source", tu.SourceSegment.ToPlain()), new XElement("target", tu.TargetSegment.ToPlain())))).ToString();
        }
    }

    /// <summary>
    /// Writes the prepared segment pairs of a file as a PDF table of text lines beside the
    /// project's other LANVELIO AI files, all pairs or the first tablesegmentcap of them.
    /// </summary>
    internal static class PdfConversionService
    {
        public static string CreatePdf(FileBasedProject project, QAData qaData, string filePath, bool considerSegmentCap)
        {
            IEnumerable<KeyValuePair<string, string>> pairs = qaData.PreparedSegmentPairsList ?? new List<KeyValuePair<string, string>>();
            // A cap of zero or less means no cap, even when considerSegmentCap is set.
            if (considerSegmentCap && qaData.tablesegmentcap > 0)
            {
                pairs = pairs.Take(qaData.tablesegmentcap);
            }
            // The .cap.pdf suffix keeps a capped table from overwriting the full table of the same
            // file.
            string pdfPath = Path.Combine(ProjectPaths2.GetAppDataFolder(project), Path.GetFileName(filePath) + (considerSegmentCap ? ".cap.pdf" : ".pdf"));
            // Each pair becomes three lines (source, target, then a blank separator), so 50 pairs
            // give 150 lines.
            WritePdf(pdfPath, pairs.SelectMany(p => new[] { p.Key, p.Value, string.Empty }).ToList());
            return pdfPath;
        }

        private static void WritePdf(string path, List<string> lines)
        {
            const int linesPerPage = 60;
            // Ceiling division into 60-line pages, with at least one page: 150 lines give
            // (150+59)/60 = 3 pages, and 0 lines give one empty page.
            var pages = Enumerable.Range(0, Math.Max(1, (lines.Count + linesPerPage - 1) / linesPerPage)).Select(i => lines.Skip(i * linesPerPage).Take(linesPerPage)).ToList();
            // Object numbers are list positions plus one: 1 is the catalog, 2 the page tree
            // (filled in once its kids are known), 3 the Helvetica font.
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>" };
            var kids = new List<string>();
            foreach (var page in pages)
            {
                // Text starts 40pt from the left and 800pt up, with 12pt leading. Backslashes are
                // escaped before parentheses so the escapes added for parentheses are not doubled.
                string content = "BT /F1 10 Tf 12 TL 40 800 Td " + string.Concat(page.Select(l => "(" + l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T* ")) + "ET";
                // Length counts Windows-1252 bytes, the same encoding the file is written in.
                objects.Add("<< /Length " + Encoding.GetEncoding(1252).GetByteCount(content) + " >>\nstream\n" + content + "\nendstream");
                // Once the content stream is added, objects.Count equals its object number; on the
                // first page the content is object 4 and the page object 5.
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (objects.Count) + " 0 R >>");
                kids.Add(objects.Count + " 0 R");
            }
            // Filled only now, when every page reference exists.
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids) + "] /Count " + kids.Count + " >>";
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                // Each object's byte offset is measured before the object is appended, giving the
                // positions the xref table lists.
                offsets.Add(Encoding.GetEncoding(1252).GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = Encoding.GetEncoding(1252).GetByteCount(pdf.ToString());
            // Entry 0 is the free-list head, so Size is the object count plus one.
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            // Ten-digit zero-padded offsets with generation 00000, in object order.
            offsets.ForEach(o => pdf.Append(o.ToString("D10")).Append(" 00000 n \n"));
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            File.WriteAllBytes(path, Encoding.GetEncoding(1252).GetBytes(pdf.ToString()));
        }
    }

    /// <summary>
    /// The project's terms that occur in a file, saved as a table (CSV) for the vendor.
    /// </summary>
    internal static class TerminologyProcessorHelper
    {
        public static string GetUpdatedTermsFromFile(string filePath, string vendor)
        {
            // Only source texts are searched, joined by newlines, so a term cannot match across
            // two segments unless it contains a newline.
            string sourceText = string.Join("\n", ProjectMonolingualTranslationWorker.ReadSegmentPairs(filePath).Select(p => p.Key));
            var rows = ProjectMonolingualTranslationWorker.CustomTerms
                .Where(t => sourceText.IndexOf(t.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(t => "\"" + t.Key.Replace("\"", "\"\"") + "\",\"" + t.Value.Replace("\"", "\"\"") + "\"");
            // doc.sdlxliff with vendor v becomes doc.v.terms.csv, and with no vendor it becomes
            // doc.terms.csv.
            string csvPath = Path.ChangeExtension(filePath, (string.IsNullOrEmpty(vendor) ? "" : vendor + ".") + "terms.csv");
            // UTF-8 with a byte-order mark; the header row is written even when no term matches.
            File.WriteAllLines(csvPath, new[] { "Source,Target" }.Concat(rows), new UTF8Encoding(true));
            return csvPath;
        }
    }
}
