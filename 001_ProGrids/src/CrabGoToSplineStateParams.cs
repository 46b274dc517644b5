public class CrabGoToSplineStateParams : PhysicsStateParams
{
    public CrabWalkSpline spline;

    public CrabGoToSplineStateParams (CrabWalkSpline inSpline)
    {
        spline = inSpline;
    }
}
