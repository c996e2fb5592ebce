// Stand-in for SharePoint's SPList and SPListItem: a list is a table of the site's store (SPWeb.cs),
// an item one of its rows.
using System;
using System.Collections.Generic;
using System.Data;

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType
    {
        GenericList
    }

    public class SPList
    {
        private SPWeb web;
        private DataTable table;

        internal SPList(SPWeb web, DataTable table)
        {
            this.web = web;
            this.table = table;
        }

        public List<SPListItem> Items
        {
            get
            {
                List<SPListItem> items = new List<SPListItem>();
                foreach (DataRow row in table.Rows) items.Add(new SPListItem(row));
                return items;
            }
        }

        public SPFieldCollection Fields
        {
            get { return new SPFieldCollection(web, table); }
        }

        public SPViewCollection Views
        {
            get { return new SPViewCollection(web, table); }
        }
    }

    public class SPListItem
    {
        private DataRow row;

        internal SPListItem(DataRow row)
        {
            this.row = row;
        }

        // the item's value, or null where it has none
        public object this[string name]
        {
            get
            {
                if (!row.Table.Columns.Contains(name)) throw new ArgumentException("Column '" + name + "' does not exist.");
                object value = row[name];
                return value == DBNull.Value ? null : value;
            }
        }
    }
}
