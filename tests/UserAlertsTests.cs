/*
 * Drives the UserAlerts web part as a page would. Each test builds the part and reaches its
 * children by position. It changes selections and raises their postback events by hand. It then
 * reads the lists the part shows and the profiles and alerts held in the in-memory portal.
 */
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Portal.Alerts;
using Xunit;

namespace NorvaRex.SharePoint.WebControls.Tests
{
    // Drives the web part through its child controls as a postback would, in the order it adds them:
    // status, areas, lists, alerts, site groups, users, the four links, the two change types and
    // the three frequencies.
    public class UserAlertsTests : PortalTest
    {
        /// <summary>
        /// These indexes into part.Controls must match the order in which the part adds its
        /// children, or Child&lt;T&gt; fails with an InvalidCastException. The third frequency, at
        /// 14, has no name because no test uses it.
        /// </summary>
        private const int Status = 0, Areas = 1, Lists = 2, Alerts = 3, Groups = 4, Users = 5;
        private const int AddOne = 6, RemoveOne = 7, RemoveAll = 8, AddGroup = 9, Added = 10, Changed = 11, Immediately = 12, Daily = 13;
        private UserAlerts part;

        // The part opens on a portal where one user already has an alert.
        public UserAlertsTests()
        {
            // This alert is committed before Open, so it exists when the part builds its lists.
            AddAlert("EXAMPLE\\dmartin", "Announcements");
            Open();
        }

        private void Open()
        {
            part = new UserAlerts();
            // The result is not used. FindControl makes ASP.NET run EnsureChildControls, so the
            // part builds its children here.
            part.FindControl("alertList");
        }

        private T Child<T>(int index) where T : Control
        {
            return (T)part.Controls[index];
        }

        private void Choose(int index, string text)
        {
            ListControl list = Child<ListControl>(index);
            // Picks the first item whose text starts with the given text, so "Contributor" matches
            // an entry that goes on with its description. First throws if nothing matches. Raising
            // the changed event stands in for the postback that would report the new selection.
            list.SelectedIndex = list.Items.IndexOf(list.Items.Cast<ListItem>().First(i => i.Text.StartsWith(text)));
            ((IPostBackDataHandler)list).RaisePostDataChangedEvent();
        }

        /// <summary>
        /// Raises the control's postback event directly, as a clicked link would, with an empty
        /// argument.
        /// </summary>
        private void Click(int index)
        {
            ((IPostBackEventHandler)part.Controls[index]).RaisePostBackEvent("");
        }

        private string[] Shown(int index)
        {
            return Child<ListControl>(index).Items.Cast<ListItem>().Select(i => i.Text).ToArray();
        }

        [Fact]
        public void OpensOnTheFirstAreaWithLists()
        {
            // Of the five areas in the portal, only three are offered. The lists shown belong to
            // the first of them.
            Assert.Equal(new[] { "Home", "Home > News", "Home > Topics > Human Resources" }, Shown(Areas));
            Assert.Equal(new[] { "Announcements", "Events" }, Shown(Lists));
            Assert.Equal(new[] { "EXAMPLE\\dmartin - Announcements" }, Shown(Alerts));
            Assert.Equal("Administrator - Has full control of the portal", Shown(Groups)[0]);
            // The first group is selected, so only its member is offered.
            Assert.Equal(new[] { "Ada Admin" }, Shown(Users));
            // OfType<CheckBox> also returns the three RadioButtons, which derive from CheckBox.
            // This gives five values: Added and Changed checked, Immediately checked, Daily and
            // Weekly not.
            Assert.Equal(new[] { true, true, true, false, false }, part.Controls.OfType<CheckBox>().Select(c => c.Checked));
        }

