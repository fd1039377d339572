// Stand-in for the portal server's user profiles and alerts. It is not the real server: profiles and
// alerts live in memory for as long as the process runs, and no alert e-mail is ever sent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Microsoft.SharePoint.Portal.Alerts;

namespace Microsoft.SharePoint.Portal.UserProfiles
{
    public class UserProfileManager
    {
        private readonly PortalContext portal;

        public UserProfileManager(PortalContext context)
        {
            portal = context;
        }

        public bool UserExists(string accountName)
        {
            return portal.Profiles.ContainsKey(accountName);
        }

        // The profile exists for the portal once it is committed.
        public UserProfile CreateUserProfile(string accountName, string preferredName)
        {
            return new UserProfile(portal, accountName);
        }

        public UserProfile GetUserProfile(string accountName)
        {
            UserProfile profile;
            if (!portal.Profiles.TryGetValue(accountName, out profile))
                throw new UserNotFoundException();
            return profile;
        }
    }

    public class UserProfile
    {
        private readonly PortalContext portal;
        private readonly string accountName;

        internal UserProfile(PortalContext portal, string accountName)
        {
            this.portal = portal;
            this.accountName = accountName;
        }

        public AlertCollection Alerts { get; } = new AlertCollection();

        public void Commit()
        {
            portal.Profiles[accountName] = this;
        }
    }

    public class UserNotFoundException : Exception
    {
    }
}

namespace Microsoft.SharePoint.Portal.Alerts
{
    public class AlertCollection : List<Alert>
    {
        public Alert CreateAlert(string alertType)
        {
            return new Alert(this);
        }

        public void DeleteAlert(int id)
        {
            RemoveAll(a => a.ID == id);
        }
    }

    public class Alert
    {
        private static int lastID;
        private readonly AlertCollection owner;

        internal Alert(AlertCollection owner)
        {
            this.owner = owner;
        }

        public int ID { get; private set; }
        public string Name { get; set; }
        public string ObjectDisplayName { get; set; }
        public string ObjectID { get; set; }
        public string ObjectUrl { get; set; }
        public string Query { get; set; }
        public ArrayList DeliveryChannels { get; } = new ArrayList();

        // Stores a new alert in its profile under an id unique in the portal.
        public void Commit()
        {
            if (ID == 0)
            {
                ID = Interlocked.Increment(ref lastID);
                owner.Add(this);
            }
        }

        // The stand-in sends no mail: a committed alert is already in force.
        public void Activate()
        {
        }
    }

    public class EmailChannel
    {
        public enum Frequency
        {
            Immediately,
            Daily,
            Weekly
        }
    }

    public class EmailChannelSettings
    {
        public EmailChannel.Frequency Frequency { get; set; }
        public string Address { get; set; }
    }

    public class RankAlertForUserOverQuotaException : Exception
    {
    }
}
