namespace IxlaRen.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("IxlaRen.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string Ask_ApplyChanges
        {
            get
            {
                return ResourceManager.GetString("Ask_ApplyChanges", resourceCulture);
            }
        }

        internal static string Ask_CancelChange
        {
            get
            {
                return ResourceManager.GetString("Ask_CancelChange", resourceCulture);
            }
        }

        internal static string Assembly_DispName
        {
            get
            {
                return ResourceManager.GetString("Assembly_DispName", resourceCulture);
            }
        }

        internal static string Assembly_Name
        {
            get
            {
                return ResourceManager.GetString("Assembly_Name", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap img_cancelclose
        {
            get
            {
                object obj = ResourceManager.GetObject("img_cancelclose", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap img_saveclose
        {
            get
            {
                object obj = ResourceManager.GetObject("img_saveclose", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Collections.ArrayList MetricConverterList
        {
            get
            {
                object obj = ResourceManager.GetObject("MetricConverterList", resourceCulture);
                return ((System.Collections.ArrayList)(obj));
            }
        }

        internal static string Msg_ApplyConfig_Failed
        {
            get
            {
                return ResourceManager.GetString("Msg_ApplyConfig_Failed", resourceCulture);
            }
        }

        internal static string Msg_EmptyItem
        {
            get
            {
                return ResourceManager.GetString("Msg_EmptyItem", resourceCulture);
            }
        }

        internal static string Msg_EmptyReplaceRule
        {
            get
            {
                return ResourceManager.GetString("Msg_EmptyReplaceRule", resourceCulture);
            }
        }

        internal static string Msg_IncomplateList
        {
            get
            {
                return ResourceManager.GetString("Msg_IncomplateList", resourceCulture);
            }
        }

        internal static string Msg_InitConfigPage_Failed
        {
            get
            {
                return ResourceManager.GetString("Msg_InitConfigPage_Failed", resourceCulture);
            }
        }

        internal static string Msg_IntersectingSrcParts
        {
            get
            {
                return ResourceManager.GetString("Msg_IntersectingSrcParts", resourceCulture);
            }
        }

        internal static string Msg_InvalidRegex
        {
            get
            {
                return ResourceManager.GetString("Msg_InvalidRegex", resourceCulture);
            }
        }

        internal static string Msg_ListFull
        {
            get
            {
                return ResourceManager.GetString("Msg_ListFull", resourceCulture);
            }
        }

        internal static string Msg_NameConflict
        {
            get
            {
                return ResourceManager.GetString("Msg_NameConflict", resourceCulture);
            }
        }

        internal static string Msg_NoDestFld
        {
            get
            {
                return ResourceManager.GetString("Msg_NoDestFld", resourceCulture);
            }
        }

        internal static string Msg_NoOffsetFld
        {
            get
            {
                return ResourceManager.GetString("Msg_NoOffsetFld", resourceCulture);
            }
        }

        internal static string Msg_NoScaleFld
        {
            get
            {
                return ResourceManager.GetString("Msg_NoScaleFld", resourceCulture);
            }
        }

        internal static string Msg_NoSrcFld
        {
            get
            {
                return ResourceManager.GetString("Msg_NoSrcFld", resourceCulture);
            }
        }

        internal static string Msg_SameItem
        {
            get
            {
                return ResourceManager.GetString("Msg_SameItem", resourceCulture);
            }
        }

        internal static string GALDENIA_DefaultLanguage
        {
            get
            {
                return ResourceManager.GetString("GALDENIA_DefaultLanguage", resourceCulture);
            }
        }

        internal static string GALDENIA_DefaultZhsLanguage
        {
            get
            {
                return ResourceManager.GetString("GALDENIA_DefaultZhsLanguage", resourceCulture);
            }
        }

        internal static string GALDENIA_LanguageAllData
        {
            get
            {
                return ResourceManager.GetString("GALDENIA_LanguageAllData", resourceCulture);
            }
        }

        internal static string str_error_invalid_regex
        {
            get
            {
                return ResourceManager.GetString("str_error_invalid_regex", resourceCulture);
            }
        }

        internal static string str_error_invalid_regexp
        {
            get
            {
                return ResourceManager.GetString("str_error_invalid_regexp", resourceCulture);
            }
        }

        internal static string str_fm_prepost_cancel
        {
            get
            {
                return ResourceManager.GetString("str_fm_prepost_cancel", resourceCulture);
            }
        }

        internal static string str_fm_prepost_emptyregexp
        {
            get
            {
                return ResourceManager.GetString("str_fm_prepost_emptyregexp", resourceCulture);
            }
        }

        internal static string str_fm_prepost_myregexp
        {
            get
            {
                return ResourceManager.GetString("str_fm_prepost_myregexp", resourceCulture);
            }
        }

        internal static string str_fm_prepost_regex_match
        {
            get
            {
                return ResourceManager.GetString("str_fm_prepost_regex_match", resourceCulture);
            }
        }

        internal static string str_fm_prepost_regex_replace
        {
            get
            {
                return ResourceManager.GetString("str_fm_prepost_regex_replace", resourceCulture);
            }
        }

        internal static string str_fm_prepost_save
        {
            get
            {
                return ResourceManager.GetString("str_fm_prepost_save", resourceCulture);
            }
        }

        internal static string str_fm_prepost_saveclose
        {
            get
            {
                return ResourceManager.GetString("str_fm_prepost_saveclose", resourceCulture);
            }
        }

        internal static string str_fm_prepost_saveregexp
        {
            get
            {
                return ResourceManager.GetString("str_fm_prepost_saveregexp", resourceCulture);
            }
        }

        internal static string str_fm_rept_nontrans_addregex
        {
            get
            {
                return ResourceManager.GetString("str_fm_rept_nontrans_addregex", resourceCulture);
            }
        }

        internal static string str_msg_regex_existed
        {
            get
            {
                return ResourceManager.GetString("str_msg_regex_existed", resourceCulture);
            }
        }

        internal static string str_name_addregexpr
        {
            get
            {
                return ResourceManager.GetString("str_name_addregexpr", resourceCulture);
            }
        }

        internal static string str_name_common_regbblocks
        {
            get
            {
                return ResourceManager.GetString("str_name_common_regbblocks", resourceCulture);
            }
        }

        internal static string str_name_error
        {
            get
            {
                return ResourceManager.GetString("str_name_error", resourceCulture);
            }
        }

        internal static string str_name_name
        {
            get
            {
                return ResourceManager.GetString("str_name_name", resourceCulture);
            }
        }

        internal static string str_name_regex
        {
            get
            {
                return ResourceManager.GetString("str_name_regex", resourceCulture);
            }
        }

        internal static string str_regex_itm1
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm1", resourceCulture);
            }
        }

        internal static string str_regex_itm10
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm10", resourceCulture);
            }
        }

        internal static string str_regex_itm11
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm11", resourceCulture);
            }
        }

        internal static string str_regex_itm12
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm12", resourceCulture);
            }
        }

        internal static string str_regex_itm13
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm13", resourceCulture);
            }
        }

        internal static string str_regex_itm14
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm14", resourceCulture);
            }
        }

        internal static string str_regex_itm15
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm15", resourceCulture);
            }
        }

        internal static string str_regex_itm16
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm16", resourceCulture);
            }
        }

        internal static string str_regex_itm17
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm17", resourceCulture);
            }
        }

        internal static string str_regex_itm18
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm18", resourceCulture);
            }
        }

        internal static string str_regex_itm19
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm19", resourceCulture);
            }
        }

        internal static string str_regex_itm2
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm2", resourceCulture);
            }
        }

        internal static string str_regex_itm20
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm20", resourceCulture);
            }
        }

        internal static string str_regex_itm21
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm21", resourceCulture);
            }
        }

        internal static string str_regex_itm22
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm22", resourceCulture);
            }
        }

        internal static string str_regex_itm23
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm23", resourceCulture);
            }
        }

        internal static string str_regex_itm24
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm24", resourceCulture);
            }
        }

        internal static string str_regex_itm25
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm25", resourceCulture);
            }
        }

        internal static string str_regex_itm26
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm26", resourceCulture);
            }
        }

        internal static string str_regex_itm27
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm27", resourceCulture);
            }
        }

        internal static string str_regex_itm28
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm28", resourceCulture);
            }
        }

        internal static string str_regex_itm29
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm29", resourceCulture);
            }
        }

        internal static string str_regex_itm3
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm3", resourceCulture);
            }
        }

        internal static string str_regex_itm30
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm30", resourceCulture);
            }
        }

        internal static string str_regex_itm31
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm31", resourceCulture);
            }
        }

        internal static string str_regex_itm32
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm32", resourceCulture);
            }
        }

        internal static string str_regex_itm4
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm4", resourceCulture);
            }
        }

        internal static string str_regex_itm5
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm5", resourceCulture);
            }
        }

        internal static string str_regex_itm6
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm6", resourceCulture);
            }
        }

        internal static string str_regex_itm7
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm7", resourceCulture);
            }
        }

        internal static string str_regex_itm8
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm8", resourceCulture);
            }
        }

        internal static string str_regex_itm9
        {
            get
            {
                return ResourceManager.GetString("str_regex_itm9", resourceCulture);
            }
        }

        internal static string UI_Caption_ATPreview
        {
            get
            {
                return ResourceManager.GetString("UI_Caption_ATPreview", resourceCulture);
            }
        }

        internal static string UI_Ele_Add
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_Add", resourceCulture);
            }
        }

        internal static string UI_Ele_ATRules
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_ATRules", resourceCulture);
            }
        }

        internal static string UI_Ele_Cancel
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_Cancel", resourceCulture);
            }
        }

        internal static string UI_Ele_Change
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_Change", resourceCulture);
            }
        }

        internal static string UI_Ele_Clear
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_Clear", resourceCulture);
            }
        }

        internal static string UI_Ele_Close
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_Close", resourceCulture);
            }
        }

        internal static string UI_Ele_CustomList
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_CustomList", resourceCulture);
            }
        }

        internal static string UI_Ele_Delete
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_Delete", resourceCulture);
            }
        }

        internal static string UI_Ele_DestField
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_DestField", resourceCulture);
            }
        }

        internal static string UI_Ele_DestOrder
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_DestOrder", resourceCulture);
            }
        }

        internal static string UI_Ele_Edit_NonTrans
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_Edit_NonTrans", resourceCulture);
            }
        }

        internal static string UI_Ele_Example
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_Example", resourceCulture);
            }
        }

        internal static string UI_Ele_MetricConv
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_MetricConv", resourceCulture);
            }
        }

        internal static string UI_Ele_Offset
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_Offset", resourceCulture);
            }
        }

        internal static string UI_Ele_OK
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_OK", resourceCulture);
            }
        }

        internal static string UI_Ele_Preview
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_Preview", resourceCulture);
            }
        }

        internal static string UI_Ele_Scale
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_Scale", resourceCulture);
            }
        }

        internal static string UI_Ele_SourceField
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_SourceField", resourceCulture);
            }
        }

        internal static string UI_Ele_SrcOrder
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_SrcOrder", resourceCulture);
            }
        }

        internal static string UI_Ele_TransPair
        {
            get
            {
                return ResourceManager.GetString("UI_Ele_TransPair", resourceCulture);
            }
        }

        internal static string UI_Tip_AfterAT
        {
            get
            {
                return ResourceManager.GetString("UI_Tip_AfterAT", resourceCulture);
            }
        }

        internal static string UI_Tip_BeforeAT
        {
            get
            {
                return ResourceManager.GetString("UI_Tip_BeforeAT", resourceCulture);
            }
        }

        internal static string UI_Tip_ConvRules
        {
            get
            {
                return ResourceManager.GetString("UI_Tip_ConvRules", resourceCulture);
            }
        }

        internal static string UI_Tip_CustomListItems
        {
            get
            {
                return ResourceManager.GetString("UI_Tip_CustomListItems", resourceCulture);
            }
        }

        internal static string UI_Tip_CustomLists
        {
            get
            {
                return ResourceManager.GetString("UI_Tip_CustomLists", resourceCulture);
            }
        }

        internal static string UI_Tip_DestUnitBefore
        {
            get
            {
                return ResourceManager.GetString("UI_Tip_DestUnitBefore", resourceCulture);
            }
        }

        internal static string UI_Tip_Replace
        {
            get
            {
                return ResourceManager.GetString("UI_Tip_Replace", resourceCulture);
            }
        }

        internal static string UI_Tip_Search
        {
            get
            {
                return ResourceManager.GetString("UI_Tip_Search", resourceCulture);
            }
        }

        internal static string UI_Tip_SrcUnitBefore
        {
            get
            {
                return ResourceManager.GetString("UI_Tip_SrcUnitBefore", resourceCulture);
            }
        }

        internal static string UI_Tip_TransPairs
        {
            get
            {
                return ResourceManager.GetString("UI_Tip_TransPairs", resourceCulture);
            }
        }
    }
}
