<%@ Page Language="C#" %>
<%@ Register TagPrefix="WebPartPages" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="VE" Namespace="PrisaNia.com.VirtualEarthWebPart" Assembly="PrisaNia.com.VirtualEarthWebPart" %>
<script runat="server">
    // stands in for SharePoint's tool pane, where a user edits the part's personalizable properties
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.QueryString["ShowMap"] != null) VirtualEarthWebPart1.ShowMap = bool.Parse(Request.QueryString["ShowMap"]);
        if (Request.QueryString["MapWidth"] != null) VirtualEarthWebPart1.MapWidth = int.Parse(Request.QueryString["MapWidth"]);
        if (Request.QueryString["MapHeight"] != null) VirtualEarthWebPart1.MapHeight = int.Parse(Request.QueryString["MapHeight"]);
        if (Request.QueryString["FindDelay"] != null) VirtualEarthWebPart1.FindDelay = int.Parse(Request.QueryString["FindDelay"]);
    }
</script>
<html>
<head>
    <title>Virtual Earth web part</title>
    <script type="text/javascript">var _spBodyOnLoadFunctionNames = [];</script>
    <script type="text/javascript" src="/stubs/mapcontrol.js"></script>
</head>
<body onload="for (var i = 0; i < _spBodyOnLoadFunctionNames.length; i++) if (typeof window[_spBodyOnLoadFunctionNames[i]] == 'function') window[_spBodyOnLoadFunctionNames[i]]();">
    <form runat="server">
        <WebPartPages:WebPartZone runat="server" ID="Zone1">
            <VE:VirtualEarthWebPart runat="server" ID="VirtualEarthWebPart1" />
        </WebPartPages:WebPartZone>
    </form>
</body>
</html>
