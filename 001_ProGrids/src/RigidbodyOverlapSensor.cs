/*
 * Overlap sensor whose GetT returns the attached rigidbody unchanged.
 */
using UnityEngine;

public class RigidbodyOverlapSensor : OverlapSensor<Rigidbody>
{
	protected override Rigidbody GetT(Rigidbody attachedRB)
	{
		return attachedRB;
	}
}
