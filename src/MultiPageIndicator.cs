/*
 * Builds a row of page-indicator instances and shows the selected page by moving the one selected
 * instance to that page's sibling index. Setting indicatedPage after Init moves it.
 */
using UnityEngine;
using UniRx;

public class MultiPageIndicator : MonoBehaviour
{
    private int numPages = 3;

    public GameObject selectedPrefab;
    public GameObject unselectedPrefab;

    private Transform selectedIndicator;

    public ReactiveProperty<int> indicatedPage = new ReactiveProperty<int>();

    public void Init(int numPages, int initiallySelected = 0)
    {
        this.numPages = numPages;

        for (int index = 0; index < numPages; ++index) {
            GameObject prefab = (initiallySelected == index) ? selectedPrefab : unselectedPrefab;
            
            // One instance per page; only the one at initiallySelected uses selectedPrefab, and
            // its transform is kept for moving later.
            GameObject instance = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity, transform);

            instance.transform.localPosition = Vector3.zero;
            
            if (initiallySelected == index) {
                selectedIndicator = instance.transform;
            }
        }

        indicatedPage.Value = initiallySelected;
        // A ReactiveProperty emits its current value on subscribe, so the initial page is applied
        // at once; with 3 pages, page 2 moves the selected instance to last place.
        indicatedPage.Subscribe(page =>
        {
            selectedIndicator.SetSiblingIndex(page);
        }).AddTo(this);
    }
}
