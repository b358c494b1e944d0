/*
 * Shared state for a tab group: the active TabPage and whether the tabs respond.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UniRx;

public class TabController : MonoBehaviour
{
    public ReactiveProperty<TabPage> activePage;
    public TabPage defaultPage;
    public string selectPageAudioId;
    public BoolReactiveProperty interactable = new BoolReactiveProperty(true);

    void Awake()
    {
        if(defaultPage == null) {
            // Falls back to the first TabPage found among the children.
            defaultPage       = GetComponentInChildren<TabPage>();
        }
        activePage            = new ReactiveProperty<TabPage>(defaultPage);
    }
}
