// Stand-in for EasyFontTextMesh (a text-mesh component): keeps its text and style settings, builds no mesh.
using UnityEngine;

public class EasyFontTextMesh : MonoBehaviour
{
  public enum TEXT_ANCHOR
  {
    LowerCenter
  }

  public enum TEXT_ALIGNMENT
  {
    center
  }

  [SerializeField] string mText = "";
  [SerializeField] Font mFontType;
  [SerializeField] Material mFontMaterial;
  [SerializeField] int mFontSize = 16;
  [SerializeField] float mSize = 16f;
  [SerializeField] TEXT_ANCHOR mTextAnchor;
  [SerializeField] TEXT_ALIGNMENT mTextAlignment;
  [SerializeField] bool mEnableShadow;
  [SerializeField] Color mShadowColor = Color.black;
  [SerializeField] Vector3 mShadowDistance = new Vector3(0.1f, -0.1f, 0f);

  public string Text { get { return mText; } set { mText = value ?? ""; } }
  public Font FontType { get { return mFontType; } set { mFontType = value; } }
  public Material FontMaterial { get { return mFontMaterial; } set { mFontMaterial = value; } }
  public int FontSize { get { return mFontSize; } set { mFontSize = value; } }
  public float Size { get { return mSize; } set { mSize = value; } }
  public TEXT_ANCHOR Textanchor { get { return mTextAnchor; } set { mTextAnchor = value; } }
  public TEXT_ALIGNMENT Textalignment { get { return mTextAlignment; } set { mTextAlignment = value; } }
  public bool EnableShadow { get { return mEnableShadow; } set { mEnableShadow = value; } }
  public Color ShadowColor { get { return mShadowColor; } set { mShadowColor = value; } }
  public Vector3 ShadowDistance { get { return mShadowDistance; } set { mShadowDistance = value; } }
}
