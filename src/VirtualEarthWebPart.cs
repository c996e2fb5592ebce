/*
 * Renders a SharePoint web part that either plots the items of a site list named "Microsoft
 * Virtual Earth Addresses" on a Virtual Earth map or shows them as expandable address rows. OnLoad
 * registers a client script block. In map mode that block writes the list items into JavaScript
 * arrays, along with functions that geocode each address in turn and drop a pushpin; otherwise it
 * writes a row toggle function. CreateChildControls then adds the matching markup: the sized map
 * container, the address table, a prompt to add items, or a link whose click handler creates and
 * configures the list. An exception caught in OnLoad is kept in a field and shown by
 * CreateChildControls, and both methods look the list up by its display name.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace PrisaNia.com.VirtualEarthWebPart
{
    /// <summary>
    /// Settings are personalizable per user and edited in the tool pane under Map Specifications.
    /// The list is found by its display name on every request, so a renamed list makes the part
    /// offer to create a new one.
    /// </summary>
    public class VirtualEarthWebPart : WebPart
    {
        /// <summary>
        /// Chooses between the map and the address table; OnLoad and CreateChildControls both read
        /// it, and the map div and the map script only appear together when both take the map path.
        /// </summary>
        private bool showMap = false;
        /// <summary>
        /// Width and height go straight into the map div's inline style as pixel values.
        /// </summary>
        private int mapWidth = 695;
        private int mapHeight = 800;
        /// <summary>
        /// Milliseconds passed to setTimeout after each geocoding call. The pin is placed at the
        /// map's current centre, not at a returned point, so too short a delay can drop it before
        /// the map has finished moving.
        /// </summary>
        private int findDelay = 750;
        /// <summary>
        /// OnLoad stores an exception message here, and CreateChildControls turns a non-empty value
        /// into the rendered error text.
        /// </summary>
        private string errorString = "";

        [WebBrowsable(true),
          WebDisplayName("Show Map"),
          WebDescription("Show Map - true | Show Addresses - false"),
          Personalizable(PersonalizationScope.User),
          Category("Map Specifications"),
          DefaultValue(false)]
        public bool ShowMap
        {
            get
            {
                return this.showMap;
            }
            set
            {
                this.showMap = value;
            }
        }

        [WebDescription("Map Width in Pixles"),
        WebDisplayName("Map Width in Pixles"),
        Personalizable(PersonalizationScope.User),
        WebBrowsable(true),
        Category("Map Specifications"),
        DefaultValue(695)]
        public int MapWidth
        {
            get { return this.mapWidth; }
            set { this.mapWidth = value; }
        }

        [Personalizable(PersonalizationScope.User),
        DefaultValue(800),
        WebDisplayName("Map Height in Pixles"),
        WebDescription("Map Height in Pixles"),
        WebBrowsable(true),
        Category("Map Specifications")]
        public int MapHeight
        {
            get { return this.mapHeight; }
            set { this.mapHeight = value; }
        }

        [WebBrowsable(true),
        DefaultValue(1000),
        WebDisplayName("Find Delay"),
        WebDescription("Specify time to wait between search results - allows map to finish moving before it draws the pin point."),
        Personalizable(PersonalizationScope.User),
        Category("Map Specifications")]
        public int FindDelay
        {
            get { return this.findDelay; }
            set { this.findDelay = value; }
        }

        /// <summary>
        /// Builds one script block for this instance and registers it with the page. In map mode
        /// the block also carries a meta tag and the external map control script tag, which is why
        /// the tags are written by hand. Any exception is parked in errorString rather than thrown.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                ClientScriptManager cs = this.Page.ClientScript;
                StringBuilder builder = new StringBuilder();
                string scriptKey = "MapScript" + this.ID;
                // The map script is emitted only outside page design. In design mode, or with
                // ShowMap off, the toggleDiv branch runs instead, matching what
                // CreateChildControls renders in those cases.
                if (ShowMap && WebPartManager.DisplayMode.AllowPageDesign == false)
                {
                    // get my data from the address list
                    SPWeb web = SPControl.GetContextWeb(Context);
                    SPList addressList;
                    try { addressList = web.Lists["Microsoft Virtual Earth Addresses"]; }
                    catch (Exception) { return; } // no list yet: CreateChildControls offers to create one

                    // set up the map
                    builder.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"> \n");
                    // Loads the map control library that defines VEMap and VEShape before the
                    // inline script that uses them.
                    builder.Append("<script type=\"text/javascript\" src=\"http://dev.virtualearth.net/mapcontrol/mapcontrol.ashx?v=6.2\"></script> \n");
                    builder.Append("<script type=\"text/javascript\"> \n");

                    // Page-level globals shared by the functions below: titles, locations and
                    // metadata are filled by index from the list items, and pins gets one pushpin
                    // per index.
                    builder.Append("    var map = null; \n");
                    builder.Append("    var pins = new Array(); \n");
                    builder.Append("    var locations = new Array(); \n");
                    builder.Append("    var titles = new Array(); \n");
                    builder.Append("    var metadata = new Array(); \n");

                    // load locations array here
                    builder.Append(GetLocationsArrayJavascript(addressList));

                    builder.Append("    function GetMap() \n");
                    builder.Append("    { \n");
                    builder.Append("        try  \n");
                    builder.Append("        { \n");
                    // VEMap takes the id of the container div that CreateChildControls writes.
                    builder.Append("            map = new VEMap('myMap');\n");
                    builder.Append("            map.LoadMap(); \n");
                    builder.Append("            AddLocations(0); \n");
                    builder.Append("\t\t} \n");
                    builder.Append("\t\tcatch (e) \n");
                    builder.Append("\t    { \n");
                    builder.Append("\t\t    alert('GetMap: ' + e.message); \n");
                    builder.Append("\t    } \n");
                    builder.Append("    } \n");

                    // Geocodes locations[locationCount], and its callback waits findDelay ms
                    // before calling afterdelay. The chain from afterdelay only calls here with an
                    // index below locations.length, so each address takes the first branch; the
                    // two Find calls differ only in their tenth argument.
                    builder.Append("    function AddLocations(locationCount) \n");
                    builder.Append("    { \n");
                    builder.Append("        try  \n");
                    builder.Append("        { \n");
                    builder.Append("            if (locationCount != locations.length) { map.Find(null, locations[locationCount], \n");
                    builder.Append("                null, null, null, null, null, null,false, true, \n");
                    builder.Append("            function() { \n");
                    builder.Append("                setTimeout('afterdelay(' + locationCount + ')', " + findDelay.ToString() + ");\n");
                    builder.Append("            });} \n");
                    builder.Append("            else { map.Find(null, locations[locationCount], \n");
                    builder.Append("                null, null, null, null, null, null,false, false, \n");
                    builder.Append("            function() { \n");
                    builder.Append("                setTimeout('afterdelay(' + locationCount + ')', " + findDelay.ToString() + ");\n");
                    builder.Append("            });} \n");
                    builder.Append("        } catch (e) { \n");
                    builder.Append("            alert('Add Locations: ' + e.message); \n");
                    builder.Append("        } \n");
                    builder.Append("      }      \n");

                    builder.Append("    function afterdelay(locationCount){ \n");
                    // Uses the map centre as the pin position, relying on Find having moved the
                    // map to the address during the delay.
                    builder.Append("                var pPin = new VEShape(VEShapeType.Pushpin, map.GetCenter()); \n");
                    builder.Append("                pPin.SetTitle(titles[locationCount]); \n");
                    // The address text is HTML-escaped here in the browser, while metadata already
                    // arrives HTML-encoded from the server.
                    builder.Append("                pPin.SetDescription(locations[locationCount].replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;') + metadata[locationCount]); \n");
                    builder.Append("                pins[locationCount] = pPin; \n");
                    // Post-increment drives the chain. With 3 locations, afterdelay(0) and
                    // afterdelay(1) continue to AddLocations(1) and AddLocations(2). afterdelay(2)
                    // finds 2 < 2 false, so it adds all pins at once, fits the view to them and
                    // shows the map div.
                    builder.Append("                if (locationCount++ < locations.length - 1) { \n");
                    builder.Append("                    AddLocations(locationCount); }\n");
                    builder.Append("                else { map.AddShape(pins); map.SetMapView(pins); \n");
                    builder.Append("                    document.getElementById('myMap').style.visibility = 'visible'; \n");
                    builder.Append("                } \n}\n");
                }
                else
                {
                    builder.Append("<script type=\"text/javascript\"> \n");

                    // toggle div visibility if addresses are to list
                    builder.Append("function toggleDiv(divId, imageId) \n");
                    builder.Append("{ \n");
                    builder.Append("    var element = document.getElementById(divId); \n");
                    builder.Append("    if (element.style.display == 'block') \n");
                    builder.Append("    { \n");
                    builder.Append("        element.style.display = 'none'; \n");
                    builder.Append("        imageId.src = '/_layouts/images/plus.gif'; \n");
                    builder.Append("} \n");
                    builder.Append("else \n");
                    builder.Append("{ \n");
                    builder.Append("    element.style.display = 'block'; \n");
                    builder.Append("    imageId.src = '/_layouts/images/minus.gif'; \n");
                    builder.Append("} \n");
                    builder.Append("} \n");
                }
                // GetMap is queued on SharePoint's _spBodyOnLoadFunctionNames list, which calls
                // the named functions after the page body loads, so the myMap div exists by the
                // time VEMap looks for it.
                builder.Append("_spBodyOnLoadFunctionNames.push('GetMap'); \n");
                builder.Append("</script> \n");
                // The key includes the control ID, so each instance on a page registers its own
                // block; ClientScriptManager ignores a second block with the same type and key.
                // The last argument is false because the builder already holds its own script
                // tags.
                cs.RegisterClientScriptBlock(this.GetType(), scriptKey, builder.ToString(), false);
            }
            catch (Exception ex)
            {
                errorString = ex.Message;
            }
        }

        /// <summary>
        /// Decides the visible content in this order: a stored OnLoad error, a missing list, an
        /// empty list, then the map or the address table. Each early case returns before the later
        /// ones.
        /// </summary>
        protected override void CreateChildControls()
        {
            try
            {
                // Re-throwing routes the stored message to the same ERROR output the outer catch
                // gives for failures in this method.
                if (errorString != "") throw new Exception(errorString);

                base.CreateChildControls();
                SPWeb web = SPControl.GetContextWeb(Context);
                // Declared outside the lookup's try so the result is usable afterwards; a failed
                // lookup shows the create-list link and stops.
                SPList addressList;

                // find list
                try { addressList = web.Lists["Microsoft Virtual Earth Addresses"]; }
                catch (Exception) { BuildCreateNewListOption(); return; }

                // An existing but empty list gets a link to its new-item form instead of an empty
                // map. The list name in that URL is encoded by hand as %20.
                if (addressList.Items.Count == 0)
                {
                    this.Controls.Add(new LiteralControl("Microsoft Virtual Earth Addresses is empty. " +
                        "Please <a target='_blank' href='" + web.Url + "/Lists/" +
                        "Microsoft%20Virtual%20Earth%20Addresses/NewForm.aspx'>add</a> " +
                        "some locations to plot on this map."));
                    return;
                }

                if (ShowMap)
                {
                    if (WebPartManager.DisplayMode.AllowPageDesign)
                    {
                        this.Controls.Add(new LiteralControl("Map will not show while in design mode."));
                    }
                    else
                    {
                        // prepare map to view
                        StringBuilder builder = new StringBuilder();
                        // The id myMap is fixed, and it is what the client-side GetMap binds to.
                        builder.Append("<div id='myMap' style='position: relative; width: " + MapWidth + "px; height: " + MapHeight + "px;'></div>");
                        this.Controls.Add(new LiteralControl(builder.ToString()));
                    }
                }
                else
                {
                    BuildAddressList(addressList);
                }
            }
            catch (Exception e)
            {
                this.Controls.Add(new LiteralControl("ERROR: " + e.Message));
            }
        }

        /// <summary>
        /// Adds the text and a LinkButton. The button's Click only fires on postback if the button
        /// is recreated then, which happens because CreateChildControls reaches this method again
        /// while the list is still missing.
        /// </summary>
        private void BuildCreateNewListOption()
        {
            try
            {
                LinkButton newList = new LinkButton();
                newList.Text = "Create a new one";
                newList.Click += new System.EventHandler(newList_Click);

                this.Controls.Add(new LiteralControl("No Microsoft Virtual Earth address list exists on this site. "));
                this.Controls.Add(newList);
                this.Controls.Add(new LiteralControl(" and add the addresses you want to be populated on the map."));
            }
            catch (Exception e)
            {
                this.Controls.Add(new LiteralControl(e.Message));
            }
        }

        /// <summary>
        /// Creates a generic list and sets the Title field's help text. It adds Address1, City and
        /// State as required text columns and the rest as optional ones. Only the five address
        /// columns are added to the All Items view, then the browser is sent to the new list.
        /// </summary>
        private void newList_Click(object sender, EventArgs e)
        {
            // AllowUnsafeUpdates is switched on before the first write so the web accepts the list
            // and field changes made in this request.
            SPWeb web = SPControl.GetContextWeb(Context);

            // make the list
            web.AllowUnsafeUpdates = true;
            web.Lists.Add("Microsoft Virtual Earth Addresses", "Address store for all the pin-points used by the MVE webpart to place pins on the map. Follow instructions to ensure accuracy.", SPListTemplateType.GenericList);

            // Fetched again by name after Add so the new list's view and fields can be edited.
            SPList list = web.Lists["Microsoft Virtual Earth Addresses"];
            SPView view = list.Views["All Items"];
            SPViewFieldCollection viewFields = view.ViewFields;

            // title - no need to make changes to this
            SPField field = list.Fields["Title"];
            field.Title = "Title";
            field.Description = "Enter a descriptive title for this address, e.g. 'Minneapolis Office'.";
            field.Update();

            // address 1
            string fieldName = list.Fields.Add("Address1", SPFieldType.Text, true);
            // Fields.Add returns the internal name, which can differ from the display name (the
            // space in 'Zip Code' is encoded), so each new field is fetched by that returned name.
            field = list.Fields.GetField(fieldName);
            field.Description = "Use abbreviations, e.g. 'Second Avenue' needs to be '2nd Ave'.";
            field.Update();
            viewFields.Add(field);
            // view.Update after each add saves the view's field list; viewFields is the one
            // collection fetched above and reused for every column.
            view.Update();

            // address 2
            fieldName = list.Fields.Add("Address2", SPFieldType.Text, false);
            field = list.Fields.GetField(fieldName);
            field.Description = "Suite, floor, room, building, unit, office, office, apartment number";
            field.Update();
            viewFields.Add(field);
            view.Update();

            // city
            fieldName = list.Fields.Add("City", SPFieldType.Text, true);
            field = list.Fields.GetField(fieldName);
            viewFields.Add(field);
            view.Update();

            // state
            fieldName = list.Fields.Add("State", SPFieldType.Text, true);
            field = list.Fields.GetField(fieldName);
            field.Description = "Enter a two-character state ID (ex. MN, AZ, NY, etc.)";
            field.Update();
            viewFields.Add(field);
            view.Update();

            // zip code
            fieldName = list.Fields.Add("Zip Code", SPFieldType.Text, false);
            field = list.Fields.GetField(fieldName);
            viewFields.Add(field);
            view.Update();

            // url
            fieldName = list.Fields.Add("URL", SPFieldType.Text, false);
            field = list.Fields.GetField(fieldName);
            field.Description = "Provide an associated URL, if one exists.";
            field.Update();

            // phone
            fieldName = list.Fields.Add("Phone", SPFieldType.Text, false);
            field = list.Fields.GetField(fieldName);
            field.Description = "Provide a phone # associated with this location, if one exists.";
            field.Update();

            // fax
            fieldName = list.Fields.Add("Fax", SPFieldType.Text, false);
            field = list.Fields.GetField(fieldName);
            field.Description = "Provide a fax # associated with this location, if one exists.";
            field.Update();

            // go to list so user can add items
            Page.Response.Redirect(web.Url + "/Lists/Microsoft%20Virtual%20Earth%20Addresses");
        }

        /// <summary>
        /// Returns JavaScript statements that fill titles, locations and metadata at the same index
        /// for each list item, in item order. Every value passes through EncodeJsString before it
        /// is placed between double quotes.
        /// </summary>
        private string GetLocationsArrayJavascript(SPList addressList)
        {
            int LocationCount = 0;
            string Title;
            string address1;
            string city;
            string state;
            string zipCode;
            string url;
            string phone;
            string fax;
            StringBuilder builder = new StringBuilder();

            foreach (SPListItem item in addressList.Items)
            {
                // Title, Address1, City and State are read without a guard, so a null there throws
                // out of this method and OnLoad's catch turns it into the shown error. Title is
                // cut at its first period, so 'Head Office. Floor 2' becomes 'Head Office', and
                // then it loses its quotes.
                Title = item["Title"].ToString();
                if (Title.IndexOf(".") != -1) Title = RemoveSensitiveChars(Title.Remove(Title.IndexOf(".")));
                else Title = RemoveSensitiveChars(Title);
                address1 = item["Address1"].ToString();
                city = item["City"].ToString();
                state = item["State"].ToString();
                // An optional column that is null throws NullReferenceException on ToString, which
                // leaves the empty default.
                zipCode = ""; try { zipCode = item["Zip Code"].ToString(); }
                catch (NullReferenceException) { }
                // WebUrl returns null for anything that is not an absolute http or https address,
                // so such a URL also ends up empty and the title is shown without a link.
                url = ""; try { url = WebUrl(item["URL"]).ToString(); }
                catch (NullReferenceException) { }
                phone = ""; try { phone = item["Phone"].ToString(); }
                catch (NullReferenceException) { }
                fax = ""; try { fax = item["Fax"].ToString(); }
                catch (NullReferenceException) { }

                builder.Append("           titles[" + LocationCount + "] = \"");
                // The markup is HTML-encoded first and JS-encoded last, so the anchor arrives in
                // the browser as an intact string literal.
                if (url != "") builder.Append(EncodeJsString("<a href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\">" + HttpUtility.HtmlEncode(Title) + "</a>"));
                else builder.Append(EncodeJsString(HttpUtility.HtmlEncode(Title)));
                builder.Append("\";");

                builder.Append("           locations[" + LocationCount + "] = \"");
                // With Address1 '1200 NORTH WEST AVENUE', City 'Minneapolis', State 'MN' and Zip
                // Code '55401', the entry becomes '1200 NW AVE, Minneapolis, MN 55401'; an empty
                // zip leaves a trailing space.
                builder.Append(EncodeJsString(GetComplientAddress(address1) + ", " + RemoveSensitiveChars(city) + ", " + RemoveSensitiveChars(state) + " " + RemoveSensitiveChars(zipCode)));
                builder.Append("\";");

                builder.Append("           metadata[" + LocationCount + "] = \"");
                // Phone and fax become HTML fragments that afterdelay appends unescaped to the pin
                // description, so they are HTML-encoded here.
                if (phone != "") builder.Append(EncodeJsString("<br />Phone: " + HttpUtility.HtmlEncode(RemoveSensitiveChars(phone))));
                if (fax != "") builder.Append(EncodeJsString("<br />Fax: " + HttpUtility.HtmlEncode(RemoveSensitiveChars(fax))));
                builder.Append("\";");

                LocationCount++;
            }
            return builder.ToString();
        }

        /// <summary>
        /// Removes only single and double quotes; every other character passes through, and a null
        /// argument throws.
        /// </summary>
        private string RemoveSensitiveChars(string s)
        {
            return s.Replace("'", "").Replace("\"", "");
        }

        // the URL column's value when it is an http or https address, else null, as for an empty column
        private static object WebUrl(object url)
        {
            Uri uri;
            // Relative paths fail the absolute parse, and absolute values with another scheme,
            // such as mailto, fail the scheme test. A value that passes is returned as the
            // original object, not as the parsed Uri.
            return url != null && Uri.TryCreate(url.ToString(), UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) ? url : null;
        }

        private static string EncodeJsString(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (c < 0x20 || c == '\\' || c == '"' || c == '\'' || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Strips quotes, turns '#' into 'No', shortens uppercase direction and street words, and
        /// drops periods. Replacements are case-sensitive and run in order, with compound
        /// directions before single ones and MOUNTAIN before MOUNT. HWY is expanded first, so 'US
        /// HWY 61' goes to 'US HIGHWAY 61' and back to 'US HWY 61', while 'HWY 7' ends as 'HIGHWAY
        /// 7'.
        /// </summary>
        private string GetComplientAddress(string address)
        {
            // fix address
            return RemoveSensitiveChars(address).Replace("#", "No").Replace("NORTH WEST", "NW")
                .Replace("NORTH EAST", "NE").Replace("SOUTH WEST", "SW")
                .Replace("SOUTH EAST", "SE").Replace("NORTH", "N")
                .Replace("SOUTH", "S").Replace("EAST", "E").Replace("WEST", "W")
                .Replace("HWY", "HIGHWAY").Replace("US HIGHWAY", "US HWY")
                .Replace("BOULEVARD", "BLVD")
                .Replace("LANE", "LN").Replace("CENTER", "CTR").Replace("CIRCLE", "CIR")
                .Replace("MOUNTAIN", "MTN").Replace("MOUNT", "MT")
                .Replace("PARKWAY", "PKWY").Replace("PLAZA", "PLZ")
                .Replace("POINT", "PT").Replace("ROUTE", "RTE").Replace("SQUARE", "SQ")
                .Replace("TERRACE", "TER").Replace("DRIVE", "DR").Replace("STREET", "ST")
                .Replace("COURT", "CT").Replace("ROAD", "RD").Replace("AVENUE", "AVE")
                .Replace(".", "");
        }

        /// <summary>
        /// Builds one table row per list item into a hashtable keyed by a generated id, then emits
        /// the rows in sorted key order inside a single literal control.
        /// </summary>
        private void BuildAddressList(SPList list)
        {
            StringBuilder addressList = new StringBuilder();
            Hashtable addresses = new Hashtable();
            ArrayList keys = new ArrayList();
            addressList.Append("<div style='padding-left:3px'><table>");

            foreach (SPListItem item in list.Items)
            {
                StringBuilder address = new StringBuilder();
                bool hasAddress = false;

                // check whether the item has an address
                try { item["Address1"].ToString(); hasAddress = true; }
                catch (NullReferenceException) { }
                // the item's place first, so that sorting the ids keeps the list's order
                string map_id = keys.Count.ToString("D8") + Guid.NewGuid().ToString().Replace("-", "");

                if (map_id == "" || map_id == null)
                {
                    // don't do anything - not able to set id
                }
                else
                {
                    address.Append("<tr><td valign='top'>");
                    try
                    {
                        // A URL that WebUrl rejects, or an empty one, makes ToString throw, so the
                        // catch branch renders the same row with the title as plain text.
                        string url = HttpUtility.HtmlAttributeEncode(WebUrl(item["URL"]).ToString());

                        if (hasAddress == true)
                        {
                            // The plus image's onclick passes the row's div id and the image to
                            // toggleDiv. Items without Address1 get a '-' and no toggle.
                            address.Append("<img id=\"img" + map_id + "\" src=\"/_layouts/images/plus.gif\" onclick=\"javascript:toggleDiv('" + map_id + "', this);\" " +
                                "/></td><td><a href=\"" + url + "\">" + HttpUtility.HtmlEncode(item["Title"].ToString()) + "</a><br>");
                        }
                        else
                        {
                            address.Append("-</td><td><a href=\"" + url + "\">" + HttpUtility.HtmlEncode(item["Title"].ToString()) + "</a><br>");
                        }
                    }
                    catch (NullReferenceException)
                    {
                        if (hasAddress == true)
                        {
                            address.Append("<img id=\"img" + map_id + "\" src=\"/_layouts/images/plus.gif\" onclick=\"javascript:toggleDiv('" + map_id + "', this);\" " +
                                "/></td><td>" + HttpUtility.HtmlEncode(item["Title"].ToString()) + "<br>");
                        }
                        else address.Append("-</td><td>" + HttpUtility.HtmlEncode(item["Title"].ToString()) + "<br>");
                    }
                    // Hidden detail block whose id is the toggle target; it starts with
                    // display:none, which toggleDiv treats as closed.
                    address.Append("<div id=\"" + map_id + "\" style=\"padding-left:7px;display:none;\">");

                    // Each detail line is added only when its column has a value, so a missing Zip
                    // Code leaves 'City, ST ' with no line break after it.
                    try { address.Append(HttpUtility.HtmlEncode(item["Address1"].ToString()) + "<br>"); }
                    catch (NullReferenceException) { }
                    try { address.Append(HttpUtility.HtmlEncode(item["Address2"].ToString()) + "<br>"); }
                    catch (NullReferenceException) { }
                    try { address.Append(HttpUtility.HtmlEncode(item["City"].ToString()) + ", "); }
                    catch (NullReferenceException) { }
                    try { address.Append(HttpUtility.HtmlEncode(item["State"].ToString()) + " "); }
                    catch (NullReferenceException) { }
                    try { address.Append(HttpUtility.HtmlEncode(item["Zip Code"].ToString()) + "<br>"); }
                    catch (NullReferenceException) { }
                    try { address.Append("P " + HttpUtility.HtmlEncode(item["Phone"].ToString()) + "<br>"); }
                    catch (NullReferenceException) { }
                    try { address.Append("F " + HttpUtility.HtmlEncode(item["Fax"].ToString()) + "<br>"); }
                    catch (NullReferenceException) { }
                    address.Append("</div></td></tr>");

                    // add to hashtable
                    addresses.Add(map_id, address.ToString());
                    keys.Add(map_id);
                }
            }
            // Zero-padded positions make string order equal list order: '00000009…' sorts before
            // '00000010…', whereas unpadded '9' would sort after '10'.
            keys.Sort();
            foreach (string k in keys)
            {
                addressList.Append(addresses[k].ToString());
            }
            addressList.Append("</table></div>");
            // The whole table is added as one literal; the text values in it were HTML-encoded
            // above.
            this.Controls.Add(new LiteralControl(addressList.ToString()));
        }
        
    }
}
