// Stand-in for UnityEngine.Transform and RectTransform: hierarchy and local/world position, rotation, scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
  public class Transform : Component, IEnumerable
  {
    [NonSerialized] internal Transform mParent;
    [NonSerialized] internal List<Transform> mChildren = new List<Transform>();
    [SerializeField] internal Vector3 mLocalPosition = Vector3.zero;
    [SerializeField] internal Quaternion mLocalRotation = Quaternion.identity;
    [SerializeField] internal Vector3 mLocalScale = Vector3.one;
    [NonSerialized] public bool hasChanged;

    protected internal Transform() { }

    public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; hasChanged = true; } }
    public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; hasChanged = true; } }
    public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; hasChanged = true; } }

    public Vector3 position
    {
      get { return mParent == null ? mLocalPosition : mParent.localToWorldMatrix.MultiplyPoint3x4(mLocalPosition); }
      set { localPosition = mParent == null ? value : mParent.worldToLocalMatrix.MultiplyPoint3x4(value); }
    }
    public Quaternion rotation
    {
      get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
      set { localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
    }
    public Vector3 lossyScale
    {
      get { return mParent == null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); }
    }

    public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

    public Matrix4x4 localToWorldMatrix
    {
      get
      {
        Matrix4x4 local = Matrix4x4.TRS(mLocalPosition, mLocalRotation, mLocalScale);
        return mParent == null ? local : mParent.localToWorldMatrix * local;
      }
    }
    public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

    public Transform parent { get { return mParent; } set { SetParent(value, true); } }
    public Transform root { get { Transform t = this; while (t.mParent != null) t = t.mParent; return t; } }
    public int childCount { get { return mChildren.Count; } }
    public Transform GetChild(int index) { return mChildren[index]; }

    public void SetParent(Transform parent) { SetParent(parent, true); }
    public void SetParent(Transform parent, bool worldPositionStays)
    {
      if (parent == mParent) return;
      Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
      EngineHost.Reparent(this, parent);
      if (worldPositionStays)
      {
        position = pos;
        rotation = rot;
        Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
        localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
      }
    }
    static float Div(float a, float b) { return b == 0f ? a : a / b; }

    public void SetSiblingIndex(int index)
    {
      List<Transform> list = mParent != null ? mParent.mChildren : null;
      // A root transform is left in place here, whereas Unity reorders it among the scene's root
      // objects.
      if (list == null) return;
      list.Remove(this);
      list.Insert(Mathf.Clamp(index, 0, list.Count), this);
    }
    public void SetAsFirstSibling() { SetSiblingIndex(0); }
    public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

    public Transform Find(string name)
    {
      Transform t = this;
      foreach (string part in name.Split('/'))
      {
        if (part.Length == 0) continue;
        Transform next = null;
        foreach (Transform c in t.mChildren) if (c.name == part) { next = c; break; }
        if (next == null) return null;
        t = next;
      }
      return t;
    }
    [Obsolete("FindChild has been deprecated. Use Find instead")]
    public Transform FindChild(string name) { return Find(name); }

    public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
    public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
    public Vector3 TransformVector(Vector3 v) { return localToWorldMatrix.MultiplyVector(v); }
    public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }

    public void Translate(Vector3 translation, Space relativeTo)
    {
      position += relativeTo == Space.World ? translation : TransformDirection(translation);
    }
    public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }

    public void Rotate(Vector3 eulers, Space relativeTo)
    {
      Quaternion q = Quaternion.Euler(eulers);
      if (relativeTo == Space.Self) localRotation = mLocalRotation * q;
      else rotation = q * rotation;
    }

    public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
    public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
    public void LookAt(Vector3 worldPosition, Vector3 worldUp)
    {
      Vector3 dir = worldPosition - position;
      if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, worldUp);
    }

    public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }
  }

  public class RectTransform : Transform
  {
    [SerializeField] public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
    [SerializeField] public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
    [SerializeField] public Vector2 sizeDelta = new Vector2(100f, 100f);
    [SerializeField] public Vector2 pivot = new Vector2(0.5f, 0.5f);

    public Vector2 anchoredPosition
    {
      // In Unity, anchoredPosition is measured from the anchor reference point. Here it is plain
      // localPosition x and y, which matches Unity only when that point sits on the parent's
      // pivot, as with the default centred anchors.
      get { return new Vector2(localPosition.x, localPosition.y); }
      set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
    }

    public Rect rect
    {
      get
      {
        Vector2 size = sizeDelta;
        if (mParent is RectTransform p)
        {
          Vector2 ps = p.rect.size;
          size += new Vector2((anchorMax.x - anchorMin.x) * ps.x, (anchorMax.y - anchorMin.y) * ps.y);
        }
        else if (mParent == null || mParent.GetComponent("Canvas") != null)
        {
          // A root, or a child of a Canvas, is sized against the screen here. In Unity the canvas
          // rect depends on its render mode and any CanvasScaler, so it can differ from
          // Screen.width and Screen.height.
          size += new Vector2((anchorMax.x - anchorMin.x) * Screen.width, (anchorMax.y - anchorMin.y) * Screen.height);
        }
        return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
      }
    }
  }
}
