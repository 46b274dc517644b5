/*
 * Draws an editor gizmo sphere, red when CameraManager reports this position offscreen and green
 * otherwise.
 */
using UnityEngine;

public class OffscreenTest : EvreNix {
	private void OnDrawGizmosSelected () {
		Gizmos.color = CameraManager.IsOffscreen(transform.position) ? Color.red : Color.green;
		Gizmos.DrawSphere(Vector3.zero, 1f);
	}
}
