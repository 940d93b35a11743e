using System;

namespace Blizzard
{
    /// <summary>
    /// The catalog pages.
    /// </summary>
    class CatalogData
    {
        public static void InitCatalogPages()
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The offers of the catalog pages.
    /// </summary>
    class CatalogItemData
    {
        public static void InitCatalogItems()
        {
            throw new NotImplementedException();
        }
    }
}
