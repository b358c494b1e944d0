using UnityEngine;

/// <summary>
/// Shows a friend's profile on a traffic car: a sign above it with the friend's name and picture,
/// from SetProfile until the car goes back to its pool. Autobahn keeps at most one active at a time.
/// </summary>
public class CarAvatar : MonoBehaviour
{
    public GameObject avatar;
    public TextMesh nameLabel;
    public Renderer picture;

    private SocialManagerLegacy.IProfile mProfile;
    private bool mActive = false;
    private bool mHasPicture = false;

    public bool Active
    {
        get { return mActive; }
    }

    void Awake()
    {
        Hide();
    }

    public void SetProfile(SocialManagerLegacy.IProfile profile)
    {
        mProfile = profile;
        mActive = true;
        mHasPicture = false;
        if (nameLabel != null)
        {
            nameLabel.text = profile.name;
        }
        // A Facebook picture loads in the background; Update puts it on once it is there.
        profile.UpdateImage();
        ShowPicture();
        if (avatar != null)
        {
            avatar.SetActive(true);
        }
    }

    void Update()
    {
        if (mActive && !mHasPicture)
        {
            ShowPicture();
        }
    }

    void OnDespawned()
    {
        Hide();
    }

    private void ShowPicture()
    {
        if (picture != null && mProfile.image != null)
        {
            picture.material.mainTexture = mProfile.image;
            mHasPicture = true;
        }
    }

    private void Hide()
    {
        mActive = false;
        mProfile = null;
        if (avatar != null)
        {
            avatar.SetActive(false);
        }
    }
}
