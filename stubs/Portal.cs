// Stand-in for the portal server's object model (portal context, topology and areas). It is not the
// real server: it serves one portal, read once from the XML description file that the application
// setting "PortalFile" names, and keeps its profiles and alerts in memory.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml;
using Microsoft.SharePoint.Portal.SiteData;
using Microsoft.SharePoint.Portal.Topology;
using Microsoft.SharePoint.Portal.UserProfiles;

namespace Microsoft.SharePoint.Portal
{
    public class PortalContext
    {
        private static PortalContext current;

        internal Uri Url;
        internal Area Home;
        internal Dictionary<string, UserProfile> Profiles =
            new Dictionary<string, UserProfile>(StringComparer.OrdinalIgnoreCase);

        public static PortalContext Current
        {
            get
            {
                lock (typeof(PortalContext))
                {
                    if (current == null)
                        current = Load(ConfigurationManager.AppSettings["PortalFile"]);
                    return current;
                }
            }
        }

        // <portal url=""> holds <group name="" description=""/>, <user login="" name="" email=""
        // groups="a,b"/> and one <area title=""> whose <list title=""/> and child areas nest.
        private static PortalContext Load(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
            XmlElement root = doc.DocumentElement;
            PortalContext portal = new PortalContext();
            portal.Url = new Uri(root.GetAttribute("url"));

            SPRoleCollection roles = new SPRoleCollection();
            foreach (XmlElement group in root.SelectNodes("group"))
                roles.Add(new SPRole { ID = roles.Count + 1, Name = group.GetAttribute("name"), Description = group.GetAttribute("description") });

            SPUserCollection users = new SPUserCollection();
            foreach (XmlElement element in root.SelectNodes("user"))
            {
                SPUser user = new SPUser { LoginName = element.GetAttribute("login"), Name = element.GetAttribute("name"), Email = element.GetAttribute("email") };
                foreach (string group in element.GetAttribute("groups").Split(','))
                {
                    SPRole role = roles[group.Trim()];
                    if (role != null)
                        user.Roles.Add(role);
                }
                users.Add(user);
            }

            SPWeb shared = new SPWeb { Site = new SPSite(), AllUsers = users, Roles = roles };
            portal.Home = LoadArea((XmlElement)root.SelectSingleNode("area"), portal.Url.AbsoluteUri.TrimEnd('/'), shared);
            return portal;
        }

        private static Area LoadArea(XmlElement element, string url, SPWeb shared)
        {
            // Ids are new Guids on every load, so in this stub an area's id changes each time the
            // file is read, unlike the portal server, which keeps area ids stored.
            Area area = new Area { ID = Guid.NewGuid(), Title = element.GetAttribute("title") };
            area.SiteWeb = new SPWeb { Url = url, Site = shared.Site, AllUsers = shared.AllUsers, Roles = shared.Roles };
            foreach (XmlElement list in element.SelectNodes("list"))
                area.SiteWeb.Lists.Add(new SPList { ID = Guid.NewGuid(), Title = list.GetAttribute("title") });
            foreach (XmlElement child in element.SelectNodes("area"))
                area.Areas.Add(LoadArea(child, url + "/" + Uri.EscapeDataString(child.GetAttribute("title")), shared));
            return area;
        }
    }

    public class PortalApplication
    {
        public static PortalContext GetContext(PortalSite site)
        {
            return site.Context;
        }
    }
}

namespace Microsoft.SharePoint.Portal.Topology
{
    public class PortalSite
    {
        internal PortalContext Context;
    }

    public class TopologyManager
    {
        // The portals this server knows, by address: the one that the setting names.
        public Dictionary<Uri, PortalSite> PortalSites { get; } = new Dictionary<Uri, PortalSite>
        {
            { PortalContext.Current.Url, new PortalSite { Context = PortalContext.Current } }
        };
    }
}

namespace Microsoft.SharePoint.Portal.SiteData
{
    public enum SystemArea
    {
        Home
    }

    public class Area
    {
        public Guid ID { get; internal set; }
        public string Title { get; internal set; }
        internal SPWeb SiteWeb;
        // Like the server, each access opens the area's web anew, and the caller disposes it.
        public SPWeb Web { get { return SiteWeb.Open(); } }
        public AreaCollection Areas { get; } = new AreaCollection();

        internal Area Find(Guid id)
        {
            if (ID == id)
                return this;
            foreach (Area child in Areas)
            {
                Area found = child.Find(id);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public class AreaCollection : List<Area>
    {
    }

    public class AreaManager
    {
        /// <summary>
        /// The area argument is ignored in this stub, so every system area gives the home area's
        /// id; on the portal server each system area has its own id.
        /// </summary>
        public static Guid GetSystemAreaGuid(PortalContext context, SystemArea area)
        {
            return context.Home.ID;
        }

        public static Area GetArea(PortalContext context, Guid id)
        {
            return context.Home.Find(id);
        }
    }
}
