using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using IxlaRen.AutoTranslators;

namespace IxlaRen.UI
{
/// <summary>
/// Summary description for SettingsControl.
/// </summary>
public class ATSettingsControlEx : System.Windows.Forms.UserControl
{
	/// <summary>
	/// mainList is true for group changes and false for pair changes.
	/// </summary>
	public delegate bool ListChangedEventHandler(object sender, bool mainList, int controlNumber);
	public delegate void PreviewRequestHandler(object sender);

	private System.ComponentModel.Container components = null;
	private System.Windows.Forms.TextBox txtMain;
	private System.Windows.Forms.Button btnMainDel;
	private System.Windows.Forms.Button btnMainAdd;
	private System.Windows.Forms.Label childLabel;
	private System.Windows.Forms.Label mainLabel;
	private System.Windows.Forms.ListBox lstMain;
	/// <summary>
	/// mainList1 holds the source sublists and mainList2 the destination sublists. They are kept
	/// parallel: the same index is the same group in both, and every lookup finds the index by name
	/// in mainList1 and uses it on both lists.
	/// </summary>
	private ListContainer mainList1 = null;
	private ListContainer mainList2 = null;
	private int controlNumber =0;
	private System.Windows.Forms.Button btnPreview;
	private System.Windows.Forms.Button btnMainChange;
	private int maxChildElement = 0;	
	public System.Windows.Forms.DataGrid dataGrid;
	private System.Data.DataSet dataSet1;
	private System.Data.DataTable dataTable1;
	private System.Data.DataColumn dataColumn1;
	private System.Data.DataColumn dataColumn2;
	private System.Windows.Forms.DataGridTableStyle dataGridTableStyle1;
private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn1;
private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn2;
	private int maxMainElement = 0;
	private System.Windows.Forms.Label lblSource;
	private System.Windows.Forms.Label lblDestination;
	private System.Windows.Forms.Button btnDel;
	private System.Windows.Forms.Button btnChange;
	private System.Windows.Forms.Button btnAdd;
	private System.Windows.Forms.TextBox txtSource;
	private System.Windows.Forms.TextBox txtDest;
	private System.Windows.Forms.VScrollBar vs;
	private bool dontHandleFocusLost;

	#region Public Properties
	// Set new list or get the existing one
	public ListContainer MainList1
	{
		set
		{ 
			// A null value is ignored and the current list kept. Unlike MainList2, setting this
			// doesn't refresh the display.
			if(value != null)
			{
				mainList1 =  value;					
			}
		}
		get {return mainList1;}
	}
	// Set new list or get the existing one
	public ListContainer MainList2
	{
		set
		{
			if(value != null)
			{
				// Set new list
				mainList2 =  value;

				// Update ListBox
				lstMain.Items.Clear();
				foreach(object name in value.Names)
					lstMain.Items.Add(name);	
				
				// Must run after MainList1 is set. Selecting index 0 raises SelectedIndexChanged,
				// which looks the name up in mainList1. lstMain is sorted, so its indices don't
				// follow list order, which is why groups are always found by name.
				if(lstMain.Items.Count > 0)
					lstMain.SelectedIndex = 0;
				else
				{
					// Clear controls
					btnMainDel.Enabled = false;
					btnMainChange.Enabled = false;
					btnAdd.Enabled = false;
					btnChange.Enabled = false;
					btnDel.Enabled = false;
					txtMain.Text = null;
					// Tables[0] is dataTable1, the only table in dataSet1.
					dataSet1.Tables[0].Clear();
					txtSource.Text = "";
					txtDest.Text = "";
				}				
			}
		}
		get{return mainList2;}
	}
	// Set new label for the child controls group
	public Label ChildLabel
	{
		get{return childLabel;}
		set{childLabel = value;}
	}
	// Set new label for the main controls group
	public Label MainLabel
	{
		get{return mainLabel;}
		set{mainLabel = value;}
	}
	// Enable/Disable Preview Button
	public bool BtnPreview
	{
		get{return btnPreview.Enabled;}
		set{btnPreview.Enabled = value;}
	}
	// Set the Control number
	public int ControlNumber
	{
		get{return controlNumber;}
		set{controlNumber = value;}
	}
	// Set the Maximum Sub-element
	public int MaxChildElement
	{
		set{maxChildElement = value;}
	}
	// Set the Maximum Main-element
	public int MaxMainElement
	{
		// 0 means no limit on the number of groups. addMain reads the check as (max != 0 && count
		// < max) || max == 0.
		set{maxMainElement = value;}
	}
	#endregion

	#region Events
	public event ListChangedEventHandler ListChanged;
	public event PreviewRequestHandler PreviewRequested;

	#endregion

	public ATSettingsControlEx()
	{
		// This call is required by the Windows.Forms Designer.
		InitializeComponent();
		// Overwrites the designer texts with localized resources, so it must follow
		// InitializeComponent.
		Localize();
		// Column widths are recomputed whenever the grid's vertical bar shows or hides.
		vs = (VScrollBar)typeof(DataGrid).GetProperty("VertScrollBar", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dataGrid, null);
		vs.VisibleChanged += new EventHandler(dataGrid_SizeChanged);
	}

