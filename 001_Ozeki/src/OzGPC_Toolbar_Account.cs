/*
 * Per-session toolbar of the account app. When the session is constructed it adds Home and Account
 * icons, adds a License icon only for administrators, and puts an OzGPC_OzekiAccountControl on the
 * right. The remaining IOzSessionGPC callbacks do nothing.
 */
namespace Ozeki{
    public class OzGPC_Toolbar_Account : OzGPC_Toolbar, IOzSessionGPC{
        private OzHttpSession _session;

        private string _appPrefix{
            // With AppName "My Account" this gives "/My Account", passed to each AddIcon call.
            get { return "/" + FenreRaAccount.Instance.AppName; }
        }

        public void Session_Constructed(OzHttpRequestParamsBasic request){
            _session = request.Session;

            AddIcon("Home", new OzGPC_ToolbarButton("Home.svg", "Home"), false, false, _appPrefix);

            AddSeparator(false);

            AddIcon("Account", new OzGPC_ToolbarButton("User_top_menu.svg", "Account"), false, false, _appPrefix);
            addLicenseButton();

            createRightContent();
        }

        private void addLicenseButton(){
            // The admin check uses the session saved at the start of Session_Constructed, so
            // _session must be set before this runs.
            if (!OzFeatureAuthentication.Instance.IsAdmin(_session.UserID)){
                return;
            }

            AddIcon("Licenses", new OzGPC_ToolbarButton("ProductActivation_top_menu.svg", "License"), false, false, _appPrefix);
        }

        private void createRightContent(){
            var accountControls = new OzGPC_OzekiAccountControl();
            accountControls.CSS.Box.MarginTop = "-20px";
            accountControls.CSSUpdate();
            SetRightContent(accountControls);
        }

        public void BrowserTab_Connected(OzHttpSession request, string url, string browserTabID){
        }

        public void Session_Destroyed(string sessionID){
        }

        public void BrowserTab_Disconnected(OzHttpSession sessionID, string url, string browserTabID){
        }
    }
}
