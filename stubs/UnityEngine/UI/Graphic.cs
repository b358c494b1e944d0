// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic: base of the drawn UI components; they keep their values, nothing is drawn.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
  [DisallowMultipleComponent]
  [RequireComponent(typeof(RectTransform))]
  public abstract class Graphic : UIBehaviour
  {
    [SerializeField] private Color m_Color = Color.white;

    // Unity keeps the cross-fade tint in the CanvasRenderer, apart from color; here it is kept here and set at once.
    [NonSerialized] private Color m_CrossFadeColor = Color.white;

    protected Graphic() { }

    public virtual Color color { get { return m_Color; } set { m_Color = value; } }

    public RectTransform rectTransform { get { return transform as RectTransform; } }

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
  }

  public abstract class MaskableGraphic : Graphic
  {
    protected MaskableGraphic() { }
  }
}
