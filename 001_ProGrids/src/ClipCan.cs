/*
 * While a PlayerSensor on this object senses a player, the player's skinned-mesh material receives
 * a vertical cylinder with its base at this transform. The sensor is fetched on first enable, and
 * its callbacks are subscribed in OnEnable and dropped in OnDisable. Sensing sends the pivot and
 * the radius and height, and unsensing zeroes the bounds.
 */
using UnityEngine;

public class ClipCan : EvreNix {
	private PlayerSensor _playerSensor;
	
	[SerializeField]	
	private float _canRadius = .2f;
	[SerializeField]
	private float _canHeight = 1f;

	private void OnEnable() {
		if(!_playerSensor) {
			_playerSensor = GetComponent<PlayerSensor>();
		}
	
		_playerSensor.SensedCallback += OnPlayerSensed;
		_playerSensor.UnsensedCallback += OnPlayerUnsensed;
	}

	private void OnPlayerSensed(Player inPlayer) {
		inPlayer.GetSkinnedMeshRenderer().material.SetVector("_CanPivot", transform.position);
		inPlayer.GetSkinnedMeshRenderer().material.SetVector("_CanBounds", new Vector3(_canRadius, _canHeight, 1f));
	}
	
	private void OnPlayerUnsensed(Player inPlayer) {
		inPlayer.GetSkinnedMeshRenderer().material.SetVector("_CanBounds", Vector3.zero);
	}

	private void OnDisable() {
		_playerSensor.SensedCallback -= OnPlayerSensed;
		_playerSensor.UnsensedCallback -= OnPlayerUnsensed;
	}

	private void OnDrawGizmosSelected() {
		Gizmos.color = Color.white;
		Vector3 prev = Vector3.zero;
		Vector3 prevUp = Vector3.zero;
		const int verts = 20;
		for (int i = 0; i < verts; ++i) {
			// The angle step is 360/(verts-1), so with 20 verts the last point lands on 360° and
			// closes the ring over the first.
			Vector3 pos = this.transform.position + transform.TransformDirection(Quaternion.Euler(0, i * 360f/((float)verts-1f), 0) * Vector3.right * _canRadius);
			Vector3 posUp = pos + transform.up * _canHeight;
			Gizmos.DrawLine(pos, posUp);
			if (i > 0) {
				Gizmos.DrawLine(pos, prev);
				Gizmos.DrawLine(posUp, prevUp);
			}
			prev = pos;
			prevUp = posUp;
		}
	}
}