	private void Localize()
	{
		btnMainAdd.Text = btnAdd.Text = IxlaRen.Properties.Resources.UI_Ele_Add;
		btnMainChange.Text = btnChange.Text = IxlaRen.Properties.Resources.UI_Ele_Change;
		btnMainDel.Text = btnDel.Text = IxlaRen.Properties.Resources.UI_Ele_Delete;

		dataGridTextBoxColumn1.HeaderText = lblSource.Text = IxlaRen.Properties.Resources.UI_Ele_SourceField;
		dataGridTextBoxColumn2.HeaderText = lblDestination.Text = IxlaRen.Properties.Resources.UI_Ele_DestField;

		btnPreview.Text = IxlaRen.Properties.Resources.UI_Ele_Preview;
	}

	/// <summary>
	/// Places controls relative to the current Width and Height, then anchors them. Runs from
	/// OnLoad unless it was already called.
	/// </summary>
	public void InitNastyLayout()
	{
		// Laid out from the bottom up. With the designer height 376 and txtMain 56 high, Top = 376
		// - 56 - 16 = 304. The 26 px buttons go to 304 - 26 - 8 = 270, and lstMain gets 270 - 40 -
		// 16 = 214.
		txtMain.Top = this.Height - txtMain.Height - 16;
		btnMainAdd.Top = txtMain.Top - btnMainAdd.Height - 8;
		btnMainChange.Top = txtMain.Top - btnMainChange.Height - 8;
		btnMainDel.Top = txtMain.Top - btnMainDel.Height - 8;
		lstMain.Height = btnMainAdd.Top - lstMain.Top - 16;

		txtSource.Top = txtMain.Top;
		txtSource.Left = this.Width - txtSource.Width - 8;

		// With a 21 px text box and a height of 376, Top = 376 - 21 - 16 = 339.
		txtDest.Top = this.Height - txtDest.Height - 16;
		txtDest.Left = this.Width - txtDest.Width - 8;


		lblSource.Top = txtSource.Top;
		lblDestination.Top = txtDest.Top;

		btnAdd.Top = txtSource.Top - btnAdd.Height - 8;
		btnChange.Top = txtSource.Top - btnChange.Height - 8;
		btnDel.Top = txtSource.Top - btnDel.Height - 8;
		dataGrid.Height = btnAdd.Top - dataGrid.Top - 16;
		dataGrid.Width = this.Width - dataGrid.Left - 8;

		btnPreview.Left = this.Width - btnPreview.Width - 8;


		

		// Anchors are applied after the positions above, so resizing keeps the gaps just computed.
		lstMain.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
		btnMainAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		btnMainChange.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		btnMainDel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		txtMain.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		btnPreview.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		
		dataGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		btnAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		btnDel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		btnChange.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		lblSource.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		lblDestination.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		txtDest.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		txtSource.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		// Lets OnLoad skip the layout if the host already called InitNastyLayout, and enables
		// column resizing in dataGrid_SizeChanged.
		anchorsReady = true;
	}

	bool anchorsReady = false;
	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);

