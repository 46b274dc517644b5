/*
 * Sumo AI. Each frame it chases the closest active enemy. Within 4.5 units of the move target it
 * may dash or, if that roll fails, pound; farther away it sometimes jumps. Press flags are cleared
 * whenever their routine is not running.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlayerAISumo : PlayerAIInput {

    float _maxDistanceToAttack = 4.5f;
    float _dashChance = 0.03f;
    float _poundChance = 0.008f;
    float _jumpChance = 0.05f;

    List<Player> _otherTeamPlayers = new List<Player>();

    protected override void Update() {
        base.Update();

        if (leftStickOverridenLens) {
            return;
        }

        _otherTeamPlayers.Clear();

        List<Player> players = PlayerManager.GetSpawnedPlayers();
        for (int i = 0; i < players.Count; i++) {
            // Inactive players are skipped, so knocked-out or hidden enemies are never chased.
            if (players[i].gameObject.activeInHierarchy && players[i].GetInfo().teamID != GetPlayer().GetInfo().teamID) {
                _otherTeamPlayers.Add(players[i]);
            }
        }

        if (_poundRoutine == null) {
            _jumpPressed = false;
        }

        if (_dashRoutine == null) {
            _dashPressed = false;
        }

        Player closestPlayer = null;
        bool foundPlayer = GetClosestInGroup(_otherTeamPlayers, out closestPlayer);
        if (foundPlayer) {
            PlayerAIInput.MoveStatus moveStatus = new MoveStatus();
            MoveToTarget(closestPlayer.transform.position, out moveStatus);

            // The distance is measured to moveStatus.targetPos as filled in by MoveToTarget, not
            // to the enemy's own position.
            if ((moveStatus.targetPos - transform.position).magnitude < _maxDistanceToAttack) {
                if (_dashRoutine == null && _poundRoutine == null) {
                    // There is a 3% dash roll per frame, then a 0.8% pound roll if the dash roll
                    // fails, and only while neither routine is running.
                    if (Random.value < _dashChance) {
                        _dashRoutine = StartCoroutine(DashRoutine());
                    }
                    else if (Random.value < _poundChance) {
                        _poundRoutine = StartCoroutine(PoundRoutine());
                    }
                }
            }
            else if (Random.value < _jumpChance) { // To add some variance to approaching
                _jumpRoutine = StartCoroutine(JumpRoutine());
            }

            // Pit recovery runs only when an enemy was found this frame.
            TryAndRecoverIfOverPit();
        }
    }
}
