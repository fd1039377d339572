<%@ Page Language="C#" %>
<%@ Register TagPrefix="NorvaRex" Namespace="NorvaRex.SharePoint.WebControls" Assembly="NorvaRex.SharePoint.WebControls" %>
<html>
<head><title>User alerts</title></head>
<body>
  <form runat="server">
    <NorvaRex:UserAlerts runat="server"></NorvaRex:UserAlerts>
  </form>
</body>
</html>
