/*
 * Lets movers check that an object exists and may move, then shift its Transform by an offset.
 */
using UnityEngine;

public interface IMovable
{
	bool IsNull();

	bool CanBeMoved();

	Transform GetTransform();

	void Move(Vector3 offset);
}
