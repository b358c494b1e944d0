using UnityEngine;

/// <summary>
/// A coin or cone on the road, spawned from the "Collectables" pool by AutobahnPart.SpawnCollectable
/// or SpawnCone. The active player's car collects it by driving through its trigger collider: coins
/// add to PlayerCar.coinsCollected (doubled by the coin doubler), cones to conesCollected. A collected
/// item goes back to its pool at once.
/// </summary>
public class Collectable : MonoBehaviour
{
    /// <summary>
    /// Weight of this prefab among Autobahn.collectables; a prefab with 3 is picked three times as
    /// often as one with 1.
    /// </summary>
    public float distributionFact = 1.0f;
    /// <summary>
    /// Stretch of the lane it takes, centred on its road position.
    /// </summary>
    public float length = 2.0f;
    public int coins = 1;
    public int cones = 0;
    public string audioId;
    public ParticleSystem collectEffect;

    private AutobahnPart mPart;
    private Lane.Entry<Collectable> mEntry;
    private bool mCollected = false;

    public void Init(AutobahnPart part, Lane.Entry<Collectable> entry)
    {
        mPart = part;
        mEntry = entry;
        mCollected = false;
    }

    /// <summary>
    /// Called by the part just before it despawns this item with the rest of its road. The item
    /// leaves its lane, and the despawn no longer reports back to the part, whose list is being
    /// walked.
    /// </summary>
    public void ReleaseFromPart()
    {
        mPart = null;
        RemoveLaneEntry();
    }

    void OnSpawned()
    {
        mCollected = false;
    }

    /// <summary>
    /// Any despawn, whether collected, cleared by Lane.RemoveCollectablesInRange or despawned with its
    /// part, takes the item off its part and its lane, so that a reused instance is never despawned
    /// again by the part it came from.
    /// </summary>
    void OnDespawned()
    {
        if (mPart != null)
        {
            mPart.RemoveCollectable(this);
            mPart = null;
        }
        RemoveLaneEntry();
    }

    void OnTriggerEnter(Collider other)
    {
        if (mCollected)
        {
            return;
        }
        PlayerCar player = PlayerCar.active;
        // Only the active player's car collects, and only while it drives; traffic and wrecks pass
        // through.
        if (player == null || player.car.HasCrashed)
        {
            return;
        }
        Rigidbody body = other.attachedRigidbody;
        if (body == null || body.gameObject != player.gameObject)
        {
            return;
        }
        Collect(player);
    }

    private void Collect(PlayerCar player)
    {
        mCollected = true;
        if (coins > 0)
        {
            player.coinsCollected += coins * player.CoinsFact;
        }
        if (cones > 0)
        {
            player.conesCollected += cones;
        }

        Transform tr = transform;
        if (!string.IsNullOrEmpty(audioId))
        {
            AudioController.Play(audioId, tr.position, null);
        }
        if (collectEffect != null)
        {
            Autobahn.Instance.ShurikenPool.Spawn(collectEffect, tr.position, tr.rotation * collectEffect.transform.localRotation);
        }
        Autobahn.Instance.CollectablesPool.Despawn(tr);
    }

    private void RemoveLaneEntry()
    {
        if (mEntry != null)
        {
            mEntry.Lane.Collectables.Remove(mEntry);
            mEntry = null;
        }
    }
}
