/*
 * Shows the player's crash tally as a grid of car icons with counts, kept invisible until the
 * player's car has crashed. UpdateHitList updates the count of an existing car type or adds a new
 * item into the rows, four per row. UpdateHitListOrder rewrites existing items in place to follow
 * a given order. Instance points to the last HitList that ran Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HitList : MonoBehaviour
{
    public GameObject hitListPanel;
    public GameObject hitListItem;

    public CanvasGroup hitListPanelCanvasGroup;

    public GameObject[] rows;

    /// <summary>
    /// Item n goes into row n / 4: the fifth item (index 4) starts row 1.
    /// </summary>
    static readonly int msItemsPerRow = 4;

    public List<Sprite> UI_Cars;

    public struct HitListElement
    {
        public Image image;
        public string carType;
        public Text text;
    };

    List<HitListElement> mList = new List<HitListElement>();

    public static HitList msInstance;

    public static HitList Instance { get { return msInstance; } }

    void Awake()
    {
        msInstance = this;
    }

    void OnDestroy()
    {
        // Cleared only if it is still this object, so a newer instance is kept.
        if (msInstance == this)
        {
            msInstance = null;
        }
    }

    void Start()
    {
        hitListPanelCanvasGroup.alpha = 0;
    }

    void Update()
    {
        PlayerCar playerCar = PlayerCar.active;
        // Alpha is only ever raised here, so the panel stays visible after the first crash.
        if (playerCar != null && playerCar.car.HasCrashed)
        {
            hitListPanelCanvasGroup.alpha = 1;
        }

    }

    /// <summary>
    /// Linear search by carType; a match only updates the text, otherwise a new item is built.
    /// </summary>
    public void UpdateHitList(string carType, int value)
    {
        int i;
        for (i = 0; i < mList.Count; i++)
        {
            HitListElement x = mList[i];
            if (x.carType == carType)
            {
                x.text.text = value.ToString();
                return;
            }
        }



        GameObject go = Instantiate(hitListItem);
        Image image = go.GetComponent<Image>();
        image.sprite = FindSprite(carType);
        image.color = new Color(255, 255, 255, 255);
        Text text = go.GetComponentInChildren<Text>();
        text.text = value.ToString();
        Shadow shadow = text.gameObject.AddComponent<Shadow>();
        shadow.effectDistance = new Vector2(1.5f, -1.5f);
        HitListElement newElement;
        newElement.carType = carType;
        newElement.image = image;
        newElement.text = text;
        int rowIndex = mList.Count / msItemsPerRow;
        if (rowIndex < rows.Length)
        {
            go.transform.SetParent(rows[rowIndex].transform);
        }
        else
        {
            Debug.LogError("ERROR: not enough rows");
        }
        // Uses the item's world x and y as local coordinates with z set to 0.
        go.transform.localPosition = new Vector3(go.transform.position.x, go.transform.position.y, 0);
        mList.Add(newElement);
        go.transform.localScale = Vector3.one;

    }

    /// <summary>
    /// Overwrites the first order.Count items by position, so it expects mList to hold at least
    /// that many.
    /// </summary>
    public void UpdateHitListOrder(List<PlayerCar.CrashedCar> order)
    {
        for (int i = 0; i < order.Count; i++)
        {
            // HitListElement is a struct, so the edited copy must be stored back into the list.
            HitListElement e = mList[i];
            PlayerCar.CrashedCar o = order[i];
            e.carType = o.type;
            e.image.sprite = FindSprite(order[i].type);
            e.text.text = order[i].num.ToString();
            mList[i] = e;
        }
    }

    /// <summary>
    /// Matches on the sprite's name; returns null if no sprite has that name.
    /// </summary>
    Sprite FindSprite(string carType)
    {

        for (int i = 0; i < UI_Cars.Count; i++)
        {
            if (UI_Cars[i].name == carType)
            {
                return UI_Cars[i];
            }
        }
        return null;
    }
}
