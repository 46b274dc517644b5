/*
 * Bundles the dialogue chunks to play with the camera, target, facing and voice settings that go
 * with them; the constructor takes the chunks and optional camera settings and gives every other
 * field a default.
 */
using UnityEngine;

[System.Serializable]
public struct DialogueData
{
	public DialogueChunk[] dialogue;
	public CameraSettings camSettings;
	public Transform target;
	public Transform lookTarget;
	public Vector3 offset;
	public float camWeight;
	public bool snap;
	public bool snapBack;
	public FacingMode facingMode;
	public GameSound voiceEvent;

	/// <summary>
	/// As a struct constructor it has to assign every field, so each one gets a default here.
	/// </summary>
	public DialogueData(DialogueChunk[] inDialogue, CameraSettings inCamSettings = null)
	{
		dialogue = inDialogue;
		// Passing null for the camera settings builds a new CameraSettings from
		// CameraSettings.dialogue instead.
		camSettings = inCamSettings ?? new CameraSettings(CameraSettings.dialogue);
		target = null;
		lookTarget = null;
		offset = Vector3.zero;
		camWeight = 10000f;
		snap = false;
		snapBack = false;
		facingMode = FacingMode.Stay;
		voiceEvent = GameSound.NONE;
	}
}
