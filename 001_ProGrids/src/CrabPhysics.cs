/*
 * Physics driver for a crab: registers the crab states, starts in the ball state, and forwards
 * updates, collisions and triggers to the current state. Contact with a rigidbody that has an
 * Actor in its hierarchy counts as a hit and calls OnHit, which forces the ball state. The Actor
 * lookup is cached per rigidbody.
 */
using UnityEngine;
using System.Collections.Generic;

public class CrabPhysics : BallCritterPhysics
{
    Crab _crab;
    /// <summary>
    /// Maps a rigidbody instance ID to the Actor found for it, null included, so repeat contacts
    /// skip the component search.
    /// </summary>
    Dictionary<int, Actor> _idToActorMap = new Dictionary<int, Actor>();

    public Crab GetCrab()
    {
        return _crab;
    }

    protected override void Awake()
    {
        base.Awake();

        animator = GetComponentInChildren<Animator>();

        _crab = GetComponent<Crab>();

        RegisterState(PhysicsStateType.CritterGoToSpline, GetState<CrabGoToSplineState>());
        RegisterState(PhysicsStateType.CritterWalkSpline, GetState<CrabWalkSplineState>());
        RegisterState(PhysicsStateType.CritterWander, GetState<CrabWanderState>());
        RegisterState(PhysicsStateType.CritterBall, GetState<CrabBallState>());
        RegisterState(PhysicsStateType.CritterIdle, GetState<CrabIdleState>());

        ChangeState(PhysicsStateType.CritterBall);
    }

    public override bool CanBeMoved()
    {
        // Reports false while walking a spline, whatever the base allows.
        return base.CanBeMoved() && !IsInState(PhysicsStateType.CritterWalkSpline);
    }

    protected override void Update()
    {
        // Replaces the base Update entirely and only ticks the current state.
        _currentState.Tick();
    }

    protected override void FixedUpdate()
    {
        _currentState.FixedTick();
        base.FixedUpdate();
    }

    protected override void OnCollisionEnter(Collision collision)
    {
        base.OnCollisionEnter(collision);
        _currentState.CollisionEnter(collision);

        HandleCollision(collision.collider);
    }

    protected override void OnCollisionExit(Collision collision)
    {
        _currentState.CollisionExit(collision);
    }

    protected override void OnTriggerEnter(Collider collider)
    {
        _currentState.TriggerEnter(collider);
        HandleCollision(collider);
    }

    protected override void OnTriggerExit(Collider collider)
    {
        _currentState.TriggerExit(collider);
    }

    void HandleCollision(Collider collider)
    {
        Rigidbody rigidbody = collider.attachedRigidbody;
        if (rigidbody)
        {
            int instanceId = rigidbody.GetInstanceID();
            Actor actor = null;
            bool result = _idToActorMap.TryGetValue(instanceId, out actor);
            if (!result)
            {
                actor = rigidbody.GetComponentInChildren<Actor>();
                if (!actor)
                {
                    actor = rigidbody.GetComponentInParent<Actor>();
                }
                // Check if it's a tentacle actor because those don't have colliders, instead they have triggers
                if (actor is Tentacle && collider.isTrigger)
                {
                    // A tentacle reached through a trigger does not count. Because the cache keys
                    // on the rigidbody, this null holds for all later contacts with that
                    // rigidbody.
                    actor = null;
                }
                _idToActorMap.Add(rigidbody.GetInstanceID(), actor);
            }

            if (actor)
            {
                GetBallCritter().OnHit();
            }
        }
    }
}
