/*
 * Base for configuration pages that keeps two flags, initialized and changed, and runs a load,
 * edit and apply cycle through overridable hooks. Init calls onInit until it succeeds once, or on
 * every call in AlwaysInitMode, then clears the change flag and enables the control only if
 * initialization succeeded. Subclasses call setChanged on edits, which sets the flag and raises
 * ControlChanged only after initialization. Apply calls onApply when there are changes and clears
 * the flag if it returns true; discarding changes on leaving the page also resets initialization
 * so the next Init reloads.
 */
using System;
using System.Windows.Forms;
using IxlaRen.Properties;

namespace IxlaRen.UI
{
    public partial class ConfigPageBase2 : UserControl, IConfigPage2, IConfigPage
    {
        #region Fields
        private bool controlChanged;

        private bool initialized;

        /// <summary>
        /// Read only by validateLeavePage; when false, a changed page can be left without a prompt.
        /// </summary>
        private bool askUserToConfirmLeavingPageIfChanged;

        /// <summary>
        /// Makes Apply call onApply even when the page was never initialized or has no changes.
        /// </summary>
        private bool alwaysApplyMode;

        /// <summary>
        /// Makes Init call onInit on every call instead of only until the first success.
        /// </summary>
        private bool alwaysInitMode;
        #endregion

        #region Events
        public event ControlChangedDelegate ControlChanged;
        #endregion

        #region Properties
        public bool IsChanged
        {
            get { return controlChanged; }
        }

        public bool AlwaysApplyMode
        {
            get { return alwaysApplyMode; }
            set { alwaysApplyMode = value; }
        }

        public bool AlwaysInitMode
        {
            get { return alwaysInitMode; }
            set { alwaysInitMode = value; }
        }

        public virtual bool Initialized
        {
            get { return initialized; }
        }

        public virtual bool IsValid
        {
            get { return true; }
        }

        public bool AskUserToConfirmLeavingPageIfChanged
        {
            get { return askUserToConfirmLeavingPageIfChanged; }
            set { askUserToConfirmLeavingPageIfChanged = value; }
        }
        #endregion

        public ConfigPageBase2()
        {
            InitializeComponent();
        }

        #region IConfigPage implementation

        public bool ValidateLeavePage()
        {
            return validateLeavePage();
        }

        public virtual void SelectForURIProcessing(string address)
        {
            throw new System.Exception("Must be overridden");
        }

        public virtual void OnNavigatedTo(string message = null)
        {
            return;
        }

        public virtual void Init()
        {
            if (!initialized || alwaysInitMode)
            {
                try
                {
                    // initialized is still false during the first onInit, so any setChanged it
                    // triggers is ignored; a false result leaves the page uninitialized and onInit
                    // is tried again on the next Init.
                    if (onInit())
                    {
                        setInitialized();
                    }
                }
                catch (Exception)
                {
                    // The finally block still runs after this return, so the page ends up disabled
                    // unless an earlier call had initialized it.
                    MessageBox.Show(Resources.Msg_InitConfigPage_Failed, Resources.Assembly_DispName, MessageBoxButtons.OK);
                    return;
                }
                finally
                {
                    resetChanged();
                    Enabled = initialized;
                }
            }
        }

        public virtual void Apply()
        {
            if (alwaysApplyMode || initialized)
            {
                // With no changes onApply is skipped, but UpdateDisplay below still runs.
                if (alwaysApplyMode || IsChanged)
                {
                    try
                    {
                        if (onApply())
                        {
                            // Only a true result clears the flag; false or an exception keeps the
                            // changes marked for another attempt.
                            resetChanged();
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(Resources.Msg_ApplyConfig_Failed, Resources.Assembly_DispName, MessageBoxButtons.OK);
                    }
                }
                UpdateDisplay();
            }
        }

        public void ResetChangedAndInitialized()
        {
            resetChangedAndInitialized();
        }
        #endregion

        #region Protected methods
        protected virtual bool onInit()
        {
            throw new System.ApplicationException("ConfigPageBase.onInit has to be overridden.");
        }

        protected virtual bool onApply()
        {
            throw new System.ApplicationException("ConfigPageBase.onApply has to be overridden.");
        }

        public virtual void OnClose()
        {

        }
        #endregion

        #region Public methods

        public virtual void UpdateDisplay()
        {
        }

        #endregion

        #region Virtual methods
        protected virtual bool validateLeavePage()
        {
            // Answering yes discards the edits by clearing both flags, so the next Init reloads
            // through onInit; answering no returns false to keep the user on the page.
            if (IsChanged && askUserToConfirmLeavingPageIfChanged)
            {
                if (askUserToCancelChangesIfChanged())
                {
                    resetChangedAndInitialized();
                    return true;
                }
                return false;
            }
            return true;
        }

        protected virtual void onChanged()
        {
            return;
        }

        #endregion

        #region Private and protected methods

        private void resetChanged()
        {
            if (initialized)
            {
                controlChanged = false;
            }
        }

        private void setInitialized()
        {
            initialized = true;
        }

        protected void setChanged()
        {
            // Ignored until initialized, so filling controls during the first onInit does not
            // count as a change.
            if (initialized)
            {
                controlChanged = true;
                signalChanged();
            }
        }

        protected void signalChanged()
        {
            onChanged();
            if (ControlChanged != null)
            {
                ControlChanged(this);
            }
        }

        protected void resetChangedAndInitialized()
        {
            controlChanged = false;
            // Clearing initialized forces the next Init to call onInit again; ControlChanged is
            // raised so listeners see the cleared flag.
            initialized = false;
            signalChanged();
        }

        protected bool askUserToCancelChangesIfChanged()
        {
            // An unchanged page reports false here, nothing to discard, whereas
            // askUserToApplyChangesIfChanged reports true for the same case.
            if (!IsChanged)
            {
                return false;
            }
            return (MessageBox.Show(Resources.Ask_CancelChange, Resources.Assembly_DispName, MessageBoxButtons.YesNo) == DialogResult.Yes);
        }

        protected bool askUserToApplyChangesIfChanged()
        {
            if (!IsChanged)
            {
                return true;
            }
            return (MessageBox.Show(Resources.Ask_ApplyChanges, Resources.Assembly_DispName, MessageBoxButtons.YesNo) == DialogResult.Yes);
        }

        /// <summary>
        /// Returns true only when the user chooses to apply and Apply then clears the flag;
        /// answering no drops the flag without applying and returns false, as does an unchanged
        /// page.
        /// </summary>
        protected bool handleIfChanged()
        {
            if (!IsChanged)
            {
                return false;
            }

            if (MessageBox.Show(Resources.Ask_ApplyChanges, Resources.Assembly_DispName, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                Apply();
                return !IsChanged;
            }

            resetChanged();
            return false;
        }
        #endregion
    }
}
