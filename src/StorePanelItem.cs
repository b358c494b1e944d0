/*
 * Shows one store listing in a UI slot: its name, a price or purchased label, an icon and a buy
 * button. The listing property feeds a reactive property, and Start builds streams from it. These
 * streams look up the product through StoreManager, follow the unlock state of non-consumables,
 * and drive the button, labels and icon. Because a ReactiveProperty replays its current value on
 * subscribe, a listing assigned before Start still shows. All subscriptions go into one
 * CompositeDisposable, which OnDestroy clears. The buy button starts a purchase and shows an error
 * dialog unless the user cancelled.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UniRx;

public class StorePanelItem : MonoBehaviour {

	public string buyString = "Buy";
	public string purchasedString = "Purchased";
	/// <summary>
	/// Standard .NET grouping, so an amount of 12500 shows as "12,500" under a culture that groups
	/// with commas.
	/// </summary>
	public string coinAmountFormatString = "{0:#,0}";
	public Text nameText;
	public Text priceText;
	public Image icon;
	/// <summary>
	/// Values saved under the name "iconParent" still load into this field.
	/// </summary>
	[UnityEngine.Serialization.FormerlySerializedAs("iconParent")]
	public GameObject coinIconParent;
	public Button buyButton;

	/// <summary>
	/// The icon's sprite as set up in the scene, captured in Start and shown while each listing's
	/// own sprite loads.
	/// </summary>
	private Sprite mDefaultSprite;
	private CompositeDisposable mSubscriptions = new CompositeDisposable();
	/// <summary>
	/// Source of every display stream; a null value means an empty slot.
	/// </summary>
	private ReactiveProperty<PlayerDataModels.StoreListing> mListing = new ReactiveProperty<PlayerDataModels.StoreListing>();

	public PlayerDataModels.StoreListing listing {
		get {
			return mListing.Value;
		}
		set {
			this.mListing.Value = value;
		}
	}

	private void Start() {

		nameText.text 		= string.Empty;
		priceText.text 		= string.Empty;
		coinIconParent.SetActive(false);
		// Captured before the icon stream below replaces icon.sprite.
		mDefaultSprite 		= icon.sprite;

		var itemIdStream 	= mListing.Select(l => l == null ? null : l.ItemId);
		// Switch drops the previous listing's lookup, so a late result for an old item cannot
		// overwrite the current one.
		var iapProductInfo 	= itemIdStream.Select(pId => SingletonObject<StoreManager>.Instance.GetProductInfo(pId)).Switch();
		// Only non-consumables can be owned; consumables and unknown products always count as not
		// unlocked, so they stay buyable.
		// Switch keeps only the current product's unlock stream.
		var iapUnlocked 	= iapProductInfo.Select(p => 
			(p == null || p.definition == null || p.definition.type != ProductType.NonConsumable) ? 
				Observable.Return(false) : 
				PlayerData.Instance.GetItemUnlocked(p.definition.id)).Switch();

		// An owned non-consumable cannot be bought again.
		iapUnlocked.Subscribe(unlocked => {
			buyButton.interactable = !unlocked;
		}).AddTo(mSubscriptions);

		// CombineLatest emits only once both streams have a value. Not unlocked with no metadata
		// gives "BUY", not unlocked with metadata gives the store's localized price, and unlocked
		// gives "PURCHASED".
		var priceLabel = iapProductInfo
			.CombineLatest(iapUnlocked, 
				(p, isUnlocked) => !isUnlocked ? (p == null || p.metadata == null ? buyString.ToUpper() : p.metadata.localizedPriceString) : purchasedString.ToUpper());

		priceLabel.Subscribe(text => {
			priceText.text = text;
		}).AddTo(mSubscriptions);

		mListing.Subscribe(listing => {
			SetItem(listing);
		}).AddTo(mSubscriptions);

		// Each new listing first resets the icon to the default sprite, then shows the cached
		// sprite when it arrives; Switch ignores loads still pending for an earlier listing.
		mListing
			.Select(listing => Observable.Concat(Observable.Return(mDefaultSprite),
				SingletonDataObject<GameDataManager>.Active.textureCache.GetSprite(listing)))
			.Switch()
			.Subscribe(sprite => { icon.sprite = sprite; })
			.AddTo(mSubscriptions);

		buyButton.onClick.AddListener(BuyButtonPressed);
	}

	/// <summary>
	/// A single-entry bundle in the game currency is labelled with its coin amount and icon; an
	/// empty bundle uses the listing's display name; any other bundle, or an unknown or null item,
	/// leaves the name blank.
	/// </summary>
	private void SetItem(PlayerDataModels.StoreListing item) {
		// A null item, as an unused slot gets, leaves the name blank.
		PlayerDataModels.StoreItem si 	= item == null ? null : SingletonDataObject<GameDataManager>.Active.titleData.FindItem(item.ItemId);
		string label 					= null;
		bool showIcon 					= false;
		if(si != null) {
			if(si.Bundle != null && si.Bundle.Count > 0) {
				// Example: a bundle of one entry in the game currency with Amount 500 is labelled
				// "500" with the coin icon; a two-entry bundle gets no label.
				var isCoins = si.Bundle.Count == 1 &&
					si.Bundle[0].Currency == GameGlobals.currencyKey;
				if(isCoins) {
					int coinAmount 	= si.Bundle[0].Amount;
					label 			  	= string.Format(coinAmountFormatString, coinAmount);
					showIcon		  	= true;
				}
			} else {
				// This uses the listing's display name, not the store item's.
				label 				= item.DisplayName;
				showIcon			= false;
			}
		}
		// Keeps the text from becoming null for the cases that set no label.
		if(label == null) label	    = string.Empty;
		nameText.text  		  = label;
		coinIconParent.SetActive(showIcon);
	}

	private void OnDestroy() {
		// Disposes every subscription, so no stream writes to UI objects after destruction.
		mSubscriptions.Clear();
	}

	private void BuyButtonPressed() {
		var listing = mListing.Value;
		// An empty slot or a listing without an id does nothing.
		if(listing == null || string.IsNullOrEmpty(listing.ItemId)) {
			return;
		}

		var purchase = SingletonObject<StoreManager>.Instance.Purchase(listing.ItemId);
		purchase.Subscribe(product => {
			Debug.Log("[StorePanelItem] Purchase succeeded");
		}, err => {
			Debug.Log("[StorePanelItem] Purchase failed: " + err.Message);
			var storeEx = err as StoreException;
			// A user cancellation only logs; any other failure, including errors that are not
			// StoreException, gets a dialog.
			if(storeEx == null || storeEx.FailureReason != PurchaseFailureReason.UserCancelled) {
				var message = "Purchase failed";
				if(storeEx != null && storeEx.FailureReason == PurchaseFailureReason.PurchasingUnavailable) {
					message = "In-app purchasing unavailable";
				}

				// Without a dialog provider, the failure is only logged.
				if(NativeDialogs.Instance != null) {
					NativeDialogs.Instance.ShowMessageBox(
						"Error",
						message,
						new string[] { "OK" },
						btn => {}
					        );
				}
			}
		}, () => {
			Debug.Log("[StorePanelItem] Purchase completed");
		});

	}
}
