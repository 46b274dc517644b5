/// <summary>
/// Lets a possibly-null instance be used directly as a condition, true when non-null.
/// </summary>
public class PhysicsStateParams
{
    public static implicit operator bool(PhysicsStateParams inParams)
    {
        return inParams != null;
    }
}
