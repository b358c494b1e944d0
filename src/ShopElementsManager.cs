/*
 * Builds one ShopElement per StoreItem found under the main menu's store object and links them for
 * controller navigation in a two-column grid, with Back and Restore below it. Awake must resolve
 * the main menu object before Start, because Store reads it. A pressed tile is mapped back to its
 * StoreItem by index. The purchase is then requested, with analytics events sent for the click and
 * for each outcome.
 */
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;


public class ShopElementsManager : MonoBehaviour {
	
	/// <summary>
	/// The store button to instantiate as many of as necessary
	/// </summary>
	public ShopElement shopButton;
	
	private StoreItem[] mItems;
	private ShopElement[] mButtons;
	private Button[] mUIButtons;

    public Button Offers;
    public Button Back;
    public Button Restore;

	private MainMenuObject mMainMenuObject;

    public GameObject Store
    {
        get { return mMainMenuObject.store; }
    }
	
	/// <summary>
	/// Find the needed data
	/// </summary>
	private void Awake()
	{
		mMainMenuObject = AnchoredObject.FindAnchor<MainMenuObject>("MainMenuObject");		
	}
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start() {
		mItems = Store.GetComponentsInChildren<StoreItem>();
		// The template stays hidden; only its clones are shown.
		shopButton.gameObject.SetActive(false);
		Transform tr = GetComponent<Transform>();
        
		mButtons = new ShopElement[mItems.Length];
        mUIButtons = new Button[mItems.Length]; 
		for (int i = 0; i < mButtons.Length; i++)
		{
			ShopElement button = Object.Instantiate(shopButton);
			// Passing false keeps the clone's local layout values instead of preserving its world
			// position.
			button.transform.SetParent(tr, false);
			button.SetItem(mItems[i]);
			button.gameObject.SetActive(true);
			mButtons[i] = button;
            mUIButtons[i] = button.GetComponent<Button>();
            DataView dataView = button.GetComponent<DataView>();
            dataView.dataObject = mItems[i].gameObject;
		}


        // Inner tiles are aranged as such:
        //
        // 0 | 1
        // ---|--
        // 2 | 3
        // ---|---
        //   |

        for(int i = 0; i < mButtons.Length; i++)
        {
            // For tile i, up goes to i+2 and down to i-2, while even and odd indices pair up for
            // left and right. Tiles 0 and 1 lead down to Back and Restore. With four tiles, tile 1
            // goes up to 3, down to Restore, left to 0 and has no right.
            mUIButtons[i].navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = i+2 >= mUIButtons.Length? null : mUIButtons[i+2],
                selectOnDown = i < 2? (i%2 == 0? Back : Restore) : mUIButtons[i-2],
                selectOnLeft = i%2 > 0? mUIButtons[i-1] : null,
                selectOnRight = i%2==0? mUIButtons[i+1] : null,
            };
        } 

        // Back and Restore are linked to each other and up to the first two tiles only when both
        // are assigned.
        if (Back != null && Restore != null)
        {
            Back.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = mUIButtons[0],
                selectOnDown = null,
                selectOnLeft = null,
                selectOnRight = Restore,
            };

            Restore.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = mUIButtons[1],
                selectOnDown = null,
                selectOnLeft = Back,
                selectOnRight = null,
            };
        }
	}
	
	public void OnStoreItemPressed(ShopElement btn)
	{
        StoreItem item = null;
		// The element's index gives its StoreItem; an element not created by this manager is
		// ignored.
		for (int i = 0; i < mButtons.Length; i++)
		{
			if (mButtons[i] == btn)
			{
				item = mItems[i];
				break;
			}
		}
		if (item == null)
		{
			return;
		}
		
		string storeType = MainMenu.GetCurrentStoreType();
		string productId = item.itemId;
		AnalyticsProvider.CustomEvent("store.click", "type", storeType, "product", productId);
		// The callback may run later, so storeType and productId are captured at click time.
		// Consume runs only on Success; every other result logs store.error as Cancelled,
		// ValidationFailed or Error.
		GameScene.PurchaseProduct(item.itemId, (result) => {
			if (result == GameScene.PurchaseResult.Success)
			{
				AnalyticsProvider.CustomEvent("store.purchase", "type", storeType, "product", productId);		
				item.Consume();
			}
			else
			{
				string error = "Error";
				if (result == GameScene.PurchaseResult.Cancelled)
				{
					error = "Cancelled";
				}
				else if (result == GameScene.PurchaseResult.ValidationFailed)
				{
					error = "ValidationFailed";
				}
				AnalyticsProvider.CustomEvent("store.error", "type", storeType, "product", productId, "error", error);
			}
		});

        // Select the back button after buying the doubler.
        if(btn.isDoubler()) {
            // This runs right after the purchase is requested, not when its result arrives.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(Back.gameObject);
        }
	}

    public GameObject GetDoublerButton() {
        // Returns the tile at a fixed index in the order of Store's StoreItem children: the first
        // tile here, and the second-to-last in GetValuePack.
        return mUIButtons[0].gameObject;
    }

    public GameObject GetValuePack() {
        return mUIButtons[mButtons.Length-2].gameObject;
    }	
}
