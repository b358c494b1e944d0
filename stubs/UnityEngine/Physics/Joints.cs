// Stand-in for UnityEngine.Joint, HingeJoint and JointLimits: settings kept, nothing is held or broken.
namespace UnityEngine
{
  public struct JointLimits
  {
  }

  public class Joint : Component
  {
    public Rigidbody connectedBody;
    public Vector3 anchor;
    public Vector3 axis = Vector3.right;
    public float breakForce = float.PositiveInfinity;
    public float breakTorque = float.PositiveInfinity;
  }

  public class HingeJoint : Joint
  {
    public bool useLimits;
    public JointLimits limits;
  }
}
