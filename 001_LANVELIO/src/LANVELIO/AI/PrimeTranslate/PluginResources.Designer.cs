namespace LANVELIO.AI.PrimeTranslate {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class PluginResources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal PluginResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LANVELIO.AI.PrimeTranslate.PluginResources", typeof(PluginResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static global::System.Drawing.Icon chatgpt {
            get {
                object obj = ResourceManager.GetObject("chatgpt", resourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        internal static string Plugin_Description {
            get {
                return ResourceManager.GetString("Plugin_Description", resourceCulture);
            }
        }
        
        internal static string Plugin_Name {
            get {
                return ResourceManager.GetString("Plugin_Name", resourceCulture);
            }
        }
        
        internal static string Plugin_NiceName {
            get {
                return ResourceManager.GetString("Plugin_NiceName", resourceCulture);
            }
        }
        
        internal static string Plugin_Tooltip {
            get {
                return ResourceManager.GetString("Plugin_Tooltip", resourceCulture);
            }
        }
        
        internal static string LANVELIO_AI_PrimeTranslate_FilesView {
            get {
                return ResourceManager.GetString("LANVELIO_AI_PrimeTranslate_FilesView", resourceCulture);
            }
        }
        
        internal static string LANVELIO_AI_PrimeTranslate_FilesView_Desc {
            get {
                return ResourceManager.GetString("LANVELIO_AI_PrimeTranslate_FilesView_Desc", resourceCulture);
            }
        }
        
        internal static string LANVELIO_PRIMETRANS_EDITORPANE_Desc {
            get {
                return ResourceManager.GetString("LANVELIO_PRIMETRANS_EDITORPANE_Desc", resourceCulture);
            }
        }
        
        internal static string LANVELIO_PRIMETRANS_EDITORPANE_Name {
            get {
                return ResourceManager.GetString("LANVELIO_PRIMETRANS_EDITORPANE_Name", resourceCulture);
            }
        }
        
        internal static string str_err_building_expert {
            get {
                return ResourceManager.GetString("str_err_building_expert", resourceCulture);
            }
        }
        
        internal static string str_err_fileinprocess {
            get {
                return ResourceManager.GetString("str_err_fileinprocess", resourceCulture);
            }
        }
        
        internal static string str_err_invalid_apikey {
            get {
                return ResourceManager.GetString("str_err_invalid_apikey", resourceCulture);
            }
        }
        
        internal static string str_err_noexpertfile {
            get {
                return ResourceManager.GetString("str_err_noexpertfile", resourceCulture);
            }
        }
        
        internal static string str_err_sameformat {
            get {
                return ResourceManager.GetString("str_err_sameformat", resourceCulture);
            }
        }
        
        internal static string str_error_invalid_uri {
            get {
                return ResourceManager.GetString("str_error_invalid_uri", resourceCulture);
            }
        }
        
        internal static string str_error_selectfiles {
            get {
                return ResourceManager.GetString("str_error_selectfiles", resourceCulture);
            }
        }
        
        internal static string str_fmt_allfilescompleted {
            get {
                return ResourceManager.GetString("str_fmt_allfilescompleted", resourceCulture);
            }
        }
        
        internal static string str_fmt_applyrevisions2file {
            get {
                return ResourceManager.GetString("str_fmt_applyrevisions2file", resourceCulture);
            }
        }
        
        internal static string str_fmt_applyrevsionsbatch {
            get {
                return ResourceManager.GetString("str_fmt_applyrevsionsbatch", resourceCulture);
            }
        }
        
        internal static string str_fmt_batchcompleted {
            get {
                return ResourceManager.GetString("str_fmt_batchcompleted", resourceCulture);
            }
        }
        
        internal static string str_fmt_filecompleted {
            get {
                return ResourceManager.GetString("str_fmt_filecompleted", resourceCulture);
            }
        }
        
        internal static string str_fmt_genbildoc {
            get {
                return ResourceManager.GetString("str_fmt_genbildoc", resourceCulture);
            }
        }
        
        internal static string str_fmt_proofreadfile {
            get {
                return ResourceManager.GetString("str_fmt_proofreadfile", resourceCulture);
            }
        }
        
        internal static string str_fmt_proofreadingbatch {
            get {
                return ResourceManager.GetString("str_fmt_proofreadingbatch", resourceCulture);
            }
        }
        
        internal static string str_fmt_qa_collsegpair_complete {
            get {
                return ResourceManager.GetString("str_fmt_qa_collsegpair_complete", resourceCulture);
            }
        }
        
        internal static string str_fmt_qa_collsegpair_onefile_complete {
            get {
                return ResourceManager.GetString("str_fmt_qa_collsegpair_onefile_complete", resourceCulture);
            }
        }
        
        internal static string str_fmt_qa_extract_tmmatches {
            get {
                return ResourceManager.GetString("str_fmt_qa_extract_tmmatches", resourceCulture);
            }
        }
        
        internal static string str_fmt_qa_extractterms_aibatch {
            get {
                return ResourceManager.GetString("str_fmt_qa_extractterms_aibatch", resourceCulture);
            }
        }
        
        internal static string str_fmt_qa_extractterms_aibatch_complete {
            get {
                return ResourceManager.GetString("str_fmt_qa_extractterms_aibatch_complete", resourceCulture);
            }
        }
        
        internal static string str_fmt_qa_extractterms_multiterm {
            get {
                return ResourceManager.GetString("str_fmt_qa_extractterms_multiterm", resourceCulture);
            }
        }
        
        internal static string str_fmt_qa_extractterms_multiterm_completed {
            get {
                return ResourceManager.GetString("str_fmt_qa_extractterms_multiterm_completed", resourceCulture);
            }
        }
        
        internal static string str_fmt_qa_oneseg_completed {
            get {
                return ResourceManager.GetString("str_fmt_qa_oneseg_completed", resourceCulture);
            }
        }
        
        internal static string str_fmt_qa_tmmatch_trans_completed {
            get {
                return ResourceManager.GetString("str_fmt_qa_tmmatch_trans_completed", resourceCulture);
            }
        }
        
        internal static string str_fmt_qa_trans_tmmatches_msg {
            get {
                return ResourceManager.GetString("str_fmt_qa_trans_tmmatches_msg", resourceCulture);
            }
        }
        
        internal static string str_fmt_qacollsegpair {
            get {
                return ResourceManager.GetString("str_fmt_qacollsegpair", resourceCulture);
            }
        }
        
        internal static string str_fmt_translatefile {
            get {
                return ResourceManager.GetString("str_fmt_translatefile", resourceCulture);
            }
        }
        
        internal static string str_fmt_translatingbatch {
            get {
                return ResourceManager.GetString("str_fmt_translatingbatch", resourceCulture);
            }
        }
        
        internal static string str_info_activatefirst {
            get {
                return ResourceManager.GetString("str_info_activatefirst", resourceCulture);
            }
        }
        
        internal static string str_info_apikeycopied {
            get {
                return ResourceManager.GetString("str_info_apikeycopied", resourceCulture);
            }
        }
        
        internal static string str_info_bildoc_allsubmitted {
            get {
                return ResourceManager.GetString("str_info_bildoc_allsubmitted", resourceCulture);
            }
        }
        
        internal static string str_info_bildocs_submitted {
            get {
                return ResourceManager.GetString("str_info_bildocs_submitted", resourceCulture);
            }
        }
        
        internal static string str_info_collectsegs {
            get {
                return ResourceManager.GetString("str_info_collectsegs", resourceCulture);
            }
        }
        
        internal static string str_info_copyactivated {
            get {
                return ResourceManager.GetString("str_info_copyactivated", resourceCulture);
            }
        }
        
        internal static string str_info_extractterms_frommultiterm {
            get {
                return ResourceManager.GetString("str_info_extractterms_frommultiterm", resourceCulture);
            }
        }
        
        internal static string str_info_inbildocgen {
            get {
                return ResourceManager.GetString("str_info_inbildocgen", resourceCulture);
            }
        }
        
        internal static string str_info_inproofread {
            get {
                return ResourceManager.GetString("str_info_inproofread", resourceCulture);
            }
        }
        
        internal static string str_info_intranslation {
            get {
                return ResourceManager.GetString("str_info_intranslation", resourceCulture);
            }
        }
        
        internal static string str_info_nouserbalance {
            get {
                return ResourceManager.GetString("str_info_nouserbalance", resourceCulture);
            }
        }
        
        internal static string str_info_proofreadcomplete {
            get {
                return ResourceManager.GetString("str_info_proofreadcomplete", resourceCulture);
            }
        }
        
        internal static string str_info_qa_building_experttext_comp_status {
            get {
                return ResourceManager.GetString("str_info_qa_building_experttext_comp_status", resourceCulture);
            }
        }
        
        internal static string str_info_qa_building_experttext_status {
            get {
                return ResourceManager.GetString("str_info_qa_building_experttext_status", resourceCulture);
            }
        }
        
        internal static string str_info_qa_extract_tmmatches_completed {
            get {
                return ResourceManager.GetString("str_info_qa_extract_tmmatches_completed", resourceCulture);
            }
        }
        
        internal static string str_info_qa_extract_tmmatches_msg {
            get {
                return ResourceManager.GetString("str_info_qa_extract_tmmatches_msg", resourceCulture);
            }
        }
        
        internal static string str_info_qa_extract_tmmatches_status {
            get {
                return ResourceManager.GetString("str_info_qa_extract_tmmatches_status", resourceCulture);
            }
        }
        
        internal static string str_info_qa_extracting_experttext {
            get {
                return ResourceManager.GetString("str_info_qa_extracting_experttext", resourceCulture);
            }
        }
        
        internal static string str_info_qa_extractterms_ai {
            get {
                return ResourceManager.GetString("str_info_qa_extractterms_ai", resourceCulture);
            }
        }
        
        internal static string str_info_qa_extractterms_completed {
            get {
                return ResourceManager.GetString("str_info_qa_extractterms_completed", resourceCulture);
            }
        }
        
        internal static string str_info_qa_gen_learningdata_complete {
            get {
                return ResourceManager.GetString("str_info_qa_gen_learningdata_complete", resourceCulture);
            }
        }
        
        internal static string str_info_qa_gen_learningdata_complete_status {
            get {
                return ResourceManager.GetString("str_info_qa_gen_learningdata_complete_status", resourceCulture);
            }
        }
        
        internal static string str_info_qa_sending_experttext {
            get {
                return ResourceManager.GetString("str_info_qa_sending_experttext", resourceCulture);
            }
        }
        
        internal static string str_info_qa_trans_tmmatches_status {
            get {
                return ResourceManager.GetString("str_info_qa_trans_tmmatches_status", resourceCulture);
            }
        }
        
        internal static string str_info_ready2proofread {
            get {
                return ResourceManager.GetString("str_info_ready2proofread", resourceCulture);
            }
        }
        
        internal static string str_info_ready2trans {
            get {
                return ResourceManager.GetString("str_info_ready2trans", resourceCulture);
            }
        }
        
        internal static string str_info_subscribeservicefirst {
            get {
                return ResourceManager.GetString("str_info_subscribeservicefirst", resourceCulture);
            }
        }
        
        internal static string str_info_taskinprocess {
            get {
                return ResourceManager.GetString("str_info_taskinprocess", resourceCulture);
            }
        }
        
        internal static string str_info_translationcomplete {
            get {
                return ResourceManager.GetString("str_info_translationcomplete", resourceCulture);
            }
        }
        
        internal static string str_info_witherror {
            get {
                return ResourceManager.GetString("str_info_witherror", resourceCulture);
            }
        }
        
        internal static string str_local {
            get {
                return ResourceManager.GetString("str_local", resourceCulture);
            }
        }
        
        internal static string str_msg_activate_failed {
            get {
                return ResourceManager.GetString("str_msg_activate_failed", resourceCulture);
            }
        }
        
        internal static string str_name_bildocpage {
            get {
                return ResourceManager.GetString("str_name_bildocpage", resourceCulture);
            }
        }
        
        internal static string str_name_connectserver {
            get {
                return ResourceManager.GetString("str_name_connectserver", resourceCulture);
            }
        }
        
        internal static string str_name_proofreadpage {
            get {
                return ResourceManager.GetString("str_name_proofreadpage", resourceCulture);
            }
        }
        
        internal static string str_name_qapage {
            get {
                return ResourceManager.GetString("str_name_qapage", resourceCulture);
            }
        }
        
        internal static string str_name_subscribewithkey {
            get {
                return ResourceManager.GetString("str_name_subscribewithkey", resourceCulture);
            }
        }
        
        internal static string str_name_translatepage {
            get {
                return ResourceManager.GetString("str_name_translatepage", resourceCulture);
            }
        }
        
        internal static string str_warn_connect2srv {
            get {
                return ResourceManager.GetString("str_warn_connect2srv", resourceCulture);
            }
        }
    }
}
