/*
 * Each test first writes or deletes the site's list store, so tests don't depend on the order they
 * run in. Each then fetches Default.aspx over the shared fixture's client and checks fragments of
 * the returned HTML. Query values choose how the page is rendered: ShowMap, MapWidth, MapHeight,
 * FindDelay and DisplayMode.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace PrisaNia.com.VirtualEarthWebPart.Tests
{
    // Drives the part on the example page over HTTP, as a browser does.
    public class VirtualEarthWebPartTests : IClassFixture<SiteFixture>
    {
        private const string ListTitle = "Microsoft Virtual Earth Addresses";
        /// <summary>
        /// Gives the column order WriteList fills values in, and the order
        /// CreateNewOneCreatesTheList expects the created list's columns to have.
        /// </summary>
        private static readonly string[] Fields = { "Title", "Address1", "Address2", "City", "State", "Zip Code", "URL", "Phone", "Fax" };
        private static readonly string[] FullAddress = { "Minneapolis Office. Main", "12 NORTH MAIN STREET", "Suite 5", "Minneapolis", "MN", "55401", "http://example.com/a?x=1&y=2", "612-555-0100", "612-555-0101" };
        /// <summary>
        /// This item has only five values, so Address2 and the later columns are null, and its
        /// title holds &amp;, &lt; and &gt; to check HTML escaping.
        /// </summary>
        private static readonly string[] BareAddress = { "Smith & <Sons>", "400 WEST LAKE DRIVE", null, "St Paul", "MN" };
        /// <summary>
        /// The URL value is a javascript: link, not http or https.
        /// </summary>
        private static readonly string[] ScriptLink = { "Script Link", "1 MAIN STREET", null, "Minneapolis", "MN", null, "javascript:void(0)" };
        private readonly SiteFixture site;

        public VirtualEarthWebPartTests(SiteFixture site)
        {
            this.site = site;
        }

        // writes the address list with these items, each its values in the order of Fields
        private void WriteList(params string[][] items)
        {
            // The DataSet name and the table name (the list title) are those the stub SPWeb reads;
            // WriteSchema keeps the columns even when there are no rows.
            DataSet store = new DataSet("Site");
            DataTable list = store.Tables.Add(ListTitle);
            foreach (string field in Fields) list.Columns.Add(field);
            // An item shorter than Fields leaves its remaining columns null.
            foreach (string[] item in items) list.Rows.Add(item);
            store.WriteXml(site.Store, XmlWriteMode.WriteSchema);
        }

        private async Task<string> Get(string query)
        {
            HttpResponseMessage response = await site.Client.GetAsync(site.Url + "/Default.aspx" + query);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await response.Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task AddressListShowsEachAddressUnderItsToggle()
        {
            WriteList(FullAddress, BareAddress);
            string page = await Get("");
            Assert.Equal(2, Regex.Matches(page, "<img id=\"img\\w+\" src=\"/_layouts/images/plus.gif\" onclick=\"javascript:toggleDiv").Count);
            Assert.Contains("<a href=\"http://example.com/a?x=1&amp;y=2\">Minneapolis Office. Main</a><br><div id=\"", page);
            // Address lines are joined with <br>, with city, state and zip as "City, State Zip",
            // and phone and fax prefixed P and F.
            Assert.Contains("style=\"padding-left:7px;display:none;\">12 NORTH MAIN STREET<br>Suite 5<br>Minneapolis, MN 55401<br>P 612-555-0100<br>F 612-555-0101<br></div>", page);
            Assert.Contains("/></td><td>Smith &amp; &lt;Sons&gt;<br><div id=", page);
            // Missing Address2, zip, phone and fax give no lines of their own; a space is still
            // left after the state.
            Assert.Contains("style=\"padding-left:7px;display:none;\">400 WEST LAKE DRIVE<br>St Paul, MN </div>", page);

            // a URL that isn't http or https is shown as no link
            WriteList(ScriptLink);
            Assert.Contains("/></td><td>Script Link<br><div id=", await Get(""));
        }

        [Fact]
        public async Task MapPinsEachAddress()
        {
            WriteList(FullAddress, BareAddress);
            string page = await Get("?ShowMap=true&MapWidth=400&MapHeight=300&FindDelay=25");
            Assert.Contains("titles[0] = \"\\u003ca href=\\u0022http://example.com/a?x=1\\u0026amp;y=2\\u0022\\u003eMinneapolis Office\\u003c/a\\u003e\";", page);
            // Words are abbreviated (NORTH to N, STREET to ST) and Address2 is left out of the
            // location.
            Assert.Contains("locations[0] = \"12 N MAIN ST, Minneapolis, MN 55401\";", page);
            Assert.Contains("metadata[0] = \"\\u003cbr /\\u003ePhone: 612-555-0100\\u003cbr /\\u003eFax: 612-555-0101\";", page);
            Assert.Contains("titles[1] = \"Smith \\u0026amp; \\u0026lt;Sons\\u0026gt;\";", page);
            Assert.Contains("locations[1] = \"400 W LAKE DR, St Paul, MN \";", page);
            Assert.Contains("metadata[1] = \"\";", page);
            Assert.Contains("map = new VEMap('myMap');", page);
            // FindDelay=25 from the query becomes the timeout in milliseconds.
            Assert.Contains("setTimeout('afterdelay(' + locationCount + ')', 25);", page);
            Assert.Contains("<div id='myMap' style='position: relative; width: 400px; height: 300px;'></div>", page);

            WriteList(ScriptLink);
            Assert.Contains("titles[0] = \"Script Link\";", await Get("?ShowMap=true"));
        }

        [Fact]
        public async Task MapDoesNotShowInDesignMode()
        {
            WriteList(FullAddress);
            // DisplayMode=Design is what the stub WebPartManager reads as page design mode.
            string page = await Get("?ShowMap=true&DisplayMode=Design");
            Assert.Contains("Map will not show while in design mode.", page);
            Assert.DoesNotContain("VEMap", page);
        }

        [Fact]
        public async Task EmptyListAsksForAddresses()
        {
            WriteList();
            // The add link is built from the site URL, with the list title URL-encoded.
            Assert.Contains("Microsoft Virtual Earth Addresses is empty. Please <a target='_blank' href='" + site.Url + "/Lists/Microsoft%20Virtual%20Earth%20Addresses/NewForm.aspx'>add</a>", await Get(""));
        }

        [Fact]
        public async Task CreateNewOneCreatesTheList()
        {
            System.IO.File.Delete(site.Store);
            Assert.Contains("No Microsoft Virtual Earth address list exists on this site. ", await Get("?ShowMap=true"));
            string page = await Get("");
            Assert.Contains("No Microsoft Virtual Earth address list exists on this site. ", page);
            Dictionary<string, string> form = new Dictionary<string, string>();
            // Collects the page's hidden fields, such as its view state, so the form can be posted
            // back as the browser would post it.
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"(\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
                form[hidden.Groups[1].Value] = hidden.Groups[2].Value;
            // The postback target is read from the link's __doPostBack call, where &#39; is the
            // HTML-encoded quote.
            form["__EVENTTARGET"] = Regex.Match(page, "__doPostBack\\(&#39;(.+?)&#39;,&#39;&#39;\\)\">Create a new one</a>").Groups[1].Value;

            HttpResponseMessage response = await site.Client.PostAsync(site.Url + "/Default.aspx", new FormUrlEncodedContent(form));
            // Found (302) is seen because the fixture's client doesn't follow redirects.
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Equal(site.Url + "/Lists/Microsoft%20Virtual%20Earth%20Addresses", response.Headers.Location.AbsoluteUri);

            DataSet store = new DataSet();
            store.ReadXml(site.Store);
            DataTable list = store.Tables[ListTitle];
            Assert.Equal(Fields, list.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
            Assert.Equal("Suite, floor, room, building, unit, office, office, apartment number", list.Columns["Address2"].ExtendedProperties["Description"]);
            // The All Items view gets the address fields after Title, but not URL, Phone or Fax.
            Assert.Equal("Title,Address1,Address2,City,State,Zip Code", list.ExtendedProperties["View:All Items"]);
            Assert.Contains("Microsoft Virtual Earth Addresses is empty.", await Get(""));
        }

        [Fact]
        public async Task AddressWithoutAddress1()
        {
            WriteList(new[] { "Nowhere" });
            // With only a Title, the map request shows the error text in the page, while the list
            // still shows the item with "-" in its first cell.
            Assert.Contains("ERROR: Object reference not set to an instance of an object", await Get("?ShowMap=true"));
            Assert.Contains("<tr><td valign='top'>-</td><td>Nowhere<br>", await Get(""));
        }
    }
}
