using System.Collections.Generic;

/// <summary>
/// Evaluate functions for LensManager. Each returns its default when there are no requests.
/// </summary>
public static class LensUtils
{
	/// <summary>
	/// True when every request is true.
	/// </summary>
	public static bool AllTrue(this List<bool> requests, bool lensDefault = true)
	{
		if (requests.Count == 0)
		{
			return lensDefault;
		}

		for (int i = 0; i < requests.Count; i++)
		{
			if (!requests[i])
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// True when at least one request is true.
	/// </summary>
	public static bool AnyTrue(this List<bool> requests, bool lensDefault = false)
	{
		if (requests.Count == 0)
		{
			return lensDefault;
		}

		for (int i = 0; i < requests.Count; i++)
		{
			if (requests[i])
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// The mean of the requests.
	/// </summary>
	public static float Average(List<float> requests, float lensDefault)
	{
		if (requests.Count == 0)
		{
			return lensDefault;
		}

		float sum = 0f;
		for (int i = 0; i < requests.Count; i++)
		{
			sum += requests[i];
		}

		return sum / requests.Count;
	}

	/// <summary>
	/// The lowest request.
	/// </summary>
	public static float Min(List<float> requests, float lensDefault)
	{
		if (requests.Count == 0)
		{
			return lensDefault;
		}

		float min = requests[0];
		for (int i = 1; i < requests.Count; i++)
		{
			if (requests[i] < min)
			{
				min = requests[i];
			}
		}

		return min;
	}
}
