// Stand-in of the host platform for this project: chat accounts, friends, messages and conversations,
// the conversation managers and the built-in browser's callbacks. Plain and in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzFriend
    {
        public OzFriend(string connection, string address)
        {
            Connection = connection;
            Address = address;
        }

        public string Connection { get; private set; }
        public string Address { get; private set; }

        public string GetName()
        {
            return Connection.Split('@')[0].Replace("[at]", "@");
        }
    }

    public class OzMessage : OzEntity
    {
        public string FromConnection { get; set; }
        public string FromAddress { get; set; }
        public string ToConnection { get; set; }
        public DateTime CreateDate { get; set; } = DateTime.UtcNow;
        public string Text { get; set; }
        public bool Viewed { get; set; }
    }

    public static class OzDateTime
    {
        /// <summary>
        /// Milliseconds since the Unix epoch.
        /// </summary>
        public static long DateTimeToUnix(DateTime time)
        {
            return new DateTimeOffset(time.ToUniversalTime()).ToUnixTimeMilliseconds();
        }
    }

    /// <summary>
    /// A system message is a command with parameters, carried in a message's text as
    /// "ozsys:COMMAND?KEY=value&amp;...".
    /// </summary>
    public class OzMessageSystem
    {
        private const string Marker = "ozsys:";

        public string Command { get; private set; }
        public Dictionary<string, string> Params { get; private set; }

        public static string Encode(string command, Dictionary<string, string> parameters)
        {
            return Marker + command + "?" + string.Join("&", parameters.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
        }

        public static OzMessageSystem Decode(string text)
        {
            if (text == null || !text.StartsWith(Marker))
            {
                return null;
            }

            var parts = text.Substring(Marker.Length).Split('?', 2);
            return new OzMessageSystem
            {
                Command = parts[0],
                Params = (parts.Length > 1 ? parts[1] : "").Split('&', StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => p.Split('=', 2))
                    .ToDictionary(p => p[0], p => Uri.UnescapeDataString(p.Length > 1 ? p[1] : ""))
            };
        }
    }

    public class OzConversationParticipants
    {
        private readonly List<OzFriend> _friends = new List<OzFriend>();

        public void Add(OzFriend friend)
        {
            _friends.Add(friend);
        }

        public IEnumerable<OzFriend> Select()
        {
            return _friends;
        }
    }

    public class OzMessageList : List<OzMessage>
    {
        public void AppendItem(OzMessage message)
        {
            Add(message);
        }
    }

    public class OzConversation : OzEntity
    {
        public readonly OzConversationParticipants Participants = new OzConversationParticipants();
        public readonly OzMessageList Messages = new OzMessageList();
        internal OzConversationManagerBase Manager { get; set; }

        /// <summary>
        /// The newest unviewed messages to that participant, newest first.
        /// </summary>
        public List<OzMessage> GetUnviewedMessagesForParticipant(OzFriend participant, int max)
        {
            return Messages.Where(m => m.ToConnection == participant.Connection && !m.Viewed)
                .Reverse().Take(max).ToList();
        }

        /// <summary>
        /// A new message from that participant to the other one.
        /// </summary>
        public OzMessage CreateOzMessage(OzFriend from)
        {
            var to = Participants.Select().FirstOrDefault(p => p.Connection != from.Connection);
            return new OzMessage { FromConnection = from.Connection, FromAddress = from.Address, ToConnection = to?.Connection };
        }

        /// <summary>
        /// Host step: a message arrives from the P2P network.
        /// </summary>
        public void ReceiveMessage(OzMessage message)
        {
            Messages.AppendItem(message);
            Manager.CallOnMessageAdded(this, message);
        }

        public void CreateViewReport_ViewedOnGUI(OzFriend viewer)
        {
            foreach (var message in GetUnviewedMessagesForParticipant(viewer, int.MaxValue))
            {
                message.Viewed = true;
                Manager.CallOnMessageViewed(this, message, viewer);
            }
        }

        public void CallOnMessageAddedFromGUI_SendToP2PNetwork(OzMessage message, bool notify)
        {
            Manager.CallOnMessageAdded(this, message);
            OzFeatureP2P.Instance.Send(new OzPDU_U2U_ChatMessage
            {
                FromConnection = message.FromConnection,
                ToConnection = message.ToConnection,
                ConversationID = ID,
                Text = message.Text
            });
        }

        public override string ToString()
        {
            return ID + " (" + string.Join(", ", Participants.Select().Select(p => p.Connection)) + ")";
        }
    }

    public class OzConversationManagerBase : OzItemManager<OzConversation>
    {
        public event EventHandler<OzEventArgs<OzConversation, OzMessage>> OnMessageAdded;
        public event EventHandler<OzEventArgs<OzConversation, OzMessage, OzFriend>> OnMessageViewed;

        internal void CallOnMessageAdded(OzConversation conversation, OzMessage message)
        {
            OnMessageAdded.Raise(this, new OzEventArgs<OzConversation, OzMessage>(conversation, message));
        }

        internal void CallOnMessageViewed(OzConversation conversation, OzMessage message, OzFriend viewer)
        {
            OnMessageViewed.Raise(this, new OzEventArgs<OzConversation, OzMessage, OzFriend>(conversation, message, viewer));
        }

        protected override OzEntity ToStore(OzConversation item)
        {
            var stored = (OzConversation)base.ToStore(item);
            stored.Manager = this;
            return stored;
        }
    }

    public class OzConversationManagerLocal : OzConversationManagerBase
    {
        public static readonly OzConversationManagerLocal Instance = new OzConversationManagerLocal();
    }

    public class OzConversationConfigReadOnly
    {
    }

    /// <summary>
    /// The messages of a conversation, read-only, as the given participant sees them.
    /// </summary>
    public class OzGPC_Conversation : OzGPC_List
    {
        public OzGPC_Conversation(OzFriend myself, OzConversation conversation, string title, OzConversationConfigReadOnly config)
        {
            foreach (var message in conversation.Messages)
            {
                Add_Label((message.FromConnection == myself.Connection ? "Me" : message.FromConnection) + ": " + message.Text);
            }
        }
    }

    public class OzChatAccount : OzEntity
    {
        private static readonly OzConversationManagerBase _storeAndForward = createStoreAndForward();

        public string NameAtDomain { get; set; }

        public OzFriend ToFriend()
        {
            return new OzFriend(NameAtDomain, OzNetworkInfo.Instance.DefaultIP.ToString());
        }

        private static OzConversationManagerBase createStoreAndForward()
        {
            var manager = new OzConversationManagerBase();
            manager.MakePersistent("P2P", "P2P_Conversations_StoreAndForward", "Conversation");
            return manager;
        }

        /// <summary>
        /// Stores the chat message in its conversation of the P2P store-and-forward table.
        /// </summary>
        public void processFromUser_ChatMessage(OzPDU_U2U_ChatMessage message, bool store)
        {
            if (!_storeAndForward.ContainsKey(message.ConversationID))
            {
                var conversation = new OzConversation { ID = message.ConversationID };
                conversation.Participants.Add(new OzFriend(message.FromConnection, null));
                conversation.Participants.Add(new OzFriend(message.ToConnection, null));
                _storeAndForward.Add(conversation);
            }

            _storeAndForward[message.ConversationID].Messages.AppendItem(new OzMessage
            {
                FromConnection = message.FromConnection,
                ToConnection = message.ToConnection,
                Text = message.Text
            });
        }
    }

    public class OzChatAccountManager : OzItemManager<OzChatAccount>
    {
        public static readonly OzChatAccountManager Instance = new OzChatAccountManager();

        protected override string KeyOf(OzChatAccount item)
        {
            return item.NameAtDomain;
        }

        public OzChatAccount FindChatAccount(string nameAtDomain)
        {
            return this[nameAtDomain];
        }
    }

    //
    // The built-in browser
    //

    public enum OzBCMCommandTypes
    {
        SuccessfulLogin,
        WebInterfaceLogout
    }

    /// <summary>
    /// A browser callback message.
    /// </summary>
    public class OzBCM
    {
        public OzBCMCommandTypes Command { get; set; }
    }

    public class OzBCM_SuccessfulLogin : OzBCM
    {
        public OzBCM_SuccessfulLogin()
        {
            Command = OzBCMCommandTypes.SuccessfulLogin;
        }

        public string Domain { get; set; }
        public string UserName { get; set; }
    }

    public class OzBrowser
    {
        public bool IsBrowserWindowActive { get; set; }

        public event EventHandler<OzEventArgs<OzBCM>> OnBrowserCallback;

        /// <summary>
        /// Host step: the browser reports to the program.
        /// </summary>
        public void CallOnBrowserCallback(OzBCM message)
        {
            OnBrowserCallback.Raise(this, new OzEventArgs<OzBCM>(message));
        }
    }

    public class OzFeatureBrowser : OzFeature
    {
        public static readonly OzFeatureBrowser Instance = new OzFeatureBrowser();

        public readonly OzBrowser Browser = new OzBrowser();
    }
}
