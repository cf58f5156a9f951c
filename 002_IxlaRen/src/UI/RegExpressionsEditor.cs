/*
 * Edits the table it is given in place and uses the DataTable's own row states as the undo record:
 * the constructor accepts pending changes, Add, Change and Delete alter rows only after
 * validation, OK accepts and saves, and closing any other way rejects the pending changes.
 * FillList rebuilds the list from the table after every edit and keeps each row in its item's Tag,
 * so a selection leads straight back to the row.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using IxlaRen.AutoTranslators;
using IxlaRen.Properties;

namespace IxlaRen.UI
{
    /// <summary>
    /// Lists the user's saved expressions (name and value) and lets them be added, changed and
    /// deleted. The given table is edited in place: OK saves it through MyRegularExpressions.Save,
    /// Cancel rejects the edits.
    /// </summary>
    public class RegExpressionsEditor : Form
    {
        private ListView lstExprs;
        private ColumnHeader colName;
        private ColumnHeader colRegex;
        private Label lblName;
        private Label lblRegex;
        private TextBox txtName;
        private TextBox txtRegex;
        private Button btnAdd;
        private Button btnChange;
        private Button btnDelete;
        private Button btnOK;
        private Button btnCancel;
        private HorizontalLine horizontalLine1;

        /// <summary>
        /// The caller's own table when one was passed, so edits appear in the caller's object.
        /// </summary>
        private MiscLists.CommonExpsDataTable myRegularExpressions;

        public RegExpressionsEditor(MiscLists.CommonExpsDataTable exprs)
        {
            InitializeComponent();
            Localize();

            // A null argument gets a new empty table, which the caller reads back through
            // MyRegularExpressions.
            this.myRegularExpressions = exprs ?? new MiscLists.CommonExpsDataTable();
            // Cancel rolls back to this point.
            this.myRegularExpressions.AcceptChanges();
            FillList();
        }

        public MiscLists.CommonExpsDataTable MyRegularExpressions
        {
            get { return this.myRegularExpressions; }
        }

        private void Localize()
        {
            this.Text = Resources.str_fm_prepost_myregexp;
            this.lblName.Text = this.colName.Text = Resources.str_name_name;
            this.lblRegex.Text = this.colRegex.Text = Resources.str_name_regex;
            this.btnAdd.Text = Resources.UI_Ele_Add;
            this.btnChange.Text = Resources.UI_Ele_Change;
            this.btnDelete.Text = Resources.UI_Ele_Delete;
            this.btnOK.Text = Resources.UI_Ele_OK;
            this.btnCancel.Text = Resources.UI_Ele_Cancel;
        }

        #region " Code "

        /// <summary>
        /// btnCancel carries DialogResult.Cancel and is the CancelButton, so Cancel and Escape
        /// close without a handler and OnFormClosed does the rollback; OK closes only through
        /// btnOK_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.lstExprs = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colRegex = new System.Windows.Forms.ColumnHeader();
            this.lblName = new System.Windows.Forms.Label();
            this.lblRegex = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.txtRegex = new System.Windows.Forms.TextBox();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnChange = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.horizontalLine1 = new HorizontalLine();
            this.SuspendLayout();
            // 
            // lstExprs
            // 
            this.lstExprs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lstExprs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.colName, this.colRegex });
            this.lstExprs.FullRowSelect = true;
            this.lstExprs.HideSelection = false;
            this.lstExprs.Location = new System.Drawing.Point(10, 10);
            this.lstExprs.MultiSelect = false;
            this.lstExprs.Name = "lstExprs";
            this.lstExprs.Size = new System.Drawing.Size(520, 220);
            this.lstExprs.TabIndex = 0;
            this.lstExprs.View = System.Windows.Forms.View.Details;
            this.lstExprs.SelectedIndexChanged += new System.EventHandler(this.lstExprs_SelectedIndexChanged);
            this.colName.Text = "Name";
            this.colName.Width = 150;
            this.colRegex.Text = "Regular expression";
            this.colRegex.Width = 360;
            // 
            // lblName, txtName
            // 
            this.lblName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblName.Location = new System.Drawing.Point(10, 243);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(110, 20);
            this.lblName.Text = "Name";
            this.txtName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtName.Location = new System.Drawing.Point(120, 240);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(410, 20);
            this.txtName.TabIndex = 1;
            // 
            // lblRegex, txtRegex
            // 
            this.lblRegex.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblRegex.Location = new System.Drawing.Point(10, 273);
            this.lblRegex.Name = "lblRegex";
            this.lblRegex.Size = new System.Drawing.Size(110, 20);
            this.lblRegex.Text = "Regular expression";
            this.txtRegex.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtRegex.Font = new System.Drawing.Font("Courier New", 9F);
            this.txtRegex.Location = new System.Drawing.Point(120, 270);
            this.txtRegex.Name = "txtRegex";
            this.txtRegex.Size = new System.Drawing.Size(410, 20);
            this.txtRegex.TabIndex = 2;
            // 
            // btnAdd, btnChange, btnDelete
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAdd.Location = new System.Drawing.Point(120, 300);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(96, 26);
            this.btnAdd.TabIndex = 3;
            this.btnAdd.Text = "&Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            this.btnChange.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnChange.Location = new System.Drawing.Point(222, 300);
            this.btnChange.Name = "btnChange";
            this.btnChange.Size = new System.Drawing.Size(96, 26);
            this.btnChange.TabIndex = 4;
            this.btnChange.Text = "C&hange";
            this.btnChange.Click += new System.EventHandler(this.btnChange_Click);
            this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnDelete.Location = new System.Drawing.Point(324, 300);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(96, 26);
            this.btnDelete.TabIndex = 5;
            this.btnDelete.Text = "&Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // horizontalLine1
            // 
            this.horizontalLine1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.horizontalLine1.Location = new System.Drawing.Point(0, 334);
            this.horizontalLine1.Name = "horizontalLine1";
            this.horizontalLine1.Size = new System.Drawing.Size(540, 9);
            // 
            // btnOK, btnCancel
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(338, 348);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(90, 26);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(440, 348);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 26);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            // 
            // RegExpressionsEditor
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(540, 384);
            this.Controls.Add(this.lstExprs);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblRegex);
            this.Controls.Add(this.txtRegex);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnChange);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.horizontalLine1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(556, 422);
            this.Name = "RegExpressionsEditor";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "My regular expressions";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Shows every row that is not deleted; the row itself is kept in the item's Tag.
        /// </summary>
        private void FillList()
        {
            this.lstExprs.Items.Clear();
            // Enumeration includes rows marked Deleted, whose values can no longer be read, hence
            // the skip.
            foreach (MiscLists.CommonExpsRow row in this.myRegularExpressions)
            {
                if (row.RowState == DataRowState.Deleted)
                    continue;
                ListViewItem item = new ListViewItem(new string[] { row.ExpName, row.ExpValue });
                item.Tag = row;
                this.lstExprs.Items.Add(item);
            }
        }

        private MiscLists.CommonExpsRow SelectedRow
        {
            // MultiSelect is off, so there is at most one selected item; null when there is none.
            get { return this.lstExprs.SelectedItems.Count == 0 ? null : this.lstExprs.SelectedItems[0].Tag as MiscLists.CommonExpsRow; }
        }

        private void lstExprs_SelectedIndexChanged(object sender, EventArgs e)
        {
            MiscLists.CommonExpsRow row = this.SelectedRow;
            // Deselecting also raises this event; the text boxes then keep their last values.
            if (row == null)
                return;
            this.txtName.Text = row.ExpName;
            this.txtRegex.Text = row.ExpValue;
        }

        /// <summary>
        /// The expression must be non-empty, a valid regex and not saved already in another row.
        /// </summary>
        private bool ValidateExpression(MiscLists.CommonExpsRow editedRow)
        {
            string expr = this.txtRegex.Text;
            if (expr.Length == 0)
            {
                MessageBox.Show(Resources.Msg_EmptyItem, Resources.str_name_error, MessageBoxButtons.OK);
                return false;
            }
            try
            {
                // Constructing the Regex only parses the pattern; a syntax error arrives as
                // ArgumentException.
                new Regex(expr);
            }
            catch (ArgumentException exc)
            {
                MessageBox.Show(Resources.str_error_invalid_regex + Environment.NewLine + exc.Message,
                    Resources.str_name_error, MessageBoxButtons.OK);
                return false;
            }
            // Passing the edited row lets Change keep that row's own expression; for Add it is
            // null, so any match is a duplicate.
            MiscLists.CommonExpsRow existing = this.myRegularExpressions.FindByExpValue(expr);
            if (existing != null && existing != editedRow)
            {
                MessageBox.Show(Resources.str_msg_regex_existed, Resources.str_name_error, MessageBoxButtons.OK);
                return false;
            }
            return true;
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (!ValidateExpression(null))
                return;
            MiscLists.CommonExpsRow row = this.myRegularExpressions.NewCommonExpsRow();
            row.ExpName = this.txtName.Text;
            row.ExpValue = this.txtRegex.Text;
            this.myRegularExpressions.AddCommonExpsRow(row);
            FillList();
        }

        private void btnChange_Click(object sender, EventArgs e)
        {
            MiscLists.CommonExpsRow row = this.SelectedRow;
            if (row == null || !ValidateExpression(row))
                return;
            // Both fields are written only after validation, so a rejected expression leaves the
            // row as it was.
            row.ExpName = this.txtName.Text;
            row.ExpValue = this.txtRegex.Text;
            FillList();
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            MiscLists.CommonExpsRow row = this.SelectedRow;
            if (row == null)
                return;
            // A row added since the last AcceptChanges is removed outright; an older row is only
            // marked Deleted, so RejectChanges can bring it back.
            row.Delete();
            FillList();
            this.txtName.Text = this.txtRegex.Text = string.Empty;
        }

        /// <summary>
        /// Keeps the dialog open when the file cannot be written (Save has shown the error).
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // Accepting first removes deleted rows and sets every row to Unchanged before the
            // table is saved.
            this.myRegularExpressions.AcceptChanges();
            if (!AutoTranslators.MyRegularExpressions.Save(this.myRegularExpressions))
                return;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Any close other than OK (Cancel, Escape, the window's close box) drops the edits.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Only btnOK_Click sets DialogResult to OK; RejectChanges drops added rows, restores
            // changed values and brings back deleted rows.
            if (this.DialogResult != DialogResult.OK)
                this.myRegularExpressions.RejectChanges();
            base.OnFormClosed(e);
        }
    }
}
