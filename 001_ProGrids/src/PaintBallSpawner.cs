/*
 * Spawns a ball through the base spawner, then resets its team.
 */
using UnityEngine;

public class PaintBallSpawner : BallSpawner
{
    public override Actor SpawnActor()
    {
        PaintBall ball = base.SpawnActor() as PaintBall;
        ball.SetTeam(TeamID.None);
        return ball;
    }
}
