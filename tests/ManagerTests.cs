/*
 * Checks two helpers against the example portal that PortalTest reloads before each test.
 * ListManager.LoadAreaCollectionNames must give a pair of parallel lists of areas and their paths.
 * AlertManager.ChargementLists must give one row per committed alert, whether it starts from a web
 * or from the portal's address.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using Microsoft.SharePoint.Portal.Alerts;
using Microsoft.SharePoint.Portal.SiteData;
using Xunit;

namespace NorvaRex.SharePoint.WebControls.Tests
{
    public class ManagerTests : PortalTest
    {
        [Fact]
        public void LoadAreaCollectionNamesListsEachParentBeforeItsChildrenWithTheirPaths()
        {
            // The assertions read item 0 as the areas, each parent before its children, and item 1
            // as their paths joined by " > ", at the same positions.
            ArrayList pair = ListManager.LoadAreaCollectionNames(Home, null, "");

            Assert.Equal(new[] { "Home", "News", "Archives", "Topics", "Human Resources" },
                ((ArrayList)pair[0]).Cast<Area>().Select(a => a.Title));
            Assert.Equal(new[] { "Home", "Home > News", "Home > News > Archives", "Home > Topics", "Home > Topics > Human Resources" },
                ((ArrayList)pair[1]).Cast<string>());
        }

        [Fact]
        public void ChargementListsGivesARowForEachAlertAndAProfileToEveryUser()
        {
            AddAlert("EXAMPLE\\bruno", "Announcements");
            Alert alert = AddAlert("EXAMPLE\\bruno", "Events");

            DataTable table = AlertManager.ChargementLists(Home.Web);

            Assert.Equal(2, table.Rows.Count);
            // Row 1 is the second alert committed. Its columns are login, display name, list id,
            // alert id, list title and web address.
            Assert.Equal(new object[] { "EXAMPLE\\bruno", "Bruno Blanc", alert.ObjectID, alert.ID, "Events", "http://intranet.example" },
                table.Rows[1].ItemArray);
            Assert.Equal(DataRowState.Unchanged, table.Rows[1].RowState);
            // GetUserProfile throws UserNotFoundException for an account with no profile, so this
            // line passing shows the call gave dmartin a profile, with no alerts.
            Assert.Empty(Profiles.GetUserProfile("EXAMPLE\\dmartin").Alerts);
        }

        [Fact]
        public void ChargementListsFindsThePortalByItsAddress()
        {
            AddAlert("EXAMPLE\\chloe", "Events");
            // Counted before the call, so the equality below shows that every web opened while
            // finding the portal by address was disposed.
            int openWebs = OpenWebs;

            DataTable table = AlertManager.ChargementLists("http://intranet.example/");

            Assert.Equal(openWebs, OpenWebs);
            Assert.Equal("EXAMPLE\\chloe", Assert.Single(table.Rows.Cast<DataRow>())["login"]);
            // An address with no scheme fails in Uri parsing instead of giving an empty table.
            Assert.Throws<UriFormatException>(() => AlertManager.ChargementLists("intranet"));
        }
    }
}
