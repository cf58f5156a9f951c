namespace IxlaRen.AutoTranslators
{
    /// <summary>
    /// Catcher marks that MetricConverter puts around the "$n" spacing group of its replacement
    /// pattern, so that the group number cannot run into the digits of the converted value.
    /// AutoTranslationHandler_Impl.doMetricConversion removes them (U+E000) from the result.
    /// </summary>
    public static class CatcherMarks
    {
        public const string RS_AUTOTRANSLATE_CATCHER_PRE = "\uE000";
        public const string RS_AUTOTRANSLATE_CATCHER_POST = "\uE000";
    }
}
