/*
 * Account-details page that wraps the OzGPC_Licenses panel and disposes it together with the page.
 */
namespace Ozeki{
    [OzA_NiceTypeName("Licenses")]
    [OzA_Description("Check your eligibility")]
    [OzA_Icon("OzIcon_tech_support/015-email-2.svg")]
    public class Page_Licenses : Page_AccountDetailsSnapin{
        private OzOzekiAccount _account;
        private OzGPC_Licenses gwf;

        protected override OzGPC CreateGPC(OzOzekiAccount account){
            _account = account;
            gwf = new OzGPC_Licenses();
            return gwf;
        }

        public override void Dispose(){
            // Any exception from disposing the panel is swallowed, so base.Dispose still runs.
            try{
                if (gwf != null)
                    gwf.Dispose();
            }
            catch{
            }

            base.Dispose();
        }
    }
}
