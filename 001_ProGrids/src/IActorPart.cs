/*
 * Gives access to the Actor that a part belongs to and to its Transform.
 */
using UnityEngine;

public interface IActorPart
{
	Actor GetActor();

	Transform GetTransform();
}
