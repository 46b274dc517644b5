/// <summary>
/// One request made to a LensManager: a value, and the context (usually the requesting object)
/// by which the request is removed again. After changing value, call EvaluateRequests on the lens
/// the handle was added to.
/// </summary>
public class LensHandle<T>
{
	/// <summary>
	/// Who made the request; LensManager.RemoveRequestsWithContext removes by it.
	/// </summary>
	public readonly object context;
	public T value;

	/// <summary>
	/// Without a value the request holds T's default (false, 0, null).
	/// </summary>
	public LensHandle(object context, T value = default(T))
	{
		this.context = context;
		this.value = value;
	}
}
