/*
 * Supplies one lazily created manager for recorded conversations, the store that the recording
 * service checks conversation IDs against.
 */
namespace Ozeki
{
  using System.Collections.Concurrent;

  [OzA_NiceTypeName("Recorded conversations")]
  [OzA_Description("Supervise conversations")]
  [OzA_Icon("OzConversationManager.svg")]
  public class OzRecordedConversationManager : OzConversationManagerBase
  { 

    #region Constructor

    public static OzRecordedConversationManager Instance
    {
      get
      {
        if (_instance == null)
          lock (_sync)
            if (_instance == null)
              _instance = new OzRecordedConversationManager();

        return _instance;
      }
    }

    private OzRecordedConversationManager()
      : base()
    {
      // Persistence is set up in the constructor, so the first access to Instance also binds the
      // manager to its P2P conversation store.
      this.MakePersistent("P2P", "P2P_Conversations_StoreAndForward", "Conversation");
    }
    #endregion

    private static OzRecordedConversationManager _instance;

    static readonly object _sync = new object();
  }
}
