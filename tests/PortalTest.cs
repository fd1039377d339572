using System.IO;
using System.Reflection;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Portal;
using Microsoft.SharePoint.Portal.Alerts;
using Microsoft.SharePoint.Portal.SiteData;
using Microsoft.SharePoint.Portal.UserProfiles;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorvaRex.SharePoint.WebControls.Tests
{
    // Each test starts on a fresh copy of the example portal, inside a request.
    public abstract class PortalTest
    {
        protected PortalTest()
        {
            // Under Mono the request's configuration system can't read an application setting outside
            // a hosted application, so the portal file is loaded here rather than through the setting.
            object portal = typeof(PortalContext).GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { "portal.xml" });
            typeof(PortalContext).GetField("current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, portal);
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
        }

        protected static Area Home
        {
            get { return AreaManager.GetArea(PortalContext.Current, AreaManager.GetSystemAreaGuid(PortalContext.Current, SystemArea.Home)); }
        }

        // Webs that were opened and not disposed.
        protected static int OpenWebs
        {
            get { return (int)typeof(SPWeb).GetField("Opened", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        protected static UserProfileManager Profiles
        {
            get { return new UserProfileManager(PortalContext.Current); }
        }

        protected static Alert AddAlert(string login, string listTitle)
        {
            UserProfile profile = Profiles.UserExists(login) ? Profiles.GetUserProfile(login) : Profiles.CreateUserProfile(login, login);
            profile.Commit();
            Alert alert = profile.Alerts.CreateAlert("List");
            alert.Name = listTitle;
            alert.ObjectID = Home.Web.Lists.Find(l => l.Title == listTitle).ID.ToString();
            alert.ObjectUrl = Home.Web.Url;
            alert.Commit();
            return alert;
        }
    }
}
