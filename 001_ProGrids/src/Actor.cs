/*
 * Base class for game actors. At Awake it caches the ActorPhysics on this object or a parent, and
 * on each enable it registers with GameManager when one exists. Kill optionally plays a smoke
 * effect, then returns the object to the pool or parks it on the trash pile, deregisters it and
 * announces the death through GameEvents. Destruction while _hasQuit is unset also deregisters and
 * raises a destroyed event.
 */
using UnityEngine;

public class Actor : EvreNix, IActorPart
{
    protected ActorPhysics _actorPhysics;

    public ActorPhysics GetActorPhysics()
    {
        return _actorPhysics;
    }

    public Actor GetActor()
    {
        return this;
    }

    public Transform GetTransform()
    {
        return transform;
    }

    public virtual bool GetAllowKillVFX()
    {
        return true;
    }

    protected virtual void Awake()
    {
        _actorPhysics = GetComponentInParent<ActorPhysics>();
    }

    protected virtual void OnEnable()
    {
        if (Singleton<GameManager>.DoesExist())
        {
            GameManager.RegisterActor(this);
        }
    }

    public virtual void Kill(bool spawnVFX = true)
    {
        if (spawnVFX)
        {
            GameSounds.PostEvent(GameSound.SFX_Misc_SmokePoof, gameObject);
            // The effect is parented under the pool's transform, placed half a unit above the
            // actor and scaled to half size.
            Transform spawnedVFX = Tweakables.VFX.genericExplosion.Spawn(ObjectPool.instance.transform, transform.position + Vector3.up * 0.5f).GetComponent<Transform>();
            spawnedVFX.localScale = Vector3.one * 0.5f;
        }

        // Only objects the pool spawned can be recycled; anything else is deactivated under
        // Trash.Pile.
        if (Singleton<GameManager>.DoesExist() && ObjectPool.IsSpawned(gameObject))
        {
            gameObject.Recycle();
        }
        else
        {
            transform.SetParent(Trash.Pile);
            gameObject.SetActive(false);
        }

        // Deregistration comes after recycling or deactivation, so listeners to the killed event
        // see the actor already removed.
        ClearRegistration();

        if (Singleton<GameEvents>.DoesExist())
        {
            GameEvents.Dispatch(GameEventActorKilled.Create(this));
        }
    }

    protected virtual void ClearRegistration()
    {
        if (Singleton<GameManager>.DoesExist())
        {
            GameManager.DeregisterActor(this);
        }
    }

    void OnDestroy()
    {
        if (!_hasQuit)
        {
            if (Singleton<GameEvents>.DoesExist())
            {
                GameEvents.Dispatch(GameEventActorDestroyed.Create(this));
            }

            ClearRegistration();
        }
    }
}
