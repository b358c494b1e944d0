// Stand-ins for VacuumShaders.CurvedWorld components: the bend is a shader effect, so the controller only
// keeps whether the bend is on; the eagle-eye camera component is a plain marker.
using UnityEngine;

namespace VacuumShaders.CurvedWorld
{
  public class CurvedWorld_Controller : MonoBehaviour
  {
    static CurvedWorld_Controller sActive;

    [System.NonSerialized] bool mBendDisabled;

    /// <summary>The controller in the scene (null when there is none).</summary>
    public static CurvedWorld_Controller get { get { return sActive; } }

    void Awake() { sActive = this; }
    void OnDestroy() { if (ReferenceEquals(sActive, this)) sActive = null; }

    public void DisableBend() { mBendDisabled = true; }
    public void EnableBend() { mBendDisabled = false; }
  }

  public class CurvedWorld_EagleEye : MonoBehaviour { }
}
