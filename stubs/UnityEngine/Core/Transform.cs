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
    public Vector3 localEulerAngles { get { return mLocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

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
    public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
    public Vector3 lossyScale
    {
      get { return mParent == null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); }
    }

    public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
    public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
    public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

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

    public void DetachChildren() { foreach (Transform c in mChildren.ToArray()) c.SetParent(null); }
    public bool IsChildOf(Transform parent) { for (Transform t = this; t != null; t = t.mParent) if (t == parent) return true; return false; }

    public int GetSiblingIndex() { return mParent != null ? mParent.mChildren.IndexOf(this) : EngineHost.RootIndex(this); }
    public void SetSiblingIndex(int index)
    {
      List<Transform> list = mParent != null ? mParent.mChildren : null;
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
    public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
    public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
    public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
    public Vector3 TransformVector(Vector3 v) { return localToWorldMatrix.MultiplyVector(v); }
    public Vector3 TransformVector(float x, float y, float z) { return TransformVector(new Vector3(x, y, z)); }
    public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
    public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
    public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
    public Vector3 InverseTransformDirection(float x, float y, float z) { return InverseTransformDirection(new Vector3(x, y, z)); }
    public Vector3 InverseTransformVector(Vector3 v) { return worldToLocalMatrix.MultiplyVector(v); }

    public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
    public void Translate(Vector3 translation, Space relativeTo)
    {
      position += relativeTo == Space.World ? translation : TransformDirection(translation);
    }
    public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
    public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
    public void Translate(Vector3 translation, Transform relativeTo)
    {
      position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;
    }

    public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
    public void Rotate(Vector3 eulers, Space relativeTo)
    {
      Quaternion q = Quaternion.Euler(eulers);
      if (relativeTo == Space.Self) localRotation = mLocalRotation * q;
      else rotation = q * rotation;
    }
    public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
    public void Rotate(float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z), relativeTo); }
    public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
    public void Rotate(Vector3 axis, float angle, Space relativeTo)
    {
      if (relativeTo == Space.Self) localRotation = mLocalRotation * Quaternion.AngleAxis(angle, axis);
      else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
    }
    public void RotateAround(Vector3 point, Vector3 axis, float angle)
    {
      Quaternion q = Quaternion.AngleAxis(angle, axis);
      position = point + q * (position - point);
      rotation = q * rotation;
    }

    public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
    public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
    public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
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
      get { return new Vector2(localPosition.x, localPosition.y); }
      set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
    }
    public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }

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
          size += new Vector2((anchorMax.x - anchorMin.x) * Screen.width, (anchorMax.y - anchorMin.y) * Screen.height);
        }
        return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
      }
    }

    public Vector2 offsetMin
    {
      get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
      set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
    }
    public Vector2 offsetMax
    {
      get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
      set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
    }

    public enum Axis { Horizontal = 0, Vertical = 1 }
    public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

    public void SetSizeWithCurrentAnchors(Axis axis, float size)
    {
      Vector2 s = sizeDelta;
      float parentSize = rect.size[(int)axis] - s[(int)axis];
      s[(int)axis] = size - parentSize;
      sizeDelta = s;
    }

    public void GetWorldCorners(Vector3[] corners)
    {
      Rect r = rect;
      corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
      corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
      corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
      corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
    }
  }
}
