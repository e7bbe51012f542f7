/*
 * Loader that creates no types or features; CreateApps makes the account app installable on the
 * desktop and in the start menu, then installs it if not yet installed.
 */
namespace Ozeki{
    public class Loader_Account : OzLoader{
        public override void CreateTypes(object context){
        }

        public override void CreateFeatures(object context){
        }

        public override void CreateApps(object context){
            FenreRaAccount.Instance.CanInstallOnDesktop = true;
            FenreRaAccount.Instance.CanInstallInStartMenu = true;
            FenreRaAccount.Instance.StartmenuSubfolder = "Administrative Tools";
            // The flags and subfolder are set first, so they are in place when the install runs.
            FenreRaMan_Installed.Instance.InstallIfNotInstalled(FenreRaAccount.Instance);
        }
    }
}
