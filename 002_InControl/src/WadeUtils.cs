using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Small helpers for maths, vectors, colours, transforms, collections and strings. Most are
/// extension methods, so they read as value.SetY(0f) as well as WadeUtils.SetY(value, 0f).
/// </summary>
public static class WadeUtils
{
	/// <summary>
	/// Below this, a distance, speed or stick magnitude counts as zero.
	/// </summary>
	public const float EPSILON = 0.0001f;
	/// <summary>
	/// A full turn in radians (2π).
	/// </summary>
	public const float TAU = Mathf.PI * 2f;

	/// <summary>
	/// What ResetLocals puts back. Everything is local: positions to zero, rotations to identity,
	/// scales to one, and RECT the anchored position of a RectTransform to zero. Several names mean
	/// the same parts.
	/// </summary>
	[Flags]
	public enum ResetType
	{
		PosX = 1 << 0,
		PosY = 1 << 1,
		PosZ = 1 << 2,
		Rotation = 1 << 3,
		Scale = 1 << 4,
		RECT = 1 << 5,

		Position = PosX | PosY | PosZ,
		LocalPosition = Position,
		LOCAL_POS = Position,
		LocalEulerAngles = Rotation,
		LocalScale = Scale,

		LocalPosAndRot = Position | Rotation,
		AllExcludingScale = Position | Rotation,

		PositionRotationScale = Position | Rotation | Scale,
		PosRotScale = PositionRotationScale,
		LOCAL_POS_ROT_SCALE = PositionRotationScale,
		TRANSFORM = PositionRotationScale,
		AllLocals = PositionRotationScale,

		All = PositionRotationScale | RECT
	}

	#region Numbers

	/// <summary>
	/// True when value has any of the bits of mask set.
	/// </summary>
	public static bool CheckBit(this int value, int mask)
	{
		return (value & mask) != 0;
	}

	/// <summary>
	/// True or false with even odds.
	/// </summary>
	public static bool RBool()
	{
		return UnityEngine.Random.value < 0.5f;
	}

	/// <summary>
	/// 1 or -1 with even odds.
	/// </summary>
	public static float RSign()
	{
		return RBool() ? 1f : -1f;
	}

	#endregion

	#region Vectors and Colours

	public static Vector2 SetX(this Vector2 vector, float x)
	{
		vector.x = x;
		return vector;
	}

	public static Vector2 SetY(this Vector2 vector, float y)
	{
		vector.y = y;
		return vector;
	}

	public static Vector3 SetX(this Vector3 vector, float x)
	{
		vector.x = x;
		return vector;
	}

	public static Vector3 SetY(this Vector3 vector, float y)
	{
		vector.y = y;
		return vector;
	}

	public static Vector3 SetZ(this Vector3 vector, float z)
	{
		vector.z = z;
		return vector;
	}

	/// <summary>
	/// xz.x goes to x and xz.y to z.
	/// </summary>
	public static Vector3 SetXZ(this Vector3 vector, Vector2 xz)
	{
		vector.x = xz.x;
		vector.z = xz.y;
		return vector;
	}

	public static Color SetA(this Color color, float a)
	{
		color.a = a;
		return color;
	}

	/// <summary>
	/// True when the vector is shorter than EPSILON.
	/// </summary>
	public static bool IsZero(this Vector2 vector)
	{
		return vector.magnitude < EPSILON;
	}

	/// <summary>
	/// Clamps each axis on its own between the same axis of min and max.
	/// </summary>
	public static Vector3 Clamp(this Vector3 vector, Vector3 min, Vector3 max)
	{
		return new Vector3(
			Mathf.Clamp(vector.x, min.x, max.x),
			Mathf.Clamp(vector.y, min.y, max.y),
			Mathf.Clamp(vector.z, min.z, max.z));
	}

	/// <summary>
	/// A vector at right angles to the given one (not normalized; zero for a zero vector).
	/// </summary>
	public static Vector3 Orthogonal(Vector3 vector)
	{
		// Crossing with the axis the vector leans on least keeps the result well away from zero.
		return Mathf.Abs(vector.x) > Mathf.Abs(vector.z)
			? new Vector3(-vector.y, vector.x, 0f)
			: new Vector3(0f, -vector.z, vector.y);
	}

	/// <summary>
	/// The hit nearest to point among the first count hits (e.g. the count a NonAlloc cast
	/// returned).
	/// </summary>
	public static RaycastHit GetNearestTo(this RaycastHit[] hits, Vector3 point, int count)
	{
		int nearest = 0;
		float nearestSqrDistance = float.PositiveInfinity;
		for (int i = 0; i < count && i < hits.Length; i++)
		{
			float sqrDistance = (hits[i].point - point).sqrMagnitude;
			if (sqrDistance < nearestSqrDistance)
			{
				nearest = i;
				nearestSqrDistance = sqrDistance;
			}
		}

		return hits[nearest];
	}

	#endregion

	#region Transforms and Components

