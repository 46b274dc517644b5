/*
 * Moves a crab along a spline by setting its transform every fixed step, with the nav agent off
 * and the body kinematic. Walking up runs from alpha 0 to 1 and ends in wandering. Walking down
 * runs from 1 to 0 and ends with the crab killed. The spline stays used for the whole walk and is
 * freed at the end or on Exit.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class CrabWalkSplineState : CrabPhysicsState
{
    CrabWalkSplineStateParams _walkSplineParams;
    Vector3 _prevPos;

    [SerializeField]
    float _lookLerpSpeed = 7f;
    /// <summary>
    /// Progress gained per second. For example, 0.01 with a 0.02 s fixed step adds 0.0002 per step.
    /// </summary>
    [SerializeField]
    float _splineIterSpeed = .01f;
    /// <summary>
    /// World units moved per second; at 0.1 with a 0.02 s step, that is 0.002 units per step.
    /// </summary>
    [SerializeField]
    float _splineMoveSpeed = .1f;
    /// <summary>
    /// A crab walking up waits for a blocked path only while its progress is below this value.
    /// </summary>
    float _maxSplineStopHeight = .5f;

    CrabSplineNodeData _interpNodeData = new CrabSplineNodeData();

    private CrabWalkSpline GetSpline()
    {
        return _walkSplineParams.spline;
    }

    public override void Enter(PhysicsStateParams inParams)
    {
        GetNavAgent().enabled = false;
        GetCrab().rigidbody.isKinematic = true;
        GetCrab().collider.isTrigger = true;

        CrabWalkSplineStateParams walkSplineParams = inParams as CrabWalkSplineStateParams;
        _walkSplineParams = walkSplineParams;
        _walkSplineParams.spline.used = true;
        StartCoroutine(WalkSplineRoutine());
    }

    IEnumerator WalkSplineRoutine()
    {
        float startAlpha = _walkSplineParams.up ? 0f : 1f;
        float directionMod = _walkSplineParams.up ? 1f : -1f;

        // Move to start of the spline
        Vector3 startPos = GetSpline().GetPoint(startAlpha);
        if (_walkSplineParams.snapTo)
        {
            GetCrab().transform.position = startPos;
        }
        else
        {
            // Without snapTo, the crab moves toward the start by at most one step's distance per
            // fixed update until it is within one step of it.
            Vector3 toStartPos = startPos - GetCrab().rigidbody.position;
            while (toStartPos.magnitude > _splineMoveSpeed * Time.fixedDeltaTime)
            {
                GetCrab().transform.position += toStartPos.normalized * Mathf.Min(_splineMoveSpeed * Time.fixedDeltaTime, toStartPos.magnitude);
                toStartPos = startPos - GetCrab().rigidbody.position;
                yield return _waitForFixedUpdate;
            }
        }

        // Walk along the spline
        GetSpline().InterpNodeData(_interpNodeData, startAlpha);
        float splineWalkAlpha = 0f;
        while (splineWalkAlpha < 1f)
        {
            // Halt behind platforms not out of way
            while (_walkSplineParams.up && !GetSpline().IsPathClear() && splineWalkAlpha < _maxSplineStopHeight)
            {
                yield return _waitForFixedUpdate;
            }
            
            splineWalkAlpha += Time.fixedDeltaTime * _splineIterSpeed;
            // directionMod reverses the walk; walking down, progress 0.3 gives 1 - 0.3 = 0.7.
            // Clamp01 keeps GetPoint inside the spline once progress passes 1.
            float appliedAlpha = startAlpha + (splineWalkAlpha * directionMod);
            Vector3 targetPos = GetSpline().GetPoint(Mathf.Clamp01(appliedAlpha));

            // Skip points that are too close
            int iter = 0;
            // Pushes the target ahead until it is at least one step's distance away, so the crab
            // does not aim at a point it has already reached. The progress cap of 5 and the
            // 200-iteration limit end the search.
            while (Vector3.Distance(GetCrab().transform.position, targetPos) < _splineMoveSpeed * Time.fixedDeltaTime && splineWalkAlpha < 5f)
            {
                splineWalkAlpha += Time.fixedDeltaTime * _splineIterSpeed;
                appliedAlpha = startAlpha + (splineWalkAlpha * directionMod);
                targetPos = GetSpline().GetPoint(Mathf.Clamp01(appliedAlpha));

                if (++iter > 200)
                {
                    break;
                }
            }

            // Move closer to next one
            _prevPos = GetCrab().transform.position;
            Vector3 newPosition = GetCrab().transform.position;
            newPosition += (targetPos - GetCrab().transform.position).normalized * _splineMoveSpeed * Time.fixedDeltaTime;

            // Point towards next one
            GetSpline().InterpNodeData(_interpNodeData, Mathf.Clamp01(appliedAlpha));

            Vector3 splineForward = (newPosition - _prevPos).normalized;
            // Scales the vertical part of the facing by the node's yDirectionScale; for example, 0
            // makes the crab face level.
            splineForward.y *= _interpNodeData.yDirectionScale;

            // The up vector is the interpolated node normal turned into world space. The lerp
            // factor is fixedDeltaTime * 7, about 0.14 per 0.02 s step.
            Quaternion newRotation = Quaternion.Lerp(GetCrab().transform.rotation, Quaternion.LookRotation(splineForward, GetSpline().transform.rotation * _interpNodeData.normal), Time.fixedDeltaTime * _lookLerpSpeed);

            GetCrab().transform.SetPositionAndRotation(newPosition, newRotation);

            yield return _waitForFixedUpdate;
        }

        GetSpline().used = false;
        if (!_walkSplineParams.up)
        {
            GetCrab().Kill(false);
        }
        else
        {
            GetCrabPhysics().ChangeState(PhysicsStateType.CritterWander);
        }
    }

    public override void Exit()
    {
        base.Exit();

        // Exit can run mid-walk, so the spline is freed here as well as at the end of the routine.
        if (GetSpline())
        {
            GetSpline().used = false;
        }
    }
}
