/*
 * Defines the account-management app as a singleton: its name, product code and icon, the sitemap
 * of menus and pages it serves, its toolbar, and the work done when the app starts. The host
 * framework calls the protected overrides. CreateGuiPages builds the File and Help menus, and
 * CreateToolbarButtons attaches a toolbar of type OzGPC_Toolbar_Account. StartApp sets up logging,
 * registers four account-detail page types and adds a start-menu link. Instance creates the object
 * lazily, but PerformInitLoadedOrCreated2 replaces it with whichever instance the framework loads
 * or creates.
 */
using System.Runtime.Serialization;

namespace Ozeki{
    /// <summary>
    /// The contract name and namespace are fixed strings, so renaming or moving the class does not
    /// change the names its serialized data is written under.
    /// </summary>
    [DataContract(Name = "FenreRaAccount", Namespace = "Ozeki")]
    public class FenreRaAccount : FenreRa{
        private static readonly object sync = new object();

        /// <summary>
        /// new hides the base class constant of the same name; the Icon property returns this
        /// value.
        /// </summary>
        new public const string Desktop_icon = "OzIcon_household/desk-3.svg";
        /// <summary>
        /// PageName_Activation and PageName_Licenses name sitemap nodes here, and OzGPC_Licenses
        /// builds its a= link from PageName_Activation, so changing a value also changes where that
        /// link goes.
        /// </summary>
        public const string PageName_Update = "Update";
        public const string PageName_Check = "Check";
        public const string PageName_Offline = "Offline";
        public const string PageName_Activation = "Activation";
        public const string PageName_Licenses = "Licenses";
        public const string PageName_Subscriptions = "Subscriptions";

        private static FenreRaAccount _instance;

        public override string AppName{
            // The app name also builds URL prefixes: OzGPC_Toolbar_Account uses "/" + AppName and
            // OzGPC_Licenses URL-encodes it for its link.
            get { return "My Account"; }
        }

        public override string ProductCode{
            get { return "OZ2ACC"; }
        }

        protected override void CreateRootPage(){
            base.CreateRootPage();

            Toolbar.SetRightContent("OZEKI_App_image.svg");
        }

        public override string Icon{
            get { return Desktop_icon; }
        }

        protected override void CreateGuiPages(){
            // Both groups get access to the whole app sitemap; the Licenses node is narrowed
            // further to administrators in addLicensesPage.
            AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
            AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupOzekiAccount);

            // The File node itself is hidden from the menu; Home and Account both open
            // Page_MyAccount and differ only in label and icon.
            var fileMenu = AppSitemap.AddChild("File", OzVisibility.HiddenInMenu);
            fileMenu.AddChildType("Home", typeof (Page_MyAccount), OzVisibility.InMenu, "Home.svg");
            fileMenu.AddChildType("Account", typeof (Page_MyAccount), OzVisibility.InMenu, "User_top_menu.svg");

            addLicensesPage(fileMenu);

            var helpMenu = AppSitemap.AddChild("Help", OzVisibility.HiddenInMenu);

            // The labeling singleton is the page's init parameter, so About shows the names and
            // descriptions from FenreRaLabeling_Account.
            helpMenu.AddChildTypeWithInitParam("About", typeof (Page_App_About), 
                new object[]{FenreRaLabeling_Account.Instance}, OzVisibility.InMenu, "Info.svg");

            helpMenu.AddChildType(PageName_Activation, typeof (Page_ProductActivation), OzVisibility.InMenu);

            createDetailsPages();
        }

        private void addLicensesPage(OzGSN fileMenu){
            // The node is hidden and limited to administrators; the toolbar likewise shows its
            // License button only to admins.
            var licensesGSN = fileMenu.AddChildType(PageName_Licenses, typeof (OzGPC_Licenses),
                OzVisibility.Hidden, "ProductActivation_top_menu.svg");

            licensesGSN.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
        }

        private void createDetailsPages(){
            // Registers a details page for OzLicenseCode entries, the item type listed by the
            // Licenses grid.
            AppSitemap.AddDetailsPage<OzLicenseCode>(true);
        }

        protected override void CreateToolbarButtons(){
            // The toolbar is given as a type inside OzGPC_SessionContainerWithType;
            // OzGPC_Toolbar_Account builds its buttons in Session_Constructed from a request's
            // session, not in its constructor.
            var toolbar = new OzGPC_SessionContainerWithType(typeof (OzGPC_Toolbar_Account));
            AppSitemap.SetToolbar(toolbar);
        }

        protected override void StartApp(){
            setupLogging();
            registerAccountDetails();
            createHelpMenuLink();
        }

        private void createHelpMenuLink(){
            // The link targets the Licenses page; "My+Account" is the app name with its space
            // written as +.
            var startMenuItem = new OzStartMenuItem(){
                Name = "Help/Product Activation",
                Link = "/My+Account/?a=Licenses" + OzCommonStrings.NoCacheRandomString(),
                Icon = "Page_ProductActivation_icon.svg"
            };

            OzGPC_StartMenu.StartMenuItems.Add(startMenuItem);
        }

        private void registerAccountDetails(){
            // The four page types go into a list held by OzFeatureOzekiAccount; each is a
            // Page_AccountDetailsSnapin that builds its content from an OzOzekiAccount.
            OzFeatureOzekiAccount.Instance.AccountDetailsGuiPagesTypes.Add(typeof(Page_PersonalDetails));
            OzFeatureOzekiAccount.Instance.AccountDetailsGuiPagesTypes.Add(typeof(Page_LoginAndSecurity));
            OzFeatureOzekiAccount.Instance.AccountDetailsGuiPagesTypes.Add(typeof(Page_Licenses));
            OzFeatureOzekiAccount.Instance.AccountDetailsGuiPagesTypes.Add(typeof(Page_Account_Events));
        }

        protected override void StopApp(){
        }


        /// <summary>
        /// Double-checked lock: the outer null test skips locking once the instance exists, and the
        /// inner test stops two threads from both constructing it.
        /// </summary>
        public static FenreRaAccount Instance{
            get{
                if (_instance == null){
                    lock (sync){
                        if (_instance == null){
                            _instance = new FenreRaAccount();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Private, so outside code reaches the app only through Instance.
        /// </summary>
        private FenreRaAccount(){
        }

        protected override void SafeDispose(){
            base.SafeDispose();
        }

        protected override sealed void PerformInitLoadedOrCreated2(OzCreateAction createAction){
            // Whatever instance the framework loads or creates becomes the one Instance returns,
            // replacing any object the getter made earlier.
            _instance = this;
        }


        /// <summary>
        /// Creates an "AppAccount" log source, keeps it out of the system log, and writes it to a
        /// log file of the same name.
        /// </summary>
        private void setupLogging(){
            M.LogSource = OzLogSource.Create("AppAccount");
            OzSystemLogger.ExcludeFromSyslog(M.LogSource);
            OzLogConsumerFile.CreateLogFile(M.LogSource, "AppAccount");
        }
    }
}
