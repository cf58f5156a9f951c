/*
 * Lets the user type text in the left box and see, in the right box, what the auto-translation
 * handler's preview lookup makes of it. The preview runs once on opening with the initial text,
 * and again whenever Preview is pressed. Clear empties both boxes without recomputing anything.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using IxlaRen.AutoTranslators;
using IxlaRen.Properties;

namespace IxlaRen.UI
{
    public class AutoTranslationPreviewForm : Form
    {
        private RichTextBox richTextBox;
        private Button btnClear;
        private Button btnPreview;
        private System.ComponentModel.Container components;

        private RichTextBox richTextBox1;
        private Label label1;
        private Label label2;
        private Button btnClose;
        private HorizontalLine horizontalLine1;

        private AutoTranslators.AutoTranslationHandler autHandler;

        /// <summary>
        /// UpdateRichTextBox overwrites this with whatever the input box holds at the time.
        /// </summary>
        private string input = "[Your test string here]";

        public AutoTranslationPreviewForm(AutoTranslators.AutoTranslationHandler ah)
        {
            InitializeComponent();
            // Localize must follow InitializeComponent, which creates the controls it labels. The
            // handler must also be set before UpdateRichTextBox calls it.
            Localize();

            this.autHandler = ah;

            this.richTextBox.Text = this.input;
            this.UpdateRichTextBox();
        }

        private void Localize()
        {
            this.btnClear.Text = Resources.UI_Ele_Clear;
            this.btnClose.Text = Resources.UI_Ele_Close;
            this.btnPreview.Text = Resources.UI_Ele_Preview;

            this.label1.Text = Resources.UI_Tip_BeforeAT;
            this.label2.Text = Resources.UI_Tip_AfterAT;
            this.Text = Resources.UI_Caption_ATPreview;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region " Code "

        /// <summary>
        /// Because btnClose is the form's CancelButton, pressing Escape triggers its click and
        /// closes the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.richTextBox = new System.Windows.Forms.RichTextBox();
            this.btnClear = new System.Windows.Forms.Button();
            this.btnPreview = new System.Windows.Forms.Button();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.horizontalLine1 = new HorizontalLine();
            this.SuspendLayout();
            // 
            // richTextBox
            // 
            this.richTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.richTextBox.Location = new System.Drawing.Point(10, 34);
            this.richTextBox.Name = "richTextBox";
            this.richTextBox.Size = new System.Drawing.Size(201, 267);
            this.richTextBox.TabIndex = 1;
            this.richTextBox.Text = "";
            // 
            // btnClear
            // 
            this.btnClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnClear.ImeMode = System.Windows.Forms.ImeMode.On;
            this.btnClear.Location = new System.Drawing.Point(115, 321);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(96, 26);
            this.btnClear.TabIndex = 4;
            this.btnClear.Text = "Clea&r";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // btnPreview
            // 
            this.btnPreview.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnPreview.ImeMode = System.Windows.Forms.ImeMode.On;
            this.btnPreview.Location = new System.Drawing.Point(10, 321);
            this.btnPreview.Name = "btnPreview";
            this.btnPreview.Size = new System.Drawing.Size(96, 26);
            this.btnPreview.TabIndex = 3;
            this.btnPreview.Text = "&Preview";
            this.btnPreview.Click += new System.EventHandler(this.btnPreview_Click);
            // 
            // richTextBox1
            // 
            this.richTextBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.richTextBox1.Location = new System.Drawing.Point(221, 34);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new System.Drawing.Size(425, 270);
            this.richTextBox1.TabIndex = 2;
            this.richTextBox1.Text = "";
            // 
            // label1
            // 
            this.label1.ImeMode = System.Windows.Forms.ImeMode.On;
            this.label1.Location = new System.Drawing.Point(10, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(201, 24);
            this.label1.TabIndex = 16;
            this.label1.Text = "Before auto-translation";
            // 
            // label2
            // 
            this.label2.ImeMode = System.Windows.Forms.ImeMode.On;
            this.label2.Location = new System.Drawing.Point(221, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(452, 24);
            this.label2.TabIndex = 17;
            this.label2.Text = "After auto-translation";
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.ImeMode = System.Windows.Forms.ImeMode.On;
            this.btnClose.Location = new System.Drawing.Point(560, 321);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(90, 26);
            this.btnClose.TabIndex = 5;
            this.btnClose.Text = "&Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // horizontalLine1
            // 
            this.horizontalLine1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.horizontalLine1.Location = new System.Drawing.Point(0, 312);
            this.horizontalLine1.Name = "horizontalLine1";
            this.horizontalLine1.Size = new System.Drawing.Size(656, 9);
            this.horizontalLine1.TabIndex = 19;
            // 
            // AutoTranslationPreviewForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(656, 375);
            this.Controls.Add(this.horizontalLine1);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.richTextBox);
            this.Controls.Add(this.btnClear);
            this.Controls.Add(this.btnPreview);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(672, 414);
            this.Name = "AutoTranslationPreviewForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Auto-translation preview";
            this.ResumeLayout(false);

        }
        #endregion

        public void UpdateRichTextBox()
        {
            this.input = this.richTextBox.Text;
            this.richTextBox1.Text = this.autHandler.LookupForPreview(this.input);
            this.richTextBox1.Refresh();
        }

        private void btnPreview_Click(object sender, System.EventArgs e)
        {
            this.UpdateRichTextBox();
        }

        private void btnClear_Click(object sender, System.EventArgs e)
        {
            this.richTextBox1.Text = "";
            this.richTextBox.Text = "";
        }

        private void btnClose_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
    }

}
