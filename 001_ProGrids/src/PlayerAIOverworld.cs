/*
 * Companion AI for the overworld. It follows the first human player found among the spawned
 * players, aiming at that player's position plus a random x/z offset chosen once in Start. Once
 * within a random minimum distance of that point, it zeroes the stick and stops.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerAIOverworld : PlayerAIInput {
    Player _prevPlayer;
    float _minFollowDistance = 1.5f;
    /// <summary>
    /// Start rolls the stop distance from 1.5 to 3 units and each offset component from -2 to 2, so
    /// several followers spread around the human.
    /// </summary>
    FloatRange _minFollowDistanceRange = new FloatRange(1.5f, 3f);
    Vector3 _followOffset = Vector3.zero;
    FloatRange _followComponentOffsetRange = new FloatRange(-2f, 2f);

    protected override void Start() {
        base.Start();
        _minFollowDistance = _minFollowDistanceRange.Random;
        _followOffset.x = _followComponentOffsetRange.Random;
        _followOffset.z = _followComponentOffsetRange.Random;
    }

    protected override void Update() {
        base.Update();

        if (leftStickOverridenLens) {
            return;
        }

        Player playerToFollow = null;
        List<Player> spawnedPlayers = PlayerManager.GetSpawnedPlayers();
        for (int i = 0; i < spawnedPlayers.Count; i++) {
            if (spawnedPlayers[i].GetInfo().IsHuman()) {
                playerToFollow = spawnedPlayers[i];
                break;
            }
        }

        if (playerToFollow) {
            Vector3 followPos = playerToFollow.transform.position + _followOffset;
            // When within _minFollowDistance, or when no human is found, control falls through to
            // zeroing the stick.
            if ((followPos - transform.position).magnitude > _minFollowDistance) {
                // The body's lookTarget is assigned only when the followed player changes, not
                // every frame.
                if (_prevPlayer != playerToFollow) {
                    GetPlayer().GetPhysics().GetBody().lookTarget = playerToFollow.GetPhysics().GetSausage().transform;
                    _prevPlayer = playerToFollow;
                }

                MoveToTarget(followPos);
                return;
            }
        }

        // If we haven't moved this frame, clear out the lingering thumbstick
        leftStickVec = Vector2.zero;
    }
}
