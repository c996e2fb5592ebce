// Stand-in for SharePoint's SPWeb (a site) and SPListCollection. The site's lists live in one store file,
// read when the SPWeb is made and written back on each save: a DataSet with its schema, a table a list,
// a column a field, a row an item.
using System;
using System.Data;
using System.IO;

namespace Microsoft.SharePoint
{
    public class SPWeb
    {
        private string url;
        private string storePath;
        private DataSet store = new DataSet("Site");

        internal SPWeb(string url, string storePath)
        {
            this.url = url;
            this.storePath = storePath;
            if (File.Exists(storePath)) store.ReadXml(storePath);
        }

        public string Url
        {
            get { return this.url; }
        }

        public bool AllowUnsafeUpdates { get; set; }

        public SPListCollection Lists
        {
            get { return new SPListCollection(this); }
        }

        internal DataSet Store
        {
            get { return this.store; }
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(storePath));
            store.WriteXml(storePath, XmlWriteMode.WriteSchema);
        }
    }

    public class SPListCollection
    {
        private SPWeb web;

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        public SPList this[string title]
        {
            get
            {
                DataTable table = web.Store.Tables[title];
                if (table == null) throw new ArgumentException("List '" + title + "' does not exist at site with URL '" + web.Url + "'.");
                return new SPList(web, table);
            }
        }

        public void Add(string title, string description, SPListTemplateType templateType)
        {
            DataTable table = web.Store.Tables.Add(title);
            table.ExtendedProperties["Description"] = description;
            table.Columns.Add("Title");
            table.ExtendedProperties[SPViewCollection.Key("All Items")] = "Title";
            web.Save();
        }
    }
}
