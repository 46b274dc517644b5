/*
 * Base for hover-and-press interactables. Start registers the trigger with InteractManager and
 * spawns a hidden prompt widget on the world UI canvas. Hovering binds the widget and the hovering
 * player, and SetInputActive calls Interact either at once or after a hold-to-confirm fill.
 * Interact marks the trigger used, fires InteractCallback and, for single-use triggers, disables
 * the collider; subclasses supply the prompt text and extend Interact. OnDisable and OnDestroy
 * undo the hover and the registration.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public abstract class InteractTrigger : EvreNix
{
	[HideInInspector] public PlayerManualInput playerManualInput;
	[SerializeField][HideInInspector] protected bool _requireConfirmFill = false;
	[SerializeField][HideInInspector] private float _confirmFillTime = 0.7f;
	private Coroutine _confirmFillRoutine;
	private Vector3 _widgetOffset = new Vector3(0f, 0.3f, 0f);
	public bool allowMultipleUses = false;
	protected bool _beenUsed = false;
	protected WidgetInteract _interactWidget;
	protected Player _usingPlayer;

	public Action InteractCallback = () => { };
	public Action<InteractTrigger> DisableCallback = (a) => { };

	public abstract string GetInteractionName();

	public virtual bool CanBeUsed(PlayerManualInput input)
	{
		// A null input skips the player checks. Otherwise the input needs bottom control, must
		// belong to the hovering player or find no one hovering, and its trigger type must not be
		// banned.
		return (
			enabled &&
			gameObject.activeInHierarchy &&
			(allowMultipleUses || !_beenUsed) &&
			!GameManager.GSM.IsStateActive(GameStateType.AdventureFinale) &&
			(!input ||
			(input.HasBottomControl() &&
			(_usingPlayer == input.GetPlayer() || _usingPlayer == null) &&
			!input.bannedInteractTypeLens.GetCachedResult().Contains(GetType())))
		);
	}

	public virtual GameSound GetInputStartSound()
	{
		return GameSound.SFX_UI_Click;
	}

	public virtual GameSound GetInputStopSound()
	{
		return GameSound.SFX_UI_Click;
	}

	public virtual GameSound GetInteractSound()
	{
		return GameSound.SFX_UI_Confirm;
	}

	protected virtual void Start()
	{
		InteractManager.RegisterInteract(this);
		collider = GetComponent<Collider>();

		if (UIManager.DoesExist())
		{
			_interactWidget = Instantiate(Tweakables.UI.interactPrefab, UIManager.GetWorldUICanvas().transform);
			_interactWidget.transform.localScale = Tweakables.UI.interactPrefab.transform.localScale;
			_interactWidget.transform.position = transform.position + _widgetOffset;
			_interactWidget.SetText(GetInteractionName());
			_interactWidget.gameObject.SetActive(false);
		}
	}

	protected virtual void OnEnable()
	{
		_confirmFillRoutine = null;
		_usingPlayer = null;
	}

	private void Update()
	{
		// Refreshes the prompt every frame while an input is set, so changing text such as coin
		// counts stays current.
		if (playerManualInput)
			_interactWidget.SetText(GetInteractionName());
	}

	public virtual void OnStartHover(Transform inHoverTarget)
	{
		_interactWidget.SetFollowTarget(inHoverTarget);
		_interactWidget.Show();
		_interactWidget.SetText(GetInteractionName());
		_interactWidget.SetPlayer(playerManualInput.GetPlayer());
		// Locks the trigger to this player until hover ends or Interact runs.
		_usingPlayer = playerManualInput.GetPlayer();
	}

	public void SetInputActive(bool setInputActive)
	{
		if (setInputActive)
		{
			if (_requireConfirmFill)
			{
				if (GetInputStartSound() != GameSound.NONE)
					GameSounds.PostEvent2D(GetInputStartSound());
				// Hold mode: releasing before the fill completes stops it through the else branch.
				_confirmFillRoutine = StartCoroutine(ConfirmFillRoutine());
			}
			else
				Interact(playerManualInput);
		}
		else
		{
			if (GetInputStopSound() != GameSound.NONE)
				GameSounds.PostEvent2D(GetInputStopSound());
			StopConfirmFill();
		}
	}

	public virtual Coroutine Interact(PlayerManualInput input)
	{
		if (GetInteractSound() != GameSound.NONE)
			GameSounds.PostEvent2D(GetInteractSound());
		if (_requireConfirmFill && _interactWidget.gameObject.activeInHierarchy)
			_interactWidget.PlayFinishPulse();
		StopConfirmFill();

		_beenUsed = true;
		// Cleared so another player can use a multi-use trigger.
		_usingPlayer = null;
		InteractCallback();

		if (!allowMultipleUses)
			collider.enabled = false;

		return null;
	}

	public virtual void OnEndHover()
	{
		StopConfirmFill();
		_interactWidget.SetFollowTarget(null);
		_interactWidget.Hide();
		_usingPlayer = null;
	}

	protected void StopConfirmFill()
	{
		if (_confirmFillRoutine != null)
		{
			StopCoroutine(_confirmFillRoutine);
			_confirmFillRoutine = null;
		}
		// The fill resets to 0 even when none was running.
		_interactWidget.UpdateFill(0f);
	}

	private IEnumerator ConfirmFillRoutine()
	{
		float confirmFillTimer = 0f;

		while (confirmFillTimer < _confirmFillTime)
		{
			confirmFillTimer += Time.deltaTime;
			// The fill rises from 0 to 1; with the default 0.7 s, it shows 0.5 at 0.35 s.
			_interactWidget.UpdateFill(confirmFillTimer / _confirmFillTime);

			yield return null;
		}

		Interact(playerManualInput);
		_confirmFillRoutine = null;
	}

	protected virtual void OnDisable()
	{
		// Listeners are told first; then any hovering input drops this trigger and the prompt
		// hides.
		DisableCallback(this);

		if (PlayerManager.DoesExist() && playerManualInput)
		{
			playerManualInput.DeselectInteract();
			playerManualInput = null;
			_interactWidget.gameObject.SetActive(false);
		}
	}

	protected virtual void OnDestroy()
	{
		// Guarded for teardown order, in case the manager is destroyed first.
		if (InteractManager.DoesExist())
			InteractManager.DeregisterInteract(this);
		if (_interactWidget)
			Destroy(_interactWidget.gameObject);
	}

	private void OnDrawGizmosSelected()
	{
		// Draws the box collider in local space, both filled and outlined.
		Gizmos.matrix = transform.localToWorldMatrix;

		Gizmos.color = Color.blue.SetA(0.1f);
		Gizmos.DrawCube(boxCollider.center, boxCollider.size);

		Gizmos.color = Color.blue;
		Gizmos.DrawWireCube(boxCollider.center, boxCollider.size);
	}
}
