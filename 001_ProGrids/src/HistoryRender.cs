/*
 * Each LateUpdate moves this camera 20 units above CameraManager's focus point, looking straight
 * down, then renders it by hand and publishes its target texture and position as shader globals.
 * _HistoryScale is set only once, in Start.
 */
using UnityEngine;

public class HistoryRender : EvreNix {
	private int _historyTexID;
	private int _historyWorldPosID;
	private void Start() {
		camera.depthTextureMode = DepthTextureMode.None;
		_historyTexID = Shader.PropertyToID("_HistoryTex");
		_historyWorldPosID = Shader.PropertyToID("_HistoryWorldPos");
		Shader.SetGlobalFloat("_HistoryScale", camera.orthographicSize);
	}
	
	private void LateUpdate() {
		transform.position = CameraManager.GetFocusPoint() + Vector3.up * 20;
		transform.LookAt(transform.position - Vector3.up);
		camera.Render();
		Shader.SetGlobalTexture(_historyTexID, camera.targetTexture);
		Shader.SetGlobalVector(_historyWorldPosID, transform.position);
	}
}
