// Stand-in for SharePoint's SPField and SPFieldCollection: a field is a column of its list's table
// (SPList.cs); its title is the column's caption, its description and whether it is required are kept
// with the column. As in SharePoint, a changed title or description is saved by Update() and not before.
using System;
using System.Data;

namespace Microsoft.SharePoint
{
    public enum SPFieldType
    {
        Text
    }

    public class SPField
    {
        private SPWeb web;
        private DataColumn column;
        private string title;
        private string description;

        internal SPField(SPWeb web, DataColumn column)
        {
            this.web = web;
            this.column = column;
            this.title = column.Caption;
            this.description = (string)column.ExtendedProperties["Description"];
        }

        public string Title
        {
            set { this.title = value; }
        }

        public string Description
        {
            set { this.description = value; }
        }

        internal string InternalName
        {
            get { return column.ColumnName; }
        }

        public void Update()
        {
            column.Caption = title;
            column.ExtendedProperties["Description"] = description;
            web.Save();
        }
    }

    public class SPFieldCollection
    {
        private SPWeb web;
        private DataTable table;

        internal SPFieldCollection(SPWeb web, DataTable table)
        {
            this.web = web;
            this.table = table;
        }

        public SPField this[string title]
        {
            get
            {
                foreach (DataColumn column in table.Columns)
                {
                    if (column.Caption == title) return new SPField(web, column);
                }
                throw new ArgumentException("Field '" + title + "' does not exist.");
            }
        }

        // adds a text field and returns its internal name
        public string Add(string name, SPFieldType type, bool required)
        {
            DataColumn column = table.Columns.Add(name);
            column.ExtendedProperties["Required"] = required.ToString();
            web.Save();
            return name;
        }

        public SPField GetField(string name)
        {
            if (!table.Columns.Contains(name)) throw new ArgumentException("Field '" + name + "' does not exist.");
            return new SPField(web, table.Columns[name]);
        }
    }
}
