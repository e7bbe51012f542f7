// Stand-in of the host platform's notification extension for this project: the notification feature
// and the client pages, which show their title only.
namespace Ozeki.Ext.Notif
{
    public class OzFeatureNotif : OzFeature
    {
        public static readonly OzFeatureNotif Instance = new OzFeatureNotif();

        public bool IsClient { get; private set; }

        public void SetupAsClient()
        {
            IsClient = true;
        }
    }
}

namespace Ozeki.Ext.Notif.Client
{
    public class Page_Notif_Service_Home : OzGPC_SectionTitle
    {
        public Page_Notif_Service_Home() : base("Notification client home")
        {
        }
    }

    public class Page_Notif_Client_ServiceAccounts : OzGPC_SectionTitle
    {
        public Page_Notif_Client_ServiceAccounts() : base("Notification service accounts")
        {
        }
    }

    public class Page_Notif_Client_Received : OzGPC_SectionTitle
    {
        public Page_Notif_Client_Received() : base("Received notifications")
        {
        }
    }

    public class Page_Notif_Client_Servers : OzGPC_SectionTitle
    {
        public Page_Notif_Client_Servers() : base("Remote servers")
        {
        }
    }
}
