// Stand-in of the host platform for this project: P2P users (connections) and their connection
// manager, the P2P feature with its link and delivery of user-to-user PDUs, network settings,
// encryption keys and the controls the call recording GUI uses. Plain and in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;

namespace Ozeki
{
    public enum OzConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting
    }

    public enum OzConnectionMode
    {
        Manual,
        AutomaticallyAndTempCacheWhenNewConnectionRequestArrives
    }

    public class OzPDU_U2U
    {
        public string Command { get; set; }
        public string FromConnection { get; set; }
        public string ToConnection { get; set; }
    }

    public class OzPDU_U2U_ChatMessage : OzPDU_U2U
    {
        public OzPDU_U2U_ChatMessage()
        {
            Command = "d51afe5d-8111-4f50-baa9-d27bc0b4ffe4";
        }

        public string ConversationID { get; set; }
        public string Text { get; set; }
    }

    public class OzPDU_U2U_ChatMessage_Viewed : OzPDU_U2U_ChatMessage
    {
        public OzPDU_U2U_ChatMessage_Viewed()
        {
            Command = "03d20124-91db-41a0-b8a9-a0aa8317745f";
        }
    }

    public class OzPDU_U2U_ChatMessage_Received : OzPDU_U2U_ChatMessage
    {
        public OzPDU_U2U_ChatMessage_Received()
        {
            Command = "f31da9fc-da99-4710-a307-99d2382074b7";
        }
    }

    /// <summary>
    /// A connection that takes the user-to-user PDUs addressed to it.
    /// </summary>
    public interface IOzP2PMessageHandler
    {
        bool OnP2PMessageReceived(OzPDU_U2U pdu);
    }

    /// <summary>
    /// A P2P user (connection): ConnectSynchronized and Disconnect move its state through
    /// PerformConnect and PerformDisconnect.
    /// </summary>
    public abstract class OzUser : OzEntity
    {
        protected OzUser(string name)
        {
            Name = name;
            ConnectionState = InitConnectionState();
            PowerHost = new OzPowerHost(this);
        }

        public string Name { get; private set; }
        public OzConnectionState ConnectionState { get; private set; }
        public OzPowerHost PowerHost { get; private set; }

        public virtual string Domain => "";

        public string NameAtDomain => Name + "@" + Domain;

        public virtual OzConnectionMode ConnectionMode => OzConnectionMode.Manual;

        public virtual OzVisibility GetVisiblity()
        {
            return OzVisibility.LocalhostAndRemotehost;
        }

        public virtual string CreateName(Type t)
        {
            return t.Name;
        }

        protected virtual OzConnectionState InitConnectionState()
        {
            return OzConnectionState.Disconnected;
        }

        protected abstract void PerformConnect();

        protected abstract void PerformDisconnect();

        protected virtual void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
        }

        internal void InitCreated()
        {
            PerformInitLoadedOrCreated3(OzCreateAction.Create);
        }

        public void ConnectSynchronized()
        {
            ConnectionState = OzConnectionState.Connecting;
            PerformConnect();
        }

        public void Disconnect(string reason)
        {
            ConnectionState = OzConnectionState.Disconnecting;
            PerformDisconnect();
        }

        protected void CallOnConnected()
        {
            ConnectionState = OzConnectionState.Connected;
        }

        protected void CallOnDisconnected()
        {
            ConnectionState = OzConnectionState.Disconnected;
        }
    }

    /// <summary>
    /// The powers of a user; its account power carries the user's chat account.
    /// </summary>
    public class OzPowerHost
    {
        private readonly OzUser _user;
        private OzPowerAccount _account;

        internal OzPowerHost(OzUser user)
        {
            _user = user;
        }

        public T GetPower<T>() where T : OzPowerAccount
        {
            return (T)(_account ?? (_account = new OzPowerAccount(_user)));
        }
    }

    public class OzPowerAccount
    {
        internal OzPowerAccount(OzUser user)
        {
            Account = new OzChatAccount { NameAtDomain = user.NameAtDomain };
        }

        public OzChatAccount Account { get; private set; }
    }

    /// <summary>
    /// The live connections, keyed by Name@Domain.
    /// </summary>
    public class OzConnectionManager : OzItemManager<OzUser>
    {
        public static readonly OzConnectionManager Instance = new OzConnectionManager();

        protected override string KeyOf(OzUser item)
        {
            return item.NameAtDomain;
        }

        protected override OzEntity ToStore(OzUser item)
        {
            if (!ContainsKey(item.NameAtDomain))
            {
                item.InitCreated();
            }

            return item;
        }
    }

    public class OzFeatureMyComputer : OzFeature
    {
        public static readonly OzFeatureMyComputer Instance = new OzFeatureMyComputer();
    }

    public class OzFeatureP2P : OzFeature
    {
        public static readonly OzFeatureP2P Instance = new OzFeatureP2P();

        private OzFeatureP2P()
        {
            M.LogSource = OzLogSource.Create("P2P");
        }

        /// <summary>
        /// Null until the feature starts and the link is available.
        /// </summary>
        public static object S2S_LinkAvailability { get; private set; }

        /// <summary>
        /// The PDUs sent to the P2P network.
        /// </summary>
        public readonly List<OzPDU_U2U> Sent = new List<OzPDU_U2U>();

        protected override void DoStart()
        {
            S2S_LinkAvailability = new object();
        }

        protected override void DoStop()
        {
            S2S_LinkAvailability = null;
        }

        /// <summary>
        /// Sends a PDU to the network and delivers it to the connection at its address.
        /// </summary>
        public bool Send(OzPDU_U2U pdu)
        {
            lock (Sent)
            {
                Sent.Add(pdu);
            }

            var handler = OzConnectionManager.Instance[pdu.ToConnection] as IOzP2PMessageHandler;
            return S2S_LinkAvailability != null && handler != null && handler.OnP2PMessageReceived(pdu);
        }
    }

    /// <summary>
    /// The settings that point the P2P transport at this machine.
    /// </summary>
    public class OzConf_Network : OzConf
    {
        public OzConf_Network() : base("Network")
        {
        }

        public string LocalIP { get; set; } = "127.0.0.1";
        public int P2PListenerPort { get; set; } = 7780;
        public int WebGuiPort { get; set; } = 9515;

        internal static OzConf_Network Current => OzConfigManager.Instance.Select<OzConf_Network>("Network", out _);
    }

    public class OzNetworkInfo
    {
        public static readonly OzNetworkInfo Instance = new OzNetworkInfo();

        public IPAddress DefaultIP => IPAddress.Parse(OzConf_Network.Current.LocalIP);

        public int WebGuiPort => OzConf_Network.Current.WebGuiPort;
    }

    public static class OzFeatureP2PTransport
    {
        public static int GetConfiguredP2PListenerPort()
        {
            return OzConf_Network.Current.P2PListenerPort;
        }
    }

    public class OzRSAKeys
    {
        public OzRSAKeys()
        {
            using (var rsa = RSA.Create(2048))
            {
                PublicKey = rsa.ExportSubjectPublicKeyInfoPem();
                PrivateKey = rsa.ExportPkcs8PrivateKeyPem();
            }
        }

        public string PublicKey { get; private set; }
        public string PrivateKey { get; private set; }
    }

    public static class OzFeatureEncryption
    {
        private static readonly Lazy<OzRSAKeys> _rsaKey = new Lazy<OzRSAKeys>(() => new OzRSAKeys());

        /// <summary>
        /// The server's key pair.
        /// </summary>
        public static OzRSAKeys RSAKey => _rsaKey.Value;
    }

    /// <summary>
    /// Generate makes a new RSA key pair and shows its public and private key.
    /// </summary>
    public class OzGPC_RSAKeyGenerator : OzGPC_List
    {
        public readonly OzGPC_TextArea PublicKey = new OzGPC_TextArea();
        public readonly OzGPC_TextArea PrivateKey = new OzGPC_TextArea();

        public OzGPC_RSAKeyGenerator()
        {
            Add_Button("Generate").JS.OnClick += (sender, e) =>
            {
                var keys = new OzRSAKeys();
                PublicKey.Value = keys.PublicKey;
                PrivateKey.Value = keys.PrivateKey;
            };
            AddItems(PublicKey, PrivateKey);
        }
    }

    public enum OzGradientDirection
    {
        LeftToRight
    }

    public class OzGradientColor
    {
        public OzGradientColor(OzColor color, int position)
        {
            Color = color;
            Position = position;
        }

        public OzColor Color { get; private set; }
        public int Position { get; private set; }
    }

    public class OzLinearGradient
    {
        public OzLinearGradient(OzGradientDirection direction, List<OzGradientColor> colors)
        {
            Colors = colors;
        }

        public List<OzGradientColor> Colors { get; private set; }
    }

    /// <summary>
    /// Contents in numbered slots, with sized and coloured separators between them.
    /// </summary>
    public class OzGPC_SplitContainer : OzGPC
    {
        private readonly SortedDictionary<int, OzGPC> _contents = new SortedDictionary<int, OzGPC>();

        public OzGPC_SplitContainer(int separators, OzOrientation orientation)
        {
        }

        public readonly Dictionary<int, int> SeparatorSizes = new Dictionary<int, int>();
        public readonly Dictionary<int, OzLinearGradient> SeparatorColors = new Dictionary<int, OzLinearGradient>();
        public int[] Ranges { get; private set; }

        public override IEnumerable<OzGPC> Children => _contents.Values;

        public void SetContent(int slot, OzGPC content)
        {
            _contents[slot] = content;
        }

        public void SetSeparatorSize(int separator, int pixels)
        {
            SeparatorSizes[separator] = pixels;
        }

        public void SetSeparatorColor(int separator, OzLinearGradient color)
        {
            SeparatorColors[separator] = color;
        }

        public void SetRanges(int[] ranges, bool inPercent)
        {
            Ranges = ranges;
        }
    }
}
