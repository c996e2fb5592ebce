// Stand-in for SharePoint's Microsoft.SharePoint.WebControls.SPControl: hands the part the SPWeb of the
// current site, whose lists live in App_Data/Lists.xml under the site (see SPWeb.cs).
using System.Web;

namespace Microsoft.SharePoint.WebControls
{
    public class SPControl
    {
        public static SPWeb GetContextWeb(HttpContext context)
        {
            HttpRequest request = context.Request;
            string url = request.Url.GetLeftPart(System.UriPartial.Authority) + request.ApplicationPath.TrimEnd('/');
            return new SPWeb(url, context.Server.MapPath("~/App_Data/Lists.xml"));
        }
    }
}
