using System;
using System.Collections.Generic;

/// <summary>
/// Merges any number of requests for one value into a single result. Every change to the
/// requests runs the evaluate function over the values of the requests held, in the order they
/// were added, and caches its result. The function decides what no requests means (see
/// LensUtils).
/// </summary>
public class LensManager<T>
{
	private readonly Func<List<T>, T> _evaluate;
	private readonly List<LensHandle<T>> _requests = new List<LensHandle<T>>();
	/// <summary>
	/// Reused for every evaluation, so the evaluate function must not keep the list.
	/// </summary>
	private readonly List<T> _requestValues = new List<T>();
	private T _cachedResult;

	/// <summary>
	/// Called with the result after an evaluation: always after EvaluateRequests, and after an
	/// added or removed request only when the result changed.
	/// </summary>
	public event Action<T> evaluateCallback;

	/// <summary>
	/// The result starts as the function's answer for no requests.
	/// </summary>
	public LensManager(Func<List<T>, T> evaluate)
	{
		_evaluate = evaluate;
		_cachedResult = Evaluate();
	}

	public void AddRequest(LensHandle<T> request)
	{
		_requests.Add(request);
		EvaluateIfChanged();
	}

	/// <summary>
	/// Removes every request made with the given context. Nothing is evaluated when none was
	/// held.
	/// </summary>
	public void RemoveRequestsWithContext(object context)
	{
		int removed = _requests.RemoveAll(request => ReferenceEquals(request.context, context));
		if (removed > 0)
		{
			EvaluateIfChanged();
		}
	}

	/// <summary>
	/// Evaluates again, e.g. after a held request's value was changed, and always calls
	/// evaluateCallback so the result can be applied anew.
	/// </summary>
	public void EvaluateRequests()
	{
		_cachedResult = Evaluate();
		evaluateCallback?.Invoke(_cachedResult);
	}

	public T GetCachedResult()
	{
		return _cachedResult;
	}

	public int GetRequestCount()
	{
		return _requests.Count;
	}

	public static implicit operator T(LensManager<T> lens)
	{
		return lens._cachedResult;
	}

	private T Evaluate()
	{
		_requestValues.Clear();
		for (int i = 0; i < _requests.Count; i++)
		{
			_requestValues.Add(_requests[i].value);
		}

		return _evaluate(_requestValues);
	}

	private void EvaluateIfChanged()
	{
		T previous = _cachedResult;
		_cachedResult = Evaluate();
		if (!EqualityComparer<T>.Default.Equals(previous, _cachedResult))
		{
			evaluateCallback?.Invoke(_cachedResult);
		}
	}
}
