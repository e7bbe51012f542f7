/*
 * Checks the push notification client app. After start, the notification feature is in client
 * mode, and the app appears in the start menu but not on the desktop. An administrator opens each
 * named page through Prefix plus the URL-encoded page name and gets the page type, title, toolbar
 * and menu, while a member of the account group is refused. A separate check confirms that each
 * toolbar button's link opens the matching page, in button order.
 */
using System.IO;
using System.Linq;
using Ozeki;
using Ozeki.Ext.Notif;
using Ozeki.Ext.Notif.Client;
using Xunit;

namespace Server.Tests
{
    public class NotifClientTests
    {
        /// <summary>
        /// Every page link is this prefix followed by a URL-encoded page name.
        /// </summary>
        private const string Prefix = "/Push+Notification+Client/?a=";

        [Fact]
        public void StartSetsClientModeAndInstallsTheAppInTheStartMenuOnly()
        {
            OzProgram.Start(new string[0]);

            Assert.True(OzFeatureNotif.Instance.IsClient);
            var app = Assert.Single(FenreRaMan_Installed.Instance.Installed.OfType<FenreRaNotifClient>());
            Assert.DoesNotContain(app, FenreRaMan_Installed.Instance.Desktop);
            var item = Assert.Single(OzGPC_StartMenu.StartMenuItems, i => i.Name.EndsWith("Push Notification Client"));
            // The name is built with Path.Combine, so its separator follows the platform.
            Assert.Equal(Path.Combine("Messaging", "Push notification", "Push Notification Client"), item.Name);
            Assert.Equal("PushNotifClient_desktop.svg", item.Icon);
        }

        [Fact]
        public void AdministratorsOpenEachPageWithTitleToolbarAndMenuAndOthersAreRefused()
        {
            var admin = Host.Session("admin");
            var user = Host.Session("notifuser", OzUserGroupManager.Instance.GroupOzekiAccount);
            var root = FenreRaNotifClient.Instance.AppSitemap;
            Assert.Equal(new[] { "Push Notification Client", "Push Notification Client" }, new[] { root.Name, root.Prefix });
            // Home is the single child of the "File" node, and that node is shown as a menu title.
            var home = root.Children.Single(n => n.Name == "File" && n.Visibility == OzVisibility.MenuTitle).Children.Single();
            Assert.Equal(new object[] { "Home", typeof(Page_Notif_Service_Home), OzVisibility.Assistant }, new object[] { home.Name, home.PageType, home.Visibility });

            // Pairs of a page name and the page type its link must open.
            var pages = new[]
            {
                ("Home", typeof(Page_Notif_Service_Home)),
                ("Notification service accounts", typeof(Page_Notif_Client_ServiceAccounts)),
                ("Received notifications", typeof(Page_Notif_Client_Received)),
                ("Remote servers", typeof(Page_Notif_Client_Servers))
            };
            foreach (var (name, type) in pages)
            {
                var view = Host.Open(Prefix + OzHttpUtility.UrlEncode(name), admin);
                Assert.IsType(type, view.Page);
                // The title holds two labels: the app name first, then the app's Slogen text.
                Assert.Equal(new[] { "Push Notification Client", FenreRaNotifClient.Instance.Slogen },
                    view.Title.Children.Select(c => ((OzGPC_Label)c).Text));
                Assert.IsType<OzGPC_Toolbar_NotifClient>(view.Toolbar);
                Assert.NotNull(Host.Find<OzGPC_Label>(view.Menu, l => l.Text == name));
                // The member of the account group is refused every one of these pages.
                Assert.Null(Host.Open(Prefix + OzHttpUtility.UrlEncode(name), user));
            }
        }

        [Fact]
        public void EachToolbarButtonOpensItsPage()
        {
            var admin = Host.Session("admin");
            // The cached toolbar holds a single toolbar, and Cast throws unless all of that
            // toolbar's children are toolbar buttons.
            var toolbar = new OzGPC_Toolbar_NotifClient_Cache(FenreRaNotifClient.Instance).Children.Single();
            var buttons = toolbar.Children.Cast<OzGPC_ToolbarButton>().ToList();
            Assert.Equal(new[] { "Home", "Accounts", "Notifs", "Servers" }, buttons.Select(b => b.Text));
            // Opening each button's link, in order, must give the page type that matches its text.
            Assert.Equal(new[] { typeof(Page_Notif_Service_Home), typeof(Page_Notif_Client_ServiceAccounts), typeof(Page_Notif_Client_Received), typeof(Page_Notif_Client_Servers) },
                buttons.Select(b => Host.Open(b.Link, admin).Page.GetType()));
        }
    }
}
