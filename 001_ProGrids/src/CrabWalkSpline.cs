/*
 * CrabSplineNodeData adds a surface normal and a vertical direction scale to each spline node and
 * blends both linearly. CrabWalkSpline registers with CrabManager while enabled and carries the
 * used flag that crab states claim and release. It reports its path as blocked while an optional
 * MoveOnPath object is horizontally close to its origin.
 */
using UnityEngine;

[System.Serializable]
public class CrabSplineNodeData : SplineNodeData
{
    public Vector3 normal;
    public float yDirectionScale;

    public override void Lerp(SplineNodeData a, SplineNodeData b, float alpha)
    {
        CrabSplineNodeData nA = (CrabSplineNodeData)a;
        CrabSplineNodeData nB = (CrabSplineNodeData)b;
        normal = Vector3.Lerp(nA.normal, nB.normal, alpha);
        yDirectionScale = Mathf.Lerp(nA.yDirectionScale, nB.yDirectionScale, alpha);
    }
}

public class CrabWalkSpline : AdvSpline<CrabSplineNodeData>
{
    /// <summary>
    /// Set while a crab holds this spline. The continuous spawner and FindNewSplineRoutine skip
    /// used splines.
    /// </summary>
    public bool used;

    [SerializeField]
    MoveOnPath _pathMover;
    bool _hasPathMover;
    float _minMoverBlockDistance = 4f;

    public bool IsPathClear()
    {
        if (!_hasPathMover)
        {
            return true;
        }
        // Only X and Z count. For example, a mover 3 units across and 10 units up is 3 away, which
        // is within the 4-unit limit, so the path is blocked.
        float heightDiff = (transform.position - _pathMover.transform.position).SetY(0f).magnitude;
        return heightDiff > _minMoverBlockDistance;
    }

    void Awake()
    {
        _hasPathMover = _pathMover;
    }

    void OnEnable()
    {
        if (CrabManager.DoesExist())
        {
            CrabManager.RegisterSpline(this);
        }
    }

    void OnDisable()
    {
        if (CrabManager.DoesExist())
        {
            CrabManager.DeregisterSpline(this);
        }
    }

    protected override void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();
        Vector3[] points = GetPoints();
        for (int i = 0; i < points.Length; i++)
        {
            // Every third point is a node, so points 0, 3 and 6 belong to nodes 0, 1 and 2. Each
            // node gets a unit line along its world-space normal.
            if (i % 3 == 0)
            {
                int nodeIndex = i / 3;
                Vector3 startPos = transform.position + transform.rotation * points[i];
                Gizmos.DrawLine(startPos, startPos + transform.rotation * nodeData[nodeIndex].normal.normalized);
            }
        }
    }
}
