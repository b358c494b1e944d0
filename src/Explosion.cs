/*
 * Applies a one-shot blast. Explode turns explosionOffset into a world-space center. ExplodeAt
 * then collects colliders in a sphere whose radius grows with the cube root of the strength
 * factor, and AffectBody pushes and damages each rigidbody once. Colliders without a rigidbody are
 * handled by tag: a car collider pulls in the car's rigidbodies, and triggers receive an OnExplode
 * message. The last center, radius and factor are stored so GetExplosionForceAtPoint can be
 * queried afterwards, and mDidExplode, reset by the pool spawn callbacks, limits each instance to
 * one blast.
 */
using System.Collections.Generic;
using UnityEngine;

public class Explosion : MonoBehaviour
{
    /// <summary>
    /// Damage is half of the applied force before the distance falloff is applied.
    /// </summary>
    private static readonly float msExplosionDamageFact = 0.5f;
    /// <summary>
    /// Bodies at or above this world height can still be crashed and damaged, but they get no
    /// physical push.
    /// </summary>
    private static readonly float msMaxHeight = 25f;
    /// <summary>
    /// Floor for the distance falloff, so a body at the edge of the sphere, or with its center
    /// outside it, still gets 10% of the full effect.
    /// </summary>
    private static readonly float msMinDistFact = 0.1f;

    public bool autoDestroy = true;
    public bool autoExplode;
    public bool ignorePlayer;
    public bool useSpawnPool;
    public GameObject explosion;
    public Vector3 explosionOffset;
    public float explosionScale = 1f;
    public float explosionForce = 3000f;
    public float explosionRadius = 5f;
    public float explosionUpforce = 1f;
    public float playerDamageFact = 1f;
    public string audioId;
    public string spawnPool;

    private Vector3 mCurExplosionCenter;
    private float mCurExplosionFact;
    private float mCurExplosionRadius;
    private bool mDidExplode;

    private void Start()
    {
        mDidExplode = false;
        mCurExplosionCenter = Vector3.zero;
        mCurExplosionRadius = 0f;
        mCurExplosionFact = 0f;

        if (autoExplode)
            Explode();
    }

    /// <summary>
    /// Repeated calls, or calls after a despawn, do nothing. The flag is set after ExplodeAt, and
    /// then the object is either despawned to the named pool or destroyed.
    /// </summary>
    public void Explode(float explosionFact)
    {
        if (mDidExplode)
            return;

        ExplodeAt(transform.TransformPoint(explosionOffset), explosionFact);
        mDidExplode = true;

        if (autoDestroy)
        {
            if (useSpawnPool)
                PathologicalGames.PoolManager.Pools[spawnPool].Despawn(transform);
            else
                Destroy(gameObject);
        }
    }

    public void Explode()
    {
        Explode(1f);
    }

    /// <summary>
    /// Spawning rearms a pooled instance, and despawning marks it spent so an idle pooled copy
    /// cannot explode.
    /// </summary>
    private void OnSpawned()
    {
        mDidExplode = false;
    }

    private void OnDespawned()
    {
        mDidExplode = true;
    }

    /// <summary>
    /// The caller may pass the owning car; otherwise it is looked up in the body's parents.
    /// distFact is 1 at the center, falls linearly with squared distance and is clamped: radius 5
    /// and distance 3 give (25-9)/25 = 0.64.
    /// </summary>
    private void AffectBody(Rigidbody body, Car car, Vector3 pos, float explosionFact, float expRadiusSq)
    {
        if (body == null)
            return;

        if (ignorePlayer && body.CompareTag(Tags.Player))
            return;

        if (car == null)
            car = Car.FindCarInParents(body.transform);

        float mass = body.mass;
        if (body.CompareTag(Tags.Player))
            mass *= playerDamageFact;
        float distFact = ((expRadiusSq - (body.position - pos).sqrMagnitude) / expRadiusSq);
        if (distFact > 1f)
            distFact = 1f;
        else if (distFact < msMinDistFact)
            distFact = msMinDistFact;

        // Scaling by mass gives every body the same push whatever its weight; damage grows with
        // mass too, and a player's mass counts playerDamageFact times. Force 3000, mass 2, falloff
        // 0.64 gives force 6000 and damage 1920.
        float force = (explosionForce * mass) * explosionFact;
        float damage = (force * msExplosionDamageFact) * distFact;

        // Bodies of an intact car go on only if CrashByExplosion(damage) returns true. Bodies with
        // no car, or whose car has already crashed, always go on.
        if (car != null && !car.HasCrashed && !car.CrashByExplosion(damage))
            return;

        if (body.position.y < msMaxHeight)
            body.AddExplosionForce(force, pos, explosionRadius, explosionUpforce);

        // Damage goes only to a car that counts as crashed at this point.
        if (car != null && car.HasCrashed)
            car.ApplyExplosionDamage(damage, body);
    }

