// Stand-in for UnityEngine.Renderer, MeshRenderer and TrailRenderer: keep materials and flags, draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
  public class Renderer : Component
  {
    [SerializeField] bool m_Enabled = true;
    [SerializeField] Material[] m_Materials = new Material[0];
    public bool receiveShadows = true;
    // the per-renderer copies made by `material`/`materials` (a copy of this object makes its own)
    [NonSerialized] HashSet<Material> mOwnCopies;

    public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

    public Material sharedMaterial
    {
      get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
      set
      {
        if (m_Materials.Length == 0) m_Materials = new Material[1];
        m_Materials[0] = value;
      }
    }

    public Material[] sharedMaterials
    {
      get { return (Material[])m_Materials.Clone(); }
      set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
    }

    /// <summary>This renderer's own copy of its first material, made on first use as in Unity.</summary>
    public Material material
    {
      get
      {
        if (m_Materials.Length == 0) m_Materials = new Material[1];
        m_Materials[0] = OwnCopy(m_Materials[0]);
        return m_Materials[0];
      }
      set { sharedMaterial = value; }
    }

    /// <summary>This renderer's own copies of all its materials.</summary>
    public Material[] materials
    {
      get
      {
        for (int i = 0; i < m_Materials.Length; i++) m_Materials[i] = OwnCopy(m_Materials[i]);
        return (Material[])m_Materials.Clone();
      }
      set { sharedMaterials = value; }
    }

    Material OwnCopy(Material m)
    {
      if (mOwnCopies == null) mOwnCopies = new HashSet<Material>();
      if (m != null && mOwnCopies.Contains(m)) return m;
      Material copy = m != null ? new Material(m) : new Material((Shader)null) { name = "Default-Material" };
      copy.name = (m != null ? m.name : copy.name) + " (Instance)";
      mOwnCopies.Add(copy);
      return copy;
    }
  }

  public class MeshRenderer : Renderer
  {
  }

  public class TrailRenderer : Renderer
  {
    public float time = 5f;
  }
}
