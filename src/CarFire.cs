/*
 * Ignites a car-fire effect when a ball tagged with triggerTag hits one of the listed colliders.
 * It ignites at once while the FireBall powerup is active, or otherwise once that collider's hit
 * points run down to zero. A hit during the FreezeBall powerup while burning puts the fire out
 * through Reset. Awake snapshots each collider's starting hit points, so the match-end and deinit
 * handlers can restore them and extinguish the fire before the next match.
 */
using UnityEngine;
using SelneRa;

public class CarFire : BaseBehaviour
{
    [System.Serializable]
    public class ColliderObject
    {
        public CollisionAnnouncer collider;
        /// <summary>
        /// -1 never passes the greater-than-zero check, so such a collider can only be ignited by
        /// the FireBall powerup; with 3, the third ball hit takes it to 0 and ignites.
        /// </summary>
        public int _HitPoints = -1;
    }
    public ColliderObject[] colliders;
    public ParticleSystem fireParticles;
    public string triggerTag = "Ball";
    bool ready;
    bool triggered;
    int[] startHitPoints;

    bool ParticlesHasChildren
    {
        get
        {
            if (fireParticles == null)
                return false;
            return fireParticles.transform.childCount > 0;
        }
    }

    void Awake()
    {
        // Taken before any hit is counted and indexed like colliders, so HandleOnMatchEnded can
        // copy the values back by position.
        startHitPoints = System.Array.ConvertAll(colliders, c => c._HitPoints);
        foreach (ColliderObject arr_col in colliders)
        {
            arr_col.collider.OnCollision += HandleOnCollision;
        }
        FireBall.OnInitialize += HandleOnInitialize;

        MatchLogic.OnMatchEnded += HandleOnMatchEnded;
        MatchLogic.OnDeinit += HandleOnMatchEnded;
    }

    private void HandleOnMatchEnded()
    {
        for (int i = 0; i < colliders.Length; i++)
            colliders[i]._HitPoints = startHitPoints[i];
        Reset();
    }

    void HandleOnInitialize()
    {
        ready = true;
    }

    void HandleOnCollision(Collision col, GameObject go)
    {
        bool fireCollision = false;
        bool freezeCollision = false;
        bool shouldExplode = false;

        ColliderObject colliderObject = GetColliderObject(go);

        // Only the first contact whose other collider carries triggerTag is acted on, because
        // every branch except the logging one breaks. The FireBall check comes first, so hit
        // points are not spent while that powerup is active, and once triggered only the freeze
        // branch can apply.
        for (int i = 0; i < col.contacts.Length; i++)
        {
            if (col.contacts[i].otherCollider.tag == triggerTag)
            {
                if (!triggered && PowerupManager.PowerupIsActive(PowerupType.FireBall))
                {
                    fireCollision = true;
                    break;
                }
                else if (triggered && PowerupManager.PowerupIsActive(PowerupType.FreezeBall))
                {
                    freezeCollision = true;
                    break;
                }
                else if (colliderObject != null && colliderObject._HitPoints > 0 && !triggered)
                {
                    colliderObject._HitPoints--;
                    shouldExplode = colliderObject._HitPoints == 0;
                    break;
                }
                else
                {
                    CGDebug.Log("ready " + ready + ", !triggered " + !triggered + ", fireball active? " + PowerupManager.PowerupIsActive(PowerupType.FireBall));
                }
            }
        }
        CGDebug.Log("firecollision " + fireCollision);

        if (fireCollision || shouldExplode)
        {
            triggered = true;
            fireParticles.Play(ParticlesHasChildren);
            AudioController.PlaySFX("CarFireLoop", true);
            AudioController.PlaySFX("FireballAsplode");
        }
        else if (freezeCollision)
        {
            Reset();
        }
    }

    ColliderObject GetColliderObject(GameObject go)
    {
        if (colliders != null && colliders.Length > 0)
        {
            for (int i = 0; i < colliders.Length; ++i)
            {
                // Matches by reference and returns null when the game object is not in the array,
                // which makes the hit-point branch skip.
                if (object.ReferenceEquals(colliders[i].collider.gameObject, go))
                {
                    return colliders[i];
                }
            }
        }

        return null;
    }

    public void Reset()
    {
        if (triggered)
        {
            triggered = false;
            fireParticles.Stop(ParticlesHasChildren);
            AudioController.Stop("CarFireLoop");
        }
    }
}
