using Translation.WebPanel;

namespace GptFileExport
{
    internal static class GptFileExporter
    {
        private static string baseUrl = string.Empty;
        private static string accessToken = string.Empty;
        private static string userId = string.Empty;

        /// <summary>
        /// The base URL is rebuilt with "uploadbil/" on every call. The token and user id are
        /// fetched only while blank, so the first non-blank values are kept. This always returns
        /// true.
        /// </summary>
        private static bool Initialize()
        {
            baseUrl = SingletonHolder192.Instance192(WebPanelControl.LastServerResponse) + "uploadbil/";
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                accessToken = InstanceHolder024.Instance();
            }
            if (string.IsNullOrWhiteSpace(userId))
            {
                userId = LineRouter.Instance();
            }
            return true;
        }

        public static string GetApiBaseUrl()
        {
            return KeyVault.Instance();
        }

        public static string GetApiKey()
        {
            return YAxisScale.Instance();
        }

        public static void SaveApiKey(string apiKey)
        {
            InstanceHolder095.Instance(apiKey);
        }

        public static bool IsValidPath(string path)
        {
            return SingletonHolder168.Instance168(path);
        }
    }
}
