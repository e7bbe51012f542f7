/*
 * Checks the account app that program start installs: its start-menu entries, its sitemap, who may
 * open which page, its toolbar, its account control, the license grid and the account form. Each
 * test starts the program through Host, makes sessions, opens sitemap links and looks through the
 * returned pages for controls. LoggedIn, OpenForm and Submit chain together: an account is bound
 * to a session, its Account page is opened, and client actions are posted to the
 * login-and-security form, with a wait for background jobs before the results are read. All state
 * sits in singleton managers, so each test uses its own user names and e-mail addresses.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ozeki;
using Xunit;

namespace Server.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Both groups are read once from the group manager, and the sitemap checks below compare
        /// against these same objects.
        /// </summary>
        private static readonly OzUserGroup Admins = OzUserGroupManager.Instance.GroupAdministrators;
        private static readonly OzUserGroup AccountGroup = OzUserGroupManager.Instance.GroupOzekiAccount;

        /// <summary>
        /// Adds an account with fixed starting values (password "secret", name "Old Name", phone
        /// "111"), then fires the GUI login so that lookups by session find it. Later tests treat
        /// these values as the unchanged state and register "secret" with the web client when the
        /// service should accept the account.
        /// </summary>
        private static OzOzekiAccount LoggedIn(OzHttpSession session, string email)
        {
            var account = new OzOzekiAccount { Email = email, Password = "secret", Name = "Old Name", PhoneNumber = "111" };
            // The account goes into the manager before the login call, so the manager's indexer
            // can later return the stored copy by e-mail.
            OzOzekiAccountManager.Instance.Add(account);
            OzOzekiAccountManager.Instance.CallOnGuiLogin(account, session);
            return account;
        }

        [Fact]
        public void StartInstallsMyAccountOnceWithItsSitemapLogAndStartMenu()
        {
            // Start is called twice on purpose: the Assert.Single checks below fail if the second
            // call installs the app or its start-menu item a second time.
            OzProgram.Start(new string[0]);
            OzProgram.Start(new string[0]);

            var app = Assert.Single(FenreRaMan_Installed.Instance.Installed.OfType<FenreRaAccount>());
            Assert.Contains(app, FenreRaMan_Installed.Instance.Desktop);
            Assert.Equal("OzIcon_household/desk-3.svg", app.Icon);
            Assert.Equal("AppAccount", app.LogSource.Name);
            Assert.False(app.LogSource.InSyslog);
            Assert.Equal("AppAccount", app.LogSource.LogFile);
            var menu = OzGPC_StartMenu.StartMenuItems;
            // The item name is built with Path.Combine, so its separator follows the platform,
            // while the Help item below is matched with a literal slash.
            Assert.Single(menu, i => i.Name == Path.Combine("Administrative Tools", "My Account"));
            // StartsWith allows the link to carry more after the Licenses action.
            Assert.StartsWith("/My+Account/?a=Licenses", Assert.Single(menu, i => i.Name == "Help/Product Activation").Link);

            var root = app.AppSitemap;
            // Sequence equality depends on order, so the administrators group must come before the
            // account group.
            Assert.Equal(new[] { Admins, AccountGroup }, root.AllowedUserGroups);
            // ToDictionary throws on a repeated key, so this line also requires every node name
            // under the root to be unique.
            var nodes = root.Descendants().ToDictionary(n => n.Name);
            Assert.Equal(typeof(Page_MyAccount), nodes["Home"].PageType);
            Assert.Equal(typeof(Page_MyAccount), nodes["Account"].PageType);
            // Licenses is hidden from the menu and is narrower than the root: only administrators
            // may open it.
            Assert.Equal(OzVisibility.Hidden, nodes["Licenses"].Visibility);
            Assert.Equal(new[] { Admins }, nodes["Licenses"].AllowedUserGroups);
            // The About node gets the account labeling singleton as its one and only init
            // parameter, and the About test later reads its texts.
            Assert.Same(FenreRaLabeling_Account.Instance, nodes["About"].InitParam.Single());
            Assert.Equal(typeof(Page_ProductActivation), nodes["Activation"].PageType);
            Assert.Equal(typeof(OzGPC_EntityDetails), nodes["OzLicenseCode"].PageType);
        }

        [Fact]
        public void LicensesOpenOnlyForAdministratorsAndTheAppOnlyForItsGroups()
        {
            // Open returns a page for a permitted session and null for a refused one, and every
            // check in this test relies on that.
            Assert.NotNull(Host.Open("/My+Account/?a=Licenses", Host.Session("admin")));

            // Host.Session puts the user into the account group before it creates the session, so
            // the member passes the root check but not the Licenses check.
            var member = Host.Session("member1", AccountGroup);
            Assert.Null(Host.Open("/My+Account/?a=Licenses", member));
            Assert.NotNull(Host.Open("/My+Account/?a=Home", member));

            var stranger = Host.Session("stranger");
            // The stranger has no groups. Each node that has a page type is opened by its
            // URL-encoded name (so names with spaces still resolve), and each must be refused.
            foreach (var node in FenreRaAccount.Instance.AppSitemap.Descendants().Where(n => n.PageType != null))
            {
                Assert.Null(Host.Open("/My+Account/?a=" + OzHttpUtility.UrlEncode(node.Name), stranger));
            }
        }

        /// <summary>
        /// Turns a control's children into strings: a button's text, else a label's text, else the
        /// child's type name. A toolbar then compares as one array, for example { "Home", "|",
        /// "Account", ... }.
        /// </summary>
        private static string[] Items(OzGPC control)
        {
            return control.Children.Select(c => (c as OzGPC_Button)?.Text ?? (c as OzGPC_Label)?.Text ?? c.GetType().Name).ToArray();
        }

        [Fact]
        public void ToolbarShowsTheLicenseButtonToAdministratorsOnly()
        {
            var adminToolbar = Host.Open("/My+Account/?a=Home", Host.Session("admin")).Toolbar;
            // For an administrator, the License button sits between Account and the account
            // control, which always comes last.
            Assert.Equal(new[] { "Home", "|", "Account", "License", "OzGPC_OzekiAccountControl" }, Items(adminToolbar));
            // The button's link holds a space where the links opened in these tests use "+".
            Assert.Equal("/My Account/?a=Licenses", ((OzGPC_ToolbarButton)Host.Button(adminToolbar, "License")).Link);

            var memberToolbar = Host.Open("/My+Account/?a=Home", Host.Session("member2", AccountGroup)).Toolbar;
            // A member gets the same toolbar without the License button.
            Assert.Equal(new[] { "Home", "|", "Account", "OzGPC_OzekiAccountControl" }, Items(memberToolbar));
        }

        [Fact]
        public void AccountControlFollowsLoginsAndLogoutsOfItsOwnSessionOnly()
        {
            // Two sessions of the same user, so the control must follow the session and not the
            // user name.
            var session = Host.Session("admin");
            var other = Host.Session("admin");
            var page = Host.Open("/My+Account/?a=Home", session);
            // The account control is the last toolbar item: a container whose content is swapped
            // between an image and an account control.
            var control = page.Toolbar.Children.Last() as OzGPC_Container;
            Assert.Equal("OZEKI_App_image.svg", (control.Content as OzGPC_Image).Source);

            var account = LoggedIn(session, "control@example.com");
            // Index re-renders the page after the login, and only then does the container show an
            // account control whose text is the account's ToString.
            page.Index();
            var shown = (OzGPC_AccountControl)control.Content;
            Assert.Equal(account.ToString(), shown.Text);

            // A login and a logout in the other session must leave this session's control
            // untouched.
            var otherAccount = LoggedIn(other, "other@example.com");
            OzOzekiAccountManager.Instance.CallOnGuiLogout(otherAccount, other);
            Assert.IsType<OzGPC_AccountControl>(control.Content);

            // Logging out removes the session's account, puts the image back and disposes the
            // earlier control. The control is kept in shown so that its disposal can be checked.
            account.Logout();
            Assert.Null(OzOzekiAccountManager.Instance.FindAccount(session));
            Assert.IsType<OzGPC_Image>(control.Content);
            Assert.True(shown.IsDisposed);
        }

        [Fact]
        public void LicensesListTheCodesWhoseRowsOpenTheirDetailsAndTheLicenceServerRefusesDownloadsAndActivation()
        {
            // Both codes are added before the page is opened, so the grid lists them. The rows are
            // sorted before comparing, because the grid's row order is not part of the check.
            OzLicenseCodeManager.Instance.Add(new OzLicenseCode { Code = "CODE-1" });
            OzLicenseCodeManager.Instance.Add(new OzLicenseCode { Code = "CODE-2" });
            var admin = Host.Session("admin");
            var page = Host.Open("/My+Account/?a=Licenses", admin).Page;
            var grid = Host.Find<OzGPC_Grid<OzLicenseCode>>(page);
            Assert.Equal("My license codes", grid.Display.TitleLabel);
            Assert.Equal(new[] { "CODE-1", "CODE-2" }, grid.Rows.Select(c => c.Code).OrderBy(c => c));

            var code = grid.Rows.Single(c => c.Code == "CODE-1");
            // OpenRow takes the row ID and a request with no parameters, and returns a page whose
            // request carries a=OzLicenseCode and id set to that code's ID.
            var details = (OzBrowserPage)grid.OpenRow(code.ID, new OzHttpRequestParams(admin, new Dictionary<string, string>()));
            Assert.Equal(("OzLicenseCode", code.ID), (details.Request.RequestParamList["a"], details.Request.RequestParamList["id"]));
            Assert.NotNull(Host.Find<OzGPC_Label>(details.Page, l => l.Text == "Code: CODE-1"));
            // The details page is refused both for an ID that matches no code and when the id
            // parameter is missing.
            Assert.Null(Host.Open("/My+Account/?a=OzLicenseCode&id=unknown", admin));
            Assert.Null(Host.Open("/My+Account/?a=OzLicenseCode", admin));

            // The add button's URL leads to the activation page. Clicking Activate there puts up a
            // label that begins with "Activation refused".
            var activation = Host.Open(((OzGPC_Button_Url)Host.Button(page, "Add license code")).Url, admin);
            Assert.IsType<Page_ProductActivation>(activation.Page);
            Host.Button(activation.Page, "Activate").Click();
            Assert.NotNull(Host.Find<OzGPC_Label>(activation.Page, l => l.Text.StartsWith("Activation refused")));

            // The download runs as a background job, so the test waits for jobs before reading the
            // app log. The refusal must leave the grid at its two rows.
            Host.Button(page, "Download my licenses").Click();
            Host.WaitForJobs();
            Assert.Contains(FenreRaAccount.Instance.LogSource.Entries, e => e.Contains(OzLicenseActivator.Refusal));
            Assert.Equal(2, grid.Rows.Count());
        }

        [Fact]
        public void MyAccountShowsOneTabPerSnapinForTheSessionsAccount()
        {
            var session = Host.Session("member3", AccountGroup);
            // Without a logged-in account, the Account page's container holds a single label
            // instead of tabs.
            Assert.Equal("You are not logged in.", ((Host.Open("/My+Account/?a=Account", session).Page as OzGPC_Container).Content as OzGPC_Label).Text);

            LoggedIn(session, "tabs@example.com");
            var tabs = (Host.Open("/My+Account/?a=Account", session).Page as OzGPC_Container).Content;
            // The tabs appear in this order, and the first child of each tab is its title label.
            Assert.Equal(new[] { "Personal details", "Login and Security", "Licenses", "Events" },
                tabs.Children.Select(t => (t.Children.First() as OzGPC_Label).Text));
            Assert.NotNull(Host.Find<OzGPC_SectionTitle>(tabs, t => t.Text == "Personal details"));
            Assert.NotNull(Host.Find<OzGPC_LoginAndSecurity>(tabs));
            Assert.NotNull(Host.Find<OzGPC_Grid<OzLicenseCode>>(tabs));
            Assert.NotNull(Host.Find<OzGPC_Logviewer>(tabs));
        }

        /// <summary>
        /// Opens the Account page anew and returns its login-and-security form. The tab tree comes
        /// back through out, so dialogs and labels that the form adds later can be found in it.
        /// </summary>
        private static OzGPC_LoginAndSecurity OpenForm(OzHttpSession session, out OzGPC tabs)
        {
            tabs = (Host.Open("/My+Account/?a=Account", session).Page as OzGPC_Container).Content;
            return Host.Find<OzGPC_LoginAndSecurity>(tabs);
        }

        /// <summary>
        /// Posts one client action: "ca" names the action, and the fields carry a fixed e-mail plus
        /// the given name and phone. It then waits for the jobs the post starts.
        /// </summary>
        private static void Submit(OzGPC_LoginAndSecurity form, OzHttpSession session, string action, string name, string phone)
        {
            var fields = new Dictionary<string, string> { { "ca", action }, { "Email_input", "posted@example.com" }, { "Full name_input", name }, { "Phone number_input", phone } };
            form.PostClientAction(session, fields);
            Host.WaitForJobs();
        }

        [Fact]
        public void SubmittedDetailsGoToTheAccountServiceAndAreStored()
        {
            var session = Host.Session("member4", AccountGroup);
            var account = LoggedIn(session, "submit@example.com");
            // Registering the same password that LoggedIn set lets the web client accept this
            // account's update.
            OzOzekiAccount_WebClient.Instance.Register(account.Email, "secret");
            var form = OpenForm(session, out var tabs);
            // The e-mail field has neither an edit button nor a cancel button, while the name and
            // phone fields have both.
            Assert.Null(Host.Find<OzGPC>(form, c => c.ID == "Email_button" || c.ID == "Email_cancel"));
            Assert.All(new[] { "Full name_button", "Full name_cancel", "Phone number_button", "Phone number_cancel" },
                id => Assert.NotNull(Host.Find<OzGPC>(form, c => c.ID == id)));
            Assert.NotNull(Host.Button(form, "Submit"));
            // Every head element the form asks for must exist as a file under the application's
            // base directory.
            Assert.All(form.GetHeadElements(), h => Assert.True(File.Exists(Path.Combine(System.AppContext.BaseDirectory, h.File))));

            Submit(form, session, "OnSubmit", "New Name", "222");

            // The stored copy is read back by e-mail from the manager, so the update reached
            // storage and not just the form.
            var stored = OzOzekiAccountManager.Instance[account.Email];
            Assert.Equal(new[] { "New Name", "222" }, new[] { stored.Name, stored.PhoneNumber });
            // The progress label names the account's own e-mail, not the e-mail value the form
            // posted.
            Assert.NotNull(Host.Find<OzGPC_Label>(tabs, l => l.Text.Contains("Updating persinal detailsNew Name <submit@example.com>")));
        }

        [Fact]
        public void UnchangedOrOtherActionsCallNoServiceAndARefusalShowsItsMessage()
        {
            var session = Host.Session("member5", AccountGroup);
            var account = LoggedIn(session, "refused@example.com");
            // A password that differs from "secret" makes the account service refuse the update.
            OzOzekiAccount_WebClient.Instance.Register(account.Email, "another password");
            var form = OpenForm(session, out var tabs);

            // An action other than "OnSubmit" must not call the service, so the account's log
            // stays empty.
            Submit(form, session, "Other", "New Name", "222");
            Assert.Empty(account.M.LogSource.Entries);
            // A blank name together with the stored phone "111" counts as no change, so no dialog
            // appears.
            Submit(form, session, "OnSubmit", "", "111");
            Assert.Null(Host.Find<OzGPC_ListDialog>(tabs));

            // A real change to the name reaches the service, whose refusal shows up as a list
            // dialog. Both the in-memory account and the stored copy keep "Old Name".
            Submit(form, session, "OnSubmit", "New Name", "111");
            Assert.Equal("Error: Invalid email or password", Host.Find<OzGPC_ListDialog>(tabs).Text);
            Assert.Equal(("Old Name", "Old Name"), (account.Name, OzOzekiAccountManager.Instance[account.Email].Name));
        }

        [Fact]
        public void AboutShowsTheAccountAppsLabeling()
        {
            // The About page's children are all labels: the product name, the labeling's
            // description, a web address and a mail address, in that order.
            var about = Host.Open("/My+Account/?a=About", Host.Session("admin")).Page;
            Assert.Equal(new[] { "OZEKI Account", FenreRaLabeling_Account.Instance.ProductDescription, "www.vendor.example", "info@vendor.example" },
                about.Children.Select(c => (c as OzGPC_Label).Text));
        }
    }
}
