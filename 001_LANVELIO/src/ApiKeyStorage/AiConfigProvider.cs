using Microsoft.Win32;
using LANVELIO.AI.PrimeTranslate.Models;
using LANVELIO.AI.PrimeTranslate.Services;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

#nullable disable
namespace ApiKeyStorage
{
  internal class AiConfigProvider : AIConfigProviders.IAIConfigProvider
  {
    private static string _cachedValue;
    private static string _serviceBaseUrl;
    public static string RegistryKeyPath;
    public static string RegistryValueName;
    private readonly Diagnostics.ILogger _logger;
    public static List<GPTModleInfo> KnownModels = new List<GPTModleInfo>();

    public AiConfigProvider(Diagnostics.ILogger logger)
    {
      // A logger is mandatory, and a null one fails at construction.
      this._logger = logger ?? throw new ArgumentNullException(nameof (logger));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetStoredApiKey() => (string) null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetServiceUrl() => (string) null;

    /// <summary>
    /// The retry depends on constructing LicenseManager beforehand. That instance is discarded, and
    /// the result may still be null or empty.
    /// </summary>
    public static string GetApiKey()
    {
      string APIKey = QueueMonitor.Instance();
      if (string.IsNullOrEmpty(APIKey))
      {
        new LicenseInterop.LicenseManager();
        APIKey = QueueMonitor.Instance();
      }
      return APIKey;
    }

    public static string GetRequestUrl()
    {
      return InstanceHolder191.Instance(new RequestSigning.RequestSigner());
    }

    /// <summary>
    /// Per-user storage. CreateSubKey opens the path or creates it if missing. A null apiKey makes
    /// SetValue throw.
    /// </summary>
    public static void SaveApiKey(string apiKey)
    {
      RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(RegistryKeyPath);
      registryKey.SetValue(RegistryValueName, (object) apiKey);
      registryKey.Close();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsValidApiKey(string apiKey) => true;

    /// <summary>
    /// Returns a new object each call, so a caller's changes stay local.
    /// </summary>
    public AIConfig GetAIConfig()
    {
      return new AIConfig()
      {
        ModelName = "gpt-4.1-mini",
        Temperature = 0.3,
        MaxCharsPerRequest = 50000
      };
    }

    /// <summary>
    /// The registry path and value name are public and writable, so changing them redirects later
    /// saves.
    /// </summary>
    static AiConfigProvider()
    {
      _cachedValue = string.Empty;
      _serviceBaseUrl = "https://translation-service.example/api/mcblpaid/";
      RegistryKeyPath = "Software\\LANVELIO PrimeTranslate\\API Info";
      RegistryValueName = "apikey";
    }
  }
}
