/*
 * Soccer AI. Each frame it sorts active objectives into balls and goals and splits spawned players
 * into teammates and enemies. Only when both goals and a ball are present does it act: it aims
 * half a unit from the nearest ball, shifts along x when teammates crowd the ball, and sets
 * _jumpPressed or _dashPressed for slams, blocked shots, walls and catch-up dashes. A coroutine
 * rerolls the crowding offset, and Update restarts it each time it finishes.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

[System.Serializable]
public class PlayerAISoccer : PlayerAIInput {
    float _maxDashDistance = 3f;
    float _dashChance = 0.01f;

    float _ballCheckDistance = 1f;
    float _ballHeightDifferenceToJump = 2f;
    float _minDistanceToCatchupDash = 7f;
    float _maxCloseToBallDistance = 2f;
    int _maxPlayersCloseToBallBeforeOffset = 1;
    float _maxTooCloseDistance = 1.3f;
    int _maxEnemiesTooCloseBeforeSlam = 2;

    float _minBallBunchingGoalDistance = 8f;
    FloatRange _ballBunchingOffsetRange = new FloatRange(3f, 5f);
    /// <summary>
    /// Starts at 3, then the coroutine redraws it from 3 to 5 units.
    /// </summary>
    float _ballBunchingOffsetDistance = 3f;
    FloatRange _randomizeBallBunchingOffsetTimeRange = new FloatRange(3f, 5f);
    Coroutine _randomizeBallBunchingOffsetRoutine;
    /// <summary>
    /// Picks the new offset first, then holds it for 3 to 5 seconds. Clearing the handle at the end
    /// is what lets Update start the next round.
    /// </summary>
    IEnumerator RandomizeBallBunchingOffsetRoutine() {
        _ballBunchingOffsetDistance = _ballBunchingOffsetRange.Random;
        yield return new WaitForSeconds(_randomizeBallBunchingOffsetTimeRange.Random);
        _randomizeBallBunchingOffsetRoutine = null;
    }

    List<Actor> _objectives = new List<Actor>();
    List<Ball> _soccerBalls = new List<Ball>();
    List<Player> _otherMyTeamPlayers = new List<Player>();
    List<Player> _otherTeamPlayers = new List<Player>();
    /// <summary>
    /// Shared buffer for the ball-check raycast. Only the hit count is used.
    /// </summary>
    RaycastHit[] _hitInfos = new RaycastHit[10];
    Vector3 _moveVec = Vector3.zero;

    protected override void Start() {
        base.Start();
        _randomizeBallBunchingOffsetRoutine = StartCoroutine(RandomizeBallBunchingOffsetRoutine());
    }

    protected override void Update() {
        base.Update();

        if (leftStickOverridenLens) {
            return;
        }

        _objectives = GameManager.GetActiveObjectivesList();
        _soccerBalls.Clear();
        _otherTeamPlayers.Clear();
        _otherMyTeamPlayers.Clear();

        if (_randomizeBallBunchingOffsetRoutine == null) {
            _randomizeBallBunchingOffsetRoutine = StartCoroutine(RandomizeBallBunchingOffsetRoutine());
        }

        // Get overall information to determine priority
        bool enemyGoalNearby = false;
        bool myGoalNearby = false;
        BallGoal enemyGoal = null;
        BallGoal myGoal = null;
        for (int i = 0; i < _objectives.Count; i++) {
            if (_objectives[i] is Ball) {
                _soccerBalls.Add(_objectives[i] as Ball);
            }
            else if (_objectives[i] is BallGoal) {
                BallGoal g = _objectives[i] as BallGoal;
                // A goal whose team matches ours is our goal, and any other is the enemy goal. If
                // several match, the last one seen wins.
                if (g.GetTeamID() == GetPlayer().GetInfo().teamID) {
                    myGoalNearby = true;
                    myGoal = g;
                }
                else {
                    enemyGoalNearby = true;
                    enemyGoal = g;
                }
            }
        }

        List<Player> players = PlayerManager.GetSpawnedPlayers();
        for (int i = 0; i < players.Count; i++) {
            if (players[i].GetInfo().teamID != GetPlayer().GetInfo().teamID) {
                _otherTeamPlayers.Add(players[i]);
            }
            else if (players[i] != GetPlayer()) {
                _otherMyTeamPlayers.Add(players[i]);
            }
        }

        Ball closestBall = null;
        bool foundBall = GetClosestInGroup(_soccerBalls, out closestBall);

        // Cleared each frame, so every jump below must be set again each frame. When goals or ball
        // are missing, it stays false.
        _jumpPressed = false;

        if (enemyGoalNearby && myGoalNearby && foundBall) {

            Vector3 targetPos = transform.position;
            Vector3 ballToGoalVec = Vector3.zero;
            // True when the ball is nearer our own goal than it is to the enemy goal.
            bool ballTargetEnemyGoal = Vector3.Distance(closestBall.transform.position, myGoal.transform.position) < Vector3.Distance(enemyGoal.transform.position, closestBall.transform.position);

            int numberOfPlayersNearBall = 0;
            for (int i = 0; i < _otherMyTeamPlayers.Count; i++) {
                if (Vector3.Distance(_otherMyTeamPlayers[i].transform.position, closestBall.transform.position) < _maxCloseToBallDistance) {
                    numberOfPlayersNearBall++;
                }
            }

            int numberOfEnemyPlayersTooClose = 0;
            for (int i = 0; i < _otherTeamPlayers.Count; i++) {
                if (Vector3.Distance(_otherTeamPlayers[i].transform.position, transform.position) < _maxTooCloseDistance) {
                    numberOfEnemyPlayersTooClose++;
                }
            }

            // More than 2 means 3 or more enemies within 1.3 units before a jump is pressed.
            if (numberOfEnemyPlayersTooClose > _maxEnemiesTooCloseBeforeSlam) {
                _jumpPressed = true;
            }

            if (ballTargetEnemyGoal) {
                ballToGoalVec = myGoal.transform.position - closestBall.transform.position;
                // The target is half a unit past the ball on the side away from our goal.
                targetPos = closestBall.transform.position - (ballToGoalVec.normalized * 0.5f);

                if (numberOfPlayersNearBall > _maxPlayersCloseToBallBeforeOffset) {
                    // The shift happens when more than one teammate is within 2 units of the ball,
                    // and it moves along x toward the enemy goal's side. For example, with the
                    // enemy goal at x=20 and ours at x=-20, the sign is +1 and x grows by 3 to 5
                    // units.
                    targetPos.x += Mathf.Sign(enemyGoal.transform.position.x - myGoal.transform.position.x) * _ballBunchingOffsetDistance;
                }
            }
            else {
                ballToGoalVec = enemyGoal.transform.position - closestBall.transform.position;
                // The target is half a unit past the ball toward the enemy goal. The offset below
                // also moves x toward the enemy side, but only while we are more than 8 units from
                // the enemy goal.
                targetPos = closestBall.transform.position + (ballToGoalVec.normalized * 0.5f);

                if (numberOfPlayersNearBall > _maxPlayersCloseToBallBeforeOffset && Vector3.Distance(enemyGoal.transform.position, transform.position) > _minBallBunchingGoalDistance) {
                    targetPos.x -= Mathf.Sign(myGoal.transform.position.x - enemyGoal.transform.position.x) * _ballBunchingOffsetDistance;
                }


                // Dot > 0.5 means the move direction lies within 60 degrees of the ball-to-goal
                // direction. The raycast runs every frame for odd player numbers and every other
                // frame for even ones. Any collider hit within 1 unit ahead, half a unit up,
                // presses jump.
                if (GetPlayer().GetPhysics().IsGrounded() && Vector3.Dot(_moveVec.normalized, ballToGoalVec.normalized) > 0.5f) {
                    bool isEvenFrame = Time.frameCount % 2 == 0;
                    bool isEvenPlayerNumber = GetPlayer().GetInfo().playerNumber % 2 == 0;

                    if (isEvenFrame || !isEvenPlayerNumber) {
                        int removeBallCount = Physics.RaycastNonAlloc(transform.position + Vector3.up * 0.5f, transform.forward, _hitInfos, _ballCheckDistance);
                        if (removeBallCount > 0) {
                            _jumpPressed = true;
                        }
                    }
                }
            }

            MoveToTarget(targetPos);

            // ballAboveUs uses the absolute height difference, so a ball more than 2 units below
            // also counts.
            bool standingStill = WadeUtils.SetY(_moveVec, 0f).magnitude < 5f;
            bool ballStoppedMoving = closestBall.rigidbody.velocity.magnitude < WadeUtils.EPSILON;
            bool ballAboveUs = Mathf.Abs(closestBall.transform.position.y - transform.position.y) > _ballHeightDifferenceToJump;

            // Wall Detection
            Vector3 ourchestPos = transform.position + (Vector3.up * 0.3f);
            // The wall ray starts 0.3 units up, reaches _wallCheckDistance and only hits
            // wallCheckLayer.
            bool wallAhead = Physics.RaycastNonAlloc(ourchestPos, transform.forward, _rayHits, _wallCheckDistance, Tweakables.AI.wallCheckLayer) > 0;

            bool canJump = standingStill && GetPlayer().GetPhysics().IsGrounded();
            if (canJump) {
                // The jump requires being grounded and nearly still, plus either a resting ball
                // more than 2 units off our height or a wall ahead.
                if ((ballStoppedMoving && ballAboveUs) || wallAhead) {
                    _jumpPressed = true;
                }
            }

            _prevDashPressed = false;
            bool closeEnoughToDash = Vector3.Distance(transform.position, targetPos) < _maxDashDistance;
            bool needsToCatchupToBall = Vector3.Distance(closestBall.transform.position, myGoal.transform.position) > _minDistanceToCatchupDash;
            bool needsToGoCatchBall = Vector3.Distance(transform.position, closestBall.transform.position) > _minDistanceToCatchupDash;
            float playerBallEnemyAngle = Vector3.Dot((enemyGoal.transform.position - transform.position).normalized, (closestBall.transform.position - transform.position).normalized);
            // A dash is considered when we are within 3 units of the target while the ball is more
            // than 7 units from our goal, or when we are more than 7 units from the ball.
            if ((closeEnoughToDash && needsToCatchupToBall) || needsToGoCatchBall) { // Interrupt our dash for the ball
                if (playerBallEnemyAngle < 0.7f) { // Very strict dot product, 45 degrees
                    // This is rerolled every frame while the conditions hold, so it is usually
                    // false. A dot of 0.7 corresponds to roughly 45.6 degrees.
                    _dashPressed = Random.value < _dashChance;
                }
            }
        }
    }
}
