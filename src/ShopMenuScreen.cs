/*
 * Shop screen that shows a loading message until StoreManager reports whether in-app purchasing is
 * available. Then it shows either the store panel or a not-available message. Activating the store
 * panel starts the panel's own store-data load.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;
using PlayerDataModels;

public class ShopMenuScreen : MonoBehaviour
{
    public StorePanel storePanel;
    
    public Text statusText;

    private void Awake()
    {
        // Both start hidden so nothing is visible before Start chooses what to show.
        storePanel.gameObject.SetActive(false);
        statusText.gameObject.SetActive(false);
    }

    private void Start()
    {
        statusText.text = "loading...";
        statusText.gameObject.SetActive(true);

        SingletonObject<StoreManager>.Instance.purchasingAvailable.Subscribe(purchasingAvailable =>
        {
            if(false == purchasingAvailable)
            {
                statusText.text = "in-app purchases not available";
            }

            // The status text and the store panel are always set opposite to each other.
            statusText.gameObject.SetActive(!purchasingAvailable);
            storePanel.gameObject.SetActive(purchasingAvailable);
        }).AddTo(this);
    }
}
