/*
 * A SharePoint portal web part that lets one person view, add and delete list alerts for other
 * users. CreateChildControls loads the portal's home area, homeWeb and the child areas. It then
 * fills the cascading pickers (area, list, alerts for that list) and the group and user pickers.
 * The alert list is filtered from a DataTable that AlertManager.ChargementLists builds from
 * homeWeb. Selection changes post back and refresh the pickers that depend on them. The add
 * buttons build one list alert per user through creerAlerte, using the change-type check boxes and
 * the frequency radio buttons, and every add or remove handler reloads alertTable afterward. The
 * two SPWeb objects held in fields are released in Dispose.
 */
using System;
using System.Xml.Serialization;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls;
using System.Web.UI;
using Microsoft.SharePoint.Portal.UserProfiles;
using Microsoft.SharePoint.Portal.Alerts;
using Microsoft.SharePoint.Portal;
using Microsoft.SharePoint.Portal.SiteData;
using Microsoft.SharePoint;
using System.Collections;
using System.Diagnostics;
using System.Data;

namespace NorvaRex.SharePoint.WebControls
{
    [XmlRootAttribute(Namespace = "Brinobex.Intranet.WebControls")]
    [System.Web.UI.ToolboxDataAttribute("<{0}:UserAlerts runat=server></{0}:UserAlerts>")]
    public class UserAlerts : Microsoft.SharePoint.WebPartPages.WebPart
    {
        // RIGHT
        private DropDownList listList = null;
        /// <summary>
        /// Areas that have at least one list; each item's value is the area ID as a Guid string,
        /// parsed back in GetSelectedArea.
        /// </summary>
        private DropDownList areaList = null;
        // LEFT
        private ListBox alertList = null;
        /// <summary>
        /// Site groups of homeWeb; each item's value is the role name, used to index homeWeb.Roles.
        /// </summary>
        private DropDownList roleList = null;
        /// <summary>
        /// Users holding the selected role; each item's value is the login name, used for profile
        /// lookup and email lookup.
        /// </summary>
        private ListBox usersList = null;
        private LinkButton removeAlert = null;
        private LinkButton addAlert = null;
        private LinkButton removeAllAlerts = null;
        private LinkButton addAllAlerts = null;

        /// <summary>
        /// Shared message area; several handlers clear it first, and the bulk handlers append one
        /// line per failed user.
        /// </summary>
        private Label status = null;
        /// <summary>
        /// Together with modifCheck, decides the PKMEvent filter built by GetSelectedChangeType.
        /// </summary>
        private CheckBox ajoutCheck = null;
        private CheckBox modifCheck = null;
        /// <summary>
        /// The three frequency buttons share one group name, so GetSelectedFrequency normally sees
        /// only one checked.
        /// </summary>
        private RadioButton alertFrequencyImmediately = null;
        private RadioButton alertFrequencyDaily = null;
        private RadioButton alertFrequencyWeekly = null;

        /// <summary>
        /// Area objects in the same order as the names returned with them, so index i of both
        /// refers to one area; index 0 is the fallback selection.
        /// </summary>
        private ArrayList areaCollection;
        private Microsoft.SharePoint.Portal.SiteData.Area areaSelectionne;
        private Microsoft.SharePoint.Portal.SiteData.Area homeArea;
        /// <summary>
        /// Web of the selected area; GetSelectedArea disposes the old one before replacing it, and
        /// Dispose releases the last one.
        /// </summary>
        private SPWeb webSelectionne;
        /// <summary>
        /// Web of the portal home area, set in ChargementAreasNames; it supplies roles, users, site
        /// users for email lookup, and the source for alertTable.
        /// </summary>
        private SPWeb homeWeb;
        /// <summary>
        /// Alert rows read by this class through the columns idAlert, idList, login, name and
        /// alertName.
        /// </summary>
        private DataTable alertTable;

