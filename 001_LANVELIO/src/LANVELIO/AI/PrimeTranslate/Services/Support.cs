/*
 * Property-only classes with no logic: ServerResponse groups a server address string, a list of
 * GPTModleInfo entries and one WebViews record. Unset references stay null and Version stays 0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace LANVELIO.AI.PrimeTranslate.Services
{
    internal class ServerResponse
    {
        public string LANVELIOAIServerIP { get; set; }
        public List<GPTModleInfo> AIModels { get; set; }
        public WebViews LatestWebViews { get; set; }

    }

    internal class WebViews
    {
        public int Version { get; set; }
        public string Web_zhCHS { get; set; }
        public string Web_Eng { get; set; }
    }

    internal class GPTModleInfo
    {
        public string ModelName { get; set; }
        public bool IsThinkingModel { get; set; }
    }
}
