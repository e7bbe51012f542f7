/*
 * Builds the notification client's toolbar with four buttons, one for each page the app registers.
 * Each button's key matches a page name, and each link is built under the app's path prefix. A
 * second class wraps a newly built toolbar in an HTML include.
 */
namespace Ozeki
{
	public class OzGPC_Toolbar_NotifClient: OzGPC_Toolbar
	{
		public const string SmartDevices_icon="SmartDevices_toolbar.svg";
		

		public OzGPC_Toolbar_NotifClient(FenreRa app, OzGPC rightContent = null): base(rightContent, "FenreRaIM_image.svg", true) {
			// For an app named "Push Notification Client" this gives "/Push Notification Client",
			// the same name createRootNode uses as the site map prefix.
			string prefix="/"+app.AppName;
			
			AddIcon("Home", new OzGPC_ToolbarButton("Home.svg", "Home", "Notification client home"),
					      false, false, prefix, OzTargetPage.Site);
			AddIcon("Notification service accounts", new OzGPC_ToolbarButton("ChatStation_top_menu.png",
					      "Accounts", "Push notification accounts"),
						   false, false, prefix, OzTargetPage.Site);
			AddIcon("Received notifications", new OzGPC_ToolbarButton("OzAddressBook_LDAPMini.svg",
					      "Notifs", "Received notifications"),
						   false, false, prefix, OzTargetPage.Site);
			AddIcon("Remote servers", new OzGPC_ToolbarButton(SmartDevices_icon,
					      "Servers", "Notification sources"),
						   false, false, prefix, OzTargetPage.Site);
		}
	}
	
   public class OzGPC_Toolbar_NotifClient_Cache: OzGPC_HtmlInclude
   {
   	/// <summary>
   	/// Each instance builds its own new toolbar from the given app and right content.
   	/// </summary>
   	public OzGPC_Toolbar_NotifClient_Cache(FenreRa app, OzGPC rightContent = null): 
   				base(new OzGPC_Toolbar_NotifClient(app, rightContent)) {
   	}
   }
}
