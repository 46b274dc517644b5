/// <summary>
/// Exposes the EntityPhysics that an implementing part belongs to.
/// </summary>
public interface IEntityPart
{
	EntityPhysics GetEntityPhysics();
}
