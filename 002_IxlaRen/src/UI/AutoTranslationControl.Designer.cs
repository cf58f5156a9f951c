namespace IxlaRen.UI {
    partial class AutoTranslationControl {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナ生成のコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoTranslationControl));
            this.tabControl = new System.Windows.Forms.TabControl();
            this.pgRules = new System.Windows.Forms.TabPage();
            this.autoTranslateRulesControl = new IxlaRen.UI.ATSettingsControl();
            this.pgCustomLists = new System.Windows.Forms.TabPage();
            this.regexExtensionControl = new IxlaRen.UI.ATSettingsControl();
            this.pgTranslationPairs = new System.Windows.Forms.TabPage();
            this.lang2Control = new IxlaRen.UI.ATSettingsControlEx();
            this.pgConv = new System.Windows.Forms.TabPage();
            this.convControl = new IxlaRen.UI.ConvControl();
            this.tabControl.SuspendLayout();
            this.pgRules.SuspendLayout();
            this.pgCustomLists.SuspendLayout();
            this.pgTranslationPairs.SuspendLayout();
            this.pgConv.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.pgRules);
            this.tabControl.Controls.Add(this.pgCustomLists);
            this.tabControl.Controls.Add(this.pgTranslationPairs);
            this.tabControl.Controls.Add(this.pgConv);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(714, 552);
            this.tabControl.TabIndex = 1;
            // 
            // pgRules
            // 
            this.pgRules.Controls.Add(this.autoTranslateRulesControl);
            this.pgRules.Location = new System.Drawing.Point(4, 22);
            this.pgRules.Name = "pgRules";
            this.pgRules.Size = new System.Drawing.Size(706, 526);
            this.pgRules.TabIndex = 2;
            this.pgRules.Text = "Auto-translation rules";
            this.pgRules.UseVisualStyleBackColor = true;
            this.pgRules.Leave += new System.EventHandler(this.tabPage1_Leave);
            // 
            // autoTranslateRulesControl
            // 
            this.autoTranslateRulesControl.BackColor = System.Drawing.SystemColors.Control;
            this.autoTranslateRulesControl.BtnPreview = true;
            this.autoTranslateRulesControl.ControlNumber = 0;
            this.autoTranslateRulesControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.autoTranslateRulesControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.autoTranslateRulesControl.Location = new System.Drawing.Point(0, 0);
            this.autoTranslateRulesControl.MainList = null;
            this.autoTranslateRulesControl.Name = "autoTranslateRulesControl";
            this.autoTranslateRulesControl.Size = new System.Drawing.Size(706, 526);
            this.autoTranslateRulesControl.TabIndex = 3;
            // 
            // pgCustomLists
            // 
            this.pgCustomLists.Controls.Add(this.regexExtensionControl);
            this.pgCustomLists.Location = new System.Drawing.Point(4, 22);
            this.pgCustomLists.Name = "pgCustomLists";
            this.pgCustomLists.Size = new System.Drawing.Size(706, 526);
            this.pgCustomLists.TabIndex = 4;
            this.pgCustomLists.Text = "Custom lists";
            this.pgCustomLists.UseVisualStyleBackColor = true;
            // 
            // regexExtensionControl
            // 
            this.regexExtensionControl.BackColor = System.Drawing.SystemColors.Control;
            this.regexExtensionControl.BtnPreview = true;
            this.regexExtensionControl.ControlNumber = 0;
            this.regexExtensionControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.regexExtensionControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.regexExtensionControl.Location = new System.Drawing.Point(0, 0);
            this.regexExtensionControl.MainList = null;
            this.regexExtensionControl.Name = "regexExtensionControl";
            this.regexExtensionControl.Size = new System.Drawing.Size(706, 526);
            this.regexExtensionControl.TabIndex = 5;
            // 
            // pgTranslationPairs
            // 
            this.pgTranslationPairs.Controls.Add(this.lang2Control);
            this.pgTranslationPairs.Location = new System.Drawing.Point(4, 22);
            this.pgTranslationPairs.Name = "pgTranslationPairs";
            this.pgTranslationPairs.Size = new System.Drawing.Size(706, 526);
            this.pgTranslationPairs.TabIndex = 6;
            this.pgTranslationPairs.Text = "Translation pairs";
            this.pgTranslationPairs.UseVisualStyleBackColor = true;
            this.pgTranslationPairs.Visible = false;
            // 
            // lang2Control
            // 
            this.lang2Control.BtnPreview = true;
            this.lang2Control.ControlNumber = 0;
            this.lang2Control.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lang2Control.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.lang2Control.Location = new System.Drawing.Point(0, 0);
            this.lang2Control.MainList1 = null;
            this.lang2Control.MainList2 = null;
            this.lang2Control.Name = "lang2Control";
            this.lang2Control.Size = new System.Drawing.Size(706, 526);
            this.lang2Control.TabIndex = 7;
            // 
            // pgConv
            // 
            this.pgConv.Controls.Add(this.convControl);
            this.pgConv.Location = new System.Drawing.Point(4, 22);
            this.pgConv.Name = "pgConv";
            this.pgConv.Size = new System.Drawing.Size(706, 526);
            this.pgConv.TabIndex = 8;
            this.pgConv.Text = "Conversions";
            this.pgConv.UseVisualStyleBackColor = true;
            this.pgConv.Visible = false;
            // 
            // convControl
            // 
            this.convControl.ControlNumber = 0;
            this.convControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.convControl.Location = new System.Drawing.Point(0, 0);
            this.convControl.MetricConverterList = ((System.Collections.ArrayList)(resources.GetObject("convControl.MetricConverterList")));
            this.convControl.Name = "convControl";
            this.convControl.Size = new System.Drawing.Size(706, 526);
            this.convControl.TabIndex = 9;
            // 
            // AutoTranslationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.Controls.Add(this.tabControl);
            this.Name = "AutoTranslationControl";
            this.Size = new System.Drawing.Size(714, 552);
            this.tabControl.ResumeLayout(false);
            this.pgRules.ResumeLayout(false);
            this.pgCustomLists.ResumeLayout(false);
            this.pgTranslationPairs.ResumeLayout(false);
            this.pgConv.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        protected System.Windows.Forms.TabControl tabControl;
        protected System.Windows.Forms.TabPage pgRules;
        protected System.Windows.Forms.TabPage pgTranslationPairs;
        protected System.Windows.Forms.TabPage pgConv;
        protected System.Windows.Forms.TabPage pgCustomLists;
        public ATSettingsControl autoTranslateRulesControl;
        public ATSettingsControlEx lang2Control;
        public ConvControl convControl;
        public ATSettingsControl regexExtensionControl;
    }
}
