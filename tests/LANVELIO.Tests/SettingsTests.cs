/*
 * A single test sends page messages straight to the bridge of the composition root under settings
 * of its own, collecting every message the bridge posts back. It then checks the errors, the
 * stored API key, and the service and request URLs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ApiKeyStorage;
using Composition;
using LANVELIO.AI.PrimeTranslate;
using Newtonsoft.Json.Linq;
using Xunit;
using static LANVELIO.Tests.TestSupport;

namespace LANVELIO.Tests
{
    /// <summary>
    /// The API key kept per user, the licence asked when none is (the stand-in refuses), the
    /// service address from a setting.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public async Task KeyIsStoredPerUserTheLicenceRefusesWithoutOneAndTheServiceUrlComesFromTheSetting()
        {
            using (new TestSettings())
            {
                AppState.EnsureInitialized();
                var posted = new List<JObject>();
                System.Action<string> handler = json => posted.Add(JObject.Parse(json));
                // The handler stays attached only for the five messages below and is removed
                // before the assertions.
                AppState.Bridge.PostToPage += handler;

                Assert.Null(AiConfigProvider.GetApiKey());
                await AppState.Bridge.HandlePageMessageAsync("{\"type\":\"getApiKey\",\"payload\":{}}");
                await AppState.Bridge.HandlePageMessageAsync("{\"type\":\"startTranslation\",\"payload\":{}}");
                await AppState.Bridge.HandlePageMessageAsync("{\"type\":\"saveApiKey\",\"payload\":{\"ApiKey\":\"  \"}}");
                await AppState.Bridge.HandlePageMessageAsync("{\"type\":\"saveApiKey\",\"payload\":{\"ApiKey\":\"user-key\"}}");
                await AppState.Bridge.HandlePageMessageAsync("{\"type\":\"getApiKey\",\"payload\":{}}");
                AppState.Bridge.PostToPage -= handler;

                // Three errors, in the order posted: activation is asked for twice before the
                // blank key is refused as invalid.
                Assert.Equal(new[] { PluginResources.str_info_activatefirst, PluginResources.str_info_activatefirst, PluginResources.str_err_invalid_apikey },
                    posted.FindAll(m => (string)m["type"] == "error").ConvertAll(m => (string)m["payload"]["message"]));
                Assert.Equal("user-key", AiConfigProvider.GetStoredApiKey());
                Assert.Equal("user-key", (string)posted.Find(m => (string)m["type"] == "apiKey")["payload"]["ApiKey"]);

                // With nothing saved under the test's key, the service URL falls back to a
                // built-in default.
                Assert.Equal("https://translation-service.example/api/mcblpaid/", AiConfigProvider.GetServiceUrl());
                AiConfigProvider.SaveServiceUrl("http://127.0.0.1:5057/api/mcblpaid/");
                // The request URL is the saved service URL with gpttask appended.
                Assert.Equal("http://127.0.0.1:5057/api/mcblpaid/gpttask", AiConfigProvider.GetRequestUrl());
            }
        }
    }
}
