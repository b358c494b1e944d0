/*
 * Fills one shop tile from a StoreItem: its price, coin count and, for a doubler item, a different
 * layout and a purchased state. The tile is also aligned with the item's PositionMarker transform.
 * SetItem caches the item and any Entitlement on it. Update then reads those cached values every
 * frame, so SetItem must run first. On TV platforms the item's TVUIButton is pointed at this
 * tile's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(AlignWithWorldTransform))]
public class ShopElement : MonoBehaviour {

    /// <summary>
    /// The view for the price string
    /// </summary>
    public Text Price;

    /// <summary>
    /// The view for the amount of coins provided
    /// </summary>
    public Text Coins;

    /// <summary>
    /// A label which is repositioned depending on if
    /// This item is a doubler
    /// </summary>
    public RectTransform CoinLabel;

    private StoreItem item;
    private Entitlement doubler;

    /// <summary>
    /// Sets the item to be displayed on this element
    /// </summary>
    /// <param name='item'>
    /// Item.
    /// </param>
    public void SetItem(StoreItem item)
    {
        this.item = item;
        GetComponent<AlignWithWorldTransform>().worldTransform = item.gameObject.GetDataView<Transform>("PositionMarker");
        
        GameScene.ProductInfo p;
        // The localized "Buy" text is the fallback until GameScene.inAppProductInfo holds a price
        // for this item's id.
        string price = "Buy".l();
        if(GameScene.inAppProductInfo.TryGetValue(item.itemId, out p)) {
            price = p.price;
        }
        Price.text = price;

        CoinPack pack = item.GetComponent<CoinPack>();
        doubler = item.GetComponent<Entitlement>();
        
        if (pack != null) {
            // The #,0 format groups thousands with the current culture's separator, so 12500 coins
            // show as 12,500 in English cultures.
            Coins.text = string.Format("{0:#,0}", pack.coins);   
        }

        // A doubler replaces any coin count set above with "x 2". It also moves the label to a
        // top-left anchor and the coin text to fixed offsets.
        if(doubler != null) {
            Coins.text = "x 2";
            CoinLabel.anchorMin = CoinLabel.anchorMax = new Vector2(0f, 1f);
            CoinLabel.anchoredPosition = new Vector2(59.7f, -17.45f);

            RectTransform r = Coins.GetComponent<RectTransform>();
            if(r != null) {
                r.anchoredPosition = new Vector2(15f, -4f);
            }

            // A doubler bought earlier shows "Purchased", switches to colour tint and cannot be
            // pressed.
            if (doubler.IsPurchased)
            {
                Price.text = " " + "Purchased".l();
                GetComponent<Button>().transition = Selectable.Transition.ColorTint;
                GetComponent<Button>().interactable = false;
            }
        }

        if (GamePlatform.IsTV)
        {
            TVUIButton uibutton = item.gameObject.GetDataView<TVUIButton>(null);
            uibutton.button = gameObject;
        }
    }

    public void Update()
    {
        GameScene.ProductInfo p;
        // The store's price is reapplied every frame, so a price that arrives after SetItem still
        // appears. A doubler bought later is then switched to "Purchased" and disabled.
        if(GameScene.inAppProductInfo.TryGetValue(item.itemId, out p)) {
            Price.text = p.price;
        }

        if (doubler == null)
            return;

        if(doubler.IsPurchased)
        {
            Price.text = " " + "Purchased".l();
            GetComponent<Button>().interactable = false;
        }
    }

    public bool isDoubler()
    {
        return (doubler != null);
    }

    private void OnDisable() 
    {
        bool isTV = GamePlatform.IsTV;

        RectTransform tr = GetComponent<RectTransform>();

        // Only on touch devices that are not TV does disabling the tile set its scale to 1.5 on
        // all axes.
        if(Input.touchSupported && !isTV && tr != null) {
            tr.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        }       
    }
}
