/*
 * A goal that scores when a Ball enters its trigger, and draws camera attention based on how near
 * the closest ball is. Each frame, Update finds the nearest active objective whose exact type is
 * Ball. It passes that distance through a tweakable curve to weight the camera target. When a
 * ball's rigidbody enters the trigger, the goal's team gets the score and a celebration plays. The
 * ball's last dash hitter is credited with a goal or an own goal. The ball is then hidden at once
 * and killed after a delay.
 */
using UnityEngine;
using System.Collections;



public class BallGoal : Goal
{
    void Update()
    {
        // Stays infinite when no Ball is active, so the curve is then evaluated at infinity.
        float closestSqrDist = Mathf.Infinity;
        var actors = GameManager.GetActiveObjectivesList();
        for (int i = 0; i < actors.Count; i++)
        {
            // Exact type comparison, so subclasses of Ball are not counted.
            if (actors[i].GetType() == typeof(Ball))
            {
                Vector3 delta = actors[i].transform.position - transform.position;
                float actorSqrDist = delta.sqrMagnitude;
                if (actorSqrDist < closestSqrDist)
                {
                    closestSqrDist = actorSqrDist;
                }
            }
        }

        float valueOverDistance = Tweakables.GameModes.ballAttentionCurve.Evaluate(Mathf.Sqrt(closestSqrDist));
        _camTarget.relativeWeight = _camWeight * valueOverDistance * Tweakables.GameModes.ballAttentionScale;
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.attachedRigidbody)
        {
            Ball ball = collider.attachedRigidbody.GetComponent<Ball>();
            if (ball)
            {
                Team team = GameManager.GetTeam(_teamID);
                if (team)
                {
                    team.ChangeScore(_scoreValue);
                }

                StartCoroutine(CelebrateRoutine(ball.transform.position, 2));
                GameSounds.PostEvent2D(GameSound.SFX_Misc_ScoreGoal);

                // increment player gamestats
                Player player = ball.GetActorPhysics().lastDashHitter;
                if (player)
                {
                    PlayerInfo info = player.GetInfo();
                    // Same team as this goal counts as a goal for the hitter; any other team
                    // counts as an own goal.
                    if (info.teamID == _teamID)
                    {
                        info.UpdateStat(GameStats.SoccerGoals);
                    }
                    else
                    {
                        info.UpdateStat(GameStats.SoccerOwnGoals);
                    }
                }

                StartCoroutine(RespawnBallRoutine(ball));
            }
        }
    }

    private IEnumerator RespawnBallRoutine(Ball ball)
    {
        // Deactivated at once so the ball cannot trigger the goal again during the 1.5 second wait
        // before Kill.
        ball.gameObject.SetActive(false);
        GameSounds.PostEvent(GameSound.SFX_Misc_SmokePoof, gameObject);

        var explosionVFXTransform = Tweakables.VFX.genericExplosion.Spawn(ObjectPool.instance.transform, transform.position + Vector3.up * 0.5f).GetComponent<Transform>();
        explosionVFXTransform.localScale = Vector3.one * 0.5f;
        yield return new WaitForSeconds(1.5f);

        ball.Kill(false);
    }
}
