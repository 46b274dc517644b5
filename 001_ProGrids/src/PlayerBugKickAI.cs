/*
 * AI input that steers to the assigned ball, dashes into it once, then holds a zero stick whenever
 * no dash is running.
 */
using UnityEngine;

public class PlayerBugKickAI : PlayerAIInput
{
    public Ball ball;
    bool _hasKicked = false;
    private float _kickDistance = 0.8f;
    protected override void Update()
    {
        base.Update();
        if (ball)
        {
            if (_dashRoutine == null && _hasKicked)
            {
                leftStickVec = Vector2.zero;
                return;
            }
            
            MoveToTarget(ball.transform.position);
            // Height is dropped first, so a ball 0.5 units off on both x and z (about 0.71 away)
            // triggers the kick under 0.8 at any height.
            float distance = WadeUtils.SetY(ball.transform.position - transform.position, 0).magnitude;
            if (distance < _kickDistance && _dashRoutine == null)
            {
                _hasKicked = true;
                _dashRoutine = StartCoroutine(DashRoutine());
            }
        }
    }
}
