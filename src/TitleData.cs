/*
 * ScriptableObject that holds serialized title configuration and acts as the purchase listener.
 * When enabled in play mode, it hands StoreManager a product set built from the store items. For
 * each completed purchase it checks the receipt against the platform validator. It then grants a
 * durable item or a single-currency bundle through the player data container, synchronizes, and
 * confirms the purchase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

using UniRx;
using PlayerDataModels;


[CreateAssetMenu]
public class TitleData : UnityEngine.ScriptableObject, StoreManager.IListener
{
    [SerializeField]
    private PlayerDataModels.TitleData m_TitleData;
    
    /// <summary>
    /// Emits the current serialized object once and completes, so later edits are not pushed to
    /// existing subscribers.
    /// </summary>
    public IObservable<PlayerDataModels.TitleData> data
    {
        get
        {
            return Observable.Return(m_TitleData);
        }
    }
    
    public IObservable<PlayerDataModels.Store> store
    {
        get
        {
            return data.Select(titleData => titleData.Store);
        }
    }
    
    /// <summary>
    /// Linear scan with case-sensitive id comparison. Returns null when the data or store is
    /// missing or nothing matches.
    /// </summary>
    public PlayerDataModels.StoreItem FindItem(string itemId)
    {
        if (m_TitleData != null && m_TitleData.Store != null && m_TitleData.Store.Items != null)
        {
            for (int i = 0, c = m_TitleData.Store.Items.Count; i < c; ++i)
            {
                PlayerDataModels.StoreItem item = m_TitleData.Store.Items[i];
                if (item != null && item.Id == itemId)
                {
                    return item;
                }
            }
        }
    
        return null;
    }
    
    /// <summary>
    /// Durable maps to NonConsumable and Consumable to Consumable. Items of any other type are not
    /// registered with the store.
    /// </summary>
    public HashSet<ProductDefinition> GetProductSet()
    {
        HashSet<ProductDefinition> productSet = new HashSet<ProductDefinition>();
    
        if (m_TitleData != null && m_TitleData.Store != null && m_TitleData.Store.Items != null)
        {
            for (int i = 0, c = m_TitleData.Store.Items.Count; i < c; ++i)
            {
                PlayerDataModels.StoreItem item = m_TitleData.Store.Items[i];
                if (item.Type == "Durable")
                {
                    productSet.Add(new ProductDefinition(item.Id, ProductType.NonConsumable));
                }
                else if (item.Type == "Consumable")
                {
                    productSet.Add(new ProductDefinition(item.Id, ProductType.Consumable));
                }
            }
        }
    
        return productSet;
    }
    
    private void OnEnable()
    {
        // A ScriptableObject also enables in the editor. The check keeps StoreManager
        // initialization to play mode.
        if (Application.isPlaying == false)
        {
            return;
        }
    
        SingletonObject<StoreManager>.Instance.Initialize(this, GetProductSet());
    }
    
    public IObservable<Product> ProcessPurchase(Product purchasedProduct)
    {
        PlayerDataModels.StoreItem item = FindItem(purchasedProduct.definition.id);
        if (item == null)
        {
            return Observable.Throw<Product>(new Exception("Unknown product id: " + purchasedProduct.definition.id));
        }
        
        // The validator checks the receipt against the Google Play and Apple tangle data and the
        // app's bundle identifier.
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(),
                AppleTangle.Data(), Application.bundleIdentifier);
    
        try
        {
            IPurchaseReceipt[] result = validator.Validate(purchasedProduct.receipt);
            
            bool resultOK = false;
            foreach (IPurchaseReceipt receipt in result)
            {
                // Product ids are compared case-insensitively here, unlike the exact match in
                // FindItem.
                if (receipt.productID.ToLower() == item.Id.ToLower())
                {
                    resultOK = true;
                }
            }
            
            if (resultOK == false)
            {
                // When validation fails, the purchase is still passed to ConfirmPendingPurchase,
                // and no content is granted.
                SingletonObject<StoreManager>.Instance.ConfirmPendingPurchase(purchasedProduct);
                return Observable.Throw<Product>(new Exception("Receipt doesn't contain product id"));
            }
        }
        catch (IAPSecurityException)
        {
            SingletonObject<StoreManager>.Instance.ConfirmPendingPurchase(purchasedProduct);
            return Observable.Throw<Product>(new Exception("Invalid receipt, not unlocking content"));
        }
        
        string signedReceipt = null;
        if(!String.IsNullOrEmpty(purchasedProduct.receipt))
        {
            // The raw receipt is stored as Base64 of its UTF-8 bytes, or null when the store
            // supplied none.
            signedReceipt = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(purchasedProduct.receipt));
        }
        if (item.Type == "Durable")
        {
            // Durables are unlocked with no transaction id and a zero amount. The data is then
            // synchronized before the purchase is confirmed.
            PlayerData.Instance.container.UnlockItem(item.Id, null, 0, signedReceipt);
            PlayerData.Instance.Synchronize();
            SingletonObject<StoreManager>.Instance.ConfirmPendingPurchase(purchasedProduct);
            return Observable.Return(purchasedProduct);
        }
        else if (item.Type == "Consumable" && item.Class == "Bundle" && item.Bundle != null && item.Bundle.Count == 1)
        {
            string currency = item.Bundle[0].Currency;
            int amount = item.Bundle[0].Amount;
    
            PlayerBalance balance = PlayerData.Instance.container.FindBalanceObject(currency);
            if (balance == null)
            {
                // This path, like the final fallthrough, returns its error without calling
                // ConfirmPendingPurchase.
                return Observable.Throw<Product>(new Exception("Unknown currency: " + currency));
            }
            
            string transactionId = null;
            if (!string.IsNullOrEmpty(purchasedProduct.transactionID))
            {
                // The same store transaction id always encodes to the same string. Without one, a
                // fresh id comes from NewTransactionId.
                transactionId = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(purchasedProduct.transactionID));
            }
            else
            {
                transactionId = PlayerDataContainer.ItemTransaction.NewTransactionId();
            }

            // The bundle amount is passed negated, e.g. a 100-coin bundle passes -100 for that
            // balance.
            PlayerData.Instance.container.UnlockItem(item.Id, transactionId, balance, -amount, signedReceipt);
            PlayerData.Instance.Synchronize();
            SingletonObject<StoreManager>.Instance.ConfirmPendingPurchase(purchasedProduct);
            return Observable.Return(purchasedProduct);
        }
    
        return Observable.Throw<Product>(new Exception("Don't know how to handle product purchase: " + purchasedProduct.definition.id));
    }
    
    public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
    {
    }
}
