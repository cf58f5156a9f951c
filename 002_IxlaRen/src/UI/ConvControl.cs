/*
 * Edits a list of MetricConverter entries, each with a source unit, destination unit, scale,
 * offset and two order flags, shown in a read-only DataGrid bound to dataTable1.
 * metricConverterList and the rows of dataTable1 are kept in step by index: the
 * MetricConverterList setter reloads every row, Add appends to both, Change replaces the entry at
 * the grid's current row, and Delete removes from both. Selecting a row copies its converter into
 * the edit fields and shows a sample formula; Add and Change read those fields, parse the numbers,
 * run validateRow, then raise ListChanged with this control's number. InitNastyLayout positions
 * everything from the control's current size and then sets anchors, and column widths are split
 * six ways whenever the grid, the group box or the grid's vertical scroll bar changes. The Preview
 * button only raises PreviewRequested.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using IxlaRen.AutoTranslators;
using IxlaRen.Properties;

namespace IxlaRen.UI
{
    public class ConvControl : UserControl
    {
        /// <summary>
        /// Handlers get the sender, whether the change concerns the main list, and the control
        /// number; signalListChanged ignores the returned bool.
        /// </summary>
        public delegate bool ListChangedEventHandler(object sender, bool mainList, int controlNumber);
        /// <summary>
        /// Raised by btnPreview_Click with no other data, so the listener must read what it needs
        /// from the sender.
        /// </summary>
        public delegate void PreviewRequestHandler(object sender);

        private Label mainLabel;
        /// <summary>
        /// Public, so code outside the control can reach the grid directly.
        /// </summary>
        public DataGrid dataGrid;
        private System.Windows.Forms.Button btnPreview;
        private TextBox infoLabel;
        private System.Data.DataSet dataSet1;
        private System.Data.DataTable dataTable1;
        private System.Data.DataColumn dataColumn1;
        private System.Data.DataColumn dataColumn2;
        private System.Data.DataColumn dataColumn3;
        private System.Data.DataColumn dataColumn4;
        private System.Data.DataColumn dataColumn5;
        private System.Data.DataColumn dataColumn6;
        private System.Windows.Forms.DataGridTableStyle dataGridTableStyle1;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn1;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn2;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn3;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn4;
        private System.Windows.Forms.DataGridBoolColumn dataGridBoolColumn1;
        private System.Windows.Forms.DataGridBoolColumn dataGridBoolColumn2;
        private Label lblSource;
        private TextBox txtSource;
        private Label lblDest;
        private TextBox txtScale;
        private Label lblScale;
        private TextBox txtOffset;
        private Label lblOffset;
        private CheckBox chkSourceOrder;
        private CheckBox chkDestOrder;
        private Button btnAdd;
        private Button btnChange;
        private GroupBox groupBox1;
        private Button btnDel;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components;
        private TextBox txtDest;
        private Label lblExample;
        /// <summary>
        /// Passed along with every ListChanged so a listener that owns several of these controls
        /// can tell which one changed.
        /// </summary>
        private int controlNumber;
        /// <summary>
        /// Parallel to dataTable1: entry i must always describe grid row i, because Change, Delete
        /// and the selection handler index both with the same CurrentRowIndex.
        /// </summary>
        private ArrayList metricConverterList;
        /// <summary>
        /// The grid's internal vertical scroll bar, fetched once in the constructor and read in
        /// dataGrid_SizeChanged.
        /// </summary>
        private VScrollBar vs;
        /// <summary>
        /// Exposes the grid's single table style, whose six column styles dataGrid_SizeChanged
        /// resizes by index.
        /// </summary>
        public DataGridTableStyle DataGridTableStyle { get => dataGridTableStyle1; set => dataGridTableStyle1 = value; }
        public int ControlNumber { get => controlNumber; set => controlNumber = value; }
        public Label MainLabel { get => mainLabel; set => mainLabel = value; }
        /// <summary>
        /// Every element must be a MetricConverter, since the setter and the handlers cast each
        /// one.
        /// </summary>
        public ArrayList MetricConverterList
        {
            get => metricConverterList;
            set
            {
                // Keeps the given list itself, not a copy, so later Add, Change and Delete edit
                // the caller's list in place.
                metricConverterList = value;

                // Empties the table first so rows from a previous list don't remain mixed with the
                // new ones.
                dataTable1.Clear();

                //initialize the theTable here.
                for (int i = 0; i < value.Count; i++)
                {
                    // Row values follow the table's column order: source, destination, scale,
                    // offset, source order, destination order.
                    MetricConverter mc = (MetricConverter)value[i];
                    object[] row = new object[] { mc.Source, mc.Dest, mc.Scale, mc.Offset, mc.SourceInversion,
                                                                mc.TargetInversion };
                    dataTable1.BeginLoadData();
                    // The table has no primary key, so LoadDataRow appends a new row for each
                    // converter; passing true also accepts the change right away.
                    dataTable1.LoadDataRow(row, true);
                    dataTable1.EndLoadData();
                }

                // Refreshes the edit fields from the current row, or clears them when the new list
                // is empty.
                dataGridSelectionChanged(null, null);
                // Change and Delete need a selected row, so they are enabled only when at least
                // one entry was loaded.
                btnChange.Enabled = btnDel.Enabled = value.Count > 0;
            }
        }

        //EventHandlers
        public event ListChangedEventHandler ListChanged;
        /// <summary>
        /// Raised when the Preview button is clicked and someone has subscribed.
        /// </summary>
        public event PreviewRequestHandler PreviewRequested;
        /// <summary>
        /// Builds the child controls, replaces their texts with localized ones, and starts with an
        /// empty converter list.
        /// </summary>
        public ConvControl()
        {
            InitializeComponent();
            Localize();

            // Starts empty so Add works before any list is assigned through MetricConverterList.
            metricConverterList = new ArrayList();

            //I want to get notified when the vscrollbar of the datagrid shows or hides
            vs = (VScrollBar)typeof(DataGrid).GetProperty("VertScrollBar", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dataGrid, null);
            // The lookup depends on DataGrid having a non-public instance property named
            // VertScrollBar; when the bar appears or disappears the six columns are resized so
            // they fill the width without a horizontal bar.
            vs.VisibleChanged += dataGrid_SizeChanged;
        }

        /// <summary>
        /// Runs right after InitializeComponent, so these resource strings replace the English
        /// texts set there.
        /// </summary>
        private void Localize()
        {
            #region UI texts

            btnAdd.Text = Resources.UI_Ele_Add;
            btnChange.Text = Resources.UI_Ele_Change;
            btnDel.Text = Resources.UI_Ele_Delete;
            lblDest.Text = Resources.UI_Ele_DestField;
            lblExample.Text = Resources.UI_Ele_Example;
            lblOffset.Text = Resources.UI_Ele_Offset;
            lblScale.Text = Resources.UI_Ele_Scale;
            lblSource.Text = Resources.UI_Ele_SourceField;
            chkDestOrder.Text = Resources.UI_Tip_DestUnitBefore;
            chkSourceOrder.Text = Resources.UI_Tip_SrcUnitBefore;

            // The grid headers reuse the same resource strings as the edit field labels, so both
            // always read alike.
            dataGridTextBoxColumn1.HeaderText = Resources.UI_Ele_SourceField;
            dataGridTextBoxColumn2.HeaderText = Resources.UI_Ele_DestField;
            dataGridTextBoxColumn3.HeaderText = Resources.UI_Ele_Scale;
            dataGridTextBoxColumn4.HeaderText = Resources.UI_Ele_Offset;

            // The two bool columns get their own "order" header strings, distinct from the check
            // box texts.
            dataGridBoolColumn1.HeaderText = Resources.UI_Ele_SrcOrder;
            dataGridBoolColumn2.HeaderText = Resources.UI_Ele_DestOrder;

            btnPreview.Text = Resources.UI_Ele_Preview;
            #endregion
        }

        /// <summary>
        /// Lays out all children from the control's current Width and Height, then turns on
        /// anchors; call it after the control has its final size, since OnLoad skips it once
        /// anchorsReady is set.
        /// </summary>
        public void InitNastyLayout()
        {
            //place and resize mainLabel, and make it nice
            btnPreview.Left = Width - btnPreview.Width - 8;
            // With the default 686 px width the Preview button lands at 686 - 80 - 8 = 598, so the
            // label becomes 598 - 8 - 4 = 586 px wide.
            mainLabel.Width = btnPreview.Left - mainLabel.Left - 4;

            //place and resize dataGrid
            dataGrid.Width = Width - dataGrid.Left - 8;
            // Leaves room below the grid for the buttons, group box and example line; with the
            // default 376 px height this gives 376 - 28 - 92 - 20 - 36 = 200 px.
            dataGrid.Height = Height - btnPreview.Height - groupBox1.Height - lblExample.Height - 36;
            
            //place the buttons
            btnAdd.Left = Width - btnAdd.Width - 8;
            btnChange.Left = Width - btnChange.Width - 8;
            btnDel.Left = Width - btnDel.Width - 8;

            //vertically align the buttons
            btnAdd.Top = dataGrid.Bottom + 8;
            // Stacked 4 px apart under Add; with the grid ending at 236, Add is at 244, Change at
            // 274 and Delete at 304.
            btnChange.Top = btnAdd.Bottom + 4;
            btnDel.Top = btnChange.Bottom + 4;

            //place the groupbox
            groupBox1.Top = btnAdd.Top - 4;
            groupBox1.Left = dataGrid.Left;

            //place the label 
            lblExample.Top = groupBox1.Bottom + 12;

            // The read-only text box sits 4 px higher than the example label and starts where that
            // label ends.
            infoLabel.Top = lblExample.Top - 4;
            infoLabel.Left = lblExample.Right;

            //finally
            dataGrid.Height = groupBox1.Top - dataGrid.Top - 4;

            // Anchors are set only after every position is computed, so later resizes keep the
            // distances chosen above: the grid stretches, while the buttons and the group box
            // follow the bottom and right edges.
            mainLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            btnPreview.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            dataGrid.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom;
            btnAdd.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
            btnChange.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
            btnDel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
            groupBox1.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            lblExample.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
            infoLabel.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;

            anchorsReady = true;
        }

        /// <summary>
        /// Set by InitNastyLayout so the layout and anchoring run only once.
        /// </summary>
        private bool anchorsReady;
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Layout waits for OnLoad so it uses the size the control has when it is first shown,
            // unless the owner already ran it.
            if (!anchorsReady) InitNastyLayout();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed disposal releases the components container; the child controls are
            // handled by base.Dispose.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainLabel = new System.Windows.Forms.Label();
            this.dataGrid = new System.Windows.Forms.DataGrid();
            this.dataTable1 = new System.Data.DataTable();
            this.dataColumn1 = new System.Data.DataColumn();
            this.dataColumn2 = new System.Data.DataColumn();
            this.dataColumn3 = new System.Data.DataColumn();
            this.dataColumn4 = new System.Data.DataColumn();
            this.dataColumn5 = new System.Data.DataColumn();
            this.dataColumn6 = new System.Data.DataColumn();
            this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
            this.dataGridTextBoxColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridTextBoxColumn2 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridTextBoxColumn3 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridTextBoxColumn4 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridBoolColumn1 = new System.Windows.Forms.DataGridBoolColumn();
            this.dataGridBoolColumn2 = new System.Windows.Forms.DataGridBoolColumn();
            this.btnPreview = new System.Windows.Forms.Button();
            this.infoLabel = new System.Windows.Forms.TextBox();
            this.dataSet1 = new System.Data.DataSet();
            this.lblSource = new System.Windows.Forms.Label();
            this.txtSource = new System.Windows.Forms.TextBox();
            this.txtDest = new System.Windows.Forms.TextBox();
            this.lblDest = new System.Windows.Forms.Label();
            this.txtScale = new System.Windows.Forms.TextBox();
            this.lblScale = new System.Windows.Forms.Label();
            this.txtOffset = new System.Windows.Forms.TextBox();
            this.lblOffset = new System.Windows.Forms.Label();
            this.chkSourceOrder = new System.Windows.Forms.CheckBox();
            this.chkDestOrder = new System.Windows.Forms.CheckBox();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnChange = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnDel = new System.Windows.Forms.Button();
            this.lblExample = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTable1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataSet1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainLabel
            // 
            this.mainLabel.ImeMode = System.Windows.Forms.ImeMode.On;
            this.mainLabel.Location = new System.Drawing.Point( 8, 8);
            this.mainLabel.Name = "mainLabel";
            this.mainLabel.Size = new System.Drawing.Size( 587, 24);
            this.mainLabel.TabIndex = 1;
            // 
            // dataGrid
            // 
            this.dataGrid.AllowSorting = false;
            this.dataGrid.CaptionText = "Conversion table";
            this.dataGrid.CaptionVisible = false;
            this.dataGrid.DataMember = "";
            this.dataGrid.DataSource = this.dataTable1;
            this.dataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGrid.Location = new System.Drawing.Point( 8, 36);
            this.dataGrid.Name = "dataGrid";
            this.dataGrid.PreferredColumnWidth = 95;
            this.dataGrid.ReadOnly = true;
            this.dataGrid.RowHeadersVisible = false;
            this.dataGrid.Size = new System.Drawing.Size( 670, 204);
            this.dataGrid.TabIndex = 3;
            this.dataGrid.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
            this.dataGridTableStyle1});
            this.dataGrid.CurrentCellChanged += new System.EventHandler(this.dataGridSelectionChanged);
            this.dataGrid.SizeChanged += new System.EventHandler(this.dataGrid_SizeChanged);
            this.dataGrid.Click += new System.EventHandler(this.dataGridSelectionChanged);
            // 
            // dataTable1
            // 
            this.dataTable1.Columns.AddRange(new System.Data.DataColumn[] {
            this.dataColumn1,
            this.dataColumn2,
            this.dataColumn3,
            this.dataColumn4,
            this.dataColumn5,
            this.dataColumn6});
            this.dataTable1.TableName = "Table1";
            // 
            // dataColumn1
            // 
            this.dataColumn1.ColumnName = "Source";
            this.dataColumn1.DefaultValue = "";
            // 
            // dataColumn2
            // 
            this.dataColumn2.ColumnName = "Destination";
            this.dataColumn2.DefaultValue = "";
            // 
            // dataColumn3
            // 
            this.dataColumn3.ColumnName = "Scale";
            this.dataColumn3.DefaultValue = "1";
            // 
            // dataColumn4
            // 
            this.dataColumn4.ColumnName = "Offset";
            this.dataColumn4.DefaultValue = "0";
            // 
            // dataColumn5
            // 
            this.dataColumn5.ColumnName = "Source Inversion";
            this.dataColumn5.DataType = typeof(bool);
            this.dataColumn5.DefaultValue = false;
            // 
            // dataColumn6
            // 
            this.dataColumn6.ColumnName = "Destination Inversion";
            this.dataColumn6.DataType = typeof(bool);
            this.dataColumn6.DefaultValue = false;
            // 
            // dataGridTableStyle1
            // 
            this.dataGridTableStyle1.DataGrid = this.dataGrid;
            this.dataGridTableStyle1.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
            this.dataGridTextBoxColumn1,
            this.dataGridTextBoxColumn2,
            this.dataGridTextBoxColumn3,
            this.dataGridTextBoxColumn4,
            this.dataGridBoolColumn1,
            this.dataGridBoolColumn2});
            this.dataGridTableStyle1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGridTableStyle1.MappingName = "Table1";
            // 
            // dataGridTextBoxColumn1
            // 
            this.dataGridTextBoxColumn1.Format = "";
            this.dataGridTextBoxColumn1.FormatInfo = null;
            this.dataGridTextBoxColumn1.HeaderText = "Source";
            this.dataGridTextBoxColumn1.MappingName = "Source";
            this.dataGridTextBoxColumn1.NullText = "";
            this.dataGridTextBoxColumn1.Width = 89;
            // 
            // dataGridTextBoxColumn2
            // 
            this.dataGridTextBoxColumn2.Format = "";
            this.dataGridTextBoxColumn2.FormatInfo = null;
            this.dataGridTextBoxColumn2.HeaderText = "Destination";
            this.dataGridTextBoxColumn2.MappingName = "Destination";
            this.dataGridTextBoxColumn2.NullText = "";
            this.dataGridTextBoxColumn2.Width = 89;
            // 
            // dataGridTextBoxColumn3
            // 
            this.dataGridTextBoxColumn3.Format = "";
            this.dataGridTextBoxColumn3.FormatInfo = null;
            this.dataGridTextBoxColumn3.HeaderText = "Scale";
            this.dataGridTextBoxColumn3.MappingName = "Scale";
            this.dataGridTextBoxColumn3.NullText = "1";
            this.dataGridTextBoxColumn3.Width = 89;
            // 
            // dataGridTextBoxColumn4
            // 
            this.dataGridTextBoxColumn4.Format = "";
            this.dataGridTextBoxColumn4.FormatInfo = null;
            this.dataGridTextBoxColumn4.HeaderText = "Offset";
            this.dataGridTextBoxColumn4.MappingName = "Offset";
            this.dataGridTextBoxColumn4.NullText = "0";
            this.dataGridTextBoxColumn4.Width = 89;
            // 
            // dataGridBoolColumn1
            // 
            this.dataGridBoolColumn1.AllowNull = false;
            this.dataGridBoolColumn1.HeaderText = "Source order";
            this.dataGridBoolColumn1.MappingName = "Source Inversion";

            this.dataGridBoolColumn1.NullText = "";
            this.dataGridBoolColumn1.Width = 89;
            // 
            // dataGridBoolColumn2
            // 
            this.dataGridBoolColumn2.AllowNull = false;
            this.dataGridBoolColumn2.HeaderText = "Dest order";
            this.dataGridBoolColumn2.MappingName = "Destination Inversion";
            this.dataGridBoolColumn2.NullText = "";
            this.dataGridBoolColumn2.Width = 89;
            // 
            // btnPreview
            // 
            this.btnPreview.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.btnPreview.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.btnPreview.ImeMode = System.Windows.Forms.ImeMode.On;
            this.btnPreview.Location = new System.Drawing.Point( 596, 4);
            this.btnPreview.Name = "btnPreview";
            this.btnPreview.Size = new System.Drawing.Size( 80, 28);
            this.btnPreview.TabIndex = 2;
            this.btnPreview.Text = "&Preview";
            this.btnPreview.Click += new System.EventHandler(this.btnPreview_Click);
            // 
            // infoLabel
            // 
            this.infoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.infoLabel.Location = new System.Drawing.Point( 116, 344);
            this.infoLabel.Name = "infoLabel";
            this.infoLabel.ReadOnly = true;
            this.infoLabel.Size = new System.Drawing.Size( 256, 22);
            this.infoLabel.TabIndex = 6;
            // 
            // dataSet1
            // 
            this.dataSet1.DataSetName = "NewDataSet";
            this.dataSet1.Locale = new System.Globalization.CultureInfo("hu-HU");
            this.dataSet1.Tables.AddRange(new System.Data.DataTable[] {
            this.dataTable1});
            // 
            // lblSource
            // 
            this.lblSource.ImeMode = System.Windows.Forms.ImeMode.On;
            this.lblSource.Location = new System.Drawing.Point( 8, 20);
            this.lblSource.Name = "lblSource";
            this.lblSource.Size = new System.Drawing.Size( 102, 20);
            this.lblSource.TabIndex = 4;
            this.lblSource.Text = "&Source";
            // 
            // txtSource
            // 
            this.txtSource.Location = new System.Drawing.Point( 112, 16);
            this.txtSource.Name = "txtSource";
            this.txtSource.Size = new System.Drawing.Size( 72, 21);
            this.txtSource.TabIndex = 5;
            this.txtSource.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtSource_KeyDown);
            // 
            // txtDest
            // 
            this.txtDest.Location = new System.Drawing.Point( 296, 16);
            this.txtDest.Name = "txtDest";
            this.txtDest.Size = new System.Drawing.Size( 72, 21);
            this.txtDest.TabIndex = 7;
            this.txtDest.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtDest_KeyDown);
            // 
            // lblDest
            // 
            this.lblDest.ImeMode = System.Windows.Forms.ImeMode.On;
            this.lblDest.Location = new System.Drawing.Point( 192, 20);
            this.lblDest.Name = "lblDest";
            this.lblDest.Size = new System.Drawing.Size( 98, 20);
            this.lblDest.TabIndex = 6;
            this.lblDest.Text = "D&estination";
            this.lblDest.Click += new System.EventHandler(this.lblDest_Click);
            // 
            // txtScale
            // 
            this.txtScale.Location = new System.Drawing.Point( 112, 56);
            this.txtScale.Name = "txtScale";
            this.txtScale.Size = new System.Drawing.Size( 72, 21);
            this.txtScale.TabIndex = 10;
            this.txtScale.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtScale_KeyDown);
            // 
            // lblScale
            // 
            this.lblScale.ImeMode = System.Windows.Forms.ImeMode.On;
            this.lblScale.Location = new System.Drawing.Point( 8, 60);
            this.lblScale.Name = "lblScale";
            this.lblScale.Size = new System.Drawing.Size( 98, 20);
            this.lblScale.TabIndex = 9;
            this.lblScale.Text = "Sca&le";
            // 
            // txtOffset
            // 
            this.txtOffset.Location = new System.Drawing.Point( 296, 56);
            this.txtOffset.Name = "txtOffset";
            this.txtOffset.Size = new System.Drawing.Size( 72, 21);
            this.txtOffset.TabIndex = 12;
            this.txtOffset.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtOffset_KeyDown);
            // 
            // lblOffset
            // 
            this.lblOffset.ImeMode = System.Windows.Forms.ImeMode.On;
            this.lblOffset.Location = new System.Drawing.Point( 192, 60);
            this.lblOffset.Name = "lblOffset";
            this.lblOffset.Size = new System.Drawing.Size( 98, 20);
            this.lblOffset.TabIndex = 11;
            this.lblOffset.Text = "O&ffset";
            this.lblOffset.Click += new System.EventHandler(this.lblOffset_Click);
            // 
            // chkSourceOrder
            // 
            this.chkSourceOrder.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.chkSourceOrder.ImeMode = System.Windows.Forms.ImeMode.On;
            this.chkSourceOrder.Location = new System.Drawing.Point( 380, 16);
            this.chkSourceOrder.Name = "chkSourceOrder";
            this.chkSourceOrder.Size = new System.Drawing.Size( 188, 32);
            this.chkSourceOrder.TabIndex = 8;
            this.chkSourceOrder.Text = "Source unit &before value";
            this.chkSourceOrder.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            // 
            // chkDestOrder
            // 
            this.chkDestOrder.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.chkDestOrder.ImeMode = System.Windows.Forms.ImeMode.On;
            this.chkDestOrder.Location = new System.Drawing.Point( 380, 56);
            this.chkDestOrder.Name = "chkDestOrder";
            this.chkDestOrder.Size = new System.Drawing.Size( 188, 32);
            this.chkDestOrder.TabIndex = 13;
            this.chkDestOrder.Text = "Destination unit before &value";
            this.chkDestOrder.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            // 
            // btnAdd
            // 
            this.btnAdd.ImeMode = System.Windows.Forms.ImeMode.On;
            this.btnAdd.Location = new System.Drawing.Point( 582, 248);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size( 96, 26);
            this.btnAdd.TabIndex = 7;
            this.btnAdd.Text = "&Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnChange
            // 
            this.btnChange.ImeMode = System.Windows.Forms.ImeMode.On;
            this.btnChange.Location = new System.Drawing.Point( 582, 278);
            this.btnChange.Name = "btnChange";
            this.btnChange.Size = new System.Drawing.Size( 96, 26);
            this.btnChange.TabIndex = 8;
            this.btnChange.Text = "C&hange";
            this.btnChange.Click += new System.EventHandler(this.btnChange_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblScale);
            this.groupBox1.Controls.Add(this.txtScale);
            this.groupBox1.Controls.Add(this.txtSource);
            this.groupBox1.Controls.Add(this.lblSource);
            this.groupBox1.Controls.Add(this.lblOffset);
            this.groupBox1.Controls.Add(this.txtOffset);
            this.groupBox1.Controls.Add(this.lblDest);
            this.groupBox1.Controls.Add(this.txtDest);
            this.groupBox1.Controls.Add(this.chkDestOrder);
            this.groupBox1.Controls.Add(this.chkSourceOrder);
            this.groupBox1.Location = new System.Drawing.Point( 4, 244);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size( 572, 92);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.SizeChanged += new System.EventHandler(this.dataGrid_SizeChanged);
            // 
            // btnDel
            // 
            this.btnDel.ImeMode = System.Windows.Forms.ImeMode.On;
            this.btnDel.Location = new System.Drawing.Point( 582, 308);
            this.btnDel.Name = "btnDel";
            this.btnDel.Size = new System.Drawing.Size( 96, 26);
            this.btnDel.TabIndex = 9;
            this.btnDel.Text = "&Delete";
            this.btnDel.Click += new System.EventHandler(this.btnDel_Click);
            // 
            // lblExample
            // 
            this.lblExample.ImeMode = System.Windows.Forms.ImeMode.On;
            this.lblExample.Location = new System.Drawing.Point( 8, 349);
            this.lblExample.Name = "lblExample";
            this.lblExample.Size = new System.Drawing.Size( 102, 20);
            this.lblExample.TabIndex = 5;
            this.lblExample.Text = "E&xample";
            // 
            // ConvControl
            // 
            this.Controls.Add(this.lblExample);
            this.Controls.Add(this.btnDel);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnChange);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.infoLabel);
            this.Controls.Add(this.btnPreview);
            this.Controls.Add(this.mainLabel);
            this.Controls.Add(this.dataGrid);
            this.Name = "ConvControl";
            this.Size = new System.Drawing.Size( 686, 376);
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTable1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataSet1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Appends a new converter built from the edit fields, after field checks and row
        /// validation, to both the list and the table.
        /// </summary>
        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            try
            {
                // checkFields returns false without a message when all four fields are empty, so
                // clicking Add with a blank form does nothing.
                if (checkFields())
                {
                    string src, dest;
                    string decimalSeparator;
                    string scale, offset;
                    double mt_scale, mt_offset;
                    bool srcOrder, destOrder;
                    //calculate the values

                    //check the fields for compatibility, and add them...
                    src = txtSource.Text;
                    dest = txtDest.Text;
                    // Both '.' and ',' are turned into the current culture's decimal separator, so
                    // "1.5" and "1,5" both parse as 1.5 whatever the culture.
                    decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                    scale = txtScale.Text;
                    offset = txtOffset.Text;
                    scale = scale.Replace(".", decimalSeparator);
                    scale = scale.Replace(",", decimalSeparator);
                    offset = offset.Replace(".", decimalSeparator);
                    offset = offset.Replace(",", decimalSeparator);

                    // A non-numeric scale or offset throws FormatException here, which the catch
                    // below shows as a message, and nothing is added.
                    mt_scale = double.Parse(scale);
                    mt_offset = double.Parse(offset);
                    srcOrder = chkSourceOrder.Checked;
                    // The check boxes map to the converter's SourceInversion and TargetInversion
                    // flags.
                    destOrder = chkDestOrder.Checked;

                    //create the MetricConverter
                    MetricConverter temp = new MetricConverter(src, dest, mt_scale, mt_offset, srcOrder, destOrder);

                    //add it to the datagrid arraylist
                    object[] row = new object[] { src, dest, mt_scale, mt_offset, srcOrder, destOrder };

                    // true means add: the new source is appended to the existing ones before
                    // checking for duplicates.
                    if (validateRow(row, true, -1))
                    {
                        // The table and the list are appended in the same step so their indexes
                        // stay matched.
                        dataTable1.Rows.Add(row);
                        metricConverterList.Add(temp);
                        btnDel.Enabled = true;
                        btnChange.Enabled = true;
                        // false tells listeners this is not the main list; the control number
                        // travels with it.
                        signalListChanged(false);
                    }
                }
            }
            catch (FormatException fe)
            {
                // The exception text from double.Parse is shown as is, with the assembly's display
                // name as caption.
                MessageBox.Show(fe.Message, Resources.Assembly_DispName,
                                MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Replaces the converter at the grid's current row with one built from the edit fields,
        /// using the same parsing and checks as Add.
        /// </summary>
        private void btnChange_Click(object sender, System.EventArgs e)
        {
            //this method is almost the same as the Add Method
            try
            {
                // Same rule as Add: an all-empty form is ignored silently, a partly empty one gets
                // a message.
                if (this.checkFields())
                {
                    string src, dest;
                    string decimalSeparator;
                    string scale, offset;
                    double mt_scale, mt_offset;
                    bool srcOrder, destOrder;
                    //calculate the values

                    //check the fields for compatibility, and add them...
                    src = txtSource.Text;
                    dest = txtDest.Text;
                    // Separator handling matches btnAdd_Click, so "2,54" and "2.54" give the same
                    // scale.
                    decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                    scale = txtScale.Text;
                    offset = txtOffset.Text;
                    scale = scale.Replace(".", decimalSeparator);
                    scale = scale.Replace(",", decimalSeparator);
                    offset = offset.Replace(".", decimalSeparator);
                    offset = offset.Replace(",", decimalSeparator);

                    // Parse errors end the change here, leaving both the list and the row
                    // untouched.
                    mt_scale = double.Parse(scale);
                    mt_offset = double.Parse(offset);
                    srcOrder = chkSourceOrder.Checked;
                    destOrder = chkDestOrder.Checked;

                    //create the MetricConverter
                    MetricConverter temp = new MetricConverter(src, dest, mt_scale, mt_offset, srcOrder, destOrder);

                    //add it to the datagrid arraylist
                    object[] row = new object[] { src, dest, mt_scale, mt_offset, srcOrder, destOrder };

                    //Just in case the table is empty. 
                    int selIndex = dataGrid.CurrentRowIndex;
                    // Passing the selected index makes validateRow check the new source in place of
                    // that slot's old one.
                    if (selIndex >= 0 && validateRow(row, false, selIndex))
                    {
                        //both in the converterList and the dataTable
                        metricConverterList[selIndex] = temp;
                        // Setting ItemArray overwrites the whole row in place, so the row keeps
                        // its position and the grid selection.
                        dataTable1.Rows[selIndex].ItemArray = row;
                        // The current cell does not change, so the selection handler won't run;
                        // the example is rebuilt here from the edited fields.
                        calculateExample();
                        // Listeners are told of the change only after both stores were updated.
                        signalListChanged(false);
                    }
                }
            }
            catch (FormatException fe)
            {
                // Shown as in btnAdd_Click; no store changes when parsing fails.
                MessageBox.Show(fe.Message, Resources.Assembly_DispName,
                                MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Removes the selected entry from both stores, then moves the selection to a neighbouring
        /// row.
        /// </summary>
        private void btnDel_Click(object sender, System.EventArgs e)
        {
            // A negative index means no current row, in which case nothing happens.
            int selIndex = dataGrid.CurrentRowIndex;

            // Rows must go from the table and the list at the same index so entry i still matches
            // row i.
            if (selIndex >= 0)
            {
                //remove the row from the dataTable
                dataTable1.Rows.RemoveAt(selIndex);

                //and of course, remove it from the metricConverter list
                metricConverterList.RemoveAt(selIndex);

                //What about the textBoxes now...?
                if (selIndex > 0)
                {
                    // Selects the row above the deleted one; at least selIndex rows remain, so
                    // Change and Delete stay enabled.
                    dataGrid.CurrentRowIndex = selIndex - 1;
                }
                else
                {
                    // After deleting the first row the selection goes to the new first row, if
                    // any.
                    dataGrid.CurrentRowIndex = 0;
                    // When the last row was deleted, Change and Delete turn off because there is
                    // nothing left to select.
                    btnChange.Enabled = dataTable1.Rows.Count > 0;
                    btnDel.Enabled = dataTable1.Rows.Count > 0;
                }
                // Called by hand so the edit fields show the newly current row, or are cleared
                // when the table is now empty.
                dataGridSelectionChanged(null, null);
                // Listeners hear about the deletion only after both stores shrank.
                signalListChanged(false);
            }
        }

        /// <summary>
        /// Wired to both the grid's CurrentCellChanged and Click, and called directly after list
        /// loads and deletes.
        /// </summary>
        private void dataGridSelectionChanged(object sender, System.EventArgs e)
        {
            // Clears red validation marks left by an earlier failed Add or Change.
            txtSource.BackColor = Color.White;
            txtDest.BackColor = Color.White;
            txtScale.BackColor = Color.White;
            txtOffset.BackColor = Color.White;

            // Mono gives CurrentRowIndex 0 on an empty grid, hence the Count test.
            if (dataGrid.CurrentRowIndex >= 0 && dataGrid.CurrentRowIndex < metricConverterList.Count)
            {
                // Reads from metricConverterList, not the table, so the fields show the stored
                // double values.
                MetricConverter temp = (MetricConverter)metricConverterList[dataGrid.CurrentRowIndex];
                txtSource.Text = temp.Source;
                txtDest.Text = temp.Dest;
                // Scale and offset are written with ToString in the current culture, e.g. 0.5
                // becomes "0,5" where the decimal separator is a comma; Add and Change accept
                // either separator.
                txtScale.Text = temp.Scale.ToString();
                txtOffset.Text = temp.Offset.ToString();
                chkSourceOrder.Checked = temp.SourceInversion;
                chkDestOrder.Checked = temp.TargetInversion;
                // Rebuilds the example line from the text just placed in the fields.
                this.calculateExample();
            }
            else
            {
                //no selection, zero the data
                txtScale.Text = "";
                // The check boxes are not touched when nothing is selected.
                txtSource.Text = "";
                txtDest.Text = "";
                txtOffset.Text = "";
                infoLabel.Text = "";
            }
        }

        /// <summary>
        /// This method is determines if we can add a row
        /// If all the fields are empty, we can not add an empty row...
        /// however, if one of them contains data, we can add it
        /// (which may prevent the missing items from loading in... but that's
        /// a later issue.
        /// </summary>
        /// <returns></returns>
        private bool checkFields()
        {
            // Only null or empty counts as empty here; whitespace-only text passes and is caught
            // later by isRowIncomplete.
            bool empty_source_txt = String.IsNullOrEmpty(txtSource.Text);
            bool empty_dest_txt = String.IsNullOrEmpty(txtDest.Text);
            bool empty_scale_txt = String.IsNullOrEmpty(txtScale.Text);
            bool empty_offset_txt = String.IsNullOrEmpty(txtOffset.Text);

            // A fully blank form is not treated as an error, so no message appears.
            if (empty_source_txt && empty_dest_txt &&
                empty_scale_txt && empty_offset_txt)
                return false;

            //now we can report the errors.
            if (empty_source_txt)
            {
                // Fields are checked in order source, destination, scale, offset; only the first
                // missing one is reported and focused.
                MessageBox.Show(Resources.Msg_NoSrcFld, Resources.Assembly_DispName,
                                MessageBoxButtons.OK);
                txtSource.Focus();
                return false;
            }
            if (empty_dest_txt)
            {
                MessageBox.Show(Resources.Msg_NoDestFld, Resources.Assembly_DispName,
                                MessageBoxButtons.OK);
                txtDest.Focus();
                return false;
            }

            if (empty_scale_txt)
            {
                MessageBox.Show(Resources.Msg_NoScaleFld, Resources.Assembly_DispName,
                                MessageBoxButtons.OK);
                txtScale.Focus();
                return false;
            }

            if (empty_offset_txt)
            {
                MessageBox.Show(Resources.Msg_NoOffsetFld, Resources.Assembly_DispName,
                                MessageBoxButtons.OK);
                txtOffset.Focus();
                return false;
            }

            //so if everything went right, we can add the stuff..
            return true;
        }

        /// <summary>
        /// Recalculation provides us with the possibility of just updating the infoLabel
        /// on the go, without any previous penalties.
        /// </summary>
        private void calculateExample()
        {
            
            // Works on the raw field text, not parsed numbers, so the example shows exactly what
            // is typed.
            string src = txtSource.Text;
            string dest = txtDest.Text;
            string scale = txtScale.Text;
            string offset = txtOffset.Text;

            // Example: source "km", destination "m", scale "1000", offset "0" gives "m = km *
            // 1000"; offset "-5" gives "m = km * 1000 - 5"; offset "3" gives "m = km * 1000 + 3".
            string calc = null;
            //first deterimene the right side operation...
            if (offset == "0")
            {
                calc = src + " * " + scale;
            }
            else
            {
                // offset must be non-empty here; both callers run it only after the fields were
                // filled from a converter or passed checkFields.
                if (offset[0] == '-')
                {
                    // Drops the leading '-' and writes " - " instead, so a negative offset reads
                    // as a subtraction.
                    calc = src + " * " + scale + " - " + (offset.Substring(1, offset.Length - 1));
                }
                else
                    calc = src + " * " + scale + " + " + offset;
            }
            //now we make an acctual exercise and display it.
            //since we have all the information.
            string ex = dest + " = " + calc;

            //now write it out in the infoLabel
            infoLabel.Text = ex;
        }

        /// <summary>
        /// Splits the usable grid width equally among the six columns, handling grid and group box
        /// resizes and the vertical scroll bar showing or hiding.
        /// </summary>
        private void dataGrid_SizeChanged(object sender, System.EventArgs e)
        {
            int vsBarWidth = 0;
            // When the vertical bar is shown its width is taken off so the columns fit without a
            // horizontal bar.
            if (vs.Visible)
                vsBarWidth = vs.Width;

            // Integer division: with a 670 px grid, no vertical bar and a RowHeaderWidth of 35,
            // each column gets (670 - 4 - 35) / 6 = 105 px, and the 1 px remainder stays unused.
            dataGridTableStyle1.GridColumnStyles[0].Width = (dataGrid.Size.Width - 4 - vsBarWidth -
                                                             dataGrid.RowHeaderWidth) / 6;
            dataGridTableStyle1.GridColumnStyles[1].Width = (dataGrid.Size.Width - 4 - vsBarWidth -
                                                             dataGrid.RowHeaderWidth) / 6;
            dataGridTableStyle1.GridColumnStyles[2].Width = (dataGrid.Size.Width - 4 - vsBarWidth -
                                                             dataGrid.RowHeaderWidth) / 6;
            dataGridTableStyle1.GridColumnStyles[3].Width = (dataGrid.Size.Width - 4 - vsBarWidth -
                                                             dataGrid.RowHeaderWidth) / 6;
            dataGridTableStyle1.GridColumnStyles[4].Width = (dataGrid.Size.Width - 4 - vsBarWidth -
                                                             dataGrid.RowHeaderWidth) / 6;
            dataGridTableStyle1.GridColumnStyles[5].Width = (dataGrid.Size.Width - 4 - vsBarWidth -
                                                             dataGrid.RowHeaderWidth) / 6;
            // Reads the grid's non-public HorizScrollBar property by reflection, so it depends on
            // that internal name existing.
            if (((ScrollBar)typeof(DataGrid).GetProperty("HorizScrollBar", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dataGrid, null)).Visible)
            {
                // Changing the first column's width and back makes the grid handle a width change
                // without altering any column.
                dataGrid.TableStyles[0].GridColumnStyles[0].Width += 1;
                dataGrid.TableStyles[0].GridColumnStyles[0].Width -= 1;
                // Forces the grid to repaint now rather than on a later paint pass.
                dataGrid.Update();
            }
        }

        /// <summary>
        /// Message for a row with an empty or whitespace-only field.
        /// </summary>
        private void IncompleteMessageBox()
        {
            MessageBox.Show(Resources.Msg_IncomplateList, Resources.Assembly_DispName,
                MessageBoxButtons.OK);
        }

        /// <summary>
        /// Message for a source unit that already exists in the list.
        /// </summary>
        private void DuplicateMessageBox()
        {
            MessageBox.Show(Resources.Msg_SameItem, Resources.Assembly_DispName,
                            MessageBoxButtons.OK);
        }

        /// <summary>
        /// Marks slot i of the flag array true when element i is empty or only whitespace; it never
        /// resets a flag, so the array must start all false.
        /// </summary>
        private void isRowIncomplete(object[] rowElements, ref bool[] rowElementsIncomplete)
        {
            for (int i = 0; i < rowElements.Length; i++)
            {
                // "^\\s+$" matches text made only of whitespace, such as "  ".
                Regex emptyMatcher = new Regex("^\\s+$");
                // The doubles and bools in the row always give non-empty text, so in practice only
                // the source and destination can be flagged.
                if ((rowElements[i].ToString() == String.Empty) ||
                    (emptyMatcher.IsMatch(rowElements[i].ToString())) || (rowElements[i] == null))
                {
                    rowElementsIncomplete[i] = true;
                }
            }
        }

        /// <summary>
        /// This method checks the ArrayList, this one checks wether
        /// the item is in there or not.
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        private int duplicateItem(ArrayList array)
        {
            // Compares only the last entry with each earlier one; e.g. ["m", "cm", "m"] returns 0,
            // and an empty or one-item list returns -1.
            for (int i = 0; i < array.Count - 1; i++)
            {
                // Plain string equality, so "M" and "m" count as different.
                if (array[i].ToString() == array[array.Count - 1].ToString())
                    return i;
            }

            // -1 means the last entry is unique.
            return -1;
        }

        /// <summary>
        /// Checks a candidate row for empty fields and a repeated source unit, marking the
        /// offending text boxes red and showing a message; rowIndex is used only when add is false.
        /// </summary>
        private bool validateRow(object[] rowElements, bool add, int rowIndex)
        {
            // Built fresh from metricConverterList on every call, so they reflect the list before
            // this edit.
            ArrayList sourceList = new ArrayList();
            ArrayList destList = new ArrayList();

            // Only sourceList is later passed to duplicateItem, so destination units may repeat.
            this.getSourceAndDestListsFromMetricConvList(sourceList, destList);

            // For Add the new source is appended, which puts it last where duplicateItem looks.
            if (add)
            {
                sourceList.Add(rowElements[0].ToString());
                destList.Add(rowElements[1].ToString());
            }
            else
            {
                // The changed source goes last, in place of its old one, as duplicateItem checks
                // only the last entry.
                sourceList.RemoveAt(rowIndex);
                // Example: sources ["m", "cm"], changing row 0 to "cm" gives ["cm", "cm"],
                // rejected; changing row 0 to "m" gives ["cm", "m"], accepted.
                sourceList.Add(rowElements[0].ToString());
                // The destination is replaced in place.
                destList[rowIndex] = rowElements[1].ToString();
            }

            // A new bool array starts all false, which isRowIncomplete relies on.
            bool[] rowElementsIncomplete = new bool[rowElements.Length];
            this.isRowIncomplete(rowElements, ref rowElementsIncomplete);

            //now whichever element of this array is true,
            //we know which element is empty.
            bool incomplete_row = false;
            // Each pass checks the same four fixed slots, so the result equals one pass; slots 4
            // and 5 hold bools and are never flagged.
            for (int i = 0; i < rowElementsIncomplete.Length; i++)
            {
                //if the value of this element is true,
                //first we color the appropriate textbox red
                //and finally we show the messageBox complaining.
                if (rowElementsIncomplete[0]) //Source
                {
                    txtSource.BackColor = Color.Red;
                    incomplete_row = true;
                }
                if (rowElementsIncomplete[1]) //Dest
                {
                    txtDest.BackColor = Color.Red;
                    incomplete_row = true;
                }
                if (rowElementsIncomplete[2]) //Scale
                {
                    txtScale.BackColor = Color.Red;
                    incomplete_row = true;
                }
                if (rowElementsIncomplete[3]) //Offset
                {
                    txtOffset.BackColor = Color.Red;
                    incomplete_row = true;
                }
            }

            // Empty fields are reported before duplicates, so a row with both problems shows only
            // the incomplete message.
            if (incomplete_row)
            {
                IncompleteMessageBox();
                return false;
            }

            //but if the element does not exist in an array...
            if (this.duplicateItem(sourceList) != -1)
            {
                txtSource.BackColor = Color.Red;
                DuplicateMessageBox();
                return false;
            }

            // Reached only by a valid row; clears any red marks from an earlier failed attempt.
            txtSource.BackColor = Color.White;
            txtDest.BackColor = Color.White;
            txtScale.BackColor = Color.White;
            txtOffset.BackColor = Color.White;

            return true;
        }

        /// <summary>
        /// Converts the Source and the Destination lists of the datagrid
        /// into two ArrayLists.
        /// </summary>
        /// <param name="sourceList"></param>
        /// <param name="destList"></param>
        private void getSourceAndDestListsFromMetricConvList(ArrayList sourceList, ArrayList destList)
        {
            //first we need to iterate through the metric conv arraylist
            for (int i = 0; i < metricConverterList.Count; i++)
            {
                // Cast fails if the list holds anything but MetricConverter objects.
                MetricConverter temp = (MetricConverter)metricConverterList[i];
                sourceList.Add(temp.Source);
                destList.Add(temp.Dest);
            }
        }

        /// <summary>
        /// This method connects to an external listener, when the UC changes.
        /// </summary>
        /// <param name="mainList"></param>
        private void signalListChanged(bool mainList)
        {
            // Raising happens only when there are subscribers; the bool result of the handler is
            // not used.
            if (this.ListChanged != null)
            {
                //the mainlist is always false in this case. that's why I used a 
                //bool parameter...
                ListChanged(this, mainList, this.controlNumber);
            }
        }

        /// <summary>
        /// Raises PreviewRequested only when there is a subscriber; nothing else is done here.
        /// </summary>
        private void btnPreview_Click(object sender, System.EventArgs e)
        {
            if (PreviewRequested != null)
                PreviewRequested(this);
        }

        /// <summary>
        /// Marks every KeyDown in the source field as handled; the destination, offset and scale
        /// fields do the same.
        /// </summary>
        private void txtSource_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void txtDest_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void txtOffset_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void txtScale_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }
        #endregion

        private void lblDest_Click(object sender, EventArgs e)
        {

        }

        private void lblOffset_Click(object sender, EventArgs e)
        {

        }
    }
}
