/*
 * Once, on Awake, nudges every descendant transform by a random horizontal offset and a random
 * yaw. A nested child also moves with its jittered parent, so offsets add up down the hierarchy.
 */
using UnityEngine;

public class BookRandomizer : EvreNix 
{
	[SerializeField] private float _randomRotationRange = 10f;
	[SerializeField] private float _randomPositionRange = 0.015f;
	
	private void Awake()
	{
		Transform[] childTransforms = GetComponentsInChildren<Transform>();
		for (int i = 0; i < childTransforms.Length; i++)
		{
			// GetComponentsInChildren includes the root, so the root has to be skipped here.
			if (childTransforms[i] != transform)    //	Leave the root itself untouched.
			{   
				childTransforms[i].position += Random.insideUnitSphere.SetY(0f) * WadeUtils.RSign() * _randomPositionRange;
				childTransforms[i].rotation *= Quaternion.Euler(0f, Random.value * WadeUtils.RSign() * _randomRotationRange, 0f);
			}
		}
	}
}
