// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic: base of the drawn UI components; they keep their values, nothing is drawn.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  [DisallowMultipleComponent]
  [RequireComponent(typeof(RectTransform))]
  public abstract class Graphic : UIBehaviour
  {
    [SerializeField] protected Material m_Material;
    [SerializeField] private Color m_Color = Color.white;
    [SerializeField] private bool m_RaycastTarget = true;

    // Unity keeps the cross-fade tint in the CanvasRenderer, apart from color; here it is kept here and set at once.
    [NonSerialized] private Color m_CrossFadeColor = Color.white;

    protected Graphic() { }

    public virtual Color color { get { return m_Color; } set { m_Color = value; } }
    public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

    public RectTransform rectTransform { get { return transform as RectTransform; } }

    /// <summary>The first active and enabled Canvas on this object or its parents.</summary>
    public Canvas canvas
    {
      get
      {
        foreach (Canvas c in GetComponentsInParent<Canvas>())
        {
          if (c.isActiveAndEnabled) return c;
        }
        return null;
      }
    }

    // No default UI material is made: material is the one set, or null.
    public virtual Material material { get { return m_Material; } set { m_Material = value; } }

    public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
    {
      CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
    }

    public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
    {
      if (!useRGB && !useAlpha) return;
      Color c = m_CrossFadeColor;
      if (useRGB) { c.r = targetColor.r; c.g = targetColor.g; c.b = targetColor.b; }
      if (useAlpha) c.a = targetColor.a;
      m_CrossFadeColor = c;
    }

    public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
    {
      CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
    }
  }

  public abstract class MaskableGraphic : Graphic
  {
    [SerializeField] private bool m_Maskable = true;

    protected MaskableGraphic() { }

    public bool maskable { get { return m_Maskable; } set { m_Maskable = value; } }
  }
}
