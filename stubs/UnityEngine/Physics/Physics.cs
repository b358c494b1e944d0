// Stand-in for UnityEngine.Physics and RaycastHit: nothing collides; rays (against the colliders' bounds) and OverlapSphere are plain geometric queries.
using System.Collections.Generic;

namespace UnityEngine
{
  public struct RaycastHit
  {
    public Vector3 point { get; set; }
    public float distance { get; set; }
    public Collider collider { get; set; }
    public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
  }

  public class Physics
  {
    public const int IgnoreRaycastLayer = 1 << 2;
    public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
    public const int AllLayers = ~0;

    public static bool queriesHitTriggers = true;

    // ------------------------------------------------------------ rays

    /// <summary>The nearest of RaycastAll's hits.</summary>
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
      hitInfo = default(RaycastHit);
      foreach (RaycastHit hit in RaycastAll(origin, direction, maxDistance, layerMask))
      {
        if (hitInfo.collider == null || hit.distance < hitInfo.distance) hitInfo = hit;
      }
      return hitInfo.collider != null;
    }

    /// <summary>
    /// The enabled colliders of active objects on the mask's layers whose bounds the ray enters within
    /// maxDistance, in no set order; triggers too while queriesHitTriggers is set. A collider the ray
    /// starts in is not hit.
    /// </summary>
    public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
    {
      var ray = new Ray(origin, direction);
      var found = new List<RaycastHit>();
      foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
      {
        var c = (Collider)o;
        if (!c.enabled || (c.isTrigger && !queriesHitTriggers)) continue;
        if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
        float distance;
        if (c.bounds.IntersectRay(ray, out distance) && distance >= 0f && distance <= maxDistance)
        {
          found.Add(new RaycastHit { point = ray.GetPoint(distance), distance = distance, collider = c });
        }
      }
      return found.ToArray();
    }

    // ------------------------------------------------------------ overlap

    /// <summary>
    /// The enabled colliders of active objects on the mask's layers whose shape (a sphere collider)
    /// or bounds (the others) meet the sphere; triggers too while queriesHitTriggers is set.
    /// </summary>
    public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
    {
      var found = new List<Collider>();
      float r2 = radius * radius;
      foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
      {
        var c = (Collider)o;
        if (!c.enabled || (c.isTrigger && !queriesHitTriggers)) continue;
        if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
        bool hit;
        if (c is SphereCollider s)
        {
          float reach = radius + s.worldRadius;
          hit = (s.worldCenter - position).sqrMagnitude <= reach * reach;
        }
        else hit = c.bounds.SqrDistance(position) <= r2;
        if (hit) found.Add(c);
      }
      return found.ToArray();
    }
  }
}
