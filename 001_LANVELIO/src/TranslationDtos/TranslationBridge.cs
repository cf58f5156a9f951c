/*
 * Routes JSON messages of the form {type, payload} between a WebView2 page and the plug-in's
 * services, in both directions. The constructor fills a table from message name to handler.
 * HandlePageMessageAsync parses an incoming string, finds the handler by its "type" and awaits it;
 * Read turns "payload" into that handler's DTO. It then posts "completed" for any request whose
 * name does not begin with "get", or "error" when any step threw. Every outgoing message, replies
 * and progress alike, goes through Post, which serializes it and raises PostToPage. Some services
 * receive the bridge itself and so can post through it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AIConfigProviders;
using Diagnostics;
using ExportWorkflow;
using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Services.Export;
using LANVELIO.AI.PrimeTranslate.Services.Terms;
using Logging2;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PluginContracts;

namespace TranslationDtos
{
    /// <summary>
    /// Message router between the Files-view page and the plug-in. The page posts a JSON object
    /// {"type": name, "payload": {...}}; the bridge hands the payload to the handler of that name
    /// and posts results and progress back to the page in the same shape.
    /// </summary>
    internal class TranslationBridge
    {
        /// <summary>
        /// Every message name the page and the plug-in exchange, in one place.
        /// </summary>
        public static class MessageNames
        {
            // page -> plug-in
            public const string GetTranslatableFiles = "getTranslatableFiles";
            public const string GetProofreadingFiles = "getProofreadingFiles";
            public const string GetBilingualDocFiles = "getBilingualDocFiles";
            public const string StartTranslation = "startTranslation";
            public const string StartProofreading = "startProofreading";
            public const string RevisedTranslationChange = "revisedTranslationChange";
            public const string RevisedStatusChange = "revisedStatusChange";
            public const string PauseProofreading = "pauseProofreading";
            public const string ResumeProofreading = "resumeProofreading";
            public const string ResetProofreading = "resetProofreading";
            public const string CompleteProofreading = "completeProofreading";
            public const string StartQa = "startQa";
            public const string SegmentStatusChange = "segmentStatusChange";
            public const string SegmentTranslationChange = "segmentTranslationChange";
            public const string TermStatusChange = "termStatusChange";
            public const string TermTranslationChange = "termTranslationChange";
            public const string SyncTermChanges = "syncTermChanges";
            public const string TranslationNorms = "translationNorms";
            public const string ExportResources = "exportResources";
            public const string StartBilingualExport = "startBilingualExport";
            public const string GetAiConfig = "getAiConfig";
            public const string GetRevisions = "getRevisions";
            public const string GetQaData = "getQaData";
            public const string SaveApiKey = "saveApiKey";
            public const string GetApiKey = "getApiKey";
            public const string ConnectServer = "connectServer";
            public const string PickResourceFiles = "pickResourceFiles";
            // plug-in -> page
            public const string TranslatableFiles = "translatableFiles";
            public const string ProofreadingFiles = "proofreadingFiles";
            public const string BilingualDocFiles = "bilingualDocFiles";
            public const string BilingualExportResult = "bilingualExportResult";
            public const string AiConfig = "aiConfig";
            public const string Revisions = "revisions";
            public const string QaData = "qaData";
            /// <summary>
            /// Reply to getApiKey. Its payload property is written as "ApiKey" with a capital A,
            /// because the anonymous object's member name is serialized as it stands; the other
            /// replies use lowercase names.
            /// </summary>
            public const string ApiKey = "apiKey";
            public const string ServerInfo = "serverInfo";
            /// <summary>
            /// Reply to pickResourceFiles. Its payload is a ResourceFilesPayload, so the page
            /// receives "Kind" and "Files" with their C# casing: Kind echoes the request and Files
            /// holds what the task queue returned.
            /// </summary>
            public const string ResourceFiles = "resourceFiles";
            /// <summary>
            /// Sent by ReportProgress with message, progress01 and indeterminate fields.
            /// </summary>
            public const string Progress = "progress";
            /// <summary>
            /// Sent after each handled request whose name does not start with "get", with payload
            /// {request: name}. For example, a finished startQa yields
            /// {"type":"completed","payload":{"request":"startQa"}}.
            /// </summary>
            public const string Completed = "completed";
            /// <summary>
            /// Carries the failed request's name and the exception message. When the incoming text
            /// could not be parsed or had no type, request is null and Post leaves it out of the
            /// JSON.
            /// </summary>
            public const string Error = "error";
        }

        /// <summary>
        /// The project-side handler of the translation page.
        /// </summary>
        internal interface ITranslationHost
        {
            /// <summary>
            /// Receives the page payload as converted by Read, so a message with no payload arrives
            /// as an empty TranslationStartPayload whose Files list is null.
            /// </summary>
            Task StartTranslation(TranslationStartPayload payload);
            Task ReportProgress(string msg, ProgressInfoDto proginfo);
            /// <summary>
            /// Answers getTranslatableFiles; the returned list is posted wrapped as {files: [...]}.
            /// </summary>
            Task<IList<TranslatableFileDto>> GetTranslatableFiles();
            void SetMessageRouter(TranslationBridge router);
        }

        /// <summary>
        /// A file as the pages list it. The page picker fills Path/Name/Id/IsSelected; the project
        /// listing fills FullPath/DisplayName/LastWriteUtc.
        /// </summary>
        internal class TranslatableFileDto
        {
            public string Path { get; set; }
            public string Name { get; set; }
            public string ProjectId { get; set; }
            public int Id { get; set; }
            public bool IsSelected { get; set; }
            public string FullPath { get; set; }
            public string DisplayName { get; set; }
            public DateTime LastWriteUtc { get; set; }
        }

        internal class FileDto
        {
            public string Path { get; set; }
            public string Name { get; set; }
            public DateTime LastWriteUtc { get; set; }
            public bool Selected { get; set; }
        }

        /// <summary>
        /// Newtonsoft fills this from the page's payload, matching JSON property names to these
        /// members without regard to case. Members the page leaves out keep their defaults.
        /// </summary>
        internal class TranslationStartPayload
        {
            public string ProjectDir { get; set; }
            public bool IsSingleFile { get; set; }
            public List<FileDto> Files { get; set; }
            public string SourceLanguageName { get; set; }
            public string TargetLanguageName { get; set; }
        }

        /// <summary>
        /// When ReportProgress gets no instance, it posts progress01 as 0 and indeterminate as
        /// true.
        /// </summary>
        internal class ProgressInfoDto
        {
            public double Progress01 { get; set; }
            public bool Indeterminate { get; set; }
        }

        // The proofreading start carries what the page sends, as the translation start does: the chosen target files.
        internal class ProofreadingStartPayload
        {
            public bool IsSingleFile { get; set; }
            public List<FileDto> Files { get; set; }
        }

        /// <summary>
        /// A revision of the proofreading page (RevisionTrackingInfo), named by its file and segment.
        /// </summary>
        internal class PFRevisedTranslationChangePayload
        {
            /// <summary>
            /// RevisionsOf in the sync handler compares this path to the stored revisions ignoring
            /// case, while SegmentID must match exactly.
            /// </summary>
            public string SdlXliffFilePath { get; set; }
            public string SegmentID { get; set; }
            public string RevisedSegment { get; set; }
        }

        internal class PFRevisedTranslationStatusChangePayload
        {
            public string SdlXliffFilePath { get; set; }
            public string SegmentID { get; set; }
            /// <summary>
            /// Newtonsoft reads an enum from either its numeric value or its member name as a
            /// string, so the page may send either form.
            /// </summary>
            public ItemStatus CurrentStatus { get; set; }
        }

        /// <summary>
        /// A TM match of the QA page (TMMatchItem), named by its file and segment id.
        /// </summary>
        internal class TMSegmentStatusChangePayload
        {
            public string SdlXliffFilePath { get; set; }
            /// <summary>
            /// An integer here, unlike the string SegmentID of the proofreading payloads; the task
            /// queue receives it as given.
            /// </summary>
            public int SegID { get; set; }
            public ItemStatus CurrentStatus { get; set; }
        }

        internal class TMSegmentTranslationChangePayload
        {
            public string SdlXliffFilePath { get; set; }
            public int SegID { get; set; }
            public string Translation { get; set; }
        }

        /// <summary>
        /// A term of the QA page (ExtractedTerm), named by its source term.
        /// </summary>
        internal class TermStatusChangePayload
        {
            /// <summary>
            /// Terms are identified by their source text alone, with no file or segment.
            /// </summary>
            public string Term { get; set; }
            public ItemStatus CurrentStatus { get; set; }
        }

        internal class TermTranslationChangePayload
        {
            public string Term { get; set; }
            public string Translation { get; set; }
        }

        internal class TranslationNormsPayload
        {
            /// <summary>
            /// Both objects go unchanged to the task queue's ApplyTranslationNormsAsync.
            /// </summary>
            public TranslationNorms Norms { get; set; }
            public AIConfig AIConfiguration { get; set; }
        }

        internal class TermChangesPayload
        {
            /// <summary>
            /// Both lists, together with the bridge itself, are handed to the term change sync,
            /// which thereby has a way to post to the page.
            /// </summary>
            public List<TermChangeItem> Changes { get; set; }
            public List<TranslatableFileDto> Files { get; set; }
        }

        internal class ApiKeyPayload
        {
            /// <summary>
            /// SaveApiKeyAsync validates this value as sent, then stores it with surrounding white
            /// space trimmed.
            /// </summary>
            public string ApiKey { get; set; }
        }

        internal class ConnectServerPayload
        {
            /// <summary>
            /// Passed to ConnectServerAsync; whatever it returns is posted back as serverInfo.
            /// </summary>
            public string ServiceUrl { get; set; }
        }

        /// <summary>
        /// The kind of resource files to pick, and the files (chosen ones in the reply).
        /// </summary>
        internal class ResourceFilesPayload
        {
            /// <summary>
            /// Echoed back unchanged in the resourceFiles reply.
            /// </summary>
            public string Kind { get; set; }
            public List<string> Files { get; set; }
        }

        internal class ExportResourcesPayload
        {
            public bool IncludeExpertFiles { get; set; }
            public string TargetPath { get; set; }
        }

        internal class BilingualExportPayload
        {
            /// <summary>
            /// Handed, with Options and the current WebView, to ExportToFileAsync; the string it
            /// returns goes back as bilingualExportResult.
            /// </summary>
            public List<string> FileIds { get; set; }
            public BilingualExportOptions Options { get; set; }
        }

        /// <summary>
        /// The services are stored as given and used only when a route that needs them runs. A
        /// missing one then surfaces as an error message to the page, except the logger, which is
        /// only called through ?. .
        /// </summary>
        private readonly ITranslationHost _translationHost;
        private readonly IProofreadingSync _proofreadingSync;
        private readonly IProjectTaskQueue _taskQueue;
        private readonly IExportWorkflow _exportWorkflow;
        private readonly TermChangeSync.ITermChangeSync _termChangeSync;
        private readonly IAIConfigProvider _aiConfigProvider;
        private readonly ILogger _logger;
        /// <summary>
        /// Maps a message name to its handler. Each handler gets the raw payload token and returns
        /// the task the request waits on.
        /// </summary>
        private readonly Dictionary<string, Func<JToken, Task>> _routes;

        /// <summary>
        /// Raised with each JSON message posted to the page.
        /// </summary>
        public event Action<string> PostToPage;

        /// <summary>
        /// The Files-view browser, for the jobs that render through it.
        /// </summary>
        public WebView2 WebView { get; set; }

        public TranslationBridge(ITranslationHost translationHost, IProofreadingSync proofreadingSync, IProjectTaskQueue taskQueue, IExportWorkflow exportWorkflow, TermChangeSync.ITermChangeSync termChangeSync, IAIConfigProvider aiConfigProvider, ILogger logger)
        {
            _translationHost = translationHost;
            _proofreadingSync = proofreadingSync;
            _taskQueue = taskQueue;
            _exportWorkflow = exportWorkflow;
            _termChangeSync = termChangeSync;
            _aiConfigProvider = aiConfigProvider;
            _logger = logger;
            // Ordinal comparison makes the names case-sensitive, so "StartQa" is not found and is
            // answered with an error. The "get" handlers post their own reply; getRevisions casts
            // the proofreading service to TranslationSyncHandler to reach LoadRevisions.
            // connectServer and pickResourceFiles also post their own replies, but their names
            // lack the "get" prefix, so the page receives a completed message after each reply
            // too.
            _routes = new Dictionary<string, Func<JToken, Task>>(StringComparer.Ordinal)
            {
                [MessageNames.GetTranslatableFiles] = async p => PostFiles(MessageNames.TranslatableFiles, await _translationHost.GetTranslatableFiles()),
                [MessageNames.GetProofreadingFiles] = async p => PostFiles(MessageNames.ProofreadingFiles, await _proofreadingSync.GetTranslatableFilesAsync()),
                [MessageNames.GetBilingualDocFiles] = async p => PostFiles(MessageNames.BilingualDocFiles, await _exportWorkflow.GetTranslatableFilesAsync()),
                [MessageNames.StartTranslation] = p => _translationHost.StartTranslation(Read<TranslationStartPayload>(p)),
                [MessageNames.StartProofreading] = p => _proofreadingSync.ApplyProofreadingStartAsync(Read<ProofreadingStartPayload>(p), this),
                [MessageNames.RevisedTranslationChange] = p => _proofreadingSync.ApplyRevisedTranslationChangeAsync(Read<PFRevisedTranslationChangePayload>(p)),
                [MessageNames.RevisedStatusChange] = p => _proofreadingSync.ApplyRevisedStatusChangeAsync(Read<PFRevisedTranslationStatusChangePayload>(p)),
                [MessageNames.PauseProofreading] = p => _proofreadingSync.PauseSyncAsync(),
                [MessageNames.ResumeProofreading] = p => _proofreadingSync.ResumeSyncAsync(),
                [MessageNames.ResetProofreading] = p => _proofreadingSync.ResetSyncStateAsync(),
                [MessageNames.CompleteProofreading] = p => _proofreadingSync.CompleteSyncAsync(),
                [MessageNames.StartQa] = p => _taskQueue.StartAsync(),
                [MessageNames.SegmentStatusChange] = p => _taskQueue.ApplySegmentStatusChangeAsync(Read<TMSegmentStatusChangePayload>(p)),
                [MessageNames.SegmentTranslationChange] = p => _taskQueue.ApplySegmentTranslationChangeAsync(Read<TMSegmentTranslationChangePayload>(p)),
                [MessageNames.TermStatusChange] = p => _taskQueue.ApplyTermStatusChangeAsync(Read<TermStatusChangePayload>(p)),
                [MessageNames.TermTranslationChange] = p => _taskQueue.ApplyTermTranslationChangeAsync(Read<TermTranslationChangePayload>(p)),
                [MessageNames.SyncTermChanges] = p => SyncTermChangesAsync(Read<TermChangesPayload>(p)),
                [MessageNames.TranslationNorms] = p => ApplyNormsAsync(Read<TranslationNormsPayload>(p)),
                [MessageNames.ExportResources] = p => ExportResourcesAsync(Read<ExportResourcesPayload>(p)),
                [MessageNames.PickResourceFiles] = p => PickResourceFilesAsync(Read<ResourceFilesPayload>(p)),
                [MessageNames.StartBilingualExport] = p => ExportBilingualAsync(Read<BilingualExportPayload>(p)),
                [MessageNames.GetAiConfig] = p => { Post(MessageNames.AiConfig, _aiConfigProvider.GetAIConfig()); return Task.CompletedTask; },
                [MessageNames.GetRevisions] = p => { Post(MessageNames.Revisions, new { revisions = ((TranslationSync.TranslationSyncHandler)_proofreadingSync).LoadRevisions() }); return Task.CompletedTask; },
                [MessageNames.GetQaData] = p => PostQaDataAsync(),
                [MessageNames.SaveApiKey] = p => SaveApiKeyAsync(Read<ApiKeyPayload>(p)),
                [MessageNames.GetApiKey] = p => GetApiKeyAsync(),
                [MessageNames.ConnectServer] = async p => Post(MessageNames.ServerInfo, await ApiKeyStorage.AiConfigProvider.ConnectServerAsync(Read<ConnectServerPayload>(p).ServiceUrl)),
            };
        }

        /// <summary>
        /// The names of the messages the bridge takes from the page.
        /// </summary>
        public IEnumerable<string> Routes => _routes.Keys;

        /// <summary>
        /// Takes one message from the page, as WebView2 hands it over, and runs its handler.
        /// Failures go back to the page as an error message.
        /// </summary>
        public async Task HandlePageMessageAsync(string json)
        {
            // Declared outside the try so the catch can name the request; it stays null if parsing
            // fails.
            string type = null;
            try
            {
                // Throws on text that is not a JSON object. The catch then logs the raw text,
                // since type is still null.
                JObject message = JObject.Parse(json);
                // The explicit cast yields null when "type" is missing or JSON null.
                type = (string)message["type"];
                if (type == null || !_routes.TryGetValue(type, out Func<JToken, Task> route))
                {
                    // An unknown name falls into the catch like any handler failure, so the page
                    // gets an error reply for it.
                    throw new InvalidOperationException("Unknown page message: " + (type ?? json));
                }
                // The payload may be absent; message["payload"] is then null and Read supplies an
                // empty DTO.
                await route(message["payload"]);
                // A "get" request is answered by its own message; every other request is done here.
                if (!type.StartsWith("get", StringComparison.Ordinal))
                {
                    // The prefix check is ordinal on the message name. getQaData gets only its
                    // qaData reply, while startBilingualExport gets bilingualExportResult followed
                    // by completed.
                    Post(MessageNames.Completed, new { request = type });
                }
            }
            catch (Exception ex)
            {
                // Without a logger, the failure is only reported to the page.
                _logger?.Error("Page message " + (type ?? json) + " failed.", ex);
                Post(MessageNames.Error, new { request = type, message = ex.Message });
            }
        }

        /// <summary>
        /// Progress of a running job, for the page's progress bar.
        /// </summary>
        public void ReportProgress(string msg, ProgressInfoDto proginfo)
        {
            // The ?? operators supply defaults when proginfo is null. No info posts progress01 0
            // and indeterminate true, while {Progress01 = 0.4} posts 0.4 and false.
            Post(MessageNames.Progress, new { message = msg, progress01 = proginfo?.Progress01 ?? 0, indeterminate = proginfo?.Indeterminate ?? true });
        }

        public void Post(string type, object payload)
        {
            // NullValueHandling.Ignore drops null members from the output. For example,
            // Post("error", new { request = (string)null, message = "x" }) yields
            // {"type":"error","payload":{"message":"x"}}. With no subscribers to PostToPage, the
            // text is discarded.
            PostToPage?.Invoke(JsonConvert.SerializeObject(new { type, payload }, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
        }

        private void PostFiles(string type, IList<TranslatableFileDto> files)
        {
            // A null list is dropped by Post's null handling, leaving the payload as {}.
            Post(type, new { files });
        }

        private async Task SyncTermChangesAsync(TermChangesPayload payload)
        {
            await _termChangeSync.SyncTermChangesAsync(payload.Changes, payload.Files, this);
        }

        private async Task ApplyNormsAsync(TranslationNormsPayload payload)
        {
            await _taskQueue.ApplyTranslationNormsAsync(payload.Norms, payload.AIConfiguration);
        }

        private Task SaveApiKeyAsync(ApiKeyPayload payload)
        {
            // Validation runs on the untrimmed key. A rejected key throws, and
            // HandlePageMessageAsync turns that into an error message carrying the resource text.
            if (!ApiKeyStorage.AiConfigProvider.IsValidApiKey(payload.ApiKey))
                throw new InvalidOperationException(LANVELIO.AI.PrimeTranslate.PluginResources.str_err_invalid_apikey);
            ApiKeyStorage.AiConfigProvider.SaveApiKey(payload.ApiKey.Trim());
            return Task.CompletedTask;
        }

        /// <summary>
        /// The stored key, or the one the licence places; with neither the user is asked to activate first.
        /// </summary>
        private Task GetApiKeyAsync()
        {
            string apiKey = ApiKeyStorage.AiConfigProvider.GetApiKey();
            // Null and empty both count as missing, and the page gets an error instead of an empty
            // key.
            if (string.IsNullOrEmpty(apiKey))
                throw new InvalidOperationException(LANVELIO.AI.PrimeTranslate.PluginResources.str_info_activatefirst);
            Post(MessageNames.ApiKey, new { ApiKey = apiKey });
            return Task.CompletedTask;
        }

        /// <summary>
        /// The project's current QA data: that of the last QA pass, or the saved one when written since.
        /// </summary>
        private async Task PostQaDataAsync()
        {
            // The queue is reloaded before GetQaData is read, so the reply reflects the reloaded
            // state rather than what was held in memory.
            await _taskQueue.ReloadQueueAsync();
            Post(MessageNames.QaData, new { qaData = _taskQueue.GetQaData() });
        }

        private async Task ExportResourcesAsync(ExportResourcesPayload payload)
        {
            await _taskQueue.ExportResourcesAsync(payload.IncludeExpertFiles, payload.TargetPath);
        }

        private async Task PickResourceFilesAsync(ResourceFilesPayload payload)
        {
            // The requested kind and the files passed in go to the task queue; the reply repeats
            // the kind alongside the list it returns.
            Post(MessageNames.ResourceFiles, new ResourceFilesPayload { Kind = payload.Kind, Files = await _taskQueue.PickResourceFilesAsync(payload.Kind, payload.Files) });
        }

        private async Task ExportBilingualAsync(BilingualExportPayload payload)
        {
            // WebView is passed as currently set, which is null if nothing assigned it.
            string result = await _exportWorkflow.ExportToFileAsync(payload.FileIds, payload.Options, WebView);
            Post(MessageNames.BilingualExportResult, new { result });
        }

        private static T Read<T>(JToken payload) where T : new()
        {
            // A missing or JSON-null payload gives a fresh T, so handlers never receive a null
            // DTO. For example, {"type":"startProofreading"} arrives as a ProofreadingStartPayload
            // with IsSingleFile false and Files null. Any other payload is converted by
            // Newtonsoft, which throws when the token cannot be mapped to T.
            return payload == null || payload.Type == JTokenType.Null ? new T() : payload.ToObject<T>();
        }
    }
}
