/*
 * One tab button and its page. Clicking makes this tab the controller's active page. The highlight
 * image and page object follow the active page, and while the controller is not interactable every
 * tab shows as inactive. IsActive and WasActive expose the tab's state to other code.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UniRx;

public class TabPage : MonoBehaviour {
    public TabController controller;
    public Image icon;
    public GameObject page;

    void Start() {
        var image   = GetComponent<Image>();
        var btn     = GetComponent<Button>();

        btn.onClick.AddListener(MakeActive);

        controller.activePage
            .CombineLatest(controller.interactable, (page, interactable) => interactable ? page : null)
            .Subscribe(activePage => {
                var isActive = activePage == this;
                image.enabled     = isActive;
                if(this.page != null) {
                    this.page.SetActive(isActive);
                }
            })
            .AddTo(this);

        controller.interactable
            .Subscribe(interactable => {
                // Grey tint while the tabs are disabled.
                icon.color   = !interactable ? new Color(0.5f, 0.5f, 0.5f, 1.0f) : new Color(1, 1, 1, 1);
            })
            .AddTo(this);
    }

    public void MakeActive() {
        if(controller.interactable.Value) {
            var wasActive   = controller.activePage.Value == this;
            controller.activePage.Value = this;
            // The sound plays only when the active tab actually changes.
            if(!wasActive && !string.IsNullOrEmpty(controller.selectPageAudioId)) {
                AudioController.Play(controller.selectPageAudioId);
            }
        }
    }

    public IObservable<bool> IsActive { 
        get {
            return controller.activePage
                .Select(activePage => activePage == this)
                .DistinctUntilChanged();
        }
    }


    public IObservable<bool> WasActive {
        get {
            // Drops the leading false values, so the stream starts at the first activation and a
            // later false means the tab was left.
            return IsActive.SkipWhile(val => !val);
        }
    }
}
