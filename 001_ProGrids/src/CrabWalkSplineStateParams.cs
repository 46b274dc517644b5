/// <summary>
/// Carries the spline into the walk state, along with the walk direction (up runs alpha 0 to 1) and
/// whether to snap to the start.
/// </summary>
public class CrabWalkSplineStateParams : PhysicsStateParams
{
    public CrabWalkSpline spline;
    public bool up;
    public bool snapTo;

    public CrabWalkSplineStateParams (CrabWalkSpline inSpline, bool inUp, bool inSnapTo = false)
    {
        spline = inSpline;
        up = inUp;
        snapTo = inSnapTo;
    }
}
