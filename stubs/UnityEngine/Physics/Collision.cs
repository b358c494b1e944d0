// Stand-in for UnityEngine.Collision and ContactPoint: all members settable, so the host or a test builds one and sends OnCollisionEnter.
using System.Collections;

namespace UnityEngine
{
  public struct ContactPoint
  {
    public Vector3 point { get; set; }
    public Vector3 normal { get; set; }
    public Collider thisCollider { get; set; }
  }

  /// <summary>What the receiving object hit: the other collider, its body and the contacts.</summary>
  public class Collision : IEnumerable
  {
    Rigidbody mRigidbody;
    bool mRigidbodySet;
    ContactPoint[] mContacts = new ContactPoint[0];

    public Collision() { }

    public Collider collider { get; set; }
    public Vector3 relativeVelocity { get; set; }
    public ContactPoint[] contacts { get { return mContacts; } set { mContacts = value ?? new ContactPoint[0]; } }

    /// <summary>The other body: the collider's attached Rigidbody unless set.</summary>
    public Rigidbody rigidbody
    {
      get { return mRigidbodySet ? mRigidbody : (collider != null ? collider.attachedRigidbody : null); }
      set { mRigidbody = value; mRigidbodySet = true; }
    }

    /// <summary>The other body's transform, or the collider's when there is no body.</summary>
    public Transform transform
    {
      get
      {
        Rigidbody body = rigidbody;
        if (body != null) return body.transform;
        return collider != null ? collider.transform : null;
      }
    }

    public GameObject gameObject { get { Transform t = transform; return t != null ? t.gameObject : null; } }

    public IEnumerator GetEnumerator() { return mContacts.GetEnumerator(); }
  }
}
