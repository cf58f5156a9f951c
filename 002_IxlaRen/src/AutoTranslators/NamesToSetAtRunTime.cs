/*
 * Holds only string constants that are matched by name against the *_Impl types, so renaming such
 * a type or member needs the same rename here or the string stops matching. The *_Clsname values
 * are full names including the namespace; every other value is a bare member name that only means
 * something together with the class its prefix points to. Being const, each value is compiled into
 * the code that reads it.
 */
namespace IxlaRen.AutoTranslators
{
    /// <summary>
    /// Class and member names that the reflection wrappers (AutoTranslationHandler,
    /// AutoTranslationData, AutoTranslationResourceHandler, NonTranslatableResourceHandler,
    /// NonTranslationHandler, NumberRecognizer) bind to. Each value is the name of the
    /// matching type or member of the *_Impl classes in this namespace.
    /// </summary>
    public static class NamesToSetAtRunTime
    {
        /// <summary>
        /// g56 and g57 are both class names; the members of each follow further down.
        /// </summary>
        public const string g56_AutoTransHandler_Clsname = "IxlaRen.AutoTranslators.AutoTranslationHandler_Impl";
        public const string g57_AutoTransData_Clsname = "IxlaRen.AutoTranslators.AutoTranslationData_Impl";
        /// <summary>
        /// g58 to g72 belong to the class named in g57: g58 to g68 are properties, g69 to g72
        /// methods.
        /// </summary>
        public const string g58_AutoTransData_prop_atlist = "AutoTranslateList";
        public const string g59_AutoTransData_prop_dtpatt = "Current_DateTime_Patterns";
        public const string g60_AutoTransData_prop_regextype = "Current_RegExpression_Type";
        public const string g61_AutoTransData_prop_srcci = "Current_Source_Culture";
        public const string g62_AutoTransData_prop_tgtci = "Current_Target_Culture";
        public const string g63_AutoTransData_prop_data = "Data";
        public const string g64_AutoTransData_prop_mtrlist = "MetricsConverterList";
        public const string g65_AutoTransData_prop_regext = "RegexExtensionNames";
        public const string g66_AutoTransData_prop_tmstamp = "Timestamp";
        public const string g67_AutoTransData_prop_transdest = "TranslationDest";
        public const string g68_AutoTransData_prop_transsrc = "TranslationSource";
        public const string g69_AutoTransData_mtd_creatdefdata = "CreateDefaultData";
        public const string g70_AutoTransData_mtd_createtestdata = "CreateTestData";
        public const string g71_AutoTransData_mtd_loaddefdata = "LoadDefaultDateTimeData";
        public const string g72_AutoTransData_mtd_loaddefmtrcdata = "LoadDefaultMetricConversionData";
        /// <summary>
        /// g73 to g79 name properties and methods of the handler class from g56, not of the data
        /// class above them, so the numbering does not keep each class's members together.
        /// </summary>
        public const string g73_AutoTransHdlr_prop_atdata = "AutoTranslationData";
        public const string g74_AutoTransHdlr_prop_regexop = "RegexOptions";
        public const string g75_AutoTransHdlr_prop_ruleproc = "RulePreprocesser";
        public const string g76_AutoTransHdlr_mtd_lookup = "Lookup";
        public const string g77_AutoTransHdlr_mtd_lookuppreview = "LookupForPreview";
        public const string g78_AutoTransHdlr_mtd_updateregex = "UpdateRegexList";
        public const string g79_AutoTransHdlr_prop_strvalidated = "StringBeingValidated";
        /// <summary>
        /// From here on each class name is followed directly by its own members; g87 lists none.
        /// </summary>
        public const string g80_AutoTransResHandler_Clsname = "IxlaRen.AutoTranslators.AutoTranslationResourceHandler_Impl";
        public const string g81_AutoTransResHandler_mtd_load = "LoadDataContent";
        public const string g82_AutoTransResHandler_mtd_save = "SaveDataContent";
        public const string g83_AutoTransResHandler_mtd_createdef = "CreateDefaultResourceObject";
        public const string g84_NonTransResHandler_Clsname = "IxlaRen.AutoTranslators.NonTranslatableResourceHandler_Impl";
        public const string g85_NonTransResHandler_mtd_apply = "ApplyChanges";
        public const string g86_NonTransResHandler_mtd_createempty = "CreateEmptyResourceObject";
        public const string g87_NonTransHandler_Clsname = "IxlaRen.AutoTranslators.NonTranslationHandler_Impl";
        public const string g88_NumRcg_Clsname = "IxlaRen.AutoTranslators.NumberRecognizer_Impl";
        /// <summary>
        /// g89 is a property of the class in g88.
        /// </summary>
        public const string g89_NumRcg_prop_tgtNumSettings = "TargetNumberSettings";
    }
}
