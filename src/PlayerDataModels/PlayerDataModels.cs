/*
 * Serializable shapes for title configuration: a TitleData holds one Store, whose Items describe
 * purchasable products (a bundle lists currency amounts) and whose Listings attach display name,
 * image and promo id to an item by its id.
 */
using System.Collections.Generic;

namespace PlayerDataModels
{
    [System.Serializable]
    public class TitleData
    {
        public Store Store;
    }

    [System.Serializable]
    public class Store
    {
        public List<StoreItem> Items;
        public List<StoreListing> Listings;
    }
    
    [System.Serializable]
    public class StoreItem
    {
        public string Id;
        public string Class;
        public string Type;
        
        public List<BundleItem> Bundle;
    }
    
    [System.Serializable]
    public class BundleItem
    {
        public string Currency;
        public int Amount;
    }
    
    [System.Serializable]
    public class StoreListing
    {
        public string ItemId;
        public string DisplayName;
        public string ImageUrl;
        public string PromoId;
    }
}
