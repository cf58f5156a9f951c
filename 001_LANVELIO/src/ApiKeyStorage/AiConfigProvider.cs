/*
 * Stores the API key and the service address as strings under one registry key of the current
 * user, and connects to the service. Both values are read through ReadSetting. The address falls
 * back to the built-in default, and endpoint names are appended to it directly, so it must end
 * with a slash. ConnectServerAsync saves a new address, then fetches the service information into
 * the static KnownModels list and the web panel.
 */
using Microsoft.Win32;
using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Services;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

#nullable disable
namespace ApiKeyStorage
{
  internal class AiConfigProvider : AIConfigProviders.IAIConfigProvider
  {
    private static string _cachedValue;
    private static string _serviceBaseUrl;
    /// <summary>
    /// Assigned in the static constructor along with the API key's value name. Because they are
    /// public static, changing them redirects every later read and write.
    /// </summary>
    public static string RegistryKeyPath;
    public static string RegistryValueName;
    public static string ServiceUrlValueName = "serviceurl";
    private readonly Diagnostics.ILogger _logger;
    public static List<GPTModleInfo> KnownModels = new List<GPTModleInfo>();

    public AiConfigProvider(Diagnostics.ILogger logger)
    {
      this._logger = logger ?? throw new ArgumentNullException(nameof (logger));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetStoredApiKey() => ReadSetting(RegistryValueName);

    /// <summary>
    /// The service address from the user's setting; the address written in the code is the default.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetServiceUrl()
    {
      string url = ReadSetting(ServiceUrlValueName);
      return string.IsNullOrWhiteSpace(url) ? _serviceBaseUrl : url;
    }

    public static void SaveServiceUrl(string serviceUrl)
    {
      // CreateSubKey opens the key or creates it when it is absent, so saving also works when
      // nothing has been stored yet.
      RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(RegistryKeyPath);
      registryKey.SetValue(ServiceUrlValueName, serviceUrl);
      registryKey.Close();
    }

    private static string ReadSetting(string valueName)
    {
      // OpenSubKey returns null when the key does not exist, and the as-cast turns a value of
      // another registry type into null, so callers must expect null.
      using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
        return registryKey?.GetValue(valueName) as string;
    }

    public static string GetApiKey()
    {
      string APIKey = GetStoredApiKey();
      if (string.IsNullOrEmpty(APIKey))
      {
        // The instance is only constructed and never kept. The key is then read again, and the
        // result can still be null or empty, which RequireApiKey reports.
        new LicenseInterop.LicenseManager();
        APIKey = GetStoredApiKey();
      }
      return APIKey;
    }

    public static string GetRequestUrl()
    {
      return GetServiceUrl() + "gpttask";
    }

    public static void SaveApiKey(string apiKey)
    {
      RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(RegistryKeyPath);
      registryKey.SetValue(RegistryValueName, apiKey);
      registryKey.Close();
    }

    /// <summary>
    /// Stores the service address as the user's setting and asks the service for its information;
    /// its model list becomes KnownModels.
    /// </summary>
    public static async Task<ServerResponse> ConnectServerAsync(string serviceUrl)
    {
      // A blank argument keeps the stored address. Otherwise a slash is added when it is missing,
      // so an address ending in api is saved as api/ and the request goes to api/serverinfo.
      if (!string.IsNullOrWhiteSpace(serviceUrl))
        SaveServiceUrl(serviceUrl.EndsWith("/") ? serviceUrl : serviceUrl + "/");
      using (HttpClient httpClient = new HttpClient())
      {
        HttpResponseMessage response = await httpClient.GetAsync(GetServiceUrl() + "serverinfo");
        string text = await response.Content.ReadAsStringAsync();
        // The new address is already saved at this point, but KnownModels and the web panel stay
        // unchanged. The response body becomes the exception message.
        if (!response.IsSuccessStatusCode)
          throw new InvalidOperationException(text);
        ServerResponse serverResponse = JsonConvert.DeserializeObject<ServerResponse>(text);
        // A response without a model list leaves an empty list, not null.
        KnownModels = serverResponse.AIModels ?? new List<GPTModleInfo>();
        Translation.WebPanel.WebPanelControl.LastServerResponse = serverResponse;
        return serverResponse;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsValidApiKey(string apiKey) => !string.IsNullOrWhiteSpace(apiKey);

    /// <summary>
    /// A job of the service needs the user's API key: without one the user is asked to activate
    /// first (the licence is asked when none is stored).
    /// </summary>
    public static void RequireApiKey()
    {
      string apiKey = GetApiKey();
      if (string.IsNullOrEmpty(apiKey))
        throw new InvalidOperationException(LANVELIO.AI.PrimeTranslate.PluginResources.str_info_activatefirst);
      // Only a non-empty key reaches this check, so it rejects keys made of whitespace alone.
      if (!IsValidApiKey(apiKey))
        throw new InvalidOperationException(LANVELIO.AI.PrimeTranslate.PluginResources.str_err_invalid_apikey);
    }

    public AIConfig GetAIConfig()
    {
      return new AIConfig()
      {
        ModelName = "gpt-4.1-mini",
        Temperature = 0.3,
        MaxCharsPerRequest = 50000
      };
    }

    static AiConfigProvider()
    {
      _cachedValue = string.Empty;
      _serviceBaseUrl = "https://translation-service.example/api/mcblpaid/";
      RegistryKeyPath = "Software\\LANVELIO PrimeTranslate\\API Info";
      RegistryValueName = "apikey";
    }
  }
}
