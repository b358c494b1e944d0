// Stand-in for UnityEngine.Material, Shader and ShaderVariantCollection: keep their values, shade nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
  public class Material : Object
  {
    Shader mShader;
    Dictionary<string, Color> mColors = new Dictionary<string, Color>();
    Dictionary<string, float> mFloats = new Dictionary<string, float>();
    Dictionary<string, Texture> mTextures = new Dictionary<string, Texture>();
    HashSet<string> mKeywords = new HashSet<string>();

    public Material(Shader shader)
    {
      mShader = shader;
      name = "";
    }

    public Material(Material source)
    {
      if (source == null) throw new ArgumentNullException("source");
      name = source.name;
      mShader = source.mShader;
      mColors = new Dictionary<string, Color>(source.mColors);
      mFloats = new Dictionary<string, float>(source.mFloats);
      mTextures = new Dictionary<string, Texture>(source.mTextures);
      mKeywords = new HashSet<string>(source.mKeywords);
    }

    /// <summary>"_Color"; white until set, as the usual shaders declare it.</summary>
    public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
    public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

    public void SetColor(string name, Color value) { mColors[name] = value; }
    public Color GetColor(string name)
    {
      Color c;
      if (mColors.TryGetValue(name, out c)) return c;
      return name == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f);
    }

    public void SetTexture(string name, Texture value) { mTextures[name] = value; }
    public Texture GetTexture(string name)
    {
      Texture t;
      return mTextures.TryGetValue(name, out t) ? t : null;
    }
  }

  public sealed class Shader : Object
  {
    static readonly Dictionary<string, Shader> sShaders = new Dictionary<string, Shader>();
    static readonly HashSet<string> sKeywords = new HashSet<string>();
    static readonly Dictionary<string, float> sFloats = new Dictionary<string, float>();

    Shader() { }

    /// <summary>The shader of that name (every name is found; the same object each time).</summary>
    public static Shader Find(string name)
    {
      lock (sShaders)
      {
        Shader s;
        // A name not yet seen gets a new shader stored under it, so Find never returns null in
        // this stub, unlike Unity, which returns null for a shader name it does not have.
        if (!sShaders.TryGetValue(name, out s))
        {
          s = new Shader { name = name };
          sShaders[name] = s;
        }
        return s;
      }
    }

    public static void EnableKeyword(string keyword) { sKeywords.Add(keyword); }
    public static void DisableKeyword(string keyword) { sKeywords.Remove(keyword); }

    public static void SetGlobalFloat(string name, float value) { sFloats[name] = value; }
  }

  public sealed class ShaderVariantCollection : Object
  {
    public ShaderVariantCollection() { }

    public bool isWarmedUp { get; private set; }

    /// <summary>Nothing to compile here: it only records that it was called.</summary>
    public void WarmUp() { isWarmedUp = true; }
  }
}
