/*
 * Gives the push notification client app its name, slogan and icon, keeps a lazily created single
 * instance, and builds its site map. CreatePages first builds the root node, which sets the title
 * bar, toolbar and menu and limits access to administrators. It then adds the home page under a
 * File menu title and three pages directly under the root. The toolbar buttons are keyed by the
 * same page names, so renaming a page here means renaming its toolbar key too.
 */
using System.Linq;

using Ozeki.Ext.Notif;
using Ozeki.Ext.Notif.Client;

namespace Ozeki
{
	public partial class FenreRaNotifClient
	{
		public const string PageName_Home="Home";
		
		private static FenreRaNotifClient _instance;
		private static readonly object sync=new object();
		
		public const string Desktop_icon="PushNotifClient_desktop.svg";
		
		public override string AppName {
			get{ return "Push Notification Client"; }
		}
		
		public override string Slogen {
			get{ return "Receive push notificatoin from push notification servers."; }
		}
		
		public override string Icon {
			get{ return Desktop_icon; }
		}
		
		public static new FenreRaNotifClient Instance {
			get{
				// The outer check skips the lock once an instance exists, and the inner check
				// stops two threads that both passed the first check from each constructing one.
				if(_instance==null) lock(sync) if(_instance==null) _instance=new FenreRaNotifClient();
				return _instance;
			}
		}
		
		protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction) {
			// Whatever instance is loaded or created replaces the cached singleton, so Instance
			// returns that object from then on.
			_instance = this;
		}
		
		public override void CreatePages() {
			// Order matters because createAppPages adds children to AppSitemap, which is only
			// assigned in createRootNode.
			createRootNode();
			createAppPages();
		}
   	
   	private void createRootNode () {
   		AppSitemap=OzSiteMap.Instance.AddChild(AppName, OzVisibility.Page);
			AppSitemap.Prefix=AppName;
			// Administrators is the only group added here.
			AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
			
			var title=new OzGPC_SessionContainer<OzGPC_TitleBarWithX>();
			title.InitParam=new object[]{this};
			AppSitemap.SetTitle(title);
			
			AppSitemap.SetToolbar(new OzGPC_Toolbar_NotifClient(this));
			AppSitemap.SetMenu(new OzGPC_AppMenu(CreateMenu()));
		}
		
		private void createAppPages() {
			// create and build file section
			AppSitemap
				.AddChild("File", OzVisibility.MenuTitle)
					.AddChildType(PageName_Home, typeof(Page_Notif_Service_Home),
								  OzVisibility.Assistant, "Home.svg", OzSessionType.DynamicContent);
					
			AppSitemap.AddChildType("Notification service accounts",
								  typeof(Page_Notif_Client_ServiceAccounts),
								  OzVisibility.Page, "", OzSessionType.DynamicContent);
			
			AppSitemap.AddChildType("Received notifications",
								  typeof(Page_Notif_Client_Received),
								  OzVisibility.Page, "", OzSessionType.DynamicContent);
			
			AppSitemap.AddChildType("Remote servers",
								  typeof(Page_Notif_Client_Servers),
								  OzVisibility.Page, "", OzSessionType.DynamicContent);
		}
	}
}
