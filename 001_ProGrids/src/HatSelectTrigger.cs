/*
 * Opens a hat-choosing widget for the interacting player and waits until that widget deactivates
 * itself. Interact blocks bottom controls, points the camera at the widget and hides the score
 * widget. The polling coroutine then undoes those steps and recycles the widget. _hatSelectRoutine
 * marks an open session and blocks CanBeUsed, and OnDisable stops the session and resets the
 * camera if the trigger turns off first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

public class HatSelectTrigger : InteractTrigger
{
	[SerializeField] private GameObject _hatCartRoot = null;

	/// <summary>
	/// FormerlySerializedAs keeps values saved under the old field name.
	/// </summary>
	[SerializeField]
	[FormerlySerializedAs("_hatColliders")]
	private Collider[] _ignoreColliders = null;
	private WidgetHatSelect _hatSelectWidget;
	private Coroutine _hatSelectRoutine;
	[SerializeField] private CameraSettings _camSettings = new CameraSettings();

	public GameObject GetHatCartRoot()
	{
		return _hatCartRoot;
	}

	public override string GetInteractionName()
	{
		return "Change Hat";
	}

	public override bool CanBeUsed(PlayerManualInput input)
	{
		return base.CanBeUsed(input) && _hatSelectRoutine == null;
	}

	protected override void Start()
	{
		base.Start();

		// Makes every pair of listed colliders ignore each other.
		for (int i = 0; i < _ignoreColliders.Length; i++)
			for (int j = 1; j < _ignoreColliders.Length; j++)
				if (i != j)
					Physics.IgnoreCollision(_ignoreColliders[i], _ignoreColliders[j]);
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		// Cleared on re-enable so a session stopped by OnDisable does not keep blocking CanBeUsed.
		_hatSelectRoutine = null;
	}

	public override Coroutine Interact(PlayerManualInput input)
	{
		input.bottomControlLens.AddRequest(new LensHandle<bool>(this, false));
		_hatSelectWidget = WidgetHatSelect.SpawnWidget(input.GetPlayer(), transform);
		_hatSelectWidget.gameObject.SetActive(true);
		CameraManager.RegisterFollowTarget(_hatSelectWidget.transform, Vector3.zero, 15f);
		CameraManager.SetOverrideSettings(_camSettings, null);

		WidgetTextFollowTarget scoreWidget = ScoreManager.GetPlayerFollowWidget(input.GetPlayer());
		if (scoreWidget)
			scoreWidget.Hide();

		_hatSelectRoutine = StartCoroutine(WaitForFinishSelectionRoutine(input.GetPlayer(), _hatSelectWidget));

		base.Interact(input);
		return _hatSelectRoutine;
	}

	private IEnumerator WaitForFinishSelectionRoutine(Player player, WidgetHatSelect hatSelectWidget)
	{
		// Polls each frame; the widget ends the session by deactivating itself.
		while (hatSelectWidget.gameObject.activeInHierarchy)
			yield return null;

		CameraManager.DeregisterFollowTarget(hatSelectWidget.transform);
		CameraManager.SetOverrideSettings(null, null);

		WidgetTextFollowTarget scoreWidget = ScoreManager.GetPlayerFollowWidget(player);
		if (scoreWidget)
			scoreWidget.gameObject.SetActive(true);

		hatSelectWidget.Recycle();

		// The player or its input may be gone by the end, so the release is guarded.
		if (player && player.GetInput())
			player.GetInput().bottomControlLens.RemoveRequestsWithContext(this);

		_hatSelectRoutine = null;
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		// Guarded because the camera manager may already be destroyed.
		if (CameraManager.DoesExist())
		{
			if (_hatSelectWidget)
				CameraManager.DeregisterFollowTarget(_hatSelectWidget.transform);
			CameraManager.SetOverrideSettings(null, null);
		}

		if (_hatSelectRoutine != null)
			StopCoroutine(_hatSelectRoutine);
		_hatSelectRoutine = null;
		_hatSelectWidget = null;
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		// Editor line showing the camera's lookAngle around the Y axis.
		Gizmos.DrawLine(transform.position, transform.position + Quaternion.Euler(0, _camSettings.lookAngle, 0) * Vector3.forward);
	}
}
