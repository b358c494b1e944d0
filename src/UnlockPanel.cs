/*
 * Shows unlockables in a paged grid of itemsPerPage slots, tracks the selected item, and offers a
 * price button that unlocks it. Awake builds the slots by cloning firstItem into grid. Start binds
 * slot i to the item at curPage*itemsPerPage+i, so a change of Items or of page refills the slots
 * reactively. The page count drives the arrow buttons and page indicator. The selection drives the
 * price panel, which is shown only while the selected item is not unlocked.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UniRx;

public class UnlockPanel : MonoBehaviour
{
    [SerializeField]
    private ReactiveProperty<IUnlockable> m_SelectedItem    = new ReactiveProperty<IUnlockable>();

    private UnlockPanelItem[] mGridItems;
    /// <summary>
    /// Zero-based page index.
    /// </summary>
    private ReactiveProperty<int> mCurPage                      = new ReactiveProperty<int>(0);
    /// <summary>
    /// Never null; the Items setter substitutes an empty array.
    /// </summary>
    private ReactiveProperty<IUnlockable[]> mItems              = new ReactiveProperty<IUnlockable[]>(new IUnlockable[0]);

    [FormerlySerializedAs("numberOfItems")]
    public int itemsPerPage                             = 4;
    public RectTransform grid;
    public UnlockPanelItem firstItem;
    public PricePanel pricePanel;
    public Button buttonLeft;
    public Button buttonRight;
    public string selectItemAudioId;
    public MultiPageIndicator multiPageIndicator;

    void Awake() {
        // itemsPerPage must be at least 1, since slot 0 is filled next.
        mGridItems      = new UnlockPanelItem[itemsPerPage];

        mGridItems[0] = firstItem;
        firstItem.gameObject.SetActive(false); // disable asset in scene; instantiate copies afterwards
        pricePanel.gameObject.SetActive(false);
        for(int i = 1; i<itemsPerPage; ++i) {
            // Clones are made from the deactivated firstItem, so they start inactive until bound.
            var item  = Instantiate(mGridItems[0]);
            // Passing false keeps the clone's local layout values instead of its world position.
            item.transform.SetParent(grid, false);

            mGridItems[i] = item;
        }
    }

    void Start()
    {
        if(buttonLeft != null) {
            buttonLeft.onClick.AddListener(LeftBtnClick);
        }
        if(buttonRight != null) {
            buttonRight.onClick.AddListener(RightBtnClick);
        }
        if(pricePanel != null) {
            pricePanel.onClick.AddListener(UnlockBtnClick);
            pricePanel.gameObject.SetActive(false);
        }

        for(var i = 0; i<mGridItems.Length; ++i) {
            // A fresh variable per iteration, so each subscription updates its own slot.
            var gridItem = mGridItems[i];

            GetItem(GetItemIndex(i)).Subscribe(
                (item) => {
                    // Slots past the end of the list are hidden. Example: with 6 items, 4 per
                    // page, page 1 covers indices 4 to 7, so slots 2 and 3 hide.
                    gridItem.gameObject.SetActive(item != null);
                    gridItem.item.Value = item;
                }
            ).AddTo(this);
        }

        var numPagesObservable = mItems
            .Select(items => NumberOfPages(items.Length));

        numPagesObservable
            .Subscribe(n => {
                // A single page or an empty list hides both arrows; the indicator is reset to page
                // 0 each time the page count changes.
                var hideButtons = n <= 1;
                buttonLeft.gameObject.SetActive(!hideButtons);
                buttonRight.gameObject.SetActive(!hideButtons);

                if(multiPageIndicator != null) {
                    multiPageIndicator.Init(n, 0);
                }
            }).AddTo(this);

        // Right is enabled while a later page exists. With 2 pages, page 0 gives 1<2, true, and
        // page 1 gives 2<2, false.
        mCurPage.CombineLatest(numPagesObservable, (curPage, curNumPages) => curPage + 1 < curNumPages)
            .Subscribe(active => buttonRight.interactable = active)
            .AddTo(this);

        mCurPage
            .Select(curPage => curPage > 0)
            .Subscribe(active => buttonLeft.interactable = active)
            .AddTo(this);

        m_SelectedItem
            .Subscribe(item => {
                if(item != null) {
                    // A null selection keeps the previous price text.
                    pricePanel.text = item.price.ToString();
                }
            })
            .AddTo(this);

        // Switch follows only the current selection's unlock stream. No selection counts as not
        // unlocked, so the panel shows.
        m_SelectedItem
            .Select(item => item != null ? 
                Unlockable.OnceUnlocked(item) : Observable.Return(false))
            .Switch()
            .Subscribe(unlocked => pricePanel.gameObject.SetActive(!unlocked))
            .AddTo(this);

        mCurPage.Where(_ => multiPageIndicator != null)
            .Subscribe(newPage => {
                multiPageIndicator.indicatedPage.Value = newPage;
            })
            .AddTo(this);
    }

    /// <summary>
    /// Selects the first item whose key matches, else the first item; an empty list leaves the
    /// selection as it is.
    /// </summary>
    public void SelectItemOrFirst(string key)
    {
        var items = mItems.Value;
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i].key == key)
            {
                m_SelectedItem.Value = items[i];
                return;
            }
        }

        if (items.Length > 0)
            m_SelectedItem.Value = items[0];
    }

    public IUnlockable[] Items { 
        get { return mItems.Value; }
        // Null becomes an empty array so the streams never see null. A new list starts on its first
        // page, where the page indicator starts too.
        set { 
            if(value != null) {
                mItems.Value = value;
            } else {
                mItems.Value = new IUnlockable[0];
            }
            mCurPage.Value = 0;
        }
    }

    public IUnlockable SelectedItem {
        get { return m_SelectedItem.Value; }
        set { m_SelectedItem.Value = value; }
    }

    public IObservable<IUnlockable> SelectedItemAsObservable {
        get { return m_SelectedItem; }
    }

    void OnEnable() {
        // Have to manually push here; reactive property will return without
        // sending a message if the new value equals the old value.
        m_SelectedItem.SetValueAndForceNotify(m_SelectedItem.Value);
    }

    private IObservable<int> GetItemIndex(int index) {
        // Example: page 2 with 4 per page maps slot 1 to index 9.
        return mCurPage.Select(pageIdx => pageIdx * itemsPerPage + index);
    }

    private IObservable<IUnlockable> GetItem(IObservable<int> indexObservable) {
        return mItems.CombineLatest(indexObservable, (items, index) => {
            if(index >= 0 && index < items.Length) {
                return items[index];
            } else {
                return (IUnlockable)null;
            }
        });
    }

    /// <summary>
    /// Rounds up. 9 items at 4 per page gives 2 full pages plus 1, so 3; 0 items gives 0.
    /// </summary>
    private int NumberOfPages(int itemsLength) {
        int numPages = itemsLength / itemsPerPage;
        if(itemsLength%itemsPerPage > 0) {
            numPages++;
        }

        return numPages;
    }

    private int ClampPage(int page, int itemsLength) {
        var numPages = NumberOfPages(itemsLength);

        // With no items numPages is 0, so the page becomes -1 and is then raised to 0.
        if(page >= numPages) { page = numPages-1; }
        if(page < 0)         { page = 0; }

        return page;
    }

    private void LeftBtnClick() {
        mCurPage.Value = ClampPage(mCurPage.Value - 1, mItems.Value.Length);
    }

    private void RightBtnClick() {
        mCurPage.Value = ClampPage(mCurPage.Value + 1, mItems.Value.Length);
    }

    private void UnlockBtnClick()
    {
        Unlockable.Unlock(m_SelectedItem.Value);
    }
}
