using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LANVELIO.AI.PrimeTranslate.Services.Analysis;

namespace PrimeTranslate.Client
{
	/// <summary>
	/// The QA pass's calls on the same service client: the term extraction route.
	/// </summary>
	internal partial class PrimeAITranslateClient : ITranslationClient
	{
		private readonly QaServiceConfig qaServiceConfig = new QaServiceConfig();

		public QaServiceConfig GetConfig()
		{
			return qaServiceConfig;
		}

		/// <summary>
		/// Sends the text to the service's extractterms route with the user's API key; an error
		/// answer is thrown with the service's text.
		/// </summary>
		public async Task<ExtractTermsResult> ExtractTermsWithAIAsync(string sourceText, string domains, bool bilingual)
		{
			using (var request = new HttpRequestMessage(HttpMethod.Post, ApiKeyStorage.AiConfigProvider.GetServiceUrl() + "extractterms"))
			{
				request.Headers.Add("X-Api-Key", ApiKeyStorage.AiConfigProvider.GetApiKey() ?? string.Empty);
				request.Content = new StringContent(JsonConvert.SerializeObject(new { SourceText = sourceText, Domains = domains, Bilingual = bilingual }), Encoding.UTF8, "application/json");
				using (HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false))
				{
					string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode)
					{
						throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase + ": " + text);
					}
					return JsonConvert.DeserializeObject<ExtractTermsResult>(ProcessRawText(text));
				}
			}
		}
	}
}
