// Stand-in for SharePoint's WebPartZone, for the parts of ASP.NET's web part framework that Mono's System.Web
// lacks. Mono's WebPart can't render itself (its Direction getter throws NotImplementedException), and the
// Controls it declares are a collection apart from the page's control tree, so neither what a part adds there
// nor a postback to it reaches the page. The zone holds the parts the host page places in it, renders each
// part's own Controls in place of the part, and finds a posted control among them.
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebPartPages
{
    public class WebPartZone : Control, INamingContainer
    {
        protected override void Render(HtmlTextWriter writer)
        {
            foreach (Control control in Controls)
            {
                WebPart part = control as WebPart;
                if (part == null) control.RenderControl(writer);
                else foreach (Control child in part.Controls) child.RenderControl(writer);
            }
        }

        protected override Control FindControl(string id, int pathOffset)
        {
            foreach (Control control in Controls)
            {
                WebPart part = control as WebPart;
                if (part == null) continue;
                part.FindControl(id); // has the part create its children
                foreach (Control child in part.Controls)
                {
                    if (child.UniqueID == id) return child;
                }
            }
            return base.FindControl(id, pathOffset);
        }
    }
}
