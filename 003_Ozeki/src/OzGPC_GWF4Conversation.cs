/*
 * Table-style list view of conversations, bound to the given manager and entity description.
 */
namespace Ozeki
{
  public class OzGPC_GWF4Conversation : OzGPC_GWF<OzConversation>
  {
    public OzGPC_GWF4Conversation(OzItemManager<OzConversation> manager, OzEntityDescription desc)
      : base(manager, desc, OzListItemType.Table)
    {
    }
  }
}
