// Stand-in for Final IK's CCDIK component (namespace RootMotion.FinalIK): holds the solver's target position and
// bones; no IK is solved here (Update leaves the bones as they are).
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
	[Serializable]
	public class IKSolverCCD
	{
		[Serializable]
		public class Bone
		{
			public Transform transform;
		}

		public Vector3 IKPosition;
		public Bone[] bones = new Bone[0];

		/// <summary>No IK is solved in the stand-in.</summary>
		public void Update()
		{
		}
	}

	public class CCDIK : MonoBehaviour
	{
		public IKSolverCCD solver = new IKSolverCCD();
	}
}