        /// <summary>
        /// Writes one single-column table: status, area and list pickers, the alert box with remove
        /// links, a spacer, group and user pickers with add links, and a nested two-cell table for
        /// change type and frequency. Every control it renders is created in CreateChildControls.
        /// </summary>
        protected override void RenderWebPart(HtmlTextWriter output)
        {
            output.WriteLine("<table width='100%'>");
                output.WriteLine("<tr>");
                    output.WriteLine("<td>");
                       status.RenderControl(output);
                    output.WriteLine("</td>");
                output.WriteLine("</tr>");
                output.WriteLine("<tr>");
                    output.WriteLine("<td>");
                        output.Write("Areas :<br/>");
                        areaList.RenderControl(output);
                        output.WriteLine("<br>");
                        output.Write("Lists :<br/>");
                        listList.RenderControl(output);
                    output.WriteLine("</td>");
                output.WriteLine("</tr>");
                output.WriteLine("<tr>");
                    output.WriteLine("<td>");
                        alertList.RenderControl(output);
                        output.WriteLine("<br>");
                        removeAlert.RenderControl(output);
                        output.WriteLine("<br>");
                        removeAllAlerts.RenderControl(output);
                    output.WriteLine("</td>");
                output.WriteLine("</tr>");
                output.WriteLine("<tr>");
                    output.WriteLine("<td>");
                        output.WriteLine("&nbsp;");
                    output.WriteLine("</td>");
                output.WriteLine("</tr>");

                output.WriteLine("<tr>");
                    output.WriteLine("<td>");
                        output.Write("Site Groups :<br/>");
                        roleList.RenderControl(output);
                        output.WriteLine("<br>");
                        usersList.RenderControl(output);
                        output.WriteLine("<br>");
                        addAlert.RenderControl(output);
                        output.Write("<br>");
                        addAllAlerts.RenderControl(output);
                    output.WriteLine("</td>");
                output.WriteLine("</tr>");
                output.WriteLine("<tr>");
                    output.WriteLine("<td>");
                        output.WriteLine("<br/><b>New alert type</b><br>");
                        output.WriteLine("<table width='100%'>");
                        output.WriteLine("<tr valign=top>");
                            output.WriteLine("<td>");
                                output.WriteLine("Change type :<br>");
                                ajoutCheck.RenderControl(output);
                                output.WriteLine("<br>");
                                modifCheck.RenderControl(output);
                                output.WriteLine("<br>");
                            output.WriteLine("</td>");
                            output.WriteLine("<td>");
                                output.WriteLine("Alert Frequency : <br>");
                                alertFrequencyImmediately.RenderControl(output);
                                output.WriteLine("<br>");
                                alertFrequencyDaily.RenderControl(output);
                                output.WriteLine("<br>");
                                alertFrequencyWeekly.RenderControl(output);
                            output.WriteLine("</td>");
                        output.WriteLine("</tr>");
                        output.WriteLine("</table>");
                    output.WriteLine("</td>");
                output.WriteLine("</tr>");

            output.WriteLine("</table>");
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            #region RIGHT
            #region status

            status = new Label();
            status.EnableViewState = true;
            status.CssClass = "ms-alerttext";

            Controls.Add(status);
            #endregion

            #region AREAS

            // AutoPostBack makes a new area choice post back at once and raise
            // area_SelectedIndexChanged.
            areaList = new DropDownList();
            areaList.EnableViewState = true;
            areaList.CssClass = "select";
            areaList.Width = new Unit("100%");
            areaList.AutoPostBack = true;
            ArrayList areaNames = new ArrayList();

            #region chargementAreaNames
            // A new instance starts with null fields, so this branch runs and loads homeWeb,
            // areaCollection and the names; the loop and the role code below rely on those being
            // set here.
            if (areaSelectionne == null)
            {
                ArrayList tmpAreaCollection = ChargementAreasNames();

                // The returned container holds the Area objects at index 0 and their display names
                // at index 1. The GetSelectedArea call that follows finds areaList still empty and
                // so falls back to areaCollection[0].
                areaCollection = (ArrayList)tmpAreaCollection[0];
                areaNames = (ArrayList)tmpAreaCollection[1];

                //initialiser la zone déclarée par défaut à la première zone (racine)
                GetSelectedArea();
            }
            #endregion

            // The alert table is built once per instance from homeWeb; the handlers rebuild it
            // after each change.
            if (alertTable == null)
            {
                alertTable = AlertManager.ChargementLists(homeWeb);
            }

            for (int i = 0; i < areaCollection.Count; i++)
            {
                Microsoft.SharePoint.Portal.SiteData.Area tmpArea = (Microsoft.SharePoint.Portal.SiteData.Area)areaCollection[i];
                string tmpAreaName = (string)areaNames[i];

                // Areas with no web or with no lists are left out, so areaList can hold fewer
                // items than areaCollection. Each web opened for this check is disposed right
                // away.
                SPWeb tmpWeb = tmpArea.Web;
                if (tmpWeb != null && tmpWeb.Lists.Count > 0)
                {
                    ListItem areaItem = new ListItem(tmpAreaName, tmpArea.ID.ToString());
                    areaList.Items.Add(areaItem);
                }
                if (tmpWeb != null)
                    tmpWeb.Dispose();
            }

            areaList.SelectedIndexChanged += new EventHandler(area_SelectedIndexChanged);
            Controls.Add(areaList);
            #endregion

            #region LISTS
            listList = new DropDownList();
            listList.EnableViewState = true;
            listList.CssClass = "select";
            listList.Width = new Unit("100%");
            listList.AutoPostBack = true;
            // Now that areaList has items, GetSelectedArea (called inside) takes the area from its
            // selected value instead of from areaCollection[0], then the lists of that web are
            // added.
            DisplaySelectedArea();

            listList.SelectedIndexChanged += new EventHandler(list_SelectedIndexChanged);
            Controls.Add(listList);
            #endregion

            alertList = new ListBox();
            alertList.ID = "alertList";
            alertList.EnableViewState = true;
            alertList.CssClass = "select";
            alertList.Width = new Unit("100%");
            alertList.Height = 200;
            // Must follow the filling of listList, because the alerts shown are those of the list
            // selected there.
            DisplaySelectedList();

            Controls.Add(alertList);
            #endregion
            #region LEFT
            #region Role
            roleList = new DropDownList();
            roleList.EnableViewState = true;
            roleList.CssClass = "select";
            roleList.Width = new Unit("100%");
            roleList.AutoPostBack = true;
            // One entry per role of the home web, shown as name and description; the name alone is
            // kept as the value.
            foreach (SPRole role in homeWeb.Roles)
            {
                ListItem roleItem = new ListItem(role.Name + " - " + role.Description, role.Name);
                roleList.Items.Add(roleItem);
            }
            roleList.SelectedIndexChanged += new EventHandler(role_SelectedIndexChanged);
            Controls.Add(roleList);
            #endregion

            #region User
            // No AutoPostBack here; the selected user is only read when an add link is clicked.
            usersList = new ListBox();
            usersList.ID = "usersList";
            usersList.EnableViewState = true;
            usersList.CssClass = "select";
            usersList.Width = new Unit("100%");
            usersList.Height = 200;
            Controls.Add(usersList);

            addAlert = new LinkButton();
            addAlert.Text = "Add alert for selected user";
            addAlert.Click +=new EventHandler(addAlert_Click);
            Controls.Add(addAlert);

            removeAlert = new LinkButton();
            removeAlert.Text = "Remove selected alert";
            removeAlert.Click +=new EventHandler(removeAlert_Click);
            Controls.Add(removeAlert);

            removeAllAlerts = new LinkButton();
            removeAllAlerts.Text = "Remove all alerts";
            removeAllAlerts.Click +=new EventHandler(removeAllAlerts_Click);
            Controls.Add(removeAllAlerts);

            addAllAlerts = new LinkButton();
            addAllAlerts.Text = "Add alert for all users";
            addAllAlerts.Click +=new EventHandler(addAllAlerts_Click);
            Controls.Add(addAllAlerts);
            
            #endregion
            #endregion

            #region New Alert
            //List section
            //type de changement

            ajoutCheck = new CheckBox();
            // Both change types start checked, which makes new alerts match added and modified
            // items alike.
            ajoutCheck.Text = "Added items";
            ajoutCheck.AutoPostBack = false;
            ajoutCheck.Checked = true;
            Controls.Add(ajoutCheck);

            modifCheck = new CheckBox();
            modifCheck.Text = "Changed items";
            modifCheck.AutoPostBack = false;
            modifCheck.Checked = true;
            Controls.Add(modifCheck);


            //Alert frequency section

            alertFrequencyImmediately = new RadioButton();
            alertFrequencyImmediately.ID = "alertFrequencyImmediately";
            alertFrequencyImmediately.Text = "Immediately";
            alertFrequencyImmediately.AutoPostBack = false;
            alertFrequencyImmediately.Checked = true;
            alertFrequencyImmediately.CssClass = "ms-radiotext";
            Controls.Add(alertFrequencyImmediately);

            alertFrequencyDaily = new RadioButton();
            alertFrequencyDaily.ID = "alertFrequencyDaily";
            alertFrequencyDaily.Text = "Daily";
            alertFrequencyDaily.AutoPostBack = false;
            alertFrequencyDaily.CssClass = "ms-radiotext";
            Controls.Add(alertFrequencyDaily);

            alertFrequencyWeekly = new RadioButton();
            alertFrequencyWeekly.ID = "alertFrequencyWeekly";
            alertFrequencyWeekly.Text = "Weekly";
            alertFrequencyWeekly.AutoPostBack = false;
            alertFrequencyWeekly.CssClass = "ms-radiotext";
            
            // A shared group name lets the browser keep only one frequency checked.
            alertFrequencyImmediately.GroupName = "AlertFrequency";
            alertFrequencyDaily.GroupName = "AlertFrequency";
            alertFrequencyWeekly.GroupName = "AlertFrequency";

            Controls.Add(alertFrequencyWeekly);
            #endregion

            // Runs last, once roleList is filled; it reads roleList.SelectedItem, so the home web
            // needs at least one role.
            DisplaySelectedRole();
        }

