using System.Collections.Generic;
using System.Data;

namespace Blizzard
{
    /// <summary>
    /// One catalog_pages row. ParentId 0 is a page at the top of the index. Texts holds the texts
    /// column split on "|".
    /// </summary>
    class CatalogData
    {
        internal int Id;
        internal int ParentId;
        internal string Caption;
        internal int Icon;
        internal int MinRank;
        internal string Layout;
        internal string[] Texts;

        public static Dictionary<int, CatalogData> Pages;

        /// <summary>
        /// Loads every catalog page and replaces the dictionary.
        /// </summary>
        public static void InitCatalogPages()
        {
            Pages = new Dictionary<int, CatalogData>();

            DataRow ThisRow = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM catalog_pages ORDER BY id");
            foreach (DataRow row in ThisRow.Table.Rows)
            {
                CatalogData Data = new CatalogData();
                Data.Id = (int)row["id"];
                Data.ParentId = (int)row["parent_id"];
                Data.Caption = (string)row["caption"];
                Data.Icon = (int)row["icon"];
                Data.MinRank = (int)row["min_rank"];
                Data.Layout = (string)row["layout"];
                Data.Texts = ((string)row["texts"]).Split('|');
                Pages.Add(Data.Id, Data);
            }
            BlizzardSystem.WriteLine("@Server >> " + Pages.Count + " catalog pages loaded");
        }
    }

    /// <summary>
    /// One catalog_items row: an offer of a page. An offer with a Subscription gives that club for
    /// SubscriptionDays days instead of furniture.
    /// </summary>
    class CatalogItemData
    {
        internal int Id;
        internal int PageId;
        internal int FurniId;
        internal string Name;
        internal int CostCredits;
        internal int CostPixels;
        internal int Amount;
        internal string Subscription;
        internal int SubscriptionDays;

        public static Dictionary<int, CatalogItemData> Items;

        /// <summary>
        /// Loads every catalog offer and replaces the dictionary.
        /// </summary>
        public static void InitCatalogItems()
        {
            Items = new Dictionary<int, CatalogItemData>();

            DataRow ThisRow = BlizzardSystem.MySQL.ReadDataRow("SELECT * FROM catalog_items ORDER BY id");
            foreach (DataRow row in ThisRow.Table.Rows)
            {
                CatalogItemData Data = new CatalogItemData();
                Data.Id = (int)row["id"];
                Data.PageId = (int)row["page_id"];
                Data.FurniId = (int)row["furni_id"];
                Data.Name = (string)row["name"];
                Data.CostCredits = (int)row["cost_credits"];
                Data.CostPixels = (int)row["cost_pixels"];
                Data.Amount = (int)row["amount"];
                Data.Subscription = (string)row["subscription"];
                Data.SubscriptionDays = (int)row["subscription_days"];
                Items.Add(Data.Id, Data);
            }
            BlizzardSystem.WriteLine("@Server >> " + Items.Count + " catalog items loaded");
        }
    }
}
