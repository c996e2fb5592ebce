// Stand-in for the display mode of ASP.NET's WebPartManager, which Mono's System.Web lacks: on SharePoint the
// part reads WebPartManager.DisplayMode from its own WebPartManager property; Mono's WebPart has no such
// property and Mono has no WebPartManager or WebPartDisplayMode, so the name resolves to this class.
// The display mode is the current request's: design while the host page is opened for editing, which it
// marks with the query value DisplayMode=Design (SharePoint's "Edit Page"), browse otherwise.
namespace System.Web.UI.WebControls.WebParts
{
    public class WebPartManager
    {
        public static WebPartDisplayMode DisplayMode
        {
            get { return new WebPartDisplayMode(HttpContext.Current.Request.QueryString["DisplayMode"] == "Design"); }
        }
    }

    public class WebPartDisplayMode
    {
        private bool allowPageDesign;

        internal WebPartDisplayMode(bool allowPageDesign)
        {
            this.allowPageDesign = allowPageDesign;
        }

        public bool AllowPageDesign
        {
            get { return this.allowPageDesign; }
        }
    }
}
