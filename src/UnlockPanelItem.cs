/*
 * One slot of an UnlockPanel. It holds its item, reports whether that item is the panel's
 * selection, and selects it when activated.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class UnlockPanelItem : MonoBehaviour
{
    public UnlockPanel panel;
    public ReactiveProperty<IUnlockable> item       = new ReactiveProperty<IUnlockable>();
    public IObservable<bool> selected               { get; private set; }

    void Awake() {
        // panel must be assigned before Awake. A null selection never counts as selected, so empty
        // slots stay unselected.
        selected            = item.CombineLatest(panel.SelectedItemAsObservable, (slotItem, selectedItem) => selectedItem != null && slotItem == selectedItem);
    }

    public void MakeActive()
    {
        var wasSelected = (panel.SelectedItem == item.Value);
        panel.SelectedItem = item.Value;
        // The sound plays only when the selection changes.
        if (!wasSelected && !string.IsNullOrEmpty(panel.selectItemAudioId))
        {
            AudioController.Play(panel.selectItemAudioId);
        }
    }
}
