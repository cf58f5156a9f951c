/*
 * Hosts four tabbed editors for the auto-translation settings (replace rules, custom lists,
 * translation pairs and conversions) over one AutoTranslationHandler. Assigning the handler splits
 * its stored lists into the editors. Every ListChanged from an editor runs SubControlChanged,
 * which concatenates all lists back into the handler and marks the page changed. It then checks
 * that no custom list shares a name with a translation-pair source and rebuilds the regex list,
 * colouring the editors and raising ContentValidityChanged by the outcome. PreviewRequested builds
 * a separate temporary handler from the current edits and shows it in a modal preview dialog.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using IxlaRen.AutoTranslators;
using IxlaRen.Properties;

namespace IxlaRen.UI
{
    //Semi-full-featured config page for auto-translation!
    public partial class AutoTranslationControl : ConfigPageBase2
    {
        /// <summary>
        /// The setter stores the same value here and in localAutoTranslationHandler; reads go
        /// through this field, while SubControlChanged and the name check write and read through
        /// the other.
        /// </summary>
        protected AutoTranslationHandler autoTranslationHandler = null;
        private AutoTranslationHandler localAutoTranslationHandler = null;
        /// <summary>
        /// This control's own change flag, separate from the base class's IsChanged: set on every
        /// editor edit even before Init, cleared by onInit and ResetChanged.
        /// </summary>
        private bool hasChanges;

        public AutoTranslationHandler AutoTranslationHandler
        {
            get
            {
                return this.autoTranslationHandler;
            }

            // Assigning repopulates all editors at once through UpdateControl; assigning null
            // leaves the editors as they were.
            set
            {
                this.autoTranslationHandler = value;
                this.localAutoTranslationHandler = value;
                this.UpdateControl();
            }
        }

        public bool HasChanges
        {
            get
            {
                return this.hasChanges;
            }
        }

        public AutoTranslationControl()
        {
            this.InitializeComponent();
            // Runs after InitializeComponent so the localized resource strings replace the tab
            // captions set by the designer.
            this.Localize();
            this.autoTranslateRulesControl.MainLabel.Text = Resources.UI_Tip_Search;
            this.autoTranslateRulesControl.ChildLabel.Text = Resources.UI_Tip_Replace;
            this.lang2Control.ChildLabel.Text = Resources.UI_Tip_CustomListItems;
            this.lang2Control.MainLabel.Text = Resources.UI_Tip_TransPairs;
            this.regexExtensionControl.ChildLabel.Text = Resources.UI_Tip_CustomListItems;
            this.regexExtensionControl.MainLabel.Text = Resources.UI_Tip_CustomLists;
            this.convControl.MainLabel.Text = Resources.UI_Tip_ConvRules;

            // All four editors share one handler, which rewrites and revalidates every list, not
            // just the one that changed.
            this.autoTranslateRulesControl.ListChanged += this.SubControlChanged;
            this.regexExtensionControl.ListChanged += this.SubControlChanged;
            this.lang2Control.ListChanged += this.SubControlChanged;
            this.convControl.ListChanged += this.SubControlChanged;

            this.autoTranslateRulesControl.PreviewRequested += this.PreviewRequested;
            this.regexExtensionControl.PreviewRequested += this.PreviewRequested;
            this.lang2Control.PreviewRequested += this.PreviewRequested;
            this.convControl.PreviewRequested += this.PreviewRequested;

            this.autoTranslateRulesControl.MaxChildElement = 1;
        }

        private void Localize()
        {
            this.pgRules.Text = Resources.UI_Ele_ATRules;
            this.pgCustomLists.Text = Resources.UI_Ele_CustomList;
            this.pgTranslationPairs.Text = Resources.UI_Ele_TransPair;
            this.pgConv.Text = Resources.UI_Ele_MetricConv;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Layout setup for all four editors runs at load time, after base.OnLoad; the tab
            // control is then docked to fill again.
            this.regexExtensionControl.InitNastyLayout();
            this.autoTranslateRulesControl.InitNastyLayout();
            this.lang2Control.InitNastyLayout();
            this.convControl.InitNastyLayout();
            tabControl.Dock = DockStyle.Fill;
        }

        public delegate void ContentValidityChangedHandler(bool b);

        /// <summary>
        /// Raised with false when a name conflict or invalid regex is found and with true after a
        /// successful rebuild; assigning the handler does not raise it.
        /// </summary>
        public event ContentValidityChangedHandler ContentValidityChanged;

        public void UpdateControl()
        {
            if (this.autoTranslationHandler != null)
            {
                // SplitTransform with false turns each stored list into the editor's list form;
                // SubControlChanged and PreviewRequested reverse this with ConcatTransform(...,
                // false).
                this.autoTranslateRulesControl.MainList = this.autoTranslationHandler.RulePreprocesser.SplitTransform(this.autoTranslationHandler.AutoTranslateList, false);
                this.regexExtensionControl.MainList = this.autoTranslationHandler.RulePreprocesser.SplitTransform(this.autoTranslationHandler.RegexExtensionNames, false);
                this.lang2Control.MainList1 = this.autoTranslationHandler.RulePreprocesser.SplitTransform(this.autoTranslationHandler.TranslationSource, false);
                this.lang2Control.MainList2 = this.autoTranslationHandler.RulePreprocesser.SplitTransform(this.autoTranslationHandler.TranslationDest, false);
                this.convControl.MetricConverterList = this.autoTranslationHandler.MetricsConverterList;
                // Numbers 1 to 4 replace the designer's 0 so the catch block in SubControlChanged
                // can tell which editor reported an edit.
                this.autoTranslateRulesControl.ControlNumber = 1;
                this.regexExtensionControl.ControlNumber = 2;
                this.lang2Control.ControlNumber = 3;
                this.convControl.ControlNumber = 4;
                // Clears any earlier error colouring; convControl gets no FillWhite call.
                this.autoTranslateRulesControl.FillWhite();
                this.regexExtensionControl.FillWhite();
                this.lang2Control.FillWhite();
            }
        }

        /// <summary>
        /// Requires AutoTranslationHandler to have been assigned, since every step goes through
        /// localAutoTranslationHandler. Always returns true, whether or not the lists are valid.
        /// </summary>
        public bool SubControlChanged(object sender, bool mainList, int controlNumber)
        {
            // All four lists are written back on every edit, so the handler mirrors the editors,
            // including entries that then fail validation.
            localAutoTranslationHandler.AutoTranslateList = localAutoTranslationHandler.RulePreprocesser.ConcatTransform(autoTranslateRulesControl.MainList, false);
            localAutoTranslationHandler.RegexExtensionNames = localAutoTranslationHandler.RulePreprocesser.ConcatTransform(regexExtensionControl.MainList, false);
            localAutoTranslationHandler.TranslationSource = localAutoTranslationHandler.RulePreprocesser.ConcatTransform(lang2Control.MainList1, false);
            localAutoTranslationHandler.TranslationDest = localAutoTranslationHandler.RulePreprocesser.ConcatTransform(lang2Control.MainList2, false);

            localAutoTranslationHandler.MetricsConverterList = convControl.MetricConverterList;

            // The page is marked changed before validation, so a rejected edit still counts;
            // setChanged has no effect until Init has succeeded, while hasChanges is set
            // regardless.
            setChanged();
            hasChanges = true;
            try
            {
                string conflict = null;
                // The name check runs first; UpdateRegexList is only reached when the names are
                // distinct.
                if (this.customListAndTranslationPairNamesAreDifferent(out conflict) == false)
                {
                    this.autoTranslateRulesControl.BtnPreview = false;
                    this.regexExtensionControl.BtnPreview = false;
                    // A conflict involves the custom lists and the translation pairs, so both are
                    // coloured red in their main lists; the rules editor only loses its preview
                    // button.
                    this.regexExtensionControl.FillRed(true);
                    this.lang2Control.BtnPreview = false;
                    this.lang2Control.FillRed(true);
                    if (ContentValidityChanged != null)
                    {
                        ContentValidityChanged(false);
                    }
                    MessageBox.Show(Resources.Msg_NameConflict, Resources.Assembly_DispName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    // An invalid pattern surfaces here as a TargetInvocationException wrapping an
                    // ArgumentException, handled by the catch below.
                    localAutoTranslationHandler.UpdateRegexList();
                    this.autoTranslateRulesControl.FillWhite();
                    this.regexExtensionControl.FillWhite();
                    this.lang2Control.FillWhite();
                    this.autoTranslateRulesControl.BtnPreview = true;
                    this.regexExtensionControl.BtnPreview = true;
                    this.lang2Control.BtnPreview = true;
                    localAutoTranslationHandler.StringBeingValidated = "";
                    if (ContentValidityChanged != null)
                    {
                        ContentValidityChanged(true);
                    }
                }
            }
            catch (System.Reflection.TargetInvocationException ex) when (ex.InnerException is ArgumentException)
            {
                // Only the editor whose ControlNumber matches the reported number is coloured, in
                // its main or child list by mainList; for example controlNumber 2 with mainList
                // false colours the child list of the custom-lists editor. convControl's number 4
                // matches none of these branches.
                if (controlNumber == this.autoTranslateRulesControl.ControlNumber)
                {
                    this.autoTranslateRulesControl.FillRed(mainList);
                }
                else if (controlNumber == this.regexExtensionControl.ControlNumber)
                {
                    this.regexExtensionControl.FillRed(mainList);
                }
                else if (controlNumber == this.lang2Control.ControlNumber)
                {
                    this.lang2Control.FillRed(mainList);
                }
                // Preview stays disabled on the three list editors until a later edit passes
                // validation.
                this.autoTranslateRulesControl.BtnPreview = false;
                this.regexExtensionControl.BtnPreview = false;
                this.lang2Control.BtnPreview = false;
                if (ContentValidityChanged != null)
                {
                    ContentValidityChanged(false);
                }
                MessageBox.Show(Resources.Msg_InvalidRegex, Resources.Assembly_DispName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return true;
        }

        public void PreviewRequested(object sender)
        {
            // A fresh handler built from the editors' current contents lets the preview show
            // unsaved edits without touching the assigned handler; it and the form are disposed
            // once the dialog closes.
            using (AutoTranslationHandler myAutoTranslationHandler = new AutoTranslationHandler())
            {
                AutoTranslationData autoTranslationData = new AutoTranslationData();
                autoTranslationData.AutoTranslateList = myAutoTranslationHandler.RulePreprocesser.ConcatTransform(autoTranslateRulesControl.MainList, false);
                autoTranslationData.RegexExtensionNames = myAutoTranslationHandler.RulePreprocesser.ConcatTransform(regexExtensionControl.MainList, false);
                autoTranslationData.TranslationSource = myAutoTranslationHandler.RulePreprocesser.ConcatTransform(lang2Control.MainList1, false);
                autoTranslationData.TranslationDest = myAutoTranslationHandler.RulePreprocesser.ConcatTransform(lang2Control.MainList2, false);

                autoTranslationData.MetricsConverterList = convControl.MetricConverterList;

                myAutoTranslationHandler.AutoTranslationData = autoTranslationData;

                try
                {
                    // If the rebuild fails, the error is shown and the preview dialog still opens
                    // with this handler.
                    myAutoTranslationHandler.UpdateRegexList();
                }
                catch (System.Reflection.TargetInvocationException ex) when (ex.InnerException is ArgumentException)
                {
                    MessageBox.Show(Resources.Msg_InvalidRegex, Resources.Assembly_DispName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                using (AutoTranslationPreviewForm form = new AutoTranslationPreviewForm(myAutoTranslationHandler))
                {
                    // Copies the parent form's TopMost so the modal preview is not hidden behind a
                    // topmost parent window.
                    form.TopMost = this.ParentForm.TopMost;
                    form.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Nothing to write here, since SubControlChanged already put every edit into the handler;
        /// returning true lets the base Apply clear its change flag.
        /// </summary>
        protected override bool onApply()
        {
            return true;
        }

        protected override bool onInit()
        {
            // Returning true lets the base Init mark the page initialized.
            hasChanges = false;
            return true;
        }

        private void tabPage1_Leave(object sender, EventArgs e)
        {
            // Only a warning: leaving the rules tab is not blocked.
            if (autoTranslateRulesControl.isEmptyReplaceOrderRules())
            {
                MessageBox.Show(Resources.Msg_EmptyReplaceRule, Resources.Assembly_DispName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Returns false with the first custom-list name that also appears among the
        /// translation-source names, e.g. a custom list and a pair source both named Colors;
        /// returns true with name null when there is no overlap, including when there are no custom
        /// lists.
        /// </summary>
        private bool customListAndTranslationPairNamesAreDifferent(out string name)
        {
            foreach (string listName in this.localAutoTranslationHandler.RegexExtensionNames.Names)
            {
                if (localAutoTranslationHandler.TranslationSource.Names.Contains(listName))
                {
                    name = listName;
                    return false;
                }
            }
            name = null;
            return true;
        }

        public void ResetChanged()
        {
            // Clears only this control's flag; the base class's IsChanged is left as it is.
            this.hasChanges = false;
        }
    }
}
