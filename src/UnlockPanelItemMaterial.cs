/*
 * Styles a slot that holds a car material. It tints the images with the material's two colours and
 * darkens the backgrounds. It shows the lock overlay until the material is unlocked, and it scales
 * the slot up while selected and down otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

[RequireComponent(typeof(UnlockPanelItem))]
public class UnlockPanelItemMaterial : MonoBehaviour
{
    public Image primaryImage;
    public Image secondaryImage;
    public Image primaryBackground;
    public Image secondaryBackground;
    [Range(0f, 1f)]
    public float backgroundAlpha;
    public GameObject locked;

    void Start() {
        var item = GetComponent<UnlockPanelItem>();

        var carInfoMat = item.item
            .Select(mat => mat as UnlockableCarInfo.CarMaterial)
            .Where(mat => mat != null);

        carInfoMat.Select(mat => Unlockable.OnceUnlocked(mat))
            .Switch()
            .Subscribe(unlocked => {
                locked.SetActive(!unlocked );
            })
            .AddTo(this);

        carInfoMat
            .Subscribe(mat => {
                primaryImage.color      = mat.material.primaryColor;
                secondaryImage.color    = mat.material.secondaryColor;
                // Lerp toward black: backgroundAlpha 0 keeps the colour and 1 gives black; 0.25
                // turns red (1,0.4,0) into (0.75,0.3,0).
                primaryBackground.color    = Color.Lerp(mat.material.primaryColor, Color.black, backgroundAlpha);
                secondaryBackground.color    = Color.Lerp(mat.material.secondaryColor, Color.black, backgroundAlpha);
            })
            .AddTo(this);

        item.selected
            .Subscribe(selected => {
                // The selected slot is drawn at 1.2 times size and unselected slots at 0.9, with
                // depth left at 1.
                transform.localScale = selected ?
                    new Vector3(1.2f, 1.2f, 1.0f) :
                    new Vector3(0.9f, 0.9f, 1.0f);
            })
            .AddTo(this);
    }
}
