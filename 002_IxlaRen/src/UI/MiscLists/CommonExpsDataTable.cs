/*
 * Defines a typed table by hand: the constructor builds two string columns and makes ExpValue the
 * primary key, and the three overrides make the table produce CommonExpsRow rows and
 * CommonExpsDataTable copies, which the casts in NewCommonExpsRow and FindByExpValue depend on.
 */
using System;
using System.Data;

namespace IxlaRen.UI.MiscLists
{
    /// <summary>
    /// Typed table of the user's saved regular expressions (name and expression); the expression
    /// is the primary key. MyRegularExpressions reads and writes it as XML.
    /// </summary>
    [Serializable]
    public class CommonExpsDataTable : TypedTableBase<CommonExpsRow>
    {
        public CommonExpsDataTable()
        {
            this.TableName = "CommonExps";
            this.Columns.Add("ExpName", typeof(string));
            DataColumn valueColumn = this.Columns.Add("ExpValue", typeof(string));
            valueColumn.AllowDBNull = false;
            // As the key, ExpValue must be unique: adding a row with an expression already present
            // raises a ConstraintException.
            this.PrimaryKey = new DataColumn[] { valueColumn };
        }

        public int Count
        {
            get { return this.Rows.Count; }
        }

        public CommonExpsRow NewCommonExpsRow()
        {
            return (CommonExpsRow)this.NewRow();
        }

        public void AddCommonExpsRow(CommonExpsRow row)
        {
            this.Rows.Add(row);
        }

        public CommonExpsRow FindByExpValue(string expValue)
        {
            // Rows.Find searches the primary key, so the match is on exact expression text and
            // null comes back when there is none.
            return (CommonExpsRow)this.Rows.Find(expValue);
        }

        protected override DataTable CreateInstance()
        {
            return new CommonExpsDataTable();
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new CommonExpsRow(builder);
        }

        protected override Type GetRowType()
        {
            return typeof(CommonExpsRow);
        }
    }

    public class CommonExpsRow : DataRow
    {
        internal CommonExpsRow(DataRowBuilder builder) : base(builder)
        {
        }

        public string ExpName
        {
            // A name left unset is DBNull and reads back as an empty string.
            get { return this["ExpName"] as string ?? string.Empty; }
            set { this["ExpName"] = value; }
        }

        public string ExpValue
        {
            get { return (string)this["ExpValue"]; }
            set { this["ExpValue"] = value; }
        }
    }
}
