// Stand-in of the host platform for this project: users, groups, HTTP sessions, the Ozeki account
// and its pages, licence codes. The account web client (a sign-in service), the licence server and
// product activation are plain stand-ins: the licence server and activation always refuse.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzUserGroup
    {
        public OzUserGroup(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public readonly HashSet<string> Members = new HashSet<string>();
    }

    public class OzUserGroupManager
    {
        public static readonly OzUserGroupManager Instance = new OzUserGroupManager();

        private OzUserGroupManager()
        {
            GroupAdministrators.Members.Add("admin");
        }

        public readonly OzUserGroup GroupAdministrators = new OzUserGroup("Administrators");
        public readonly OzUserGroup GroupOzekiAccount = new OzUserGroup("Ozeki account");
    }

    public class OzFeatureAuthentication
    {
        public static readonly OzFeatureAuthentication Instance = new OzFeatureAuthentication();

        public bool IsAdmin(string userID)
        {
            return OzUserGroupManager.Instance.GroupAdministrators.Members.Contains(userID);
        }
    }

    public class OzHttpSession
    {
        public string ID { get; set; }
        public string UserID { get; set; }
        public string Domain { get; set; }
    }

    public class OzHttpSessionManager
    {
        public const string SessionIDCookieName = "OZSESSIONID";

        public static readonly OzHttpSessionManager Instance = new OzHttpSessionManager();

        private readonly Dictionary<string, OzHttpSession> _sessions = new Dictionary<string, OzHttpSession>();

        /// <summary>
        /// Host step: a user logs in to the web GUI and gets a session.
        /// </summary>
        public OzHttpSession Create(string userID, string domain)
        {
            var session = new OzHttpSession { ID = Guid.NewGuid().ToString("N"), UserID = userID, Domain = domain };
            lock (_sessions)
            {
                _sessions[session.ID] = session;
            }

            return session;
        }

        public OzHttpSession Find(string sessionID)
        {
            lock (_sessions)
            {
                return _sessions.TryGetValue(sessionID, out var session) ? session : null;
            }
        }
    }

    public class OzHttpRequestParamsBasic
    {
        public OzHttpSession Session { get; protected set; }
    }

    public class OzHttpRequestParams : OzHttpRequestParamsBasic
    {
        public OzHttpRequestParams(OzHttpSession session, Dictionary<string, string> requestParamList)
        {
            Session = session;
            RequestParamList = requestParamList;
        }

        public Dictionary<string, string> RequestParamList { get; private set; }
    }

    public class OzOzekiAccount : OzEntity
    {
        public OzOzekiAccount()
        {
            M.LogSource = OzLogSource.Create("Ozeki account");
        }

        public string Email { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }

        public event EventHandler OnLogout;

        public void Logout()
        {
            OnLogout?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return Name + " <" + Email + ">";
        }
    }

    /// <summary>
    /// The accounts, and which account is logged in to which GUI session.
    /// </summary>
    public class OzOzekiAccountManager : OzItemManager<OzOzekiAccount>
    {
        public static readonly OzOzekiAccountManager Instance = new OzOzekiAccountManager();

        private readonly Dictionary<string, OzOzekiAccount> _bySession = new Dictionary<string, OzOzekiAccount>();

        public event EventHandler<OzEventArgs<OzOzekiAccount, OzHttpSession>> OnGuiLogin;
        public event EventHandler<OzEventArgs<OzOzekiAccount, OzHttpSession>> OnGuiLogout;

        protected override string KeyOf(OzOzekiAccount item)
        {
            return item.Email;
        }

        public OzOzekiAccount FindAccount(OzHttpSession session)
        {
            lock (_bySession)
            {
                return _bySession.TryGetValue(session.ID, out var account) ? account : null;
            }
        }

        public void CallOnGuiLogin(OzOzekiAccount account, OzHttpSession session)
        {
            lock (_bySession)
            {
                _bySession[session.ID] = account;
            }

            OnGuiLogin.Raise(this, new OzEventArgs<OzOzekiAccount, OzHttpSession>(account, session));
        }

        public void CallOnGuiLogout(OzOzekiAccount account, OzHttpSession session)
        {
            lock (_bySession)
            {
                _bySession.Remove(session.ID);
            }

            OnGuiLogout.Raise(this, new OzEventArgs<OzOzekiAccount, OzHttpSession>(account, session));
        }
    }

    /// <summary>
    /// Stand-in of the account web service (a sign-in service): it keeps the accounts registered
    /// with it and takes an update only for a registered email and password.
    /// </summary>
    public class OzOzekiAccount_WebClient
    {
        public static readonly OzOzekiAccount_WebClient Instance = new OzOzekiAccount_WebClient();

        private readonly Dictionary<string, OzOzekiAccount> _registered = new Dictionary<string, OzOzekiAccount>();

        public void Register(string email, string password)
        {
            lock (_registered)
            {
                _registered[email] = new OzOzekiAccount { Email = email, Password = password };
            }
        }

        public bool UpdateDetails(OzOzekiAccount account, string email, string password, out string errorMessage)
        {
            lock (_registered)
            {
                if (!_registered.TryGetValue(email, out var registered) || registered.Password != password)
                {
                    errorMessage = "Invalid email or password";
                    return false;
                }

                _registered.Remove(email);
                _registered[account.Email] = (OzOzekiAccount)account.M.Fork();
                errorMessage = null;
                return true;
            }
        }
    }

    public class OzFeatureOzekiAccount : OzFeature
    {
        public static readonly OzFeatureOzekiAccount Instance = new OzFeatureOzekiAccount();

        public readonly List<Type> AccountDetailsGuiPagesTypes = new List<Type>();
    }

    /// <summary>
    /// A snap-in of the My Account page, given the session's account.
    /// </summary>
    public abstract class Page_AccountDetailsSnapin : OzGPC_Container
    {
        protected abstract OzGPC CreateGPC(OzOzekiAccount account);

        internal void SetAccount(OzOzekiAccount account)
        {
            Content = CreateGPC(account);
        }
    }

    /// <summary>
    /// One tab per registered snap-in for the session's account; a plain text without an account.
    /// </summary>
    public class Page_MyAccount : OzGPC_Container
    {
        private OzOzekiAccount _shown;

        public override void IndexB(OzHttpRequestParams r)
        {
            var account = OzOzekiAccountManager.Instance.FindAccount(r.Session);
            if (Content == null || account != _shown)
            {
                _shown = account;
                Content = account == null ? new OzGPC_Label("You are not logged in.") : createTabs(account);
            }

            base.IndexB(r);
        }

        private static OzGPC createTabs(OzOzekiAccount account)
        {
            var tabs = new OzGPC_TabControl();
            foreach (var type in OzFeatureOzekiAccount.Instance.AccountDetailsGuiPagesTypes)
            {
                var snapin = (Page_AccountDetailsSnapin)Activator.CreateInstance(type);
                snapin.SetAccount(account);
                tabs.AddTab(new OzGPC_Label(new OzEntityDescription(type).NiceTypeName), snapin);
            }

            return tabs;
        }
    }

    public class OzGPC_AccountControl : OzGPC_Label
    {
        public OzGPC_AccountControl(OzOzekiAccount account) : base(account.ToString())
        {
        }
    }

    public class OzLicenseCode : OzEntity
    {
        public string Code { get; set; }

        public override string ToString()
        {
            return Code;
        }
    }

    public class OzLicenseCodeManager : OzItemManager<OzLicenseCode>
    {
        public static readonly OzLicenseCodeManager Instance = new OzLicenseCodeManager();
    }

    /// <summary>
    /// Stand-in of the licence server: it always refuses, downloads nothing and logs the refusal.
    /// </summary>
    public static class OzLicenseActivator
    {
        public const string Refusal = "The licence server refused the request.";

        public static void DownloadSerialAndActivationCodes(OzOzekiAccount account, OzLogSource logSource)
        {
            OzLogger.Log(logSource, LogLevel.Error, "Downloading licences failed. " + Refusal);
        }
    }

    /// <summary>
    /// Stand-in of product activation: Activate always refuses.
    /// </summary>
    public class Page_ProductActivation : OzGPC_List
    {
        private readonly OzGPC_TextBox _code = new OzGPC_TextBox("Code", "");
        private readonly OzGPC_Label _result = new OzGPC_Label("");

        public Page_ProductActivation()
        {
            Add_Label("Product activation");
            Add(_code);
            Add_Button("Activate").JS.OnClick += (sender, e) => _result.Text = "Activation refused. " + OzLicenseActivator.Refusal;
            Add(_result);
        }
    }

    /// <summary>
    /// Shows an entity read-only: each public property that it stores, with its value.
    /// </summary>
    public class OzGPC_EntityDetails : OzGPC_TabControl
    {
        public OzGPC_EntityDetails(OzHttpRequestParams r, OzEntity entity)
        {
            var properties = new OzGPC_List();
            foreach (var property in entity.GetType().GetProperties().Where(p => p.GetSetMethod() != null))
            {
                properties.Add_Label(property.Name + ": " + property.GetValue(entity));
            }

            AddTab(new OzGPC_Label(entity.EntityDescription.NiceTypeName), properties);
        }

        public void AddTab(OzProvidedTabPage tab)
        {
            AddTab(new OzGPC_Label(tab.Name), tab.Content);
        }
    }

    public class OzProvidedTabPage
    {
        public OzProvidedTabPage(string name, OzGPC content, string icon, OzVisibility visibility, string buttonClass, bool closable)
        {
            Name = name;
            Content = content;
        }

        public string Name { get; private set; }
        public OzGPC Content { get; private set; }
    }
}
