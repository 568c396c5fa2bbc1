/*
 * Sells an item by id. The item removed from GameData.Items is the server's deletedItemId, not the
 * requested sellItemId.
 */
namespace Packet
{
    public class ItemSell : Packet<ItemSell.SendData, ItemSell.ReceiveData>
    {
        public ItemSell(string sellItemId) : base(true, new SendData { sellItemId = sellItemId })
        { }

        protected override void OnResponse(ReceiveData data)
        {
            GameData.Items.RemoveItem(data.deletedItemId);
        }

        public class SendData : SendDataBase
        {
            public string sellItemId;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public string deletedItemId;
        }
    }
}
