/*
 * Maps the current UI culture to one of two resource keys.
 */
using System;
using System.Globalization;

using Sdl.ProjectAutomation.FileBased;

namespace Localization2
{
    internal static class CultureHelper
    {
        // 返回根据当前 UI 语言选择的资源 Key
        public static string GetCultureCode()
        {
            var ci = CultureInfo.CurrentUICulture;
            // The prefix test ignores case, so zh-TW and zh-Hans also give zh-CN, and the
            // invariant culture's empty name gives en-US.
            if (ci != null && ci.Name.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
                return "zh-CN";
            return "en-US";
        }
    }
}
