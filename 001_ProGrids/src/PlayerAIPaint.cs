/*
 * Paint-mode AI that decides afresh each frame. It gathers enemy players and may randomly pound,
 * only with no jump running and at least two enemies within 3.5 units, or dash. It then chases the
 * nearest player of the highest-scoring enemy team when that team is far enough ahead. Otherwise
 * it heads for the first active objective, and failing both it targets its own position.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlayerAIPaint : PlayerAIInput {
    int _minNearbyEnemiesToStomp = 2;
    float _maxNearbyEnemyDistance = 3.5f;

    float _manyEnemiesNearbyPoundChance = 0.006f;
    float _dashChance = 0.009f;
    float _jumpChanceWhenTargetOffNavmesh = 0.02f;

    List<Player> _otherTeamPlayers = new List<Player>();
    List<Actor> _objectives = new List<Actor>();

    protected override void Update() {
        base.Update();

        if (leftStickOverridenLens) {
            return;
        }

        _otherTeamPlayers.Clear();
        _objectives = GameManager.GetActiveObjectivesList();

        int numberOfEnemiesNearby = 0;
        List<Player> players = PlayerManager.GetSpawnedPlayers();
        for (int i = 0; i < players.Count; i++) {
            if (players[i].GetInfo().teamID != GetPlayer().GetInfo().teamID) {
                _otherTeamPlayers.Add(players[i]);

                if (Vector3.Distance(players[i].transform.position, transform.position) < _maxNearbyEnemyDistance) {
                    numberOfEnemiesNearby++;
                }
            }
        }

        // Once per frame, a 0.6% pound roll is tried first; if its conditions or roll fail, a 0.9%
        // dash roll is tried.
        if (_poundRoutine == null && _dashRoutine == null) {
            if (_jumpRoutine == null && numberOfEnemiesNearby >= _minNearbyEnemiesToStomp && Random.value < _manyEnemiesNearbyPoundChance) {
                _poundRoutine = StartCoroutine(PoundRoutine());
            }
            else if (Random.value < _dashChance) {
                _dashRoutine = StartCoroutine(DashRoutine());
            }
        }

        // Targeting the current position is the fallback when there is neither a player to chase
        // nor an objective.
        Vector3 targetPos = transform.position;

        // Check if there is someone on another team with way more points that might need attacking
        TeamID leadTeam = TeamID.None;
        int leadScore = int.MinValue;
        for (int i = 0; i < _otherTeamPlayers.Count; i++) {
            Team t = GameManager.GetTeam(_otherTeamPlayers[i].GetInfo().teamID);
            if (t != null && t.teamID != leadTeam && t.currentScore > leadScore) {
                leadTeam = t.teamID;
                leadScore = t.currentScore;
            }
        }

        // Chasing starts only when the lead score exceeds 1.5 times our own team's score,
        // truncated. For example, our score of 10 gives a limit of 15, so 16 triggers a chase and
        // 15 does not. With our score at 0, any positive lead triggers it. With no enemies,
        // leadScore stays int.MinValue and this never fires.
        if (leadScore > (int)(GameManager.GetTeam(GetPlayer().GetInfo().teamID).currentScore * 1.5f)) {
            bool foundPlayer = false;
            Player closestPlayer = null;
            float closestPlayerDist = float.PositiveInfinity;
            for (int i = 0; i < _otherTeamPlayers.Count; i++) {
                if (_otherTeamPlayers[i].GetInfo().teamID == leadTeam) {
                    float newDistance = Vector3.Distance(_otherTeamPlayers[i].transform.position, transform.position);
                    if (newDistance < closestPlayerDist) {
                        closestPlayerDist = newDistance;
                        foundPlayer = true;
                        closestPlayer = _otherTeamPlayers[i];
                    }
                }
            }

            if (foundPlayer) {
                targetPos = closestPlayer.transform.position;
            }
        }
        else if (_objectives.Count > 0) {
            // Otherwise, go for the objective
            targetPos = _objectives[0].transform.position;
        }

        // A false result from MoveToTarget allows a 2% per-frame jump when no jump routine is
        // running.
        if (!MoveToTarget(targetPos) && Random.value < _jumpChanceWhenTargetOffNavmesh && _jumpRoutine == null) {
            _jumpRoutine = StartCoroutine(JumpRoutine());
        }

        // avoid falling into the sludge
        TryAndRecoverIfOverPit();
    }
}
