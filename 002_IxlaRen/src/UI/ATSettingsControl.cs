/*
 * A WinForms user control for editing a two-level list. The left side shows the named
 * ListContainer entries of MainList, and the right side shows the strings held by the selected
 * entry. The Add, Change and Delete buttons, or Enter in a text box, edit the data in place and
 * raise ListChanged, whose handler can veto a new main entry. Both text boxes have
 * regular-expression context menus: the main box offers saved expressions loaded through
 * MyRegularExpressions plus fixed building blocks, and the child box offers replacement
 * expressions derived from the current main text. One shared flag stops the apply-changes prompt
 * on focus loss right after Enter is stripped from a text box, and the layout is split into two
 * anchored halves on load.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Drawing.Drawing2D;

using IxlaRen.AutoTranslators;
using IxlaRen.Properties;

namespace IxlaRen.UI
{
	/// <summary>
	/// Callers supply the data through MainList, can rename the side captions through ChildLabel
	/// and MainLabel, and can cap list sizes with MaxMainElement and MaxChildElement. The control
	/// reports edits through ListChanged and the preview and import requests through its own
	/// events.
	/// </summary>
	public class ATSettingsControl: UserControl
	{
		#region my tweak of the original class definition

        // constant text for special menu - first line of regexp menu
        private const string gAddRegExpr = "__ADDREG__";
        public static string gMyRegularExpressionsFileName = "myregex.rgexp";
        // cached folder name for Common regular expressions building blocks
        private string _myregex_foldername = string.Empty;

        // Used to save regexes and componnets and construct on demand
        private string _myregexpath = String.Empty;
        /// <summary>
        /// Saved user expressions. Loaded in the constructor and possibly null until
        /// tsbtnAddRegExp_Click creates an empty table. Replaced by whatever the editor dialog
        /// returns, and turned into menu entries by ResetMyRegularExpressionsMenuItems.
        /// </summary>
        private MiscLists.CommonExpsDataTable _myregularexpressions = null;
        /// <summary>
        /// Submenu of fixed regex snippets. It is created in the constructor and appended at the
        /// end of ctxmenuRegExps each time that menu is rebuilt. Its clicks are wired to the same
        /// handler as the context menu itself, so snippets insert like saved expressions.
        /// </summary>
        private ToolStripMenuItem _miCommonRegExprBuildingBlocks = null;

		// flag to check if the application needs the export specific menu command 
		private bool importExportEnabled = false;

		/// <summary>
		/// Backing store for MainList. Each element of its List is a ListContainer: the container's
		/// Name appears in lstMain, and the strings in its own List appear in lstChild.
		/// </summary>
		private ListContainer mainList;
		/// <summary>
		/// Passed unchanged as the third argument of every ListChanged call.
		/// </summary>
		private int controlNumber;
		/// <summary>
		/// Size caps for the child and main lists, settable only through the write-only properties.
		/// In addMain and addChild a value of 0 means no cap.
		/// </summary>
		private int maxChildElement;
		private int maxMainElement;

		/// <summary>
		/// When set, every add and change passes the text box value through this first and stops
		/// silently on false; this control shows no message in that case.
		/// </summary>
		public ValidateItemBeforeSaveDelegate ValidateItemBeforeSave;

		/// <summary>
		/// Setting null is ignored and keeps the current data. Any other value clears both list
		/// boxes and both text boxes before the new names are listed.
		/// </summary>
		public ListContainer MainList
		{
			get { return mainList; }
			set 
			{
                if (value != null)
                {
                    lstMain.Items.Clear();
                    lstChild.Items.Clear();
                    txtMain.Text = String.Empty;
                    txtChild.Text = String.Empty;
                    mainList = value;
                    foreach (object o in value.Names)
                    {
                        lstMain.Items.Add(o);
                    }
                    // Selecting index 0 raises lstMain_SelectedIndexChanged, so changeMainList
                    // fills lstChild and txtMain right away. With no names, the child side stays
                    // empty.
                    if (lstMain.Items.Count > 0)
                        lstMain.SelectedIndex = 0;
                }
			}
		}

		public Label ChildLabel
		{
			get { return childLabel; }
			set { childLabel = value; }
		}
		public Label MainLabel
		{
			get { return mainLabel; }
			set { mainLabel = value; }
		}
		/// <summary>
		/// Reads and writes only whether the preview button is enabled, not whether it is visible;
		/// HidePreviewButton controls visibility.
		/// </summary>
		public bool BtnPreview
		{
			get { return btnPreview.Enabled; }
			set { btnPreview.Enabled = value; }
		}
		public int ControlNumber
		{
			get { return controlNumber; }
			set { controlNumber = value; }
		}
		/// <summary>
		/// The second argument is true for main-list edits and false for child-list edits. The bool
		/// result matters only in addMain, which removes the new entry again when the handler
		/// returns false.
		/// </summary>
		public delegate bool ListChangedEventHandler(object sender, bool mainList, int controlNumber);
		/// <summary>
		/// Declared inside the class, this name hides System.EventHandler here, which is why the
		/// wiring code below spells out System.EventHandler.
		/// </summary>
		public delegate void EventHandler(object sender);
		public delegate bool ValidateItemBeforeSaveDelegate(string item);

		public event ListChangedEventHandler ListChanged;
        /// <summary>
        /// Each of these events uses the nested one-argument EventHandler and passes this control
        /// as the sender.
        /// </summary>
        public event EventHandler PreviewRequested;
        public event EventHandler ImportRequested;
        public event EventHandler ExportOptimizedRequested;
        public event EventHandler ExportDetailedRequested;

		public void HidePreviewButton()
		{
			btnPreview.Visible = false;
		}

		/// <summary>
		/// Leaves panelLeft and panelRight enabled and turns off each label, list, button and text
		/// box one by one. Enable sets every one of these flags back to true.
		/// </summary>
		public void Disable()
		{
			panelLeft.Enabled = true;
			panelRight.Enabled = true;
			mainLabel.Enabled = false;
			childLabel.Enabled = false;
			lstMain.Enabled = false;
			lstChild.Enabled = false;
			btnMainAdd.Enabled = false;
			btnMainChange.Enabled = false;
			btnMainDel.Enabled = false;
			btnChildAdd.Enabled = false;
			btnChildChange.Enabled = false;
			btnChildDel.Enabled = false;
			txtMain.Enabled = false;
			txtChild.Enabled = false;
			btnPreview.Enabled = false;
		}

		/// <summary>
		/// Turns on every button, including Change and Delete, whatever the list counts are. The
		/// next main selection runs changeMainList, which recomputes the child buttons from the
		/// data.
		/// </summary>
		public void Enable()
		{
			panelLeft.Enabled = true;
			panelRight.Enabled = true;
			mainLabel.Enabled = true;
			childLabel.Enabled = true;
			lstMain.Enabled = true;
			lstChild.Enabled = true;
			btnMainAdd.Enabled = true;
			btnMainChange.Enabled = true;
			btnMainDel.Enabled = true;
			btnChildAdd.Enabled = true;
			btnChildChange.Enabled = true;
			btnChildDel.Enabled = true;
			txtMain.Enabled = true;
			txtChild.Enabled = true;
			btnPreview.Enabled = true;
		}

		/// <summary>
		/// Write-only. The child cap is read by changeMainList, so setting it before MainList lets
		/// the first selection already use the cap for the child Add button.
		/// </summary>
		public int MaxChildElement { set { maxChildElement = value; } }
		public int MaxMainElement { set { maxMainElement = value; } }


		#endregion

        #region regex menu population

		/// <summary>
		/// Helper for constructing my local regular expression entities
		/// </summary>
		private void InitializeMyRegExps()
        {
			// Replaces the table with whatever Load returns. A null result is treated as having no
			// saved expressions, both by the menu rebuild and by the add flow.
			_myregularexpressions = MyRegularExpressions.Load();
        } // fn


        /// <summary>
        /// Initialize regex items' display menu - only for main list
        /// This option is merged at the end of custom regex items.
        /// </summary>
        private void InitializeRegExItems()
        {
            // Cleared first so that calling this again does not duplicate the entries.
            this._miCommonRegExprBuildingBlocks.DropDownItems.Clear();

            // and then populate it the regular expression menu items - main
            RegexItem itm = new RegexItem(Properties.Resources.str_regex_itm1, @".");
            // Each menu item's Tag carries its RegexItem so the click handler can read the
            // expression back; the visible text is the item's DisplayText.
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm2, @".*");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm3, @".+");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm4, @"[abc]");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm5, @"[^abc]");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm6, @"[a-f]");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm7, @"\w");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm8, @"\d");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm9, @"[^\S\r\n]");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            // Separators split the snippets into groups: single-character classes, quantifiers,
            // groups and back-references, lookarounds, and then common whole patterns such as
            // quoted strings and numbers.
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(new ToolStripSeparator());

            itm = new RegexItem(Properties.Resources.str_regex_itm10, @"be?");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm11, @"be*");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm12, @"be+");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm13, @"\d{3}");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(new ToolStripSeparator());

            itm = new RegexItem(Properties.Resources.str_regex_itm14, @"\b");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm15, @"(dog|cat)");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm16, @"\1");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm17, @"(?<pet>dog|cat)");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm18, @"\k<pet>");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(new ToolStripSeparator());

            itm = new RegexItem(Properties.Resources.str_regex_itm29, @"(?=exp)dog");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm30, @"(?!exp)dog");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm31, @"(?<=exp)dog");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm32, @"(?<!exp)dog");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(new ToolStripSeparator());

            itm = new RegexItem(Properties.Resources.str_regex_itm19, @"[ \t]");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm20, @"\d");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm21, @"((\"".+?\"")|('.+?'))");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm22, @"\b0[xX]([0-9a-fA-F])\b");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

            itm = new RegexItem(Properties.Resources.str_regex_itm23, @"\b[0-9]*\.*[0-9]+\b");
            this._miCommonRegExprBuildingBlocks.DropDownItems.Add(itm.DisplayText).Tag = itm;

			// Rebuilds the context menu so the building-block submenu, now filled, is attached at
			// its end.
			ResetMyRegularExpressionsMenuItems();

        } // fn


		/// <summary>
		/// Rebuilds ctxmenuRegExps in a fixed order. First comes one entry per saved row, labelled
		/// by name or by value when the name is blank, with a separator only if any rows exist.
		/// Then come the add-expression command, another separator and the building-block submenu.
		/// </summary>
		private void ResetMyRegularExpressionsMenuItems()
		{
            // clean 
            this.ctxmenuRegExps.Items.Clear();

			RegexItem itm = null;
			if (
				(this._myregularexpressions != null) &&
				(this._myregularexpressions.Count > 0)
				)
			{
				foreach (MiscLists.CommonExpsRow loop in this._myregularexpressions.Rows)
				{
                    // DisplayText gets the raw name even when it is blank. The click handler
                    // inserts the expression itself when DisplayText is empty and #name#
                    // otherwise.
                    itm = new RegexItem(loop.ExpName, loop.ExpValue);

                    this.ctxmenuRegExps.Items.Add(
                        string.IsNullOrWhiteSpace(loop.ExpName) ? loop.ExpValue : loop.ExpName).Tag = itm;

				} // for each

                this.ctxmenuRegExps.Items.Add(new ToolStripSeparator());

			} // has user-defined regex

			// This entry's DisplayText equals gAddRegExpr, which the click handler checks to start
			// the add flow instead of inserting text; the label the user sees comes from
			// resources.
			itm = new RegexItem(gAddRegExpr, gAddRegExpr);
            this.ctxmenuRegExps.Items.Add(Properties.Resources.str_name_addregexpr).Tag = itm;
            this.ctxmenuRegExps.Items.Add(new ToolStripSeparator());

            // The Clear at the top has already detached this same submenu item, so adding it here
            // keeps exactly one copy in the menu.
            this.ctxmenuRegExps.Items.Add(this._miCommonRegExprBuildingBlocks);

        } // fn


		/// <summary>
		/// With nothing selected in txtMain, this only opens the editor. Otherwise the selected
		/// text must build a Regex and run a match without throwing. It is then added as an unnamed
		/// row unless a row with the same ExpValue exists, and the editor opens on the updated
		/// table.
		/// </summary>
		private void tsbtnAddRegExp_Click(object sender, EventArgs e)
		{
            if (string.IsNullOrWhiteSpace(this.txtMain.SelectedText))
			{
				tsbtnShowRegExEditor_Click(null, EventArgs.Empty);
				return;
			} // no selection

			// else
			try
			{
				// The match result is thrown away. Only an exception from building or running the
				// pattern matters, and it is shown to the user, ending the add.
				string test = "abcdefg ddd ddd";
                Regex rgx = new Regex(this.txtMain.SelectedText);
				// if this one fails it's gonna throw exception..
				rgx.IsMatch(test);
			}
			catch (Exception exc)
			{
				MessageBox.Show(exc.Message, 
					Properties.Resources.str_name_error, MessageBoxButtons.OK);
				return;
			}

			if (this._myregularexpressions == null)
				this._myregularexpressions = new MiscLists.CommonExpsDataTable();
			// A row whose ExpValue matches the selected text stops the add with a message, leaving
			// the table unchanged.
			if (this._myregularexpressions.FindByExpValue(this.txtMain.SelectedText) != null)
			{
				MessageBox.Show(Properties.Resources.str_msg_regex_existed, 
					Properties.Resources.str_name_error, MessageBoxButtons.OK);
				return;
			} // overt duplicate

			// ok we are here, lets add it
			MiscLists.CommonExpsRow dr = this._myregularexpressions.NewCommonExpsRow();
			dr.ExpName = string.Empty;
			dr.ExpValue = this.txtMain.SelectedText;
			this._myregularexpressions.AddCommonExpsRow(dr);
			// AcceptChanges marks the new row as unchanged in the in-memory table; nothing is
			// saved to a file in this method.
			this._myregularexpressions.AcceptChanges();

			tsbtnShowRegExEditor_Click(null, EventArgs.Empty);

		} // AddRegExp
				
		/// <summary>
		/// Opens the editor modally. Whatever table the dialog exposes afterwards replaces the
		/// field, whatever button closed it; the dialog is then disposed and the menu rebuilt from
		/// the new table.
		/// </summary>
		private void tsbtnShowRegExEditor_Click(object sender, EventArgs e)
		{
			RegExpressionsEditor dlg = 
				new RegExpressionsEditor(this._myregularexpressions);

			dlg.ShowDialog(this);
			this._myregularexpressions = dlg.MyRegularExpressions;
			dlg.Dispose();

			ResetMyRegularExpressionsMenuItems();

        } // tsbtnShowRegExEditor_Click




		/// <summary>
		/// Rebuilds the replacement menu from the current main expression. Empty main text gives
		/// only a placeholder entry. Otherwise RegularExprNamedEntityMapper.CollectReplacementExprs
		/// supplies the items, and the placeholder is added as well when that result is null or has
		/// exactly as many items as gDefaultReplacementExprs.
		/// </summary>
		private void CollectReplacements()
		{
			// clean 
            this.ctxmenuReplacements.Items.Clear();

			// repopulate
			string exp = string.Empty;
			// Any exception while reading Text leaves exp empty, so the placeholder path runs.
			try
			{
				exp = this.txtMain.Text;
			}
			catch (Exception)
			{
				// ignored
			}

			if (string.IsNullOrEmpty(exp))
			{
				// The placeholder's Tag is null, so clicking it is ignored by
				// tsbtnRegSubstitution_DropDownItemClicked.
				this.ctxmenuReplacements.Items.Add
					(Properties.Resources.str_fm_prepost_emptyregexp).Tag = null;
				return;
			}

			RegexItem[] itms = RegularExprNamedEntityMapper.CollectReplacementExprs(exp);
			if ((itms == null) || 
				(itms.Length == RegularExprNamedEntityMapper.gDefaultReplacementExprs.Length))
			{
				this.ctxmenuReplacements.Items.Add
					(Properties.Resources.str_fm_prepost_emptyregexp).Tag = null;
			}

			// Added whenever the method gets this far, so a placeholder, if present, sits above
			// the separator and the collected items sit below it.
			this.ctxmenuReplacements.Items.Add(new ToolStripSeparator());
			// and then populate it the regular expression menu items
			if (itms != null)
				foreach(RegexItem itm in itms)
					this.ctxmenuReplacements.Items.Add(itm.DisplayText).Tag = itm;

		} // fn

		/// <summary>
		/// Shared by ctxmenuRegExps and the building-block submenu. Separators and the submenu item
		/// itself carry no RegexItem Tag, so clicks on them fall out at the first check.
		/// </summary>
		private void tsbtnRegMatches_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			if ((e.ClickedItem == null) || (!(e.ClickedItem.Tag is RegexItem)))
				return;

			RegexItem itm = e.ClickedItem.Tag as RegexItem;
			if (itm == null)
				return;

			// special case

			if (itm.DisplayText == gAddRegExpr)
			{
				// The add-expression entry is recognised by its DisplayText and starts the add
				// flow. Any other entry replaces the selection in txtMain: with the raw expression
				// when DisplayText is empty, or with #DisplayText# otherwise. For example, a saved
				// row named digits inserts #digits#, and an unnamed row holding \d+ inserts \d+.
				tsbtnAddRegExp_Click(null, EventArgs.Empty);
				return;
			}

			// else
            this.txtMain.SelectedText = string.IsNullOrEmpty(itm.DisplayText) ?
                itm.Expression : ("#" + itm.DisplayText + "#");

        } // fn


		/// <summary>
		/// Inserts the chosen replacement's Expression at the caret in txtChild, replacing any
		/// selected text.
		/// </summary>
		private void tsbtnRegSubstitution_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			if ((e.ClickedItem == null) || (!(e.ClickedItem.Tag is RegexItem)))
				return;

			RegexItem itm = e.ClickedItem.Tag as RegexItem;
			if (itm == null)
				return;

            this.txtChild.SelectedText = itm.Expression;

        } // fn


        #endregion





        /// <summary>
        /// Tweaks for specific providers
        /// </summary>
        public void InitNastyLayout()
		{
            // Splits the control into two equal halves with a small gap. Each panel is then
            // stacked from the bottom up: the text box 4 px above the panel bottom, the buttons 4
            // px above the text box, and the list filling the space down to the buttons. For
            // example, Width 592 gives panels 292 wide with the right one at x 296, and lists and
            // text boxes 280 wide.
            this.panelLeft.Width = this.Width / 2 - 4;
            this.panelRight.Width = this.Width / 2 - 4;
            this.panelRight.Left = this.Width / 2;

            this.panelLeft.Height = this.Height - this.panelLeft.Top;
			this.txtMain.Top = this.panelLeft.Height - this.txtMain.Height - 4;
            this.txtMain.Width = this.panelLeft.Width - 12;
            this.btnMainAdd.Top = this.txtMain.Top - this.btnMainAdd.Height - 4;
            this.btnMainChange.Top = this.txtMain.Top - this.btnMainChange.Height - 4;
            this.btnMainDel.Top = this.txtMain.Top - this.btnMainDel.Height - 4;
            this.lstMain.Height = this.btnMainAdd.Top - this.lstMain.Top - 4;
            this.lstMain.Width = this.panelLeft.Width - 12;

            this.panelRight.Height = this.Height - this.panelRight.Top;
            this.txtChild.Top = this.panelRight.Height - this.txtChild.Height - 4;
            this.txtChild.Width = this.panelRight.Width - 12;
            this.btnChildAdd.Top = this.txtChild.Top - this.btnChildAdd.Height - 4;
            this.btnChildChange.Top = this.txtChild.Top - this.btnChildChange.Height - 4;
            this.btnChildDel.Top = this.txtChild.Top - this.btnChildDel.Height - 4;
            this.lstChild.Height = this.btnChildAdd.Top - this.lstChild.Top - 4;
            this.lstChild.Width = this.panelRight.Width - 12;
            this.childLabel.Left = this.lstChild.Left;
            // The child label is narrowed to leave room for the preview button. That button is
            // placed 4 px in from the panel's right edge, just above lstChild.
            this.childLabel.Width = this.panelRight.Width - this.btnPreview.Width - 16;
            this.btnPreview.Left = this.panelRight.Width - this.btnPreview.Width - 4;
            this.btnPreview.Top = this.lstChild.Top - this.btnPreview.Height - 5;

            // Anchors are set only after the positions are computed, so later resizes keep this
            // bottom-up stacking. anchorsReady then lets OnResize adjust the widths.
            this.panelLeft.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.panelRight.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnPreview.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lstMain.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lstChild.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtMain.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtChild.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.btnMainAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnMainDel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnMainChange.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnChildAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnChildDel.Anchor  = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnChildChange.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.anchorsReady = true;

        } // fn

        int origPanelTop = -1, hOff = -1;
        /// <summary>
        /// Set by InitNastyLayout. OnLoad runs the layout only when a caller has not already done
        /// so, and OnResize does nothing until the flag is set.
        /// </summary>
        bool anchorsReady = false;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (!this.anchorsReady)
                this.InitNastyLayout();

        } // ()


        /// <summary>
        /// Heights and vertical positions follow the anchors. This handler only re-splits the width
        /// in half and widens the lists and text boxes, using the same formulas as InitNastyLayout.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            if (this.anchorsReady)
            {
                this.panelLeft.Width = this.Width / 2 - 4;
                this.panelRight.Width = this.Width / 2 - 4;
                this.panelRight.Left = this.Width / 2;
                this.txtMain.Width = this.panelLeft.Width - 12;
                this.lstMain.Width = this.panelLeft.Width - 12;
                this.txtChild.Width = this.panelRight.Width - 12;
                this.lstChild.Width = this.panelRight.Width - 12;

            }
            
        } // fn

        /// <summary>
        /// Order matters. Localize needs the designer controls to exist. The submenu must exist
        /// before InitializeRegExItems fills it, and the saved expressions must be loaded first so
        /// the menu rebuild at the end of InitializeRegExItems includes them.
        /// </summary>
        public ATSettingsControl()
        {
            InitializeComponent();

            Localize();
			this._miCommonRegExprBuildingBlocks = new ToolStripMenuItem();
			this._miCommonRegExprBuildingBlocks.Name = "ctxmitmRegBBlocks";
			this._miCommonRegExprBuildingBlocks.Text = 
				Resources.str_name_common_regbblocks;
            this._miCommonRegExprBuildingBlocks.DropDownItemClicked += 
                tsbtnRegMatches_DropDownItemClicked;

            // peplulate reg expression items
			this.InitializeMyRegExps();
            this.InitializeRegExItems();

            // set menu actions for textboxes
            this.txtMain.ContextMenu = null;
            // Replaces the default text-box menus. The main box gets the expression menu, and the
            // child box gets the replacement menu that CollectReplacements rebuilds every time it
            // opens.
            this.txtMain.ContextMenuStrip = this.ctxmenuRegExps;
            this.txtChild.ContextMenu = null;
            this.txtChild.ContextMenuStrip = this.ctxmenuReplacements;

        } // xtor


        /// <summary>
        /// Overwrites the designer captions with resource strings. Both Add buttons share one text,
        /// as do both Change and both Delete buttons, so the designer's separate access-key letters
        /// no longer apply.
        /// </summary>
        private void Localize()
        {
            this.btnChildAdd.Text = this.btnMainAdd.Text =
                Properties.Resources.UI_Ele_Add;
            this.btnMainChange.Text = this.btnChildChange.Text =
                Properties.Resources.UI_Ele_Change;
            this.btnMainDel.Text = this.btnChildDel.Text =
                Properties.Resources.UI_Ele_Delete;
            this.btnPreview.Text = Properties.Resources.UI_Ele_Preview;

        } // fn


        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;
        private Label childLabel;
        private Label mainLabel;
        private Button btnPreview;
        private Button btnChildChange;
        private Button btnChildAdd;
        private Button btnChildDel;
        private ListBox lstChild;
        private TextBox txtChild;
        private Panel panelLeft;
        private Panel panelRight;
        private Button btnMainAdd;
        private Button btnMainDel;
        private Button btnMainChange;
        private ListBox lstMain;
        private TextBox txtMain;
        private ContextMenuStrip ctxmenuReplacements;
        private ContextMenuStrip ctxmenuRegExps;

        /// <summary>
        /// The components container also owns both context menus, since they were created with it,
        /// so they are disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The left panel holds the main list, its buttons and txtMain; the right
        /// panel holds the child side and the preview button. These positions and sizes are only
        /// starting values, which InitNastyLayout recomputes on load.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.childLabel = new Label();
            this.mainLabel = new Label();
            this.btnPreview = new Button();
            this.btnChildChange = new Button();
            this.btnChildAdd = new Button();
            this.btnChildDel = new Button();
            this.lstChild = new ListBox();
            this.txtChild = new TextBox();
            this.panelLeft = new Panel();
            this.txtMain = new TextBox();
            this.btnMainAdd = new Button();
            this.btnMainDel = new Button();
            this.btnMainChange = new Button();
            this.lstMain = new ListBox();
            this.panelRight = new Panel();
            this.ctxmenuReplacements = new ContextMenuStrip(this.components);
            this.ctxmenuRegExps = new ContextMenuStrip(this.components);
            this.panelLeft.SuspendLayout();
            this.panelRight.SuspendLayout();
            this.SuspendLayout();
            // 
            // childLabel
            // 
            this.childLabel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.childLabel.ImeMode = ImeMode.On;
            this.childLabel.Location = new Point(8, 8);
            this.childLabel.Name = "childLabel";
            this.childLabel.Size = new Size(204, 24);
            this.childLabel.TabIndex = 7;
            // 
            // mainLabel
            // 
            this.mainLabel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.mainLabel.ImeMode = ImeMode.On;
            this.mainLabel.Location = new Point(8, 8);
            this.mainLabel.Name = "mainLabel";
            this.mainLabel.Size = new Size(280, 24);
            this.mainLabel.TabIndex = 1;
            // 
            // btnPreview
            // 
            this.btnPreview.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.btnPreview.Font = new Font("Microsoft Sans Serif", 8.5F);
            this.btnPreview.ImeMode = ImeMode.On;
            this.btnPreview.Location = new Point(213, 3);
            this.btnPreview.Name = "btnPreview";
            this.btnPreview.Size = new Size(80, 28);
            this.btnPreview.TabIndex = 1;
            this.btnPreview.Text = "&Preview";
            this.btnPreview.Click += new System.EventHandler(this.btnPreview_Click);
            // 
            // btnChildChange
            // 
            this.btnChildChange.Font = new Font("Microsoft Sans Serif", 8.5F);
            this.btnChildChange.ImeMode = ImeMode.On;
            this.btnChildChange.Location = new Point(104, 252);
            this.btnChildChange.Name = "btnChildChange";
            this.btnChildChange.Size = new Size(92, 26);
            this.btnChildChange.TabIndex = 19;
            this.btnChildChange.Text = "Chan&ge";
            this.btnChildChange.Click += new System.EventHandler(this.btnChildChange_Click);
            // 
            // btnChildAdd
            // 
            this.btnChildAdd.Font = new Font("Microsoft Sans Serif", 8.5F);
            this.btnChildAdd.ImeMode = ImeMode.On;
            this.btnChildAdd.Location = new Point(6, 252);
            this.btnChildAdd.Name = "btnChildAdd";
            this.btnChildAdd.Size = new Size(92, 26);
            this.btnChildAdd.TabIndex = 18;
            this.btnChildAdd.Text = "A&dd";
            this.btnChildAdd.Click += new System.EventHandler(this.btnChildAdd_Click);
            // 
            // btnChildDel
            // 
            this.btnChildDel.Font = new Font("Microsoft Sans Serif", 8.5F);
            this.btnChildDel.ImeMode = ImeMode.On;
            this.btnChildDel.Location = new Point(202, 252);
            this.btnChildDel.Name = "btnChildDel";
            this.btnChildDel.Size = new Size(92, 26);
            this.btnChildDel.TabIndex = 20;
            this.btnChildDel.Text = "De&lete";
            this.btnChildDel.Click += new System.EventHandler(this.btnChildDel_Click);
            // 
            // lstChild
            // 
            this.lstChild.Font = new Font("Courier New", 9F);
            this.lstChild.HorizontalScrollbar = true;
            this.lstChild.ItemHeight = 15;
            this.lstChild.Location = new Point(6, 32);
            this.lstChild.Name = "lstChild";
            this.lstChild.Size = new Size(288, 214);
            this.lstChild.TabIndex = 17;
            this.lstChild.SelectedIndexChanged += new System.EventHandler(this.lstChild_SelectedIndexChanged);
            this.lstChild.KeyDown += new KeyEventHandler(this.lstChild_KeyDown);
            this.lstChild.KeyUp += new KeyEventHandler(this.lstChild_KeyUp);
            // 
            // txtChild
            // 
            this.txtChild.Font = new Font("Courier New", 9F);
            this.txtChild.Location = new Point(6, 284);
            this.txtChild.Multiline = true;
            this.txtChild.Name = "txtChild";
            this.txtChild.Size = new Size(288, 24);
            this.txtChild.TabIndex = 21;
            this.txtChild.TextChanged += new System.EventHandler(this.txtChild_TextChanged);
            this.txtChild.KeyDown += new KeyEventHandler(this.txtChild_KeyDown);
            this.txtChild.Leave += new System.EventHandler(this.txtChild_Leave);
            // 
            // panelLeft
            // 
            this.panelLeft.Controls.Add(this.txtMain);
            this.panelLeft.Controls.Add(this.btnMainAdd);
            this.panelLeft.Controls.Add(this.btnMainDel);
            this.panelLeft.Controls.Add(this.btnMainChange);
            this.panelLeft.Controls.Add(this.lstMain);
            this.panelLeft.Controls.Add(this.mainLabel);
            this.panelLeft.Location = new Point(3, 3);
            this.panelLeft.Margin = new Padding(0, 3, 0, 3);
            this.panelLeft.Name = "panelLeft";
            this.panelLeft.Size = new Size(296, 312);
            this.panelLeft.TabIndex = 1;
            // 
            // txtMain
            // 
            this.txtMain.Font = new Font("Courier New", 9F);
            this.txtMain.Location = new Point(0, 284);
            this.txtMain.Multiline = true;
            this.txtMain.Name = "txtMain";
            this.txtMain.Size = new Size(288, 24);
            this.txtMain.TabIndex = 28;
            this.txtMain.TextChanged += new System.EventHandler(this.txtMain_TextChanged);
            this.txtMain.KeyDown += new KeyEventHandler(this.txtMain_KeyDown);
            this.txtMain.Leave += new System.EventHandler(this.txtMain_Leave);
            // 
            // btnMainAdd
            // 
            this.btnMainAdd.Font = new Font("Microsoft Sans Serif", 8.5F);
            this.btnMainAdd.ImeMode = ImeMode.On;
            this.btnMainAdd.Location = new Point(0, 252);
            this.btnMainAdd.Name = "btnMainAdd";
            this.btnMainAdd.Size = new Size(92, 26);
            this.btnMainAdd.TabIndex = 25;
            this.btnMainAdd.Text = "&Add";
            this.btnMainAdd.Click += new System.EventHandler(this.btnMainAdd_Click);
            // 
            // btnMainDel
            // 
            this.btnMainDel.Font = new Font("Microsoft Sans Serif", 8.5F);
            this.btnMainDel.ImeMode = ImeMode.On;
            this.btnMainDel.Location = new Point(196, 252);
            this.btnMainDel.Name = "btnMainDel";
            this.btnMainDel.Size = new Size(92, 26);
            this.btnMainDel.TabIndex = 27;
            this.btnMainDel.Text = "D&elete";
            this.btnMainDel.Click += new System.EventHandler(this.btnMainDel_Click);
            // 
            // btnMainChange
            // 
            this.btnMainChange.Font = new Font("Microsoft Sans Serif", 8.5F);
            this.btnMainChange.ImeMode = ImeMode.On;
            this.btnMainChange.Location = new Point(98, 252);
            this.btnMainChange.Name = "btnMainChange";
            this.btnMainChange.Size = new Size(92, 26);
            this.btnMainChange.TabIndex = 26;
            this.btnMainChange.Text = "Cha&nge";
            this.btnMainChange.Click += new System.EventHandler(this.btnMainChange_Click);
            // 
            // lstMain
            // 
            this.lstMain.Font = new Font("Courier New", 9F);
            this.lstMain.HorizontalScrollbar = true;
            this.lstMain.ItemHeight = 15;
            this.lstMain.Location = new Point(0, 32);
            this.lstMain.Name = "lstMain";
            this.lstMain.Size = new Size(288, 214);
            this.lstMain.TabIndex = 24;
            this.lstMain.SelectedIndexChanged += new System.EventHandler(this.lstMain_SelectedIndexChanged);
            this.lstMain.KeyDown += new KeyEventHandler(this.lstMain_KeyDown);
            this.lstMain.KeyUp += new KeyEventHandler(this.lstMain_KeyUp);
            // 
            // panelRight
            // 
            this.panelRight.BackColor = SystemColors.Control;
            this.panelRight.Controls.Add(this.btnChildChange);
            this.panelRight.Controls.Add(this.txtChild);
            this.panelRight.Controls.Add(this.btnChildAdd);
            this.panelRight.Controls.Add(this.lstChild);
            this.panelRight.Controls.Add(this.btnChildDel);
            this.panelRight.Controls.Add(this.childLabel);
            this.panelRight.Controls.Add(this.btnPreview);
            this.panelRight.Location = new Point(299, 3);
            this.panelRight.Margin = new Padding(0, 3, 0, 3);
            this.panelRight.Name = "panelRight";
            this.panelRight.Size = new Size(296, 312);
            this.panelRight.TabIndex = 2;
            // 
            // ctxmenuReplacements
            // 
            this.ctxmenuReplacements.Name = "ctxmenuReplacements";
            this.ctxmenuReplacements.Size = new Size(181, 26);
            this.ctxmenuReplacements.Opening += new System.ComponentModel.CancelEventHandler(this.ctxmenuReplacements_Opening);
            this.ctxmenuReplacements.ItemClicked += new ToolStripItemClickedEventHandler(this.tsbtnRegSubstitution_DropDownItemClicked);
            // 
            // ctxmenuRegExps
            // 
            this.ctxmenuRegExps.Name = "ctxmenuRegExps";
            this.ctxmenuRegExps.Size = new Size(61, 4);
            this.ctxmenuRegExps.Opening += new System.ComponentModel.CancelEventHandler(this.ctxmenuRegExps_Opening);
            this.ctxmenuRegExps.ItemClicked += new ToolStripItemClickedEventHandler(this.tsbtnRegMatches_DropDownItemClicked);
            // 
            // ATSettingsControl
            // 
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this.panelRight);
            this.Controls.Add(this.panelLeft);
            this.Font = new Font("Microsoft Sans Serif", 9F);
            this.Name = "ATSettingsControl";
            this.Size = new Size(592, 319);
            this.panelLeft.ResumeLayout(false);
            this.panelLeft.PerformLayout();
            this.panelRight.ResumeLayout(false);
            this.panelRight.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion


        /// <summary>
        /// Helpers for regexps
        /// </summary>
        public static string gGCTFolderName = "GaldeNia QA";


		/// <summary>
		/// Unused atm
		/// </summary>
		private void btnImport_Click(object sender, EventArgs e)
		{
            if (this.ImportRequested != null)
                this.ImportRequested(this);

		} // btyimp

		private void btnExport_Click(object sender, EventArgs e)
		{
		} // btnExport

        /// <summary>
        /// With no subscriber the change counts as accepted and true is returned; otherwise the
        /// subscriber's result is returned. Only addMain acts on that result.
        /// </summary>
        bool signalListChanged(bool mainList)
        {
            return (this.ListChanged == null) ? true : this.ListChanged(this, mainList, this.controlNumber);

        } // fn




        /// <summary>
        /// When focus leaves txtMain with text that differs from the selected main name, asks
        /// whether to apply the edit. It skips the prompt when focus moved to a main button, which
        /// then handles the text itself. Yes saves through saveMainChange, and No clears the text
        /// box.
        /// </summary>
        private void txtMain_Leave(object sender, EventArgs e)
        {
			// The flag works once: TextChanged sets it when it strips a newline, and the next
			// Leave of either text box clears it and skips the prompt.
			if (this.dontHandleFocusLost)
			{
				this.dontHandleFocusLost = false;
				return;
			} // we have handled the ENTER KEY

            if (this.lstMain.SelectedIndex < 0)
                return;

            int index = this.mainList.FindName(this.lstMain.Items[this.lstMain.SelectedIndex].ToString());
            if (this.lstMain.SelectedIndex >= 0 && (this.mainList.Names[index].ToString() != this.txtMain.Text && !this.btnMainAdd.ContainsFocus && !this.btnMainChange.ContainsFocus && !this.btnMainDel.ContainsFocus))
            {
                if (MessageBox.Show(Resources.Ask_ApplyChanges, Resources.Assembly_DispName, MessageBoxButtons.YesNo) == DialogResult.Yes)
                    this.saveMainChange();
                else
                    this.txtMain.Text = "";
            }

        } // fn leave


        /// <summary>
        /// Works like txtMain_Leave for the child side. It reads the old child value by the
        /// lstChild index, relying on lstChild listing the container's items in the same order. The
        /// add, change and delete methods keep that order by appending to and removing from both
        /// together.
        /// </summary>
        private void txtChild_Leave(object sender, EventArgs e)
        {
			if (this.dontHandleFocusLost)
			{
				this.dontHandleFocusLost = false;
				return;
			} // we have handled the ENTER KEY

			if ((this.lstMain.SelectedIndex < 0) || this.lstMain.Items.Count <= 0)
				return;

			int index = 
				this.mainList.FindName(this.lstMain.Items[this.lstMain.SelectedIndex].ToString());
			if (index >= this.mainList.List.Count)
				return;
			ListContainer lc = (ListContainer)this.mainList.List[index];
			if (this.lstChild.SelectedIndex >= 0)
			{
				if (((lc.List[this.lstChild.SelectedIndex]).ToString() != this.txtChild.Text) && 
					(!this.btnChildAdd.ContainsFocus && !this.btnChildChange.ContainsFocus && 
					!this.btnChildDel.ContainsFocus))
				{
					if (MessageBox.Show(Resources.Ask_ApplyChanges, 
						Resources.Assembly_DispName, MessageBoxButtons.YesNo) == 
						DialogResult.Yes)
						this.saveChildChange();
					else
						this.txtChild.Text = "";
				}
			}
        } // fn leave


        private void lstMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.changeMainList();

        } // fn

        private void lstChild_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.changeChildList();

        } // fn

        /// <summary>
        /// KeyDown and KeyUp both rerun changeMainList. Each call refills lstChild and selects its
        /// first item again, so any child selection is reset by key presses in lstMain.
        /// </summary>
        private void lstMain_KeyDown(object sender, KeyEventArgs e)
        {
            this.changeMainList();

        } // fn

        private void lstChild_KeyDown(object sender, KeyEventArgs e)
        {
            this.changeChildList();

        } // fn

        private void lstMain_KeyUp(object sender, KeyEventArgs e)
        {
            this.changeMainList();

        } // fn

        private void lstChild_KeyUp(object sender, KeyEventArgs e)
        {
            this.changeChildList();

        } // fn

        /// <summary>
        /// Shows the selected main entry. If the entry has children, they fill lstChild and the
        /// first is selected; if not, lstChild turns orange and txtChild is cleared. Either way the
        /// main name is copied into txtMain. Child Add stays enabled unless the child count equals
        /// maxChildElement, and main Add is only ever turned off here, when the main count equals
        /// maxMainElement.
        /// </summary>
        private void changeMainList()
        {
            // to prevent from changing when no 
            if (this.lstMain.SelectedIndex < 0)
                return;

            int index = this.mainList.FindName(this.lstMain.Items[this.lstMain.SelectedIndex].ToString());
            if (index < 0)
                return;

            ListContainer tmpListCon = (ListContainer)this.mainList.List[index];

            if (tmpListCon.List.Count != 0)
            {
                this.lstChild.BackColor = Color.White;
                this.lstChild.Items.Clear();
                foreach (object o in tmpListCon.List)
                {
                    this.lstChild.Items.Add(o);
                }

                // Setting index 0 after the Clear raises lstChild_SelectedIndexChanged, which
                // copies the first child into txtChild.
                this.lstChild.SelectedIndex = 0;
                this.btnChildDel.Enabled = true;
                this.btnChildChange.Enabled = true;
                this.btnChildAdd.Enabled = tmpListCon.List.Count != this.maxChildElement;
            }
            else
            {
                this.lstChild.Items.Clear();
                // Orange marks a main entry with no children. deleteChild and FillWhite set the
                // colour back once children exist.
                this.lstChild.BackColor = Color.Orange;
                this.btnChildDel.Enabled = false;
                this.btnChildChange.Enabled = false;
                this.btnChildAdd.Enabled = true;
                this.txtChild.Text = null;
            }

            if (this.mainList.List.Count == this.maxMainElement)
                this.btnMainAdd.Enabled = false;

            this.txtMain.Text = this.lstMain.Items[this.lstMain.SelectedIndex].ToString();
        }


        /// <summary>
        /// Copies the selected child into txtChild; with no selection, txtChild keeps its text.
        /// </summary>
        private void changeChildList()
        {
            if (this.lstChild.SelectedIndex >= 0 )				
                this.txtChild.Text = this.lstChild.Items[this.lstChild.SelectedIndex].ToString();

        } // fn


        /// <summary>
        /// Adds txtMain's text as a new empty container when it passes validation, is non-empty, is
        /// not already a name and the cap allows. The container goes into mainList first and
        /// ListChanged is raised. If the handler returns false, the entry is removed again and
        /// lstMain is left untouched; otherwise the name is appended and selected.
        /// </summary>
        private void addMain()
        {
            if (this.ValidateItemBeforeSave != null && !this.ValidateItemBeforeSave(this.txtMain.Text))
                return;

            if (this.mainList.FindName(this.txtMain.Text) == -1 && this.txtMain.Text != "" && this.txtMain.Text != null)
            {
                // When maxMainElement is 0 any count passes. When it is non-zero and already
                // reached, the else-if below shows the list-full message.
                if ((this.maxMainElement != 0 && this.mainList.List.Count < this.maxMainElement) || this.maxMainElement == 0)
                {
                    ListContainer newContainer = new ListContainer();
                    newContainer.Name = this.txtMain.Text;
                    this.mainList.Add(newContainer, newContainer.Name);
                    
                    if (this.signalListChanged(true) == true)
                    {
                        this.lstMain.Items.Add(this.txtMain.Text);
                        // Selecting the new entry runs changeMainList through
                        // SelectedIndexChanged. The lines that follow set the same empty-child
                        // state explicitly.
                        for (int i = 0; i < this.lstMain.Items.Count; i++)
                            if (this.lstMain.Items[i].ToString() == this.txtMain.Text)
                                this.lstMain.SelectedIndex = i;
                        this.btnMainDel.Enabled = true;
                        this.btnMainChange.Enabled = true;
                        this.txtChild.Text = null;
                        this.btnChildChange.Enabled = false;
                        this.btnChildDel.Enabled = false;
                        this.lstChild.BackColor = Color.Orange;

                        // For example, with a cap of 3, the third addition makes the count 3 and
                        // turns main Add off until deleteMain turns it back on.
                        if (this.mainList.List.Count == this.maxMainElement)
                            this.btnMainAdd.Enabled = false;
                    }
                    else
                    {
                        // Undoes the addition the handler rejected, looking the name up again
                        // rather than assuming the new entry is last.
                        int indexMain = this.mainList.FindName(this.txtMain.Text);
                        this.mainList.RemoveAt(indexMain);
                    }
                }

                else if ((this.maxMainElement != 0 && this.mainList.List.Count >= this.maxMainElement) || this.maxMainElement == 0)
                    MessageBox.Show(Resources.Msg_ListFull, Resources.Assembly_DispName, MessageBoxButtons.OK);

            }
            else
            {
                // Duplicate names and empty text get different messages. A failed validation
                // earlier shows no message at all.
                if (this.mainList.FindName(this.txtMain.Text) != -1)
                    MessageBox.Show(Resources.Msg_SameItem, Resources.Assembly_DispName, MessageBoxButtons.OK);
                else
                    MessageBox.Show(Resources.Msg_EmptyItem, Resources.Assembly_DispName, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Appends txtChild's text to the selected container when it passes validation, is
        /// non-empty and is not already present, subject to maxChildElement. ListChanged is raised
        /// afterwards, but its result is ignored, so child additions cannot be vetoed.
        /// </summary>
        private void addChild()
        {
            if (this.ValidateItemBeforeSave != null && !this.ValidateItemBeforeSave(this.txtChild.Text))
                return;

            if (this.lstMain.SelectedIndex < 0)
                return;

            int index = this.mainList.FindName(this.lstMain.Items[this.lstMain.SelectedIndex].ToString());
            if (index < 0)
                return;
            ListContainer tmpList = (ListContainer)this.mainList.List[index];

            if (tmpList.FindElement(this.txtChild.Text) == -1 && this.txtChild.Text != "" && this.txtChild.Text != null)
            {
                if ((this.maxChildElement != 0 && tmpList.List.Count < this.maxChildElement) || this.maxChildElement == 0)
                {
                    tmpList.Add(this.txtChild.Text);
                    this.mainList.List[index] = tmpList;
                    this.lstChild.Items.Add(this.txtChild.Text);
                    for (int i = 0; i < this.lstChild.Items.Count; i++)
                        if (this.lstChild.Items[i].ToString() == this.txtChild.Text)
                            this.lstChild.SelectedIndex = i;
                    this.btnChildDel.Enabled = true;
                    this.btnChildChange.Enabled = true;

                    // When maxChildElement is 0 this equality never holds once an item exists, so
                    // child Add stays enabled.
                    if (tmpList.List.Count == this.maxChildElement)
                        this.btnChildAdd.Enabled = false;

                    this.signalListChanged(false);
                }
                else if ((this.maxChildElement != 0 && tmpList.List.Count >= this.maxChildElement) || this.maxChildElement == 0)
                    MessageBox.Show(Resources.Msg_ListFull, Resources.Assembly_DispName, MessageBoxButtons.OK);
            }
            else
            {
                if (tmpList.FindElement(this.txtChild.Text) != -1)
                    MessageBox.Show(Resources.Msg_SameItem, Resources.Assembly_DispName, MessageBoxButtons.OK);
                else
                    MessageBox.Show(Resources.Msg_EmptyItem, Resources.Assembly_DispName, MessageBoxButtons.OK);
            }
        } // fn addChild


        /// <summary>
        /// Renames the selected main entry to txtMain's text. The container is removed, renamed and
        /// added again, so lstMain shows it at the end, and then it is reselected. The new name
        /// must be non-empty and unused, so saving an unchanged name reports a duplicate.
        /// </summary>
        private void saveMainChange()
        {
            if (this.ValidateItemBeforeSave != null && !this.ValidateItemBeforeSave(this.txtMain.Text))
                return;

            if (this.mainList.FindName(this.txtMain.Text) == -1 && this.txtMain.Text != "" && this.txtMain.Text != null)
            {
                if (this.lstMain.SelectedIndex < 0)
                    return;

                int index = this.mainList.FindName(this.lstMain.Items[this.lstMain.SelectedIndex].ToString());
                if (index < 0)
                    return;

                ListContainer tmpContainer = (ListContainer)this.mainList.List[index];
                tmpContainer.Name = this.txtMain.Text;
                this.mainList.RemoveAt(index);
                this.lstMain.Items.RemoveAt(this.lstMain.SelectedIndex);
                this.mainList.Add(tmpContainer, tmpContainer.Name);
                this.lstMain.Items.Add(this.txtMain.Text);
                for (int i = 0; i < this.lstMain.Items.Count; i++)
                    if (this.lstMain.Items[i].ToString() == this.txtMain.Text)
                        this.lstMain.SelectedIndex = i;

                // Raised only after both mainList and lstMain hold the renamed entry; the
                // handler's result is ignored here.
                this.signalListChanged(true);
            }
            else
            {
                if (this.mainList.FindName(this.txtMain.Text) != -1)
                    MessageBox.Show(Resources.Msg_SameItem, Resources.Assembly_DispName, MessageBoxButtons.OK);
                else
                    MessageBox.Show(Resources.Msg_EmptyItem, Resources.Assembly_DispName, MessageBoxButtons.OK);
            }
        } // fn saveMainChange


        /// <summary>
        /// Replaces the selected child by removing it and appending txtChild's text to both the
        /// container and lstChild, so the edited item moves to the end and is then reselected. The
        /// same non-empty and not-present rules as addChild apply, without the cap check, since the
        /// count does not change.
        /// </summary>
        private void saveChildChange()
        {
            if (this.ValidateItemBeforeSave != null && !this.ValidateItemBeforeSave(this.txtChild.Text))
                return;

            if (this.lstMain.SelectedIndex < 0)
                return;

            int index = this.mainList.FindName(this.lstMain.Items[this.lstMain.SelectedIndex].ToString());
            if (index < 0)
                return;
            ListContainer tmpList = (ListContainer)this.mainList.List[index];

            if (tmpList.FindElement(this.txtChild.Text) == -1 && this.txtChild.Text != "" && this.txtChild.Text != null)
            {
                int lstChildIndex = tmpList.FindElement(this.lstChild.Items[this.lstChild.SelectedIndex].ToString());
                if (lstChildIndex < 0)
                    return;

                tmpList.List.RemoveAt(lstChildIndex);
                tmpList.List.Add(this.txtChild.Text);
                this.mainList.List[index] = tmpList;
                this.lstChild.Items.RemoveAt(this.lstChild.SelectedIndex);
                this.lstChild.Items.Add(this.txtChild.Text);
                for (int i = 0; i < this.lstChild.Items.Count; i++)
                    if (this.lstChild.Items[i].ToString() == this.txtChild.Text)
                        this.lstChild.SelectedIndex = i;

                this.signalListChanged(false);
            }
            else
            {
                if (tmpList.FindElement(this.txtChild.Text) != -1)
                    MessageBox.Show(Resources.Msg_SameItem, Resources.Assembly_DispName, MessageBoxButtons.OK);
                else
                    MessageBox.Show(Resources.Msg_EmptyItem, Resources.Assembly_DispName, MessageBoxButtons.OK);
            }
        } // fn saveChildChange


        /// <summary>
        /// Removes the selected main entry from both mainList and lstMain and selects the previous
        /// one, or the new first one when the first was deleted. For example, deleting index 2 of 4
        /// selects index 1, and deleting index 0 of 3 selects the new index 0.
        /// </summary>
        private void deleteMain()
        {
            // Saved before the removal, because removing the selected item changes
            // lstMain.SelectedIndex.
            int selectedIndex = this.lstMain.SelectedIndex;
            if (this.lstMain.SelectedIndex < 0)
                return;

            int index = this.mainList.FindName(this.lstMain.Items[this.lstMain.SelectedIndex].ToString());
            if (index >= 0)
            {
                this.mainList.RemoveAt(index);
                this.lstMain.Items.RemoveAt(this.lstMain.SelectedIndex);

                if (selectedIndex >= 1)
                    this.lstMain.SelectedIndex = selectedIndex - 1;
                else if (selectedIndex == 0 && this.mainList.List.Count >= 1)
                    this.lstMain.SelectedIndex = 0;

                // An empty list leaves no selection, and changeMainList returns early without one,
                // so the buttons and text boxes are reset here directly.
                if (this.mainList.List.Count == 0)
                {						
                    this.btnMainDel.Enabled = false;
                    this.btnMainChange.Enabled = false;

                    this.btnChildAdd.Enabled = false;
                    this.btnChildChange.Enabled = false;
                    this.btnChildDel.Enabled = false;

                    this.txtMain.Text = null;
                    this.txtChild.Text = null;

                    this.lstChild.Items.Clear();
                }
                // A deletion always frees a slot, so main Add is turned back on whatever the cap
                // is.
                this.btnMainAdd.Enabled = true;

                this.signalListChanged(true);
            }
        } // fn deleteMain


        /// <summary>
        /// Removes the selected child from the container and from lstChild. lstChild turns orange
        /// when the container becomes empty and white otherwise, and the previous child, or the new
        /// first one, is selected. Child Add is turned back on because the count dropped, and
        /// ListChanged is raised with false.
        /// </summary>
        private void deleteChild()
        {
            if (this.lstMain.SelectedIndex < 0)
                return;

            int index = this.mainList.FindName(this.lstMain.Items[this.lstMain.SelectedIndex].ToString());
            if (index < 0)
                return;

            int selectedIndex = this.lstChild.SelectedIndex;
            ListContainer tmpList = (ListContainer)this.mainList.List[index];
            int tmpChildIndex = tmpList.FindElement(this.lstChild.Items[selectedIndex].ToString());
            tmpList.RemoveAt(tmpChildIndex);

            this.mainList.List[index] = tmpList;
            this.lstChild.Items.RemoveAt(this.lstChild.SelectedIndex);
            this.lstChild.BackColor = (tmpList.List.Count == 0) ? Color.Orange : Color.White;

            if (tmpList.List.Count >= 1)
            {
                if (selectedIndex >= 1)
                    this.lstChild.SelectedIndex = selectedIndex - 1;
                else if (selectedIndex == 0)
                    this.lstChild.SelectedIndex = 0;
            }
            if (tmpList.List.Count == 0)
            {
                this.btnChildDel.Enabled = false;
                this.btnChildChange.Enabled = false;
                this.txtChild.Text = null;
            }

            this.btnChildAdd.Enabled = true;
            this.signalListChanged(false);

        } // deleteChild


        private void btnPreview_Click(object sender, EventArgs e)
        {
            if (PreviewRequested != null)
		        PreviewRequested(this);
				
        } // fn btnPreview_Click


        /// <summary>
        /// Returns true as soon as any main entry has no children. Returns false for an empty main
        /// list or when every entry has at least one child.
        /// </summary>
        public bool isEmptyReplaceOrderRules()
        {
            for (int i = 0; i < this.mainList.List.Count; i++)
            {
    	        if( ((ListContainer)this.mainList.List[i]).List.Count == 0 )
                    return true;
	        }

	        return false;

        } // fn



        private void btnMainAdd_Click(object sender, EventArgs e)
        {
            this.addMain();

        } // fn

        private void btnChildAdd_Click(object sender, EventArgs e)
        {
            this.addChild();

        } // fn

        private void btnMainChange_Click(object sender, EventArgs e)
        {
            this.saveMainChange();

        } // fn

        private void btnChildChange_Click(object sender, EventArgs e)
        {
            this.saveChildChange();
        }

        private void btnMainDel_Click(object sender, EventArgs e)
        {
            this.deleteMain();

        } // fn

        private void btnChildDel_Click(object sender, EventArgs e)
        {
            this.deleteChild();

        } // fn

		#region manage enter key press

		/// <summary>
		/// Enter in txtMain acts as the main Add button. The box is multiline, so the newline can
		/// still reach the text; txtMain_TextChanged strips it.
		/// </summary>
		private void txtMain_KeyDown(object sender, KeyEventArgs e)
		{
			switch(e.KeyCode)
			{
				case Keys.Return:
					e.Handled = true;
                    // Passes null EventArgs; the handler ignores both of its arguments.
                    this.btnMainAdd_Click(this, null);
					break;
			}

		} // fn keydown


		/// <summary>
		/// Enter in txtChild acts as the child Add button, with the same newline clean-up in
		/// txtChild_TextChanged.
		/// </summary>
		private void txtChild_KeyDown(object sender, KeyEventArgs e)
		{
			switch(e.KeyCode)
			{
				case Keys.Return:
					e.Handled = true;
                    this.btnChildAdd_Click(this, null);
					break;
			}

		} // fn

		#endregion

		#region workaround for avoiding enter-key press added


		/// <summary>
		/// Removes the first "\r" and the character after it, and sets dontHandleFocusLost so the
		/// next Leave skips the apply prompt. For example, "ab\r\ncd" has "\r" at index 2, so left
		/// is "ab", length is 6 - 4 = 2 and right is "cd", giving "abcd". Assigning Text raises
		/// TextChanged again, which finds no "\r" and stops.
		/// </summary>
		private void txtMain_TextChanged(object sender, EventArgs e)
		{
			int index = this.txtMain.Text.IndexOf("\r");
			if (index >= 0)
			{
				string left = this.txtMain.Text.Substring(0, index);
				// Resources.str.Length might be 0 in release mode - hence
				// using 2
				// length = total - current index - 2 new line characters -
				int length = this.txtMain.Text.Length - (index + 2);
				string right = this.txtMain.Text.Substring(index + 2, length);
				this.txtMain.Text = left + right;

				this.dontHandleFocusLost = true;
			} // newline in the textbox

		} // fn 

		/// <summary>
		/// Same newline removal for txtChild; both text boxes share the one dontHandleFocusLost
		/// flag.
		/// </summary>
		private void txtChild_TextChanged(object sender, EventArgs e)
		{
			int index = this.txtChild.Text.IndexOf("\r");
			if (index >= 0)
			{
				string left = this.txtChild.Text.Substring(0, index);
				// Resources.str.Length might be 0 in release mode - hence
				// using 2
				// length = total - current index - 2 new line characters -
				int length = this.txtChild.Text.Length - (index + 2);
				string right = this.txtChild.Text.Substring(index + 2, length);
				this.txtChild.Text = left + right;

				this.dontHandleFocusLost = true;
			} // newline in the textbox

		} // fn 


		/// <summary>
		/// Flag to set when enter is pressed so that at applychanges it won't
		/// ask Apply Changes
		/// </summary>
		private bool dontHandleFocusLost = false;


		#endregion


		/// <summary>
		/// Client managers
		/// </summary>
		public void FillRed(bool mainList)
		{
			// main-list red means error
			// child-list red means error in children, either match or replacement
			// refer to main list instead to deduce which one
			if (mainList)
				this.lstMain.BackColor = Color.Red;
			else
				this.lstChild.BackColor = Color.Red;

		} // fn

		/// <summary>
		/// Always paints lstMain white. lstChild turns white only when it has items or when there
		/// are no main entries at all, so the orange marker for an empty child list survives.
		/// </summary>
		public void FillWhite()
		{
			// rechecking whether listing is pained no matter what without
			// minding the color check
			this.lstMain.BackColor = Color.White;
			if ((this.lstMain.Items.Count == 0) || (this.lstChild.Items.Count != 0))
				this.lstChild.BackColor = Color.White;
		} // fn

        private void ctxmenuRegExps_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Runs on every opening, so the replacement menu reflects the main expression as it is
        /// currently typed.
        /// </summary>
        private void ctxmenuReplacements_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CollectReplacements();
        }
    }
}
