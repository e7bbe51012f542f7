/*
 * Shows a recorded conversation as an entity details view with one read-only Conversation tab. The
 * first participant from Participants.Select() is passed to CreateConversation, which subclasses
 * can override to build a different view.
 */
using System.Linq;

namespace Ozeki
{
  public class OzGPC_ConversationDetails : OzGPC_EntityDetails
  {
    protected OzConversation Conversation;

    public OzGPC_ConversationDetails(OzHttpRequestParams r, OzConversation conversation)
      : base(r, conversation)
    {
      this.Conversation = conversation;
      this.SetupConversation();
    }

    private void SetupConversation()
    {
      // First() throws InvalidOperationException when the conversation has no participants.
      var friend = this.Conversation.Participants.Select().First();    

      var conversation = CreateConversation(friend);
      conversation.CSS.Box.Padding = "10px 5px";
      conversation.CSSUpdate();


      var tab = new OzProvidedTabPage("Conversation", conversation, "events.svg", OzVisibility.LocalhostAndRemotehost, "OzBlueControlButton OzControlButton", false);
      this.AddTab(tab);
    }

    protected virtual OzGPC CreateConversation(OzFriend myself)
    {
      return new OzGPC_Conversation(myself, this.Conversation, string.Empty, new OzConversationConfigReadOnly());
    }
  }
}
