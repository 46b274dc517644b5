[System.Serializable]
public abstract class EntityPhysicsState : PhysicsStateBase
{
	/// <summary>
	/// Filled by the owning EntityPhysics; null until then.
	/// </summary>
	protected EntityPhysics _physics;

	public EntityPhysics entityPhysics
	{
		get
		{
			return this._physics;
		}
	}
}
