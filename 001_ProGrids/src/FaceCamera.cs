using UnityEngine;

[ExecuteInEditMode]
public class FaceCamera : EvreNix
{
	[SerializeField]
	private bool _flipZ = false;
	Camera _cam;

	void Start()
	{
		_cam = Camera.main;
	}

	void OnRenderObject()
	{
#if UNITY_EDITOR
		if (!Application.isPlaying)
		{
			_cam = Camera.current;
		}
#endif
		transform.LookAt(_cam.transform);
		if (_flipZ)
		{
			transform.localRotation *= Quaternion.Euler(0, 180, 0);
		}
	}

}
