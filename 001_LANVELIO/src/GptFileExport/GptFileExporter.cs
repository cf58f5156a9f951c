/*
 * Uploads a file to a remote processing service in parts, follows the job's stage, and downloads
 * the result in parts. The three job methods (upload, status, download) each call Initialize
 * first, which sets the shared static base URL, API key and user name. They pass a
 * GPTFileDetailsClient that they update from the service's answers. Every request goes through
 * SendRequestAsync, which adds the API key header and throws on a non-success status; SendAsync
 * reads the JSON answer back into the job type.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ApiKeyStorage;
using FileChunks;
using LANVELIO.AI.PrimeTranslate.Services.Export;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Translation.WebPanel;

namespace GptFileExport
{
    internal static class GptFileExporter
    {
        private static string baseUrl = string.Empty;
        private static string accessToken = string.Empty;
        private static string userId = string.Empty;
        /// <summary>
        /// One client is shared by every request of the class.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        /// <summary>
        /// The size of the parts a file goes up in (the last part may be smaller or empty).
        /// </summary>
        public static int PartSize = 256 * 1024;

        private static bool Initialize()
        {
            // The base URL is worked out again on every call, so a newer server address in the
            // panel's last response is used; without one, the configured service URL is used.
            baseUrl = (WebPanelControl.LastServerResponse?.LANVELIOAIServerIP ?? AiConfigProvider.GetServiceUrl()) + "uploadbil/";
            // Once a key is held it is kept for the life of the process; only a blank key is read
            // again from the configuration.
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                accessToken = AiConfigProvider.GetApiKey();
            }
            if (string.IsNullOrWhiteSpace(userId))
            {
                userId = Environment.UserName;
            }
            return true;
        }

        public static string GetApiBaseUrl()
        {
            return AiConfigProvider.GetServiceUrl();
        }

        public static string GetApiKey()
        {
            return AiConfigProvider.GetApiKey();
        }

        public static void SaveApiKey(string apiKey)
        {
            AiConfigProvider.SaveApiKey(apiKey);
        }

        public static bool IsValidPath(string path)
        {
            // Only the characters are checked: the path need not exist.
            return !string.IsNullOrWhiteSpace(path) && path.IndexOfAny(System.IO.Path.GetInvalidPathChars()) < 0;
        }

        /// <summary>
        /// Uploads a file for the job in parts of PartSize: the job first, which the service answers
        /// with its file id, then each part in order. The parts are checked against the file before
        /// they go; the service checks them against the job's hash.
        /// </summary>
        public static async Task UploadFileAsync(GPTFileDetailsClient job, string filePath)
        {
            Initialize();
            // Reads every part before any request. For example, with PartSize 262144 and a
            // 600000-byte file in 3 parts, the parts are 262144, 262144 and 75712 bytes.
            var parts = Enumerable.Range(0, job.TotalParts2Upload).Select(i => FileChunker.ReadFilePart(filePath, i, PartSize)).ToList();
            if (!FileChunker.ValidateParts(filePath, parts))
                throw new InvalidOperationException("The parts of " + filePath + " do not make up the file.");
            // The job goes as its own JSON, with GPTInstructions replaced by the final
            // instructions to send.
            JObject details = JObject.FromObject(job);
            details["GPTInstructions"] = job.FinalGPTInstructions2Send;
            job.FileProcessStage = GPTFileProcessingStage.Uploading;
            // The file id in this answer is put into the route of every later call for this job.
            GPTFileDetailsClient answer = await SendAsync(HttpMethod.Post, "start", new StringContent(details.ToString(), Encoding.UTF8, "application/json"));
            job.FileIdOnServer = answer.FileIdOnServer;
            for (int i = 0; i < parts.Count; i++)
            {
                answer = await SendAsync(HttpMethod.Post, "part?fileid=" + job.FileIdOnServer + "&index=" + i, new ByteArrayContent(parts[i]));
                // A part is marked only after its request succeeds, because a failed request
                // throws first; UploadedPartsStat needs an entry at each part index.
                job.UploadedPartsStat[i] = true;
            }
            // Stage and download count come from the answer to the last part, or from the start
            // answer if there were no parts.
            job.FileProcessStage = answer.FileProcessStage;
            job.TotalParts2Download = answer.TotalParts2Download;
        }

        /// <summary>
        /// Asks the service how far the job has come.
        /// </summary>
        public static async Task RefreshStatusAsync(GPTFileDetailsClient job)
        {
            Initialize();
            GPTFileDetailsClient answer = await SendAsync(HttpMethod.Get, "status?fileid=" + job.FileIdOnServer, null);
            job.FileProcessStage = answer.FileProcessStage;
            job.TotalParts2Download = answer.TotalParts2Download;
        }

        /// <summary>
        /// Downloads the result of a completed job, part by part, into its processed file.
        /// </summary>
        public static async Task DownloadResultAsync(GPTFileDetailsClient job)
        {
            Initialize();
            job.FileProcessStage = GPTFileProcessingStage.Downloading;
            // Cleared so that a repeated download does not append to parts from an earlier
            // attempt.
            job.DownloadedPartsStat.Clear();
            for (int i = 0; i < job.TotalParts2Download; i++)
            {
                using (HttpResponseMessage response = await SendRequestAsync(HttpMethod.Get, "download?fileid=" + job.FileIdOnServer + "&index=" + i, null))
                    job.DownloadedPartsStat.Add(await response.Content.ReadAsByteArrayAsync());
            }
            // Parts are joined in index order, and any existing processed file is overwritten.
            System.IO.File.WriteAllBytes(job.ProcessedFilePath, job.DownloadedPartsStat.SelectMany(part => part).ToArray());
            // If any part fails, the stage stays at Downloading and no file is written.
            job.FileProcessStage = GPTFileProcessingStage.Completed;
        }

        private static async Task<GPTFileDetailsClient> SendAsync(HttpMethod method, string route, HttpContent content)
        {
            using (HttpResponseMessage response = await SendRequestAsync(method, route, content))
                return JsonConvert.DeserializeObject<GPTFileDetailsClient>(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// An error answer is thrown with the service's text.
        /// </summary>
        private static async Task<HttpResponseMessage> SendRequestAsync(HttpMethod method, string route, HttpContent content)
        {
            // The request is disposed here, but a successful response is not: the caller owns it
            // and must dispose it.
            using (var request = new HttpRequestMessage(method, baseUrl + route) { Content = content })
            {
                request.Headers.Add("X-Api-Key", accessToken ?? string.Empty);
                HttpResponseMessage response = await httpClient.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                {
                    string text = await response.Content.ReadAsStringAsync();
                    response.Dispose();
                    // The message reads, for example, "404 Not Found: " followed by the service's
                    // text.
                    throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase + ": " + text);
                }
                return response;
            }
        }
    }
}
