// Stand-in of the host platform for this project: apps (FenreRa), their installation on the desktop
// and in the start menu, the sitemap, toolbars, and the host's opening of a page by its link.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Ozeki
{
    public enum OzVisibility
    {
        Page,
        InMenu,
        HiddenInMenu,
        Hidden,
        MenuTitle,
        Assistant,
        OnlyLocalhost,
        LocalhostAndRemotehost
    }

    public enum OzSessionType
    {
        Default,
        DynamicContent
    }

    public enum OzTargetPage
    {
        Site
    }

    /// <summary>
    /// A sitemap node.
    /// </summary>
    public class OzGSN
    {
        public OzGSN(string name, Type pageType, object[] initParam, OzVisibility visibility, string icon)
        {
            Name = name;
            PageType = pageType;
            InitParam = initParam;
            Visibility = visibility;
            Icon = icon;
        }

        public string Name { get; private set; }
        public Type PageType { get; private set; }
        public object[] InitParam { get; private set; }
        public OzVisibility Visibility { get; private set; }
        public string Icon { get; private set; }
        public string Prefix { get; set; }
        public OzGSN Parent { get; private set; }
        public readonly List<OzGSN> Children = new List<OzGSN>();
        public readonly List<OzUserGroup> AllowedUserGroups = new List<OzUserGroup>();
        public OzGPC Toolbar { get; private set; }
        public OzGPC Title { get; private set; }
        public OzGPC Menu { get; private set; }

        // On a details page: finds the entity of an ID.
        internal Func<string, OzEntity> FindEntity { get; private set; }

        private OzGSN add(OzGSN child)
        {
            child.Parent = this;
            Children.Add(child);
            return child;
        }

        public OzGSN AddChild(string name, OzVisibility visibility)
        {
            return add(new OzGSN(name, null, null, visibility, null));
        }

        public OzGSN AddChildType(string name, Type pageType, OzVisibility visibility, string icon = "",
            OzSessionType sessionType = OzSessionType.Default)
        {
            return add(new OzGSN(name, pageType, null, visibility, icon));
        }

        public OzGSN AddChildTypeWithInitParam(string name, Type pageType, object[] initParam,
            OzVisibility visibility, string icon = "")
        {
            return add(new OzGSN(name, pageType, initParam, visibility, icon));
        }

        /// <summary>
        /// Adds the hidden page that shows one entity of that type, the one its link's "id" names.
        /// </summary>
        public OzGSN AddDetailsPage<T>(bool readOnly) where T : OzEntity
        {
            var node = add(new OzGSN(typeof(T).Name, typeof(OzGPC_EntityDetails), null, OzVisibility.Hidden, null));
            node.FindEntity = OzItemManager<T>.Find;
            return node;
        }

        public void SetToolbar(OzGPC toolbar)
        {
            Toolbar = toolbar;
        }

        public void SetTitle(OzGPC title)
        {
            Title = title;
        }

        public void SetMenu(OzGPC menu)
        {
            Menu = menu;
        }

        public IEnumerable<OzGSN> Descendants()
        {
            return Children.SelectMany(c => new[] { c }.Concat(c.Descendants()));
        }

        internal IEnumerable<OzGSN> SelfAndAncestors()
        {
            for (var node = this; node != null; node = node.Parent)
            {
                yield return node;
            }
        }
    }

    public class OzSiteMap : OzGSN
    {
        public static readonly OzSiteMap Instance = new OzSiteMap();

        private OzSiteMap() : base("", null, null, OzVisibility.Page, null)
        {
        }

        /// <summary>
        /// Host step: a browser opens a link for a session. Finds the app by its prefix and the page
        /// by name; gives null when the session's user is outside the allowed groups of the page or
        /// of any node above it, or when a details page's "id" names no entity.
        /// </summary>
        public OzBrowserPage Open(string link, OzHttpSession session)
        {
            var decoded = WebUtility.UrlDecode(link);
            var parts = decoded.Split('?');
            var prefix = parts[0].Trim('/');
            var query = parts.Length > 1 ? parts[1] : "";
            var parameters = query.Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2))
                .ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
            var app = Children.First(c => c.Prefix == prefix);
            var node = parameters.TryGetValue("a", out var pageName)
                ? app.Descendants().First(n => n.Name == pageName && n.PageType != null)
                : app.Descendants().First(n => n.PageType != null);

            if (node.SelfAndAncestors().Any(n => n.AllowedUserGroups.Count > 0 &&
                                                 !n.AllowedUserGroups.Any(g => g.Members.Contains(session.UserID))))
            {
                return null;
            }

            var request = new OzHttpRequestParams(session, parameters);
            var initParam = node.InitParam ?? new object[0];
            if (node.FindEntity != null)
            {
                var entity = parameters.TryGetValue("id", out var id) ? node.FindEntity(id) : null;
                if (entity == null)
                {
                    return null;
                }

                initParam = new object[] { request, entity };
            }

            var page = (OzGPC)Activator.CreateInstance(node.PageType, initParam);
            var ancestors = node.SelfAndAncestors().ToList();
            var view = new OzBrowserPage(request)
            {
                Title = forSession(ancestors.Select(n => n.Title).FirstOrDefault(t => t != null), request),
                Toolbar = forSession(ancestors.Select(n => n.Toolbar).FirstOrDefault(t => t != null), request),
                Menu = ancestors.Select(n => n.Menu).FirstOrDefault(t => t != null),
                Page = forSession(page, request)
            };
            view.Index();
            return view;
        }

        private static OzGPC forSession(OzGPC control, OzHttpRequestParams request)
        {
            var container = control as OzGPC_SessionContainer;
            if (container != null)
            {
                return container.ForSession(request);
            }

            var sessionControl = control as IOzSessionGPC;
            if (sessionControl != null)
            {
                sessionControl.Session_Constructed(request);
            }

            return control;
        }
    }

    /// <summary>
    /// What a browser shows for one link: title, toolbar, menu and the page.
    /// </summary>
    public class OzBrowserPage : OzGPC
    {
        public OzBrowserPage(OzHttpRequestParams request)
        {
            Request = request;
        }

        public OzHttpRequestParams Request { get; private set; }
        public OzGPC Title { get; set; }
        public OzGPC Toolbar { get; set; }
        public OzGPC Menu { get; set; }
        public OzGPC Page { get; set; }

        public override IEnumerable<OzGPC> Children => new[] { Title, Toolbar, Menu, Page }.Where(c => c != null);

        /// <summary>
        /// Host step: the browser asks for the page again.
        /// </summary>
        public void Index()
        {
            IndexB(Request);
        }
    }

    public interface IOzSessionGPC
    {
        void Session_Constructed(OzHttpRequestParamsBasic request);
        void BrowserTab_Connected(OzHttpSession request, string url, string browserTabID);
        void Session_Destroyed(string sessionID);
        void BrowserTab_Disconnected(OzHttpSession sessionID, string url, string browserTabID);
    }

    /// <summary>
    /// Builds its control once per session.
    /// </summary>
    public abstract class OzGPC_SessionContainer : OzGPC
    {
        private readonly Dictionary<string, OzGPC> _bySession = new Dictionary<string, OzGPC>();

        protected abstract OzGPC Create();

        internal OzGPC ForSession(OzHttpRequestParams request)
        {
            lock (_bySession)
            {
                if (!_bySession.TryGetValue(request.Session.ID, out var control))
                {
                    _bySession[request.Session.ID] = control = Create();
                    var sessionControl = control as IOzSessionGPC;
                    if (sessionControl != null)
                    {
                        sessionControl.Session_Constructed(request);
                    }
                }

                return control;
            }
        }
    }

    public class OzGPC_SessionContainer<T> : OzGPC_SessionContainer where T : OzGPC
    {
        public object[] InitParam { get; set; }

        protected override OzGPC Create()
        {
            return (OzGPC)Activator.CreateInstance(typeof(T), InitParam ?? new object[0]);
        }
    }

    public class OzGPC_SessionContainerWithType : OzGPC_SessionContainer
    {
        private readonly Type _type;

        public OzGPC_SessionContainerWithType(Type type)
        {
            _type = type;
        }

        protected override OzGPC Create()
        {
            return (OzGPC)Activator.CreateInstance(_type, true);
        }
    }

    public class OzGPC_ToolbarButton : OzGPC_Button
    {
        public OzGPC_ToolbarButton(string icon, string text, string tooltip = null) : base(text)
        {
        }

        public string Link { get; internal set; }
    }

    public class OzGPC_Toolbar : OzGPC
    {
        private readonly List<OzGPC> _items = new List<OzGPC>();
        private OzGPC _rightContent;

        public OzGPC_Toolbar()
        {
        }

        public OzGPC_Toolbar(OzGPC rightContent, string image, bool showImage)
        {
            _rightContent = rightContent;
        }

        public override IEnumerable<OzGPC> Children => _rightContent == null ? _items : _items.Concat(new[] { _rightContent });

        /// <summary>
        /// The button links to the page of that name under the prefix.
        /// </summary>
        public void AddIcon(string pageName, OzGPC_ToolbarButton button, bool selected, bool rightSide,
            string prefix, OzTargetPage target = OzTargetPage.Site)
        {
            button.Link = prefix + "/?a=" + OzHttpUtility.UrlEncode(pageName);
            _items.Add(button);
        }

        public void AddSeparator(bool rightSide)
        {
            _items.Add(new OzGPC_Label("|"));
        }

        public void SetRightContent(OzGPC content)
        {
            _rightContent = content;
        }

        public void SetRightContent(string image)
        {
            _rightContent = new OzGPC_Image(image);
        }
    }

    public class OzGPC_TitleBarWithX : OzGPC_List
    {
        public OzGPC_TitleBarWithX(FenreRa app)
        {
            Add_Label(app.AppName);
            Add_Label(app.Slogen);
        }
    }

    /// <summary>
    /// The app's menu: the sitemap nodes shown in menus.
    /// </summary>
    public class OzGPC_AppMenu : OzGPC
    {
        private readonly OzGSN _menu;

        public OzGPC_AppMenu(OzGSN menu)
        {
            _menu = menu;
        }

        public override IEnumerable<OzGPC> Children
        {
            get
            {
                return _menu.Descendants()
                    .Where(n => n.Visibility != OzVisibility.Hidden && n.Visibility != OzVisibility.HiddenInMenu)
                    .Select(n => new OzGPC_Label(n.Name));
            }
        }
    }

    public class OzStartMenuItem
    {
        public string Name { get; set; }
        public string Link { get; set; }
        public string Icon { get; set; }
    }

    public static class OzGPC_StartMenu
    {
        public static readonly List<OzStartMenuItem> StartMenuItems = new List<OzStartMenuItem>();
    }

    public abstract class FenreRa : OzEntity
    {
        public const string Desktop_icon = "FenreRa_desktop.svg";

        public abstract string AppName { get; }

        public virtual string ProductCode => "";

        public virtual string Slogen => "";

        public virtual string Icon => Desktop_icon;

        public bool CanInstallOnDesktop { get; set; }
        public bool CanInstallInStartMenu { get; set; }
        public string StartmenuSubfolder { get; set; }
        public OzGSN AppSitemap { get; set; }
        public OzGPC_Toolbar Toolbar { get; private set; }

        public OzLogSource LogSource => M.LogSource;

        public virtual void CreatePages()
        {
            CreateRootPage();
            CreateGuiPages();
            CreateToolbarButtons();
        }

        protected virtual void CreateRootPage()
        {
            AppSitemap = OzSiteMap.Instance.AddChild(AppName, OzVisibility.Page);
            AppSitemap.Prefix = AppName;
            Toolbar = new OzGPC_Toolbar();
            AppSitemap.SetToolbar(Toolbar);
        }

        protected virtual void CreateGuiPages()
        {
        }

        protected virtual void CreateToolbarButtons()
        {
        }

        public OzGSN CreateMenu()
        {
            return AppSitemap;
        }

        protected virtual void StartApp()
        {
        }

        protected virtual void StopApp()
        {
        }

        protected virtual void SafeDispose()
        {
        }

        protected virtual void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
        }

        internal void Install()
        {
            PerformInitLoadedOrCreated2(OzCreateAction.Create);
            CreatePages();
            StartApp();
        }
    }

    /// <summary>
    /// The installed apps; the desktop shows those that may be installed there.
    /// </summary>
    public class FenreRaMan_Installed
    {
        public static readonly FenreRaMan_Installed Instance = new FenreRaMan_Installed();

        public readonly List<FenreRa> Installed = new List<FenreRa>();

        public IEnumerable<FenreRa> Desktop => Installed.Where(a => a.CanInstallOnDesktop);

        public void InstallIfNotInstalled(FenreRa app)
        {
            if (Installed.Contains(app))
            {
                return;
            }

            Installed.Add(app);
            app.Install();
            if (app.CanInstallInStartMenu)
            {
                OzGPC_StartMenu.StartMenuItems.Add(new OzStartMenuItem
                {
                    Name = Path.Combine(app.StartmenuSubfolder ?? "", app.AppName),
                    Link = "/" + OzHttpUtility.UrlEncode(app.AppName) + "/",
                    Icon = app.Icon
                });
            }
        }
    }

    public abstract class FenreRaLabeling
    {
        public abstract string BrandName { get; }
        public abstract string ProductName { get; }
        public abstract Type AppType { get; }
        public abstract string Website { get; }
        public abstract string Email { get; }
        public abstract string ProductDescription { get; }
    }

    public class Page_App_About : OzGPC_List
    {
        public Page_App_About(FenreRaLabeling labeling)
        {
            Add_Label(labeling.BrandName + " " + labeling.ProductName);
            Add_Label(labeling.ProductDescription);
            Add_Label(labeling.Website);
            Add_Label(labeling.Email);
        }
    }
}
