/*
 * Flattens a portal area tree into two parallel lists, the Area objects and their breadcrumb-style
 * names, by depth-first recursion.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Portal;
using Microsoft.SharePoint.Portal.SiteData;
using Microsoft.SharePoint.Portal.Topology;
using Microsoft.SharePoint.WebPartPages;

namespace NorvaRex.SharePoint.WebControls
{
    public class ListManager
    {
        /// <summary>
        /// At the top call, pass a null collection and an empty nom. Index 0 holds the areas and
        /// index 1 their paths, in pre-order. Example: Home with child News gives [Home, News] and
        /// ["Home", "Home &gt; News"].
        /// </summary>
        public static ArrayList LoadAreaCollectionNames(Area area, ArrayList areaCollection, String nom)
        {
            if (areaCollection == null)
            {
                areaCollection = new ArrayList();
                areaCollection.Add(new ArrayList());
                areaCollection.Add(new ArrayList());
            }
            if (area != null)
            {

                if (nom != "") nom = nom + " > " + area.Title;
                else nom = area.Title;
                ((ArrayList)areaCollection[0]).Add(area);
                ((ArrayList)areaCollection[1]).Add(nom);
            }
            // A null area adds nothing and has no children, so passing null returns the two-list
            // structure as it was, or freshly created.
            AreaCollection areac = (area != null) ? area.Areas : null;
            if (areac != null)
            {
                foreach (Area areaChild in areac)
                    if (areaChild != null)
                        LoadAreaCollectionNames(areaChild, areaCollection, nom);
            }
            return areaCollection;
        }
    }
}
