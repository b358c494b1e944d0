/*
 * Counts the player's crashes into trees on this object. Sensor-tagged colliders are ignored, and
 * a player hit always sets treeCrashed. A collision raises treesCrashed only if it touches at
 * least one of this object's colliders that has not been hit before.
 */
using UnityEngine;
using System.Collections.Generic;

public class TreesCollider : MonoBehaviour
{
    public static readonly float treeRadius = 0.6f;
    public static readonly float treeRadiusSq = TreesCollider.treeRadius *
        TreesCollider.treeRadius;

    private bool mDidCollide;
    /// <summary>
    /// Colliders already hit; never cleared, so each tree collider counts once for the life of the
    /// object.
    /// </summary>
    private List<Collider> mColliders = new List<Collider>();

    private void OnCollisionEnter(Collision col)
    {
        if (col.collider.CompareTag("Sensor"))
        {
            return;
        }

        if (col.gameObject.CompareTag("Player"))
        {
            PlayerCar.active.treeCrashed = true;
        }

        bool counted = false;
        Collider prevCollider = null;
        int col_contacts_count = col.contacts.Length;
        for (int j = 0; j < col_contacts_count; j++)
        {
            Collider other = col.contacts[j].thisCollider;
            // prevCollider skips consecutive contacts on the same collider before the list lookup.
            if (other != prevCollider && !mColliders.Contains(other))
            {
                mColliders.Add(other);
                counted = true;
                prevCollider = other;
            }
        }

        if (!counted)
        {
            return;
        }

        if (PlayerCar.active != null)
        {
            PlayerCar.active.treesCrashed++;
        }
        mDidCollide = true;
    }
}
