namespace Blizzard.HabboHotel.Users
{
    /// <summary>
    /// The furniture inventory of one user (users_items).
    /// </summary>
    class GeneralInventory
    {
        private Habbo User;

        internal GeneralInventory(Habbo User)
        {
            this.User = User;
        }

        /// <summary>
        /// Takes the item out of the inventory, in memory and in users_items (queued, after the
        /// queued INSERTs that may have made it), and tells the client to read its inventory again.
        /// </summary>
        internal void DeleteItem(int ItemId)
        {
            UserItemsData.UserItems.Remove(UserItemsData.UserItemsbyId[ItemId]);
            UserItemsData.UserItemsbyId.Remove(ItemId);
            Updater.SQLStoExecute.Add("DELETE FROM users_items WHERE id = " + ItemId);
            this.User.SendMessage(new ServerMessage("Ae"));
        }
    }
}