        /// <summary>
        /// Releases the two SPWeb objects kept in fields before the base disposal.
        /// </summary>
        public override void Dispose()
        {
            if (homeWeb != null)
                homeWeb.Dispose();
            if (webSelectionne != null)
                webSelectionne.Dispose();
            base.Dispose();
        }

        #region onSelect
        /// <summary>
        /// Lists are rebuilt before alerts because DisplaySelectedList reads the selection of the
        /// freshly filled listList.
        /// </summary>
        private void area_SelectedIndexChanged(object sender, System.EventArgs e)
        {
           
            DisplaySelectedArea();
            DisplaySelectedList();

        }

        /// <summary>
        /// Only the alert box depends on the chosen list.
        /// </summary>
        private void list_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            DisplaySelectedList();

        }
        /// <summary>
        /// Refills the users of the newly chosen site group.
        /// </summary>
        private void role_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            DisplaySelectedRole();
        }
        #endregion

        #region RIGHT

        /// <summary>
        /// Checks that a change type and a user are chosen. It then makes sure the user has a
        /// profile, creating and committing one keyed by the login if needed, and creates the alert
        /// through creerAlerte. The new alert is shown as "user - alert name" with its ID as value,
        /// and alertTable is reloaded so later filters see it.
        /// </summary>
        private void addAlert_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (!ajoutCheck.Checked && !modifCheck.Checked)
                {
                    status.Text = "Please select an alert type.";
                }
                else if (usersList.SelectedItem == null)
                {
                    status.Text = "Please select a user.";
                }
                else
                {
                    UserProfileManager upm = new UserProfileManager(PortalContext.Current);
                    UserProfile profile;
                    // The login taken from usersList is used both to test for a profile and, when
                    // missing, as both arguments of CreateUserProfile.
                    if (!upm.UserExists(usersList.SelectedValue))
                    {
                        profile = upm.CreateUserProfile(usersList.SelectedValue, usersList.SelectedValue);
                        profile.Commit();
                    }
                    else
                    {
                        profile = upm.GetUserProfile(usersList.SelectedValue);
                    }

                    Alert alert = creerAlerte(profile, usersList.SelectedValue);

                    string tmpText = usersList.SelectedItem.Text + " - "+ alert.Name;
                    alertList.Items.Add(new ListItem(tmpText, alert.ID.ToString()));
                    alertTable = AlertManager.ChargementLists(homeWeb);
                }
            }

            catch (RankAlertForUserOverQuotaException)
            {
                this.status.Text = "Maximum alert quota for this user has been reached";
            }
            catch (UserNotFoundException)
            {
                this.status.Text = "This user does not exists!";
            }
            catch (System.Exception)
            {
                this.status.Text = "Alert can't be create. Check if user " + this.usersList.SelectedItem.Text + " does not have an alert for this list";
            }
        }

        /// <summary>
        /// Finds the rows of alertTable whose idAlert equals the selected alert's value, loads the
        /// owner's profile from the row's login, and deletes the alert by its numeric ID. The item
        /// is removed from the box and the table reloaded; any exception gives one generic message.
        /// </summary>
        private void removeAlert_Click(object sender, System.EventArgs e)
        {
            this.status.Text = "";

            if (alertList.SelectedItem != null)
            {
                try
                {
                    // The selected value is placed inside quotes in a DataTable.Select filter, so
                    // idAlert is compared as text.
                    DataRow[] selectRows = alertTable.Select("idAlert = '" + this.alertList.SelectedValue + "'");
                    foreach (DataRow tmpRow in selectRows)
                    {
                        UserProfileManager upm = new UserProfileManager(PortalContext.Current);
                        UserProfile profile = upm.GetUserProfile(tmpRow["login"].ToString());
                        int idAlert = int.Parse(this.alertList.SelectedValue);
                        profile.Alerts.DeleteAlert(idAlert);
                        alertList.Items.Remove(alertList.SelectedItem);
                    }
                    alertTable = AlertManager.ChargementLists(homeWeb);
                }
                catch
                {
                    this.status.Text = "Alert can't be delete";
                }
            }
            else
                this.status.Text = "No alert selected !";

        }

        /// <summary>
        /// Deletes every alert that alertTable links to the selected list. Each row has its own
        /// try, so one failure does not stop the others; a failure adds the row's name to status.
        /// Items are removed from the box by alert ID, and the table is reloaded once at the end.
        /// </summary>
        private void removeAllAlerts_Click(object sender, System.EventArgs e)
        {
            this.status.Text = "";

            DataRow[] selectRows = alertTable.Select("idList = '" + this.listList.SelectedValue + "'");
            foreach (DataRow tmpRow in selectRows)
            {
                try
                {
                    UserProfileManager upm = new UserProfileManager(PortalContext.Current);
                    UserProfile profile = upm.GetUserProfile(tmpRow["login"].ToString());
                    int idAlert = int.Parse(tmpRow["idAlert"].ToString());
                    profile.Alerts.DeleteAlert(idAlert);
                    alertList.Items.Remove(alertList.Items.FindByValue(idAlert.ToString()));
                }
                catch
                {
                    this.status.Text += string.Format("Alert can't be remove for user : {0}<br>", tmpRow["name"].ToString());
                }
            }
            
            alertTable = AlertManager.ChargementLists(homeWeb);
        }

        /// <summary>
        /// Gives every user in the selected site group the same list alert. It scans each user of
        /// homeWeb and each of that user's roles, and acts when a role ID equals the chosen role's
        /// ID. The role is looked up before the change-type check, so roleList needs a selection
        /// even when the check fails.
        /// </summary>
        private void addAllAlerts_Click(object sender, System.EventArgs e)
        {

          
            SPRole role = homeWeb.Roles[roleList.SelectedItem.Value];

            
            
                UserProfileManager upm = new UserProfileManager(PortalContext.Current);

                if (!ajoutCheck.Checked && !modifCheck.Checked)
                {
                    status.Text = "Please select an alert type.";
                }
                else
                {
                    foreach (SPUser user in homeWeb.Users)
                    {
                        foreach (SPRole userRole in user.Roles)
                        {
                            // The try covers one user-role pair, so a failed profile or alert for
                            // one user appends a line to status and the loop goes on.
                            try
                            {
                                if (userRole.ID == role.ID)
                                {
                                    //crete user if necesseary
                                    UserProfile profile;
                                    if (!upm.UserExists(user.LoginName))
                                    {
                                        profile = upm.CreateUserProfile(user.LoginName, user.LoginName);
                                        profile.Commit();
                                    }
                                    else
                                    {
                                        profile = upm.GetUserProfile(user.LoginName);
                                    }

                                    Alert alert = creerAlerte(profile, user.LoginName);
                                    string tmpText = user.Name + " - " + alert.Name;
                                    alertList.Items.Add(new ListItem(tmpText, alert.ID.ToString()));
                                }
                            }
                            catch
                            {
                                this.status.Text += string.Format("Alert can' be create for user : {0}<br>", user.Name);
                            }

                        }
                    }
                    // Reloaded once after the whole loop rather than per alert.
                    alertTable = AlertManager.ChargementLists(homeWeb);
                }
         }

        /// <summary>
        /// Starts at Immediately and checks the buttons in order, so if more than one were checked
        /// the later one wins: Weekly over Daily over Immediately.
        /// </summary>
        private EmailChannel.Frequency GetSelectedFrequency()
        {
            EmailChannel.Frequency frequency = EmailChannel.Frequency.Immediately;
            if (alertFrequencyImmediately.Checked)
            { frequency = EmailChannel.Frequency.Immediately; }
            if (alertFrequencyDaily.Checked)
            { frequency = EmailChannel.Frequency.Daily; }
            if (alertFrequencyWeekly.Checked)
            { frequency = EmailChannel.Frequency.Weekly; }

            return frequency;

        }

        /// <summary>
        /// Builds the PKMEvent filter that creerAlerte appends to the alert query. Only "Added
        /// items" gives AND ("PKMEvent"='ADD'), only "Changed items" gives the MODIFY form, and
        /// both give an OR of the two. With neither checked it returns an empty string; both add
        /// handlers refuse that case before creating alerts.
        /// </summary>
        private string GetSelectedChangeType()
        {
            string changeType = null;

            if (!ajoutCheck.Checked && !modifCheck.Checked)
            {
                changeType = "";
            }
            else if (ajoutCheck.Checked && !modifCheck.Checked)
            {
                changeType = "AND (\"PKMEvent\"='ADD')";
            }
            else if (!ajoutCheck.Checked && modifCheck.Checked)
            {
                changeType = "AND (\"PKMEvent\"='MODIFY')";
            }
            else if (ajoutCheck.Checked && modifCheck.Checked)
            {
                changeType = " AND ((\"PKMEvent\"='ADD') OR (\"PKMEvent\"='MODIFY'))";
            }
            return changeType;
        }
        #endregion

        #region Manager
        /// <summary>
        /// Clears the list picker and status, resolves the selected area and its web again, then
        /// adds every list of that web with its Guid as value. Any exception is shown in full in
        /// status rather than thrown.
        /// </summary>
        private void DisplaySelectedArea()
        {
            listList.Items.Clear();
            status.Text = "";
            GetSelectedArea();
            if (areaSelectionne != null)
            {


                try
                {
                    foreach (SPList list in webSelectionne.Lists)
                    {

                        ListItem listItem = new ListItem(list.Title, list.ID.ToString());
                        listList.Items.Add(listItem);
                    }
                }
                catch (Exception ex)
                {

                    this.status.Text = ex.ToString();
                }
            }

        }

        /// <summary>
        /// Clears the alert box and, when a list is selected, fills it from the rows of alertTable
        /// whose idList is that list's ID. The text is "name - alertName", or "login - alertName"
        /// when name is empty. For example, a row with an empty name, login L and alertName N shows
        /// as "L - N". Errors are appended to status.
        /// </summary>
        private void DisplaySelectedList()
        {
            this.status.Text = "";

            alertList.Items.Clear();
            

            try
            {
                SPList list = null;

                if (listList.SelectedItem != null)
                {
                    // The list is fetched from the selected area's web by the Guid in listList.
                    // Its ID then gives the text for the filter, so rows match only when idList
                    // holds the same text as Guid.ToString().
                    list = webSelectionne.Lists[new Guid(listList.SelectedItem.Value)];
                    DataRow[] selectRows = alertTable.Select("idList = '" + list.ID.ToString() + "'");
                    foreach (DataRow tmpRow in selectRows)
                    {
                        string tmpName = "";
                        if(tmpRow["name"] != null && !tmpRow["name"].ToString().Equals(""))
                            tmpName = tmpRow["name"].ToString() + " - " + tmpRow["alertName"].ToString();
                        else
                            tmpName = tmpRow["login"].ToString() + " - " + tmpRow["alertName"].ToString();

                        alertList.Items.Add(new ListItem(tmpName, tmpRow["idAlert"].ToString()));
                    }
                }
            }

            catch (Exception ex)
            {

                this.status.Text += ex.ToString();
            }
        }

        /// <summary>
        /// Clears the user box, looks up the chosen role by name in homeWeb, and adds each user of
        /// homeWeb whose roles include that role's ID. The display name is used when present,
        /// otherwise the login; the value is always the login.
        /// </summary>
        private void DisplaySelectedRole()
        {
            usersList.Items.Clear();
            SPRole role = homeWeb.Roles[roleList.SelectedItem.Value];

            foreach (SPUser user in homeWeb.Users)
            {

                foreach (SPRole userRole in user.Roles)
                {
                    if (userRole.ID == role.ID)
                    {
                        if (user.Name != null && !user.Name.Equals(""))
                            usersList.Items.Add(new ListItem(user.Name, user.LoginName));
                        else
                            usersList.Items.Add(new ListItem(user.LoginName, user.LoginName));
                    }
                }
            }
        }

        
        /// <summary>
        /// Finds the Home system area of the current portal and, as a side effect, sets homeArea
        /// and homeWeb. It hands two empty lists in a container to
        /// ListManager.LoadAreaCollectionNames with an empty prefix and returns its result, which
        /// CreateChildControls reads at indexes 0 and 1.
        /// </summary>
        private ArrayList ChargementAreasNames()
        {
            //récupéré la racine des zones
            Guid systemAreaGuid = AreaManager.GetSystemAreaGuid(PortalContext.Current, Microsoft.SharePoint.Portal.SiteData.SystemArea.Home);
            homeArea = AreaManager.GetArea(PortalContext.Current, systemAreaGuid);
            homeWeb = homeArea.Web;

            //début du chargement des zones enfants
            ArrayList areaCollection = new ArrayList();

            areaCollection.Add(new ArrayList());
            areaCollection.Add(new ArrayList());
            
            return ListManager.LoadAreaCollectionNames(homeArea, areaCollection, "");
        }


        /// <summary>
        /// Sets areaSelectionne from the selected item of areaList, or from the first entry of
        /// areaCollection when nothing is selected. It then swaps webSelectionne for that area's
        /// web, disposing the previous web first. Access-denied handling is switched off on its
        /// site, so such errors reach this code as exceptions.
        /// </summary>
        private void GetSelectedArea()
        {

            if (areaList.SelectedItem != null)
            {

                
                // The item value was written from an area ID, so it parses back to the same Guid;
                // the Guid is also written to the page trace.
                Guid guidArea = new Guid(areaList.SelectedValue);
                areaSelectionne = AreaManager.GetArea(PortalContext.Current, guidArea);
                this.Context.Trace.Write(guidArea.ToString());

            }

            else areaSelectionne = (Microsoft.SharePoint.Portal.SiteData.Area)areaCollection[0];
            if (webSelectionne != null)
                webSelectionne.Dispose();
            webSelectionne = areaSelectionne.Web;
            webSelectionne.Site.CatchAccessDeniedException = false;
        }

        /// <summary>
        /// Creates a "List" alert on the given profile for the list selected in listList, named
        /// after it and pointing at the selected area's web URL. The query is followed by the
        /// change-type filter; email delivery uses the chosen frequency and the login's address.
        /// The alert is committed, then activated, and returned. The login serves only for the
        /// email lookup, and listList needs a selection.
        /// </summary>
        private Alert creerAlerte(UserProfile profile, string login)
        {
            Alert alert = profile.Alerts.CreateAlert("List");

            alert.Name = listList.SelectedItem.Text;
            alert.ObjectDisplayName = listList.SelectedItem.Text;
            alert.ObjectID = listList.SelectedValue;

            

            alert.ObjectUrl = webSelectionne.Url;

            // The query matches either the list itself (objectid equals the braced list Guid and
            // content class starts with STS_List) or its items (ows_ListID equals that Guid and
            // content class starts with STS_ListItem). The brackets make the underscore literal in
            // LIKE, and the change-type fragment is appended before the final parenthesis.
            alert.Query = "( ((\"urn:schemas-microsoft-com:sharepoint:portal:objectid\" = '{" + listList.SelectedValue +
                "}') AND (\"DAV:contentclass\" LIKE 'STS[_]List%') OR (\"urn:schemas-microsoft-com:office:office#ows_ListID\" = '{" + listList.SelectedValue +
                "}') AND (\"DAV:contentclass\" LIKE 'STS[_]ListItem%'))" + this.GetSelectedChangeType() + ")";
           

            EmailChannelSettings email = new EmailChannelSettings();
            email.Frequency = GetSelectedFrequency();
            email.Address = recuperationEmail(login);

            alert.DeliveryChannels.Add(email);
            alert.Commit();
            alert.Activate();

            return alert;
        }

        /// <summary>
        /// Looks the login up among homeWeb's site users and returns its email; the null branch
        /// yields an empty address, which creerAlerte still puts on the email channel.
        /// </summary>
        private string recuperationEmail(string login)
        {
            string email;
            SPUser user = homeWeb.SiteUsers[login];
            if (user != null)
                email = user.Email;
            else
                email = "";


            return email;
        }

        #endregion
    }
}
