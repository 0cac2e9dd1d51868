/*
 * Exception for a missing knowledge item: it keeps the item identifier and passes the knowledge id
 * and a fixed message to the base.
 */
namespace AgentService.Agent.Knowledge
{
    public class KnowledgeItemNotExistException : KnowledgeException
    {
        private string itemId;

        public string ItemIdentifier
        {
            get { return itemId; }
        }


        public KnowledgeItemNotExistException(string itemId, string knowId) : base(knowId, "Item does not exist in the Knowledge")
        {
            this.itemId = itemId;
        }

    }
}