	/// <summary>
	/// Turns the transform part of the way (alpha, 0 to 1) toward looking at target with the
	/// given up.
	/// </summary>
	public static void LerpLookAt(this Transform transform, Vector3 target, Vector3 up, float alpha)
	{
		Vector3 toTarget = target - transform.position;
		if (toTarget.sqrMagnitude < EPSILON * EPSILON)
		{
			return;
		}

		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(toTarget, up), alpha);
	}

	/// <summary>
	/// Turns the transform about its z axis so that its x axis (right) points at target, as seen
	/// in the xy plane.
	/// </summary>
	public static void LookAt2D(this Transform transform, Vector3 target)
	{
		Vector3 toTarget = target - transform.position;
		float angle = Mathf.Atan2(toTarget.y, toTarget.x) * Mathf.Rad2Deg;
		transform.rotation = Quaternion.Euler(0f, 0f, angle);
	}

	/// <summary>
	/// Puts the chosen local parts of the transform back to their defaults; by default position,
	/// rotation and scale. RECT applies to RectTransforms only.
	/// </summary>
	public static void ResetLocals(this Transform transform, ResetType resetType = ResetType.AllLocals)
	{
		Vector3 localPosition = transform.localPosition;
		if ((resetType & ResetType.PosX) != 0)
		{
			localPosition.x = 0f;
		}
		if ((resetType & ResetType.PosY) != 0)
		{
			localPosition.y = 0f;
		}
		if ((resetType & ResetType.PosZ) != 0)
		{
			localPosition.z = 0f;
		}
		transform.localPosition = localPosition;

		if ((resetType & ResetType.Rotation) != 0)
		{
			transform.localRotation = Quaternion.identity;
		}
		if ((resetType & ResetType.Scale) != 0)
		{
			transform.localScale = Vector3.one;
		}

		RectTransform rectTransform = transform as RectTransform;
		if ((resetType & ResetType.RECT) != 0 && rectTransform)
		{
			rectTransform.anchoredPosition = Vector2.zero;
		}
	}

	/// <summary>
	/// Adds a T to the component's GameObject.
	/// </summary>
	public static T AddComponent<T>(this Component component) where T : Component
	{
		return component.gameObject.AddComponent<T>();
	}

	/// <summary>
	/// The T on the component's GameObject; with includeChildren, else the first T below it, inactive
	/// children included. Null when there is none.
	/// </summary>
	public static T GetComponent<T>(this Component component, bool includeChildren) where T : Component
	{
		T found = component.GetComponent<T>();
		if (!found && includeChildren)
		{
			found = component.GetComponentInChildren<T>(true);
		}
		return found;
	}

	/// <summary>
	/// The first component on the component's GameObject that implements T, or null.
	/// </summary>
	public static T GetInterface<T>(this Component component) where T : class
	{
		return component.GetComponent<T>();
	}

	/// <summary>
	/// The world-space box around the rect's four corners, which are written into corners (made
	/// when missing or too short).
	/// </summary>
	public static Vec2Range GetBounds(RectTransform rectTransform, ref Vector3[] corners)
	{
		if (corners == null || corners.Length < 4)
		{
			corners = new Vector3[4];
		}
		rectTransform.GetWorldCorners(corners);

		Vec2Range bounds = new Vec2Range();
		bounds.min = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
		bounds.max = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
		for (int i = 0; i < 4; i++)
		{
			bounds.min.x = Mathf.Min(bounds.min.x, corners[i].x);
			bounds.min.y = Mathf.Min(bounds.min.y, corners[i].y);
			bounds.max.x = Mathf.Max(bounds.max.x, corners[i].x);
			bounds.max.y = Mathf.Max(bounds.max.y, corners[i].y);
		}

		return bounds;
	}

	#endregion

	#region Collections

	/// <summary>
	/// A random element of an array or list, or the default value when there is none.
	/// </summary>
	public static T Random<T>(this IList<T> list)
	{
		return list.Count > 0 ? list[UnityEngine.Random.Range(0, list.Count)] : default(T);
	}

	/// <summary>
	/// The first element, or the default value when there is none.
	/// </summary>
	public static T First<T>(List<T> list)
	{
		return list.Count > 0 ? list[0] : default(T);
	}

	/// <summary>
	/// Puts the array or list in a random order, in place.
	/// </summary>
	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T swap = list[i];
			list[i] = list[j];
			list[j] = swap;
		}
	}

	#endregion

	#region Strings

	/// <summary>
	/// Splits a name into its words: a word starts at a capital after a small letter or digit, at
	/// the last capital of a run of capitals followed by a small letter, and at a digit after a
	/// letter; underscores and spaces only separate. "HubHatShop" gives Hub, Hat, Shop and
	/// "UIPanel_02" gives UI, Panel, 02.
	/// </summary>
	public static string[] SplitByCase(string text)
	{
		List<string> words = new List<string>();
		StringBuilder word = new StringBuilder();
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (c == '_' || char.IsWhiteSpace(c))
			{
				AddWord(words, word);
				continue;
			}

			if (word.Length > 0)
			{
				char previous = word[word.Length - 1];
				bool capitalAfterSmall = char.IsUpper(c) && (char.IsLower(previous) || char.IsDigit(previous));
				bool acronymEnd = char.IsUpper(c) && char.IsUpper(previous) && i + 1 < text.Length && char.IsLower(text[i + 1]);
				bool digitAfterLetter = char.IsDigit(c) && char.IsLetter(previous);
				if (capitalAfterSmall || acronymEnd || digitAfterLetter)
				{
					AddWord(words, word);
				}
			}
			word.Append(c);
		}
		AddWord(words, word);

		return words.ToArray();
	}

	/// <summary>
	/// The words of SplitByCase joined by single spaces: "GottaSlowDown" gives "Gotta Slow Down".
	/// </summary>
	public static string SplitIntoWordsByCase(this string text)
	{
		return string.Join(" ", SplitByCase(text));
	}

	private static void AddWord(List<string> words, StringBuilder word)
	{
		if (word.Length > 0)
		{
			words.Add(word.ToString());
			word.Length = 0;
		}
	}

	#endregion
}
