/*
 * Runs a single local-only service that accepts peer-to-peer chat PDUs and, while connected, hands
 * chat messages to the hosting account for recording. OzFeatureP2PCallRecording reaches it through
 * Instance and calls EnableService, which connects or disconnects according to the configured
 * flag. PerformConnect reports connected only when the P2P link availability object exists.
 * OnP2PMessageReceived checks the connection state and null, then dispatches by command identifier
 * to the processFromUser handlers. The static _instance is shared by the Instance getter and
 * PerformInitLoadedOrCreated3, so the object the connection manager loads or creates becomes the
 * singleton.
 */
using System;

namespace Ozeki
{
  [OzA_NiceTypeName("Call recording", ShortName = "Call recording")]
  [OzA_Description(@"The call recording service allows yout to record conversations.")]
  [OzA_Icon("directory_server.svg")]
  [System.Runtime.Serialization.DataContract(Name = "OzCallRecordingService", Namespace = "Ozeki")]
  
  public class OzCallRecordingService : OzUser, IOzP2PMessageHandler
  {
    #region Constructor
    /// <summary>
    /// Also returned by CreateName for every type, so the entity name never depends on the type
    /// argument.
    /// </summary>
    public const string ServiceNamePrefix = "CallRecordingService";

    private OzCallRecordingService()
      : base(ServiceNamePrefix)
    {
    }

    #endregion

    /// <summary>
    /// Assigned either through GetInstance from the Instance getter or by
    /// PerformInitLoadedOrCreated3 when the entity is loaded or created.
    /// </summary>
    static OzCallRecordingService _instance;

    static readonly object _sync = new object();

    /// <summary>
    /// Domain is fixed to localhost regardless of configuration, matching the OnlyLocalhost
    /// visibility below.
    /// </summary>
    public override string Domain
    {
      get { return "localhost"; }
    }

    public override OzVisibility GetVisiblity()
    {
      return OzVisibility.OnlyLocalhost;
    }

    public override string CreateName(Type t)
    {
      return ServiceNamePrefix;
    }

    /// <summary>
    /// Returns server's RSA key if set
    /// </summary>
    public OzRSAKeys RSAKey
    {
      get { return OzFeatureEncryption.RSAKey; }
    }

    public override OzConnectionMode ConnectionMode
    {
      get { return OzConnectionMode.AutomaticallyAndTempCacheWhenNewConnectionRequestArrives; }
    }

    /// <summary>
    /// The service starts disconnected, so OnP2PMessageReceived refuses messages until a connect
    /// succeeds.
    /// </summary>
    protected override OzConnectionState InitConnectionState()
    {
      return OzConnectionState.Disconnected;
    }

    /// <summary>
    /// Acts on only two combinations: disconnected with true connects, and connected with false
    /// disconnects. Any other pairing, such as already connected with true, leaves the state
    /// unchanged.
    /// </summary>
    public void EnableService(bool enableService)
    {
      if (this.ConnectionState == OzConnectionState.Disconnected && enableService)
      {
        this.ConnectSynchronized();
        return;
      }

      if (this.ConnectionState == OzConnectionState.Connected && !enableService)
      {
        this.Disconnect(string.Empty);
        return;
      }
    }

    #region Implementations

    /// <summary>
    /// This is our message handler, the only gatekeeper of the server
    /// </summary>
    public bool OnP2PMessageReceived(OzPDU_U2U pdu)
    {
      // The state check comes before the null check, so a disabled service logs the disabled
      // reason even for a null PDU. Returning false reports the message as not handled.
      if (this.ConnectionState == OzConnectionState.Disconnected)
      {
        OzLogger.Log(this.M.LogSource, LogLevel.Error, "Message droped, because the P2P network is disabled on this host.");
        return false;
      }

      if (pdu == null)
      {
        OzLogger.Log(this.M.LogSource, LogLevel.Error, "Message droped, because the message content is null.");
        return false;
      }

      // Each command string selects a PDU subtype, and the cast assumes the object really is that
      // subtype; otherwise it throws InvalidCastException. Unknown commands return false without
      // logging.
      switch (pdu.Command)
      {        
        case "d51afe5d-8111-4f50-baa9-d27bc0b4ffe4":
          this.processFromUser_ChatMessage((OzPDU_U2U_ChatMessage)pdu);
          return true;

        case "03d20124-91db-41a0-b8a9-a0aa8317745f":
          this.processFromUser_ChatMessage_Viewed((OzPDU_U2U_ChatMessage_Viewed)pdu);
          return true;

        case "f31da9fc-da99-4710-a307-99d2382074b7":
          this.processFromUser_ChatMessage_Received((OzPDU_U2U_ChatMessage_Received)pdu);
          return true;

        default:
          return false;
      }
    }
    #endregion

