/*
 * Lists store offers by cloning the storeItem template once per listing, whenever the store data
 * in GameDataManager's title data emits. The subscription is made in OnEnable and cleared in
 * OnDisable, so each activation subscribes afresh. Item instances are reused across updates.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayerDataModels;
using System;
using System.Collections.Generic;
using UniRx;

public class StorePanel : MonoBehaviour
{
    public Text statusText;

    public StorePanelItem storeItem;
    private List<StorePanelItem> mItems = new List<StorePanelItem>();
    CompositeDisposable mSubscriptions = new CompositeDisposable();

    void Awake()
    {
        // The template stays hidden; only its clones are shown.
        storeItem.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        statusText.gameObject.SetActive(true);
        statusText.text = "loading...";

        SingletonDataObject<GameDataManager>.Active.titleData.store.Subscribe(store =>
        {
            statusText.gameObject.SetActive(false);
            CreateItems(store.Listings);
        }).AddTo(mSubscriptions);
    }

    private void OnDisable()
    {
        // CompositeDisposable.Clear disposes the current subscriptions but leaves the container
        // usable for the next OnEnable.
        mSubscriptions.Clear();
    }

    private void CreateItems(List<StoreListing> listings)
    {
        if (listings != null)
        {
            // The pool only grows; when there are fewer listings, surplus items are hidden rather
            // than destroyed.
            while (mItems.Count < listings.Count)
            {
                var instance = GameObject.Instantiate(storeItem);
                instance.transform.SetParent(this.transform, false);
                mItems.Add(instance);
            }
        }

        int listingCount = (listings != null) ? listings.Count : 0;
        // Example: with 5 pooled items and 3 listings, items 0–2 get listings and show, while
        // items 3–4 get null and hide; null listings hide every item.
        for (int i = 0; i < mItems.Count; ++i)
        {
            mItems[i].listing = ((i >= listingCount) ? null : listings[i]);
            mItems[i].gameObject.SetActive(i < listingCount);
        }
    }

    public void RestorePurchases()
    {
        SingletonObject<StoreManager>.Instance.RestorePurchases();
    }


}
