/*
 * Knowledge exception for a duplicate item: passes the knowledge id and a fixed message to the
 * base, and keeps the item id.
 */
namespace AgentService.Agent.Knowledge
{
    public class KnowledgeItemAlreadyExistException : KnowledgeException
    {
        private string itemId;

        public string ItemIdentifier
        {
            get { return itemId; }
        }

        public KnowledgeItemAlreadyExistException(string itemId, string knowId)
            : base(knowId, "Item already exists in the Knowledge")
        {
            this.itemId = itemId;
        }
    }
}
