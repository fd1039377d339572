// Stand-in for the SharePoint server object model (webs, lists, users, site groups and the web part
// base class). It is not the real server: it holds only what the web part calls, in memory, filled
// from the portal description file that PortalContext loads.
using System;
using System.Collections.Generic;
using System.Web.UI;

namespace Microsoft.SharePoint
{
    public class SPSite
    {
        public bool CatchAccessDeniedException { get; set; }
    }

    public class SPWeb : IDisposable
    {
        // Webs opened and not yet disposed, across the process.
        internal static int Opened;
        private bool open;

        public string Url { get; internal set; }
        public SPSite Site { get; internal set; }
        public SPListCollection Lists { get; } = new SPListCollection();
        // Every web of the portal sees the portal's users and site groups.
        public SPUserCollection AllUsers { get; internal set; }
        public SPUserCollection Users { get { return AllUsers; } }
        public SPUserCollection SiteUsers { get { return AllUsers; } }
        public SPRoleCollection Roles { get; internal set; }

        internal SPWeb Open()
        {
            SPWeb web = (SPWeb)MemberwiseClone();
            web.open = true;
            System.Threading.Interlocked.Increment(ref Opened);
            return web;
        }

        public void Dispose()
        {
            if (open)
                System.Threading.Interlocked.Decrement(ref Opened);
            open = false;
        }
    }

    public class SPList
    {
        public Guid ID { get; internal set; }
        public string Title { get; internal set; }
    }

    public class SPRole
    {
        public int ID { get; internal set; }
        public string Name { get; internal set; }
        public string Description { get; internal set; }
    }

    public class SPUser
    {
        public string LoginName { get; internal set; }
        public string Name { get; internal set; }
        public string Email { get; internal set; }
        public SPRoleCollection Roles { get; } = new SPRoleCollection();
    }

    public class SPListCollection : List<SPList>
    {
        public SPList this[Guid id] { get { return Find(l => l.ID == id); } }
    }

    public class SPRoleCollection : List<SPRole>
    {
        public SPRole this[string name] { get { return Find(r => r.Name == name); } }
    }

    public class SPUserCollection : List<SPUser>
    {
        public SPUser this[string loginName]
        {
            get { return Find(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase)); }
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    public abstract class WebPart : Control, INamingContainer
    {
        protected abstract void RenderWebPart(HtmlTextWriter output);

        protected override void Render(HtmlTextWriter writer)
        {
            EnsureChildControls();
            RenderWebPart(writer);
        }
    }
}
