/// <summary>
/// Marks a class as a sensor of T. It asks for no members, so T may be an interface such as
/// IMovable.
/// </summary>
public interface ISensor<T>
{
}
