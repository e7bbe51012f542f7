/*
 * Loader hooks that switch the notification feature into client mode while types are created, add
 * no features, then set the client app to appear only in the start menu under Messaging/Push
 * notification and install it unless already installed.
 */
using System.IO;
using Ozeki;
using Ozeki.Ext.Notif;

namespace Ozeki
{
	public class Loader_NotifClient: OzLoader
	{
		public override void CreateTypes(object context) {
			OzFeatureNotif.Instance.SetupAsClient();
		}
		
		public override void CreateFeatures(object context) {
		}
		
		public override void CreateApps(object context) {
			FenreRaNotifClient.Instance.CanInstallOnDesktop=false;
			FenreRaNotifClient.Instance.CanInstallInStartMenu=true;
			FenreRaNotifClient.Instance.StartmenuSubfolder=Path.Combine("Messaging", "Push notification");
			FenreRaMan_Installed.Instance.InstallIfNotInstalled(FenreRaNotifClient.Instance);
		}
	}
}