    /// <summary>
    /// The radius scales with the cube root of the factor, so radius 5 with factor 8 gives 10.
    /// affectedBodies stops a rigidbody with several overlapping colliders from being hit twice.
    /// </summary>
    public void ExplodeAt(Vector3 pos, float explosionFact)
    {
        float depth;
        bool showExplosion = !WaterSurface.IsBelowSurface(pos, out depth);
        HashSet<Rigidbody> affectedBodies = new HashSet<Rigidbody>();
        float expRadius = explosionRadius * Mathf.Pow(explosionFact, 1f / 3f);
        float expRadiusSq = expRadius * expRadius;

        mCurExplosionCenter = pos;
        mCurExplosionRadius = expRadius;
        mCurExplosionFact = explosionFact;

        foreach (Collider collider in Physics.OverlapSphere(pos, expRadius))
        {
            if (collider == null || collider.GetComponent<Crate>() != null)
                continue;

            Rigidbody rigidbody = collider.GetComponent<Collider>().attachedRigidbody;
            if (rigidbody != null && affectedBodies.Add(rigidbody))
            {
                AffectBody(rigidbody, null, pos, explosionFact, expRadiusSq);
                continue;
            }

            // A car collider without a rigidbody stands for the whole car. Once
            // CrashByExplosion(0) returns true, each car rigidbody not yet hit is affected, with
            // the car passed in directly.
            if (rigidbody == null && collider.CompareTag(Tags.Car))
            {
                Car car = Car.FindCarInParents(collider.GetComponent<Collider>().transform);

                if (car != null && car.CrashByExplosion(0f))
                {
                    for (int i = 0; i < car.Rigidbodies.Length; i++)
                    {
                        Rigidbody carRigidbody = car.Rigidbodies[i];
                        if (carRigidbody != null && affectedBodies.Add(carRigidbody))
                        {
                            AffectBody(carRigidbody, car, pos, explosionFact, expRadiusSq);
                        }
                    }
                }

                continue;
            }

            // Any other trigger without a rigidbody gets OnExplode with this component as the
            // argument. No receiver is required.
            if (rigidbody == null && collider.isTrigger)
            {
                collider.SendMessage("OnExplode", this, SendMessageOptions.DontRequireReceiver);
            }
        }

        // Above the surface, the effect spawns from the Shuriken pool and the sound plays.
        // Underwater, there is no sound, and the heavy splash is used when depth is below the
        // threshold, the light one otherwise. Nothing is shown when no WaterController is active.
        if (showExplosion)
            PathologicalGames.PoolManager.Pools["Shuriken"].Spawn(explosion.transform, pos, Quaternion.identity);
        else if (WaterController.active != null)
        {
            if (depth < WaterController.ksWaterExplosionThreshold)
            {
                if (WaterController.active.waterExplosionHeavy != null)
                    Instantiate(WaterController.active.waterExplosionHeavy, pos, Quaternion.identity);
            }
            else if (WaterController.active.waterExplosionLight != null)
                Instantiate(WaterController.active.waterExplosionLight, pos, Quaternion.identity);
        }

        if (showExplosion)
            AudioController.Play(audioId, pos);
    }

    /// <summary>
    /// Reuses the center, radius and factor stored by the last ExplodeAt, with the same clamped
    /// falloff. The result points away from the center and is not scaled by mass: force 3000,
    /// factor 1 and falloff 0.64 give a magnitude of 1920.
    /// </summary>
    public Vector3 GetExplosionForceAtPoint(Vector3 pos)
    {
        Vector3 center = mCurExplosionCenter;
        float expRadius = mCurExplosionRadius;
        float expRadiusSq = expRadius * expRadius;

        Vector3 dir = (pos - center).normalized;
        float distFact = ((expRadiusSq - (pos - center).sqrMagnitude) / expRadiusSq);
        if (distFact > 1f)
            distFact = 1f;
        else if (distFact < msMinDistFact)
            distFact = msMinDistFact;

        return dir * (explosionForce * mCurExplosionFact * distFact);
    }
}
