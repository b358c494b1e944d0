// Stand-in for UnityStandardAssets.ImageEffects.BlurOptimized: a camera image effect that keeps its blur size, draws nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
  public class BlurOptimized : MonoBehaviour
  {
    public float blurSize = 3f;
  }
}
