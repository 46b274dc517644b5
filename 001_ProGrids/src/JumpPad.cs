/*
 * Launches entities that touch it, by trigger entry, optionally trigger stay, or collision. Each
 * rigidbody is resolved once to an EntityPhysics, preferring the owning player's physics, and
 * cached by instance ID. Found entities get DoJump with the set force. When _useCooldown is on, an
 * entity that was just launched is ignored until its cooldown routine ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JumpPad : EvreNix
{
    [SerializeField]
    private float _jumpForce = 10f;

    [SerializeField]
    private bool _useCooldown;

    [SerializeField]
    private float _cooldownPerEntity = 0.3f;

    [SerializeField]
    private bool _onStay;

    /// <summary>
    /// Built once in Awake, so changing _cooldownPerEntity afterwards has no effect.
    /// </summary>
    private WaitForSeconds _waitCooldownPerEntityTimer;

    private List<EntityPhysics> _entitiesOnCooldown = new List<EntityPhysics>();

    /// <summary>
    /// Also caches null for rigidbodies with no entity, so they are not looked up again.
    /// </summary>
    private Dictionary<int, EntityPhysics> _idToEntityMap = new Dictionary<int, EntityPhysics>();

    private void Awake()
    {
        _waitCooldownPerEntityTimer = new WaitForSeconds(_cooldownPerEntity);
    }

    private void OnTriggerEnter(Collider col)
    {
        if ((bool)col.attachedRigidbody)
        {
            TryToJumpCollidingEntity(col.attachedRigidbody);
        }
    }

    private void OnTriggerStay(Collider col)
    {
        if (_onStay && (bool)col.attachedRigidbody)
        {
            TryToJumpCollidingEntity(col.attachedRigidbody);
        }
    }

    private void OnCollisionEnter(Collision col)
    {
        if ((bool)col.rigidbody)
        {
            TryToJumpCollidingEntity(col.rigidbody);
        }
    }

    private void TryToJumpCollidingEntity(Rigidbody rb)
    {
        int instanceID = rb.GetInstanceID();
        EntityPhysics value = null;
        if (!_idToEntityMap.TryGetValue(instanceID, out value))
        {
            Player rigidbodyOwner = PlayerManager.GetRigidbodyOwner(rb);
            value = (rigidbodyOwner ? rigidbodyOwner.GetPhysics() : rb.GetComponent<EntityPhysics>());
            _idToEntityMap.Add(instanceID, value);
        }
        if ((bool)value && (!_useCooldown || !_entitiesOnCooldown.Contains(value)))
        {
            value.DoJump(_jumpForce, relative: false);
            // The routine starts on every jump, but the list is consulted only when _useCooldown
            // is on.
            StartCoroutine(SpecificEntityJumpCooldownRoutine(value));
        }
    }

    private IEnumerator SpecificEntityJumpCooldownRoutine(EntityPhysics entityPhysics)
    {
        _entitiesOnCooldown.Add(entityPhysics);
        yield return _waitCooldownPerEntityTimer;
        _entitiesOnCooldown.Remove(entityPhysics);
    }
}