        [Fact]
        public void AddsAnAlertOnTheChosenListForTheSelectedUser()
        {
            // Counted before Open, so the check at the end covers every web this part opens during
            // its life.
            int openWebs = OpenWebs;
            Open();
            // The area is chosen first because the lists offered depend on it.
            Choose(Areas, "Home > Topics > Human Resources");
            Choose(Lists, "Policies");
            Choose(Groups, "Contributor");
            Choose(Users, "Chloé Chen");
            Child<CheckBox>(Changed).Checked = false;
            // These are plain property sets with no event raised. Immediately is cleared by hand
            // so that only Daily is checked when the link is clicked.
            Child<RadioButton>(Immediately).Checked = false;
            Child<RadioButton>(Daily).Checked = true;
            Click(AddOne);

            Alert alert = Assert.Single(Profiles.GetUserProfile("EXAMPLE\\chloe").Alerts);
            Assert.Equal("Policies", alert.Name);
            Assert.Equal(Child<ListControl>(Lists).SelectedValue, alert.ObjectID);
            // LoadArea escapes each child title into the web address, so the space in "Human
            // Resources" appears as %20.
            Assert.Equal("http://intranet.example/Topics/Human%20Resources", alert.ObjectUrl);
            // With only Added checked, the query ends in the clause for added items.
            Assert.EndsWith("AND (\"PKMEvent\"='ADD'))", alert.Query);
            EmailChannelSettings email = (EmailChannelSettings)Assert.Single(alert.DeliveryChannels);
            Assert.Equal(EmailChannel.Frequency.Daily, email.Frequency);
            Assert.Equal("chloe@intranet.example", email.Address);
            Assert.Equal(new[] { "Chloé Chen - Policies" }, Shown(Alerts));

            // Alerts shows only the alerts on the selected list, so moving to a list with none
            // empties it.
            Choose(Lists, "Job Offers");
            Assert.Empty(Shown(Alerts));

            // The page disposes the part at the end of the request: every web it opened is released.
            part.Dispose();
            Assert.Equal(openWebs, OpenWebs);
        }

        [Fact]
        public void AddsAnAlertForEveryUserOfTheGroupAndRemovesThem()
        {
            Choose(Lists, "Events");
            Choose(Groups, "Reader");
            // Reader has two members, so one click adds two alerts.
            Click(AddGroup);
            Assert.Equal(2, Shown(Alerts).Length);
            Choose(Lists, "Events");
            Assert.Equal(new[] { "Bruno Blanc - Events", "EXAMPLE\\dmartin - Events" }, Shown(Alerts));

            Choose(Alerts, "Bruno Blanc - Events");
            Click(RemoveOne);
            // Removing the selected alert deletes it from Bruno's profile, not just from the list
            // shown.
            Assert.Empty(Profiles.GetUserProfile("EXAMPLE\\bruno").Alerts);
            Assert.Equal(new[] { "EXAMPLE\\dmartin - Events" }, Shown(Alerts));
        }

        [Fact]
        public void RemovesEveryAlertOnTheChosenListOnly()
        {
            AddAlert("EXAMPLE\\bruno", "Events");
            AddAlert("EXAMPLE\\chloe", "Events");
            // This alert is on another list, so it shows that RemoveAll touches only the chosen
            // list.
            Alert kept = AddAlert("EXAMPLE\\chloe", "Announcements");
            // Reopened so that the part reads the alerts added after the constructor.
            Open();
            Choose(Lists, "Events");

            Click(RemoveAll);

            Assert.Empty(Shown(Alerts));
            Assert.Empty(Profiles.GetUserProfile("EXAMPLE\\bruno").Alerts);
            Assert.Equal(kept, Assert.Single(Profiles.GetUserProfile("EXAMPLE\\chloe").Alerts));
        }

        [Fact]
        public void SaysWhatIsMissing()
        {
            Choose(Users, "Ada Admin");
            Child<CheckBox>(Added).Checked = false;
            Child<CheckBox>(Changed).Checked = false;
            // With both change types cleared, AddOne and AddGroup give the same message.
            Click(AddOne);
            Assert.Equal("Please select an alert type.", Child<Label>(Status).Text);
            Click(AddGroup);
            Assert.Equal("Please select an alert type.", Child<Label>(Status).Text);

            Child<CheckBox>(Added).Checked = true;
            // After the group changes, no user is left selected, so AddOne reports the missing
            // user.
            Choose(Groups, "Reader");
            Click(AddOne);
            Assert.Equal("Please select a user.", Child<Label>(Status).Text);

            Click(RemoveOne);
            Assert.Equal("No alert selected !", Child<Label>(Status).Text);
            // None of the rejected clicks added an alert to the admin profile.
            Assert.Empty(Profiles.GetUserProfile("EXAMPLE\\admin").Alerts);
        }
    }
}