    protected override void PerformConnect()
    {
      // Without S2S_LinkAvailability from the P2P transport, the connect attempt ends in the
      // disconnected state instead of throwing.
      if (OzFeatureP2P.S2S_LinkAvailability == null)
      {
        OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Error, "Cannot start call recording service. P2P transport layer is not enabled");
        this.CallOnDisconnected();
        return;
      }

      this.CallOnConnected();
    }

    protected override void PerformDisconnect()
    {
      if (OzFeatureP2P.S2S_LinkAvailability == null)
      {
        OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Error, "Cannot stop call recoring service. P2P transport layer is not enabled");
        this.CallOnDisconnected();
        return;
      }

      this.CallOnDisconnected();
    }

    public string GetServiceEndPoint()
    {
      return OzNetworkInfo.Instance.DefaultIP.ToString() + ":" + OzFeatureP2PTransport.GetConfiguredP2PListenerPort().ToString();
    }

    #region Object management

    /// <summary>
    /// Singleton access
    /// </summary>
    public static OzCallRecordingService Instance
    {
      get
      {
        // Double-checked lock: the outer test skips locking once the value is set, and the inner
        // test catches a thread that filled _instance while this one waited.
        if (_instance == null)
          lock (_sync)
          {
            if (_instance != null)
              return _instance;

            _instance = GetInstance();
            
          }

        return _instance;
      }
    }

    private static OzCallRecordingService GetInstance()
    {
      string key = "CallRecordingService@localhost";

      // The existing entry is looked up under the full key.
      if (OzConnectionManager.Instance.ContainsKey(key))
        return (OzCallRecordingService)OzConnectionManager.Instance[key];

      // When no stored entry exists, a new service is created and added to the connection manager
      // before being returned.
      OzCallRecordingService s = new OzCallRecordingService();
      OzConnectionManager.Instance.Add(s);
      return s;
    }

    protected override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
    {
      // A second Create is rejected while a singleton exists. A Load is allowed and replaces
      // _instance with the loaded object.
      if (createAction == OzCreateAction.Create && _instance != null)
        throw new Exception("Cannot create multiple call recording services on this computer.");

      _instance = this;

      // The service writes to the P2P feature's log source rather than to its own.
      this.M.LogSource = OzFeatureP2P.Instance.LogSource;
    }

    #endregion

    #region Message handling of server

  
    public void processFromUser_ChatMessage(OzPDU_U2U_ChatMessage message)
    {
      this.AddMessageToCallRecording(message);
    }

    /// <summary>
    /// Retrieve account and forward call recording to the account
    /// </summary>
    private void AddMessageToCallRecording(OzPDU_U2U_ChatMessage message)
    {
      // Recording is delegated to the account power of the hosting power host, and true is passed
      // through to the account's handler.
      this.PowerHost.GetPower<OzPowerAccount>().Account.processFromUser_ChatMessage(message, true);
    }

    /// <summary>
    /// On message delivery report received
    /// check that the matching conversation exists
    /// </summary>
    public void processFromUser_ChatMessage_Received(OzPDU_U2U_ChatMessage_Received pdu)
    {
      // An unknown conversation ID is only logged; a known one returns with no further action.
      if (!OzRecordedConversationManager.Instance.ContainsKey(pdu.ConversationID))
      {
        OzLogger.Log(this.M.LogSource, LogLevel.Error, "Delivery report received. Could not find matching conversation. " + pdu.ConversationID);
        return;
      }
    }

    /// <summary>
    /// On viewed report received from message recipient
    /// check that the matching conversation exists
    /// </summary>
    public void processFromUser_ChatMessage_Viewed(OzPDU_U2U_ChatMessage_Viewed pdu)
    {
      if (!OzRecordedConversationManager.Instance.ContainsKey(pdu.ConversationID))
      {
        OzLogger.Log(this.M.LogSource, LogLevel.Error, "Viewed report received. Could not find matching conversation. " + pdu.ConversationID);
        return;
      }
    }

    #endregion
  }
}
