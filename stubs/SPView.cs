// Stand-in for SharePoint's SPView, SPViewCollection and SPViewFieldCollection: a view is the list of
// field names it shows, kept with its list's table (SPList.cs) and saved by Update().
using System;
using System.Collections.Generic;
using System.Data;

namespace Microsoft.SharePoint
{
    public class SPViewCollection
    {
        private SPWeb web;
        private DataTable table;

        internal SPViewCollection(SPWeb web, DataTable table)
        {
            this.web = web;
            this.table = table;
        }

        internal static string Key(string title)
        {
            return "View:" + title;
        }

        public SPView this[string title]
        {
            get
            {
                string fields = (string)table.ExtendedProperties[Key(title)];
                if (fields == null) throw new ArgumentException("View '" + title + "' does not exist.");
                return new SPView(web, table, Key(title), fields);
            }
        }
    }

    public class SPView
    {
        private SPWeb web;
        private DataTable table;
        private string key;
        private SPViewFieldCollection viewFields;

        internal SPView(SPWeb web, DataTable table, string key, string fields)
        {
            this.web = web;
            this.table = table;
            this.key = key;
            this.viewFields = new SPViewFieldCollection(fields.Split(','));
        }

        public SPViewFieldCollection ViewFields
        {
            get { return this.viewFields; }
        }

        public void Update()
        {
            // Unlike SharePoint, whose SPView.Update commits only the view, this writes the whole
            // site store, including any other unsaved change held by the same SPWeb.
            table.ExtendedProperties[key] = string.Join(",", viewFields.Names);
            web.Save();
        }
    }

    public class SPViewFieldCollection
    {
        private List<string> names;

        internal SPViewFieldCollection(string[] names)
        {
            this.names = new List<string>(names);
        }

        internal List<string> Names
        {
            get { return this.names; }
        }

        public void Add(SPField field)
        {
            names.Add(field.InternalName);
        }
    }
}