		if (!anchorsReady)
			InitNastyLayout();
	}
	
	private void dataGrid_SizeChanged(object sender, EventArgs e)
	{
		if (anchorsReady)
		{
			int border = 0;
			if (vs.Visible) border = vs.Width;
			
			// Splits the free width evenly between the two columns. With a 280 px grid, a 17 px
			// scrollbar and a row header width of 35, each column gets (280 - 4 - 17 - 35) / 2 =
			// 112. Integer division drops an odd pixel.
			dataGridTextBoxColumn1.Width = (dataGrid.Size.Width - 4 - border - dataGrid.RowHeaderWidth) / 2;
			dataGridTextBoxColumn2.Width = (dataGrid.Size.Width - 4 - border - dataGrid.RowHeaderWidth) / 2;

			if(((ScrollBar)typeof(DataGrid).GetProperty("HorizScrollBar", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dataGrid, null)).Visible == true)
			{	
				// this is a little sill, but it fixes a problem where the DataGrid doesn't
				// update itself when its size changes, only when its scrollbars update.
				dataGrid.TableStyles[0].GridColumnStyles[0].Width++;
				dataGrid.TableStyles[0].GridColumnStyles[0].Width--;
				dataGrid.Update();
			}
		}
	}
	/// <summary> 
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing )
		{
			if( components != null )
				components.Dispose();
		}
		base.Dispose( disposing );
	}

	#region Designer generated code
	/// <summary> 
	/// Required method for Designer support - do not modify 
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
            this.txtMain = new System.Windows.Forms.TextBox();
            this.btnMainDel = new System.Windows.Forms.Button();
            this.btnMainAdd = new System.Windows.Forms.Button();
            this.childLabel = new System.Windows.Forms.Label();
            this.lstMain = new System.Windows.Forms.ListBox();
            this.mainLabel = new System.Windows.Forms.Label();
            this.btnPreview = new System.Windows.Forms.Button();
            this.btnMainChange = new System.Windows.Forms.Button();
            this.dataGrid = new System.Windows.Forms.DataGrid();
            this.dataTable1 = new System.Data.DataTable();
            this.dataColumn1 = new System.Data.DataColumn();
            this.dataColumn2 = new System.Data.DataColumn();
            this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
            this.dataGridTextBoxColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridTextBoxColumn2 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataSet1 = new System.Data.DataSet();
            this.lblSource = new System.Windows.Forms.Label();
            this.lblDestination = new System.Windows.Forms.Label();
            this.btnDel = new System.Windows.Forms.Button();
            this.btnChange = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.txtSource = new System.Windows.Forms.TextBox();
            this.txtDest = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTable1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataSet1)).BeginInit();
            this.SuspendLayout();
            // 
            // txtMain
            // 
            this.txtMain.Location = new System.Drawing.Point(8, 304);
            this.txtMain.Multiline = true;
            this.txtMain.Name = "txtMain";
            this.txtMain.Size = new System.Drawing.Size(280, 56);
            this.txtMain.TabIndex = 6;
            this.txtMain.TextChanged += new System.EventHandler(this.txtMain_TextChanged);
            this.txtMain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtMain_KeyDown);
            this.txtMain.Leave += new System.EventHandler(this.txtMain_Leave);
            // 
            // btnMainDel
            // 
            this.btnMainDel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F);
            this.btnMainDel.ImeMode = System.Windows.Forms.ImeMode.On;
            this.btnMainDel.Location = new System.Drawing.Point(200, 268);
            this.btnMainDel.Name = "btnMainDel";
            this.btnMainDel.Size = new System.Drawing.Size(88, 26);
            this.btnMainDel.TabIndex = 5;
            this.btnMainDel.Text = "D&elete";
            this.btnMainDel.Click += new System.EventHandler(this.btnMainDel_Click);
            // 
            // btnMainAdd
            // 
            this.btnMainAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F);
            this.btnMainAdd.ImeMode = System.Windows.Forms.ImeMode.On;
            this.btnMainAdd.Location = new System.Drawing.Point(8, 268);
            this.btnMainAdd.Name = "btnMainAdd";
            this.btnMainAdd.Size = new System.Drawing.Size(88, 26);
            this.btnMainAdd.TabIndex = 3;
            this.btnMainAdd.Text = "&Add";
            this.btnMainAdd.Click += new System.EventHandler(this.btnMainAdd_Click);
            // 
            // childLabel
            // 
            this.childLabel.ImeMode = System.Windows.Forms.ImeMode.On;
            this.childLabel.Location = new System.Drawing.Point(304, 8);
            this.childLabel.Name = "childLabel";
            this.childLabel.Size = new System.Drawing.Size(200, 24);
            this.childLabel.TabIndex = 7;
            // 
            // lstMain
            // 
            this.lstMain.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.lstMain.HorizontalScrollbar = true;
            this.lstMain.ItemHeight = 15;
            this.lstMain.Location = new System.Drawing.Point(8, 40);
            this.lstMain.Name = "lstMain";
            this.lstMain.Size = new System.Drawing.Size(280, 214);
            this.lstMain.Sorted = true;
            this.lstMain.TabIndex = 2;
            this.lstMain.SelectedIndexChanged += new System.EventHandler(this.lstMain_SelectedIndexChanged);
            // 
            // mainLabel
            // 
            this.mainLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
            this.mainLabel.ImeMode = System.Windows.Forms.ImeMode.On;
            this.mainLabel.Location = new System.Drawing.Point(8, 8);
            this.mainLabel.Name = "mainLabel";
            this.mainLabel.Size = new System.Drawing.Size(280, 24);
            this.mainLabel.TabIndex = 1;
            // 
            // btnPreview
            // 
            this.btnPreview.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F);
            this.btnPreview.ImeMode = System.Windows.Forms.ImeMode.On;
            this.btnPreview.Location = new System.Drawing.Point(504, 6);
            this.btnPreview.Name = "btnPreview";
            this.btnPreview.Size = new System.Drawing.Size(80, 28);
            this.btnPreview.TabIndex = 7;
            this.btnPreview.Text = "&Preview";
            this.btnPreview.Click += new System.EventHandler(this.btnPreview_Click);
            // 
            // btnMainChange
            // 
            this.btnMainChange.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F);
            this.btnMainChange.ImeMode = System.Windows.Forms.ImeMode.On;
            this.btnMainChange.Location = new System.Drawing.Point(104, 268);
            this.btnMainChange.Name = "btnMainChange";
            this.btnMainChange.Size = new System.Drawing.Size(88, 26);
            this.btnMainChange.TabIndex = 4;
            this.btnMainChange.Text = "C&hange";
            this.btnMainChange.Click += new System.EventHandler(this.btnMainChange_Click);
            // 
            // dataGrid
            // 
            this.dataGrid.CaptionVisible = false;
            this.dataGrid.DataMember = "";
            this.dataGrid.DataSource = this.dataTable1;
            this.dataGrid.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.dataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGrid.Location = new System.Drawing.Point(304, 40);
            this.dataGrid.Name = "dataGrid";
            this.dataGrid.PreferredColumnWidth = 118;
            this.dataGrid.ReadOnly = true;
            this.dataGrid.RowHeadersVisible = false;
            this.dataGrid.Size = new System.Drawing.Size(280, 216);
            this.dataGrid.TabIndex = 8;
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
            this.dataColumn2});
            this.dataTable1.TableName = "Table1";
            // 
            // dataColumn1
            // 
            this.dataColumn1.AllowDBNull = false;
            this.dataColumn1.ColumnName = "Source";
            this.dataColumn1.DefaultValue = "";
            // 
            // dataColumn2
            // 
            this.dataColumn2.AllowDBNull = false;
            this.dataColumn2.ColumnName = "Destination";
            this.dataColumn2.DefaultValue = "";
            // 
            // dataGridTableStyle1
            // 
            this.dataGridTableStyle1.DataGrid = this.dataGrid;
            this.dataGridTableStyle1.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
            this.dataGridTextBoxColumn1,
            this.dataGridTextBoxColumn2});
            this.dataGridTableStyle1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGridTableStyle1.MappingName = "Table1";
            this.dataGridTableStyle1.SelectionBackColor = System.Drawing.Color.Blue;
            // 
            // dataGridTextBoxColumn1
            // 
            this.dataGridTextBoxColumn1.Format = "";
            this.dataGridTextBoxColumn1.FormatInfo = null;
            this.dataGridTextBoxColumn1.HeaderText = "Source";
            this.dataGridTextBoxColumn1.MappingName = "Source";
            this.dataGridTextBoxColumn1.NullText = "";
            this.dataGridTextBoxColumn1.Width = 120;
            // 
            // dataGridTextBoxColumn2
            // 
            this.dataGridTextBoxColumn2.Format = "";
            this.dataGridTextBoxColumn2.FormatInfo = null;
            this.dataGridTextBoxColumn2.HeaderText = "Destination";
            this.dataGridTextBoxColumn2.MappingName = "Destination";
            this.dataGridTextBoxColumn2.NullText = "";
            this.dataGridTextBoxColumn2.Width = 120;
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
            this.lblSource.Location = new System.Drawing.Point(304, 304);
            this.lblSource.Name = "lblSource";
            this.lblSource.Size = new System.Drawing.Size(96, 21);
            this.lblSource.TabIndex = 12;
            this.lblSource.Text = "&Source";
            // 
            // lblDestination
            // 
            this.lblDestination.ImeMode = System.Windows.Forms.ImeMode.On;
            this.lblDestination.Location = new System.Drawing.Point(304, 336);
            this.lblDestination.Name = "lblDestination";
            this.lblDestination.Size = new System.Drawing.Size(96, 21);
            this.lblDestination.TabIndex = 14;
            this.lblDestination.Text = "Des&tination";
            // 
            // btnDel
            // 
            this.btnDel.ImeMode = System.Windows.Forms.ImeMode.On;
            this.btnDel.Location = new System.Drawing.Point(496, 268);
            this.btnDel.Name = "btnDel";
            this.btnDel.Size = new System.Drawing.Size(88, 26);
            this.btnDel.TabIndex = 11;
            this.btnDel.Text = "De&lete";
            this.btnDel.Click += new System.EventHandler(this.btnDel_Click);
            // 
            // btnChange
            // 
            this.btnChange.ImeMode = System.Windows.Forms.ImeMode.On;
            this.btnChange.Location = new System.Drawing.Point(400, 268);
            this.btnChange.Name = "btnChange";
            this.btnChange.Size = new System.Drawing.Size(88, 26);
            this.btnChange.TabIndex = 10;
            this.btnChange.Text = "Chan&ge";
            this.btnChange.Click += new System.EventHandler(this.btnChange_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.ImeMode = System.Windows.Forms.ImeMode.On;
            this.btnAdd.Location = new System.Drawing.Point(304, 268);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(88, 26);
            this.btnAdd.TabIndex = 9;
            this.btnAdd.Text = "A&dd";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // txtSource
            // 
            this.txtSource.Location = new System.Drawing.Point(400, 304);
            this.txtSource.Name = "txtSource";
            this.txtSource.Size = new System.Drawing.Size(184, 21);
            this.txtSource.TabIndex = 13;
            this.txtSource.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtSource_KeyDown);
            // 
            // txtDest
            // 
            this.txtDest.Location = new System.Drawing.Point(400, 336);
            this.txtDest.Name = "txtDest";
            this.txtDest.Size = new System.Drawing.Size(184, 21);
            this.txtDest.TabIndex = 15;
            this.txtDest.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtDest_KeyDown);
            // 
            // ATSettingsControlEx
            // 
            this.Controls.Add(this.txtDest);
            this.Controls.Add(this.txtSource);
            this.Controls.Add(this.btnDel);
            this.Controls.Add(this.btnChange);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.lblDestination);
            this.Controls.Add(this.lblSource);
            this.Controls.Add(this.dataGrid);
            this.Controls.Add(this.btnPreview);
            this.Controls.Add(this.btnMainAdd);
            this.Controls.Add(this.btnMainDel);
            this.Controls.Add(this.btnMainChange);
            this.Controls.Add(this.lstMain);
            this.Controls.Add(this.mainLabel);
            this.Controls.Add(this.txtMain);
            this.Controls.Add(this.childLabel);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.Name = "ATSettingsControlEx";
            this.Size = new System.Drawing.Size(592, 376);
            this.Load += new System.EventHandler(this.SettingsControlEx_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTable1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataSet1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

	}

			#endregion

	#region Private methods
	// Display a new list
	private void changeMainList()
	{
		// Error check
		if(lstMain.SelectedIndex < 0)
			return;

		// Find Index of the selected item (for sync)
		int mainIndex = mainList1.FindName(lstMain.Items[lstMain.SelectedIndex].ToString());
		if (mainIndex >= 0 && mainList2 != null)
		{
			// Get the sub list(s)
			ListContainer subList1 = (ListContainer)mainList1.List[mainIndex];
			ListContainer subList2 = (ListContainer)mainList2.List[mainIndex];

			// Clear previous table data
			if(subList1.List.Count != 0)
			{
				dataSet1.Tables[0].Clear();
				object[] values = new object[2];

				// Input into the table
				for(int i=0; i<subList1.List.Count; i++)
				{
					values[0] = subList1.List[i];
					values[1] = subList2.List[i];

					// dataTable1 has no primary key, so LoadDataRow appends a new row each time,
					// and true commits it as unchanged.
					dataSet1.Tables[0].BeginLoadData();
					dataSet1.Tables[0].LoadDataRow(values,true);
					dataSet1.Tables[0].EndLoadData();
				}				

				// Display the first row
				int Position = dataGrid.CurrentRowIndex;
				// CurrentRowIndex is -1 when no row is current, and the first pair is shown then.
				if(Position < 0)
					Position = 0;
				txtSource.Text = subList1.List[Position].ToString();
				txtDest.Text = subList2.List[Position].ToString();

				// Enable buttons
				btnMainDel.Enabled = true;
				btnMainChange.Enabled = true;
				btnAdd.Enabled = true;
				btnDel.Enabled = true;
				btnChange.Enabled = true;
			}
			else
			{
				dataSet1.Tables[0].Clear();
				txtSource.Text = "";
				txtDest.Text = "";
				btnAdd.Enabled = true;
				btnDel.Enabled = false;
				btnChange.Enabled = false;
			}

			// Disable Main 'Add' button if no more space available
			if(mainList1.List.Count == maxMainElement)
				btnMainAdd.Enabled = false;

			// Update the text inputs
			txtMain.Text = lstMain.Items[lstMain.SelectedIndex].ToString();

		}
	}
	// Add a main element with a subList
	private void addMain()
	{
		// Error check to prevent the same entries!
		if(mainList1.FindName(txtMain.Text) == -1 && txtMain.Text != "" && txtMain.Text != null)
		{
			// Check if the list is full
			if( (maxMainElement != 0) && (mainList1.List.Count < maxMainElement) || (maxMainElement == 0))
			{
				// Create new subList
				ListContainer subList1 = new ListContainer();	// For the source code
				subList1.Name = txtMain.Text;
				ListContainer subList2 = new ListContainer();	// For the destination code
				subList2.Name = txtMain.Text;

				// Add the new item
				mainList1.Add(subList1, subList1.Name);
				// Both lists get a sublist under the same name so their indices stay aligned.
				mainList2.Add(subList2, subList2.Name);

				// Update ListBox
				lstMain.Items.Add(txtMain.Text);

				// Select
				for(int i=0; i<lstMain.Items.Count; i++)
				{
					// The sorted ListBox can place the new name anywhere, so it is found by text.
					// Selecting it loads the empty pair table through changeMainList.
					if(lstMain.Items[i].ToString() == txtMain.Text)
						lstMain.SelectedIndex = i;
				}

				// Enable control buttons if needs be (if the list was that there weren't any items in it)
				btnMainDel.Enabled = true;
				btnMainChange.Enabled = true;
				
				// Disable if on secondary list and there are no more items left to be added
				if(mainList1.List.Count == maxMainElement)
					btnMainAdd.Enabled = false;


				// Save Changes
				signalListChanged(true);
			}
			else if( (maxMainElement == 0) || (mainList1.List.Count >= maxMainElement))
			{
				// Display error
				MessageBox.Show(Properties.Resources.Msg_ListFull, Properties.Resources.Assembly_DispName, MessageBoxButtons.OK);
			}
		}
		else if(mainList1.FindName(txtMain.Text) != -1)
		{
			// Display error
			MessageBox.Show(Properties.Resources.Msg_SameItem,Properties.Resources.Assembly_DispName, MessageBoxButtons.OK);
		}
		else
		{
			// Display error
			MessageBox.Show(Properties.Resources.Msg_EmptyItem,Properties.Resources.Assembly_DispName, MessageBoxButtons.OK);
		}
	}
	// Save changes for the main list, ie. internal name, etc
	private void saveMainChange()
	{
		// The new name must be non-empty and not already used. Renaming a group to its current
		// name also counts as a duplicate.
		if(mainList1.FindName(txtMain.Text) == -1 && txtMain.Text != "" && txtMain.Text != null)		
		{
			// Error check
			if(lstMain.SelectedIndex < 0)
				return;	

			// Find Index of the selected item (for sync)
			int mainIndex = mainList1.FindName(lstMain.Items[lstMain.SelectedIndex].ToString());
			if(mainIndex < 0)
				return;

			// Change and re-sort the subList arrays with the new name (the sort is automatic)
			ListContainer subList1 = (ListContainer)mainList1.List[mainIndex];			
			subList1.Name = txtMain.Text;
			mainList1.RemoveAt(mainIndex);
			mainList1.Add(subList1, subList1.Name);

			// mainIndex was found before mainList1 was re-sorted. mainList2 is still untouched
			// here, so the index still points at the same group.
			ListContainer subList2 = (ListContainer)mainList2.List[mainIndex];			
			subList2.Name = txtMain.Text;
			mainList2.RemoveAt(mainIndex);
			mainList2.Add(subList2, subList2.Name);		
	
			// Add the new itemlist
			lstMain.Items.RemoveAt(lstMain.SelectedIndex);			
			// Adding to the sorted ListBox moves the name to its sorted slot, and the loop below
			// reselects it.
			lstMain.Items.Add(txtMain.Text);

			// Update selection
			for(int i=0; i<lstMain.Items.Count; i++)
			{
				if(lstMain.Items[i].ToString() == txtMain.Text)
					lstMain.SelectedIndex = i;
			}

			// Save Changes
			signalListChanged(true);
		}
		else if(mainList1.FindName(txtMain.Text) != -1)
		{
			// Display error
			MessageBox.Show(Properties.Resources.Msg_SameItem,Properties.Resources.Assembly_DispName, MessageBoxButtons.OK);
		}
		else
		{
			// Display error
			MessageBox.Show(Properties.Resources.Msg_EmptyItem,Properties.Resources.Assembly_DispName, MessageBoxButtons.OK);
		}
	}
	// Delete a main element and the associated subList
	private void deleteMain()
	{	
		// Store current selected index
		int Position = lstMain.SelectedIndex;

		// Error check
		if(lstMain.SelectedIndex < 0)
			return;
				
		// Find Index of the selected item (for sync)
		int mainIndex = mainList1.FindName(lstMain.Items[lstMain.SelectedIndex].ToString());
		if(mainIndex >= 0)
		{
			// Remove element and subList
			mainList1.RemoveAt(mainIndex);
			// Removed from both lists at the same index to keep them parallel.
			mainList2.RemoveAt(mainIndex);

			// Update ListBox
			lstMain.Items.RemoveAt(lstMain.SelectedIndex);
			
			// Update selected index
			if(Position >= 1)
				lstMain.SelectedIndex = Position-1;			
			else if(Position == 0 && mainList1.List.Count >= 1)
				lstMain.SelectedIndex = 0;

			// Disable stuff
			if(mainList1.List.Count == 0)
			{
				btnMainDel.Enabled = false;
				btnMainChange.Enabled = false;
				btnAdd.Enabled = false;
				btnChange.Enabled = false;
				btnDel.Enabled = false;
				txtMain.Text = null;
				dataSet1.Tables[0].Clear();
				txtSource.Text = "";
				txtDest.Text = "";
			}
			
			// Enable the secondary 'Add' button if primary elements were deleted
			btnMainAdd.Enabled = true;

			// Save Changes
			signalListChanged(true);
		}
	}
	// Notify listeners that a list was changed
	private void signalListChanged(bool mainList)
	{
		// Raised after every add, rename or delete. controlNumber tells the host which instance
		// changed.
		if(ListChanged != null)
			ListChanged(this, mainList, controlNumber);
	}
	#endregion

	#region Public methods
	// Fill the list field with a red colour
	public void FillRed(bool mainList)
	{
		lstMain.BackColor = System.Drawing.Color.Red;
	}
	// Fill the list field with a white colour
	public void FillWhite()
	{
		lstMain.BackColor = System.Drawing.Color.White;		
	}
	#endregion

	#region Event Handling
	// Check if the user wants to save changes
	private void txtMain_Leave(object sender, System.EventArgs e)
	{
		// Consumes the one skip set by txtMain_TextChanged.
		if(dontHandleFocusLost)
		{
			dontHandleFocusLost = false;
			return;
		}

		// Error check
		if(lstMain.SelectedIndex < 0)
			return;

		// Check if the item was changed and that it isn't one of the control buttons
		int mainIndex = mainList1.FindName(lstMain.Items[lstMain.SelectedIndex].ToString());
		// No prompt when focus moved to one of the main buttons, since those act on txtMain
		// themselves. Answering "No" clears the text rather than restoring the old name.
		if(lstMain.SelectedIndex >= 0 &&  mainList1.Names[mainIndex].ToString() != txtMain.Text && !btnMainAdd.ContainsFocus && !btnMainChange.ContainsFocus && !btnMainDel.ContainsFocus)
		{
			// Ask if the user wants to save changes, but on;y if the change can be saved!
			if(MessageBox.Show(Properties.Resources.Ask_ApplyChanges, Properties.Resources.Assembly_DispName, MessageBoxButtons.YesNo) == DialogResult.Yes)				
				saveMainChange();
			else
				txtMain.Text = "";
		}			
	}
	// User selected a different item in the main list
	private void lstMain_SelectedIndexChanged(object sender, System.EventArgs e)
	{
		changeMainList();								
	}
	// User wants to add a new list
	private void btnMainAdd_Click(object sender, System.EventArgs e)
	{
		addMain();
	}
	// User wants to change the name of the list
	private void btnMainChange_Click(object sender, System.EventArgs e)
	{
		saveMainChange();
	}
	// User wants to delete a list
	private void btnMainDel_Click(object sender, System.EventArgs e)
	{
		deleteMain();
	}
	// Clicked on 'Add' button (under datagrid)
	private void btnAdd_Click(object sender, System.EventArgs e)
	{
		if(lstMain.SelectedIndex >= 0)
		{
			// Find the appropriate subList
			int mainIndex = mainList1.FindName(lstMain.Items[lstMain.SelectedIndex].ToString());
			ListContainer subList1 = (ListContainer)mainList1.List[mainIndex];
			ListContainer subList2 = (ListContainer)mainList2.List[mainIndex];

			// Create the rows
			object[] values = new object[2];
			values[0] = txtSource.Text;
			values[1] = txtDest.Text;


			// Error check to prevent null entries by verifying the input strings!
			if((maxChildElement == 0 || subList1.List.Count < maxChildElement) && validateRow(values, true, -1))
			{
				// Save the changes to the sublist
				subList1.Add(txtSource.Text);
				subList2.Add(txtDest.Text);

				mainList1.List[mainIndex] = subList1;
				mainList2.List[mainIndex] = subList2;

				// Rows.Add and subList.Add both append, so grid row i stays the pair
				// subList1.List[i] / subList2.List[i]. CurrentRowIndex is used as a sublist index
				// on that basis.
				dataTable1.Rows.Add(values);

				// Enable control buttons if needs be (if the list was that there weren't any items in it)
				btnDel.Enabled = true;
				btnChange.Enabled = true;

				// Save Changes
				signalListChanged(false);
			}
		}
	}
	// Clicked on 'Change' button (under datagrid)
	private void btnChange_Click(object sender, System.EventArgs e)
	{
		// Create the rows
		object[] values = new object[2];
		
		if(lstMain.SelectedIndex >= 0)
		{
			// Find the appropriate subList
			int mainIndex = mainList1.FindName(lstMain.Items[lstMain.SelectedIndex].ToString());
			ListContainer subList1 = (ListContainer)mainList1.List[mainIndex];
			ListContainer subList2 = (ListContainer)mainList2.List[mainIndex];

			values[0] = txtSource.Text;
			values[1] = txtDest.Text;

			// -1 when the grid has no current row, and nothing is changed then.
			int Position = dataGrid.CurrentRowIndex;

			// Error check to prevent null entries by verifying the input strings!
			if(Position >= 0 && validateRow(values, false, Position))
			{
				// Overwrite the datagrid entry!
				subList1.List[Position] = txtSource.Text;
				subList2.List[Position] = txtDest.Text;

				mainList1.List[mainIndex] = subList1;
				mainList2.List[mainIndex] = subList2;

				dataTable1.Rows[Position].ItemArray = values;

				// Save Changes
				signalListChanged(false);
			}

		}
	}
	// Clicked on 'Delete' button (under datagrid)
	private void btnDel_Click(object sender, System.EventArgs e)
	{
		int Position = dataGrid.CurrentRowIndex;

		if(Position < 0 || lstMain.SelectedIndex < 0) return;

		int mainIndex = mainList1.FindName(lstMain.Items[lstMain.SelectedIndex].ToString());
		ListContainer subList1 = (ListContainer)mainList1.List[mainIndex];
		ListContainer subList2 = (ListContainer)mainList2.List[mainIndex];

		// Delete the sublist item
		subList1.RemoveAt(Position);
		subList2.RemoveAt(Position);

		// Save the subList
		mainList1.List[mainIndex] = subList1;			
		mainList2.List[mainIndex] = subList2;			

		// Datagrid delete(!)
		dataTable1.Rows.RemoveAt(Position);

		// Select appropriate row
		if(Position > 0)
			dataGrid.CurrentRowIndex = Position-1;
		else
		{
			dataGrid.CurrentRowIndex = 0;

			if(dataTable1.Rows.Count == 0)
			{
				// Disable sublist buttons if no more sublist items remain
				btnDel.Enabled = false;
				btnChange.Enabled = false;
			}
		}
		// Called directly to refresh the text boxes from the row that is now current.
		dataGridSelectionChanged(null, null);
		// Save Changes
		signalListChanged(false);
	}
	// Called when the user selected a new entry in the subList dataGrid
	private void dataGridSelectionChanged(object sender, System.EventArgs e)
	{
		txtSource.BackColor = System.Drawing.Color.White;
		txtDest.BackColor = System.Drawing.Color.White;

		int Position = dataGrid.CurrentRowIndex;
		// Mono gives CurrentRowIndex 0 on an empty grid, hence the Count test.
		if(Position >= 0 && Position < dataTable1.Rows.Count && lstMain.SelectedIndex >= 0)
		{
			int mainIndex = mainList1.FindName(lstMain.Items[lstMain.SelectedIndex].ToString());
			ListContainer subList1 = (ListContainer)mainList1.List[mainIndex];
			ListContainer subList2 = (ListContainer)mainList2.List[mainIndex];
			
			txtSource.Text = subList1.List[Position].ToString();
			txtDest.Text = subList2.List[Position].ToString();
		}
	}
	#endregion

	#region Data Validation Methods
	// Displays a messagebox saying that the entry(s) is/are incomplete
	private void IncompleteMessageBox()
	{
		MessageBox.Show(Properties.Resources.Msg_IncomplateList, Properties.Resources.Assembly_DispName, MessageBoxButtons.OK);
	}
	// Displays a messagebox saying that there is a duplicate entry
	private void DuplicateMessageBox()
	{
		MessageBox.Show(Properties.Resources.Msg_SameItem, Properties.Resources.Assembly_DispName, MessageBoxButtons.OK);
	}
	// Verifies which elements are incomplete
	// Tip: Inputs must never be null, nor an empty string nor whitspaces
	private void isRowIncomplete(object[] rowElements, ref bool[] rowElementsIncomplete)
	{		
		for(int i=0; i<rowElements.Length; i++)
		{
			// Matches strings made only of whitespace; the empty string is caught separately by ==
			// "". Flags are only ever set to true, so the caller passes an all-false array.
			System.Text.RegularExpressions.Regex rex = new System.Text.RegularExpressions.Regex(@"^\s+$"); // Checks for empty strings, whitespaces or both

			if(rowElements[i].ToString() == "" || rex.IsMatch(rowElements[i].ToString()) || rowElements[i] == null)
				rowElementsIncomplete[i] = true;
		}
	}
	// Want to make sure that the thre are no duplicate entries, both with the sourceElement and destinationElement
	private int duplicateItem(ArrayList array)	// It checks if the LAST entry in the passed array is a duplicate, ie. check from the top
	{
		// Returns the index of the first earlier entry equal to the last one, or -1. For
		// ["a","b","a"] it returns 0, and a one-entry list returns -1.
		for(int i=0; i<array.Count-1; i++)
		{
			if(array[i].ToString() == array[array.Count-1].ToString())
				return i;
		}
		return -1;
	}
	// Validates elements for the row in all methods /"add and 'change)
	// Also by direct comparison with the other rows in the subList
	// See - isRowIncomplete(object[] rowElements)
	// See - duplicateItem(ArrayList array, string element)
	private bool validateRow(object[] rowElements, bool add, int rowIndex)
	{
		// Temp lists used for generating the whole entry-list for comparison 
		// of the passed rowElements(before doing any modifications)
		ArrayList sourceList = new ArrayList();
        ArrayList destinationList = new ArrayList();

		if(lstMain.SelectedIndex >= 0)
		{
			// Load both sublist temp lists respectively
			int mainIndex = mainList1.FindName(lstMain.Items[lstMain.SelectedIndex].ToString());
			ListContainer subList1 = (ListContainer)mainList1.List[mainIndex];
			ListContainer subList2 = (ListContainer)mainList2.List[mainIndex];

			for(int i=0; i<subList1.List.Count; i++)
				sourceList.Add(subList1.List[i]);

			for(int j=0; j<subList2.List.Count; j++)
				destinationList.Add(subList2.List[j]);

			// Check if creating a new entry(at the last index of the list)
			if(add == true)
			{
				// The candidate goes last because duplicateItem compares only the last entry
				// against the others.
				sourceList.Add(rowElements[0].ToString());
				destinationList.Add(rowElements[1].ToString());
			}
			else	// otherwise the changed entry goes last, in place of its old one, for the same check
			{
				sourceList.RemoveAt(rowIndex);
				sourceList.Add(rowElements[0].ToString());
				destinationList[rowIndex] = rowElements[1].ToString();
			}

			// Determine incompleteness of input strings
			bool[] rowElementsIncomplete = new bool[rowElements.Length];

			isRowIncomplete(rowElements, ref rowElementsIncomplete);
			bool showErrorMessage = false;
			// Check if any entries are incomplete
			for(int i=0; i<rowElements.Length; i++)
			{
				// rowElements must hold exactly the source at index 0 and the destination at index
				// 1.
				if(rowElementsIncomplete[0] == true)
				{
					txtSource.BackColor = System.Drawing.Color.Red;
					showErrorMessage = true;
				}
				if(rowElementsIncomplete[1] == true)
				{
					txtDest.BackColor = System.Drawing.Color.Red;
					showErrorMessage = true;
				}
			}

			// Display incomplete message box
			if( showErrorMessage )
			{
				IncompleteMessageBox();
				return false;
			}

			// Error check to prevent identical entries
			if(duplicateItem(sourceList) != -1)
			{
				// Make the textboxes red!
				txtSource.BackColor = System.Drawing.Color.Red;

				// Display duplicate message box
				DuplicateMessageBox();
				return false;
			}
			else
			{
				// Convert colouring back to white
				txtSource.BackColor = System.Drawing.Color.White;
				txtDest.BackColor = System.Drawing.Color.White;
			}
			return true;
		}
		// With no group selected, the row is rejected without a message.
		return false;
	}
	#endregion

	#region OverloadedKeyPress Events(enter pressing)
	// Implicitely calls code handling for Enter key pressing *cough*
	private void txtMain_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		// Enter adds a new group from txtMain.
		if(e.KeyCode == System.Windows.Forms.Keys.Return)
		{
			e.Handled = true;
			btnMainAdd_Click(this, null);
		}
	}
	private void txtSource_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		e.Handled = true;
	}
	private void txtDest_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		e.Handled = true;
	}
	// Correctly parse new line sequences before updating the control
	private void txtMain_TextChanged(object sender, System.EventArgs e)
	{
		// Enter in the multiline txtMain inserts "\r\n", and both characters are cut out so the
		// name stays on one line. For "ab\r\ncd", idx is 2 and the result is "ab" + "cd" = "abcd".
		// Setting Text raises this handler again, which then finds no "\r" and stops.
		int idx = txtMain.Text.IndexOf ("\r");
		if (idx >= 0)
		{
			string Text1 = txtMain.Text.Substring (0, idx);
			string Text2 = txtMain.Text.Substring (idx+2, txtMain.Text.Length - (idx+2));

			txtMain.Text = Text1 + Text2;
			// The next Leave of txtMain skips its save prompt once.
			dontHandleFocusLost = true;
		}
	}
	#endregion

	#region Preview method
	private void btnPreview_Click(object sender, System.EventArgs e)
	{
		if(PreviewRequested != null)
			PreviewRequested(this);
	}
	#endregion

	private void SettingsControlEx_Load(object sender, EventArgs e)
	{

	}
}
}
