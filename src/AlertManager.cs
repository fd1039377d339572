/*
 * Builds a flat table of alert subscriptions, one row per alert, by walking the users of a
 * SharePoint web and reading the alerts on each user's portal profile. Both overloads share the
 * same column layout and per-user loop. One takes a web and uses the current request's portal
 * context. The other resolves the portal from a site URL and reads users from the Home area's web.
 * A user without a profile gets one created and committed along the way, so loading can write to
 * the profile store.
 */
using System;
using System.Data;
using System.Web;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Portal;
using Microsoft.SharePoint.Portal.Alerts;
using Microsoft.SharePoint.Portal.Topology;
using Microsoft.SharePoint.Portal.UserProfiles;
using Microsoft.SharePoint.Portal.SiteData;

namespace NorvaRex.SharePoint.WebControls
{
    public class AlertManager
    {
        /// <summary>
        /// Takes its profile store from PortalContext.Current, the portal of the current request,
        /// while the given web supplies the users to scan.
        /// </summary>
        public static DataTable ChargementLists(SPWeb web)
        {
            SPUserCollection userCollection = web.AllUsers;
            UserProfileManager profileManager = new UserProfileManager(PortalContext.Current);
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("login", System.Type.GetType("System.String")));
            dt.Columns.Add(new DataColumn("name", System.Type.GetType("System.String")));
            dt.Columns.Add(new DataColumn("idList", System.Type.GetType("System.String")));
            // idAlert is the only integer column; every other column is typed as string.
            dt.Columns.Add(new DataColumn("idAlert", System.Type.GetType("System.Int32")));
            dt.Columns.Add(new DataColumn("alertName", System.Type.GetType("System.String")));
            dt.Columns.Add(new DataColumn("urlList", System.Type.GetType("System.String")));
            foreach (SPUser user in userCollection)
            {
                // The try wraps each user separately. An exception while getting a profile or
                // reading alerts skips the rest of that user, and the loop continues with the next
                // user. Rows already added for that user stay in the table.
                try
                {
                    UserProfile userProfile;
                    // A missing profile is created under the login name and committed before its
                    // alerts are read, so calling this method can add profiles to the profile
                    // store.
                    if (!profileManager.UserExists(user.LoginName))
                    {
                        userProfile = profileManager.CreateUserProfile(user.LoginName, user.LoginName);
                        userProfile.Commit();
                    }
                    else
                    {
                        userProfile = profileManager.GetUserProfile(user.LoginName);
                    }
                    foreach (Alert userAlert in userProfile.Alerts)
                    {
                        DataRow dr = dt.NewRow();
                        dr["login"] = user.LoginName;
                        dr["name"] = user.Name;
                        dr["idList"] = userAlert.ObjectID;
                        dr["idAlert"] = userAlert.ID;
                        dr["alertName"] = userAlert.Name;
                        dr["urlList"] = userAlert.ObjectUrl;
                        dt.Rows.Add(dr);
                        // AcceptChanges marks the row Unchanged, so the returned table reports no
                        // pending additions.
                        dr.AcceptChanges();
                    }

                }
                catch (Exception)
                {
                }
            }
            return dt;

        }

        /// <summary>
        /// site must be an absolute URL that Uri accepts; it selects the portal from the topology's
        /// PortalSites. Users come from the web of that portal's Home system area, not from a web
        /// passed in.
        /// </summary>
        public static DataTable ChargementLists(string site)
        {
            TopologyManager topologyManager = new TopologyManager();
            PortalSite portalSite = topologyManager.PortalSites[new Uri(site)];
            PortalContext serverContext = PortalApplication.GetContext(portalSite);

            Guid SystemAreaGuid = AreaManager.GetSystemAreaGuid(serverContext,
                                  SystemArea.Home);

            Area root = AreaManager.GetArea(serverContext, SystemAreaGuid);

            SPWeb rootWeb = root.Web;
            SPUserCollection userCollection = rootWeb.AllUsers;
            UserProfileManager profileManager = new UserProfileManager(serverContext);
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("login", System.Type.GetType("System.String")));
            dt.Columns.Add(new DataColumn("name", System.Type.GetType("System.String")));
            dt.Columns.Add(new DataColumn("idList", System.Type.GetType("System.String")));
            dt.Columns.Add(new DataColumn("idAlert", System.Type.GetType("System.Int32")));
            dt.Columns.Add(new DataColumn("alertName", System.Type.GetType("System.String")));
            dt.Columns.Add(new DataColumn("urlList", System.Type.GetType("System.String")));
            foreach (SPUser user in userCollection)
            {
                try
                {
                    UserProfile userProfile;
                    if (!profileManager.UserExists(user.LoginName))
                    {
                        userProfile = profileManager.CreateUserProfile(user.LoginName, user.LoginName);
                        userProfile.Commit();
                    }
                    else
                    {
                        userProfile = profileManager.GetUserProfile(user.LoginName);
                    }
                    foreach (Alert userAlert in userProfile.Alerts)
                    {
                        DataRow dr = dt.NewRow();
                        dr["login"] = user.LoginName;
                        dr["name"] = user.Name;
                        dr["idList"] = userAlert.ObjectID;
                        dr["idAlert"] = userAlert.ID;
                        dr["alertName"] = userAlert.Name;
                        dr["urlList"] = userAlert.ObjectUrl;
                        dt.Rows.Add(dr);
                        dr.AcceptChanges();
                    }

                }
                catch (Exception)
                {
                }
            }
            // The Home area's web is disposed only after the loop, because the user collection
            // being enumerated comes from it.
            rootWeb.Dispose();
            return dt;

        }
    }
}
