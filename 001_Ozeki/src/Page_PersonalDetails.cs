/*
 * Account-details page whose whole content is a "Personal details" section title; the account
 * argument is not read.
 */
namespace Ozeki{
    [OzA_NiceTypeName("Personal details")]
    [OzA_Description("Build a profile that describes you")]
    [OzA_Icon("User_top_menu.svg")]
    public class Page_PersonalDetails : Page_AccountDetailsSnapin{

        protected override OzGPC CreateGPC(OzOzekiAccount account){
            return new OzGPC_SectionTitle("Personal details");
        }
    }
}
