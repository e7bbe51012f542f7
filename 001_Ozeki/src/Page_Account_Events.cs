/*
 * Account-details page showing a full-width log viewer over the account's own log source.
 */
namespace Ozeki{
    [OzA_NiceTypeName("Events")]
    [OzA_Description("View account events")]
    [OzA_Icon("sysevents_top_menu.svg")]
    public class Page_Account_Events : Page_AccountDetailsSnapin{

        protected override OzGPC CreateGPC(OzOzekiAccount account){
            CSS.Box.Width = "100%";
            CSSUpdate();

            return new OzGPC_Logviewer(account.M.LogSource);
        }
    }
}
