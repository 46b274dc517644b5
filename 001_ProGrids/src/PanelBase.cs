using System.Collections;
using UnityEngine;

/// <summary>
/// Base of every UI panel under the UIManager. Show activates the panel and runs ShowRoutine; Hide
/// runs HideRoutine, which by default deactivates the panel. _showRoutine holds the running show or
/// hide routine and is null when no transition is running: panels clear it themselves when their
/// overridden routines finish, and read it to ignore input while a transition plays.
/// </summary>
public abstract class PanelBase : EvreNix
{
	protected Coroutine _showRoutine;

	/// <summary>
	/// Counts routine starts, so Show can tell whether activating the panel already started one
	/// from the panel's own OnEnable.
	/// </summary>
	private int _showCount;

	/// <summary>
	/// Activates the panel and starts ShowRoutine. Panels that call Show from their OnEnable get a
	/// single routine: if activation already started one, that one is returned. Returns null when
	/// the panel cannot run routines because a parent is inactive.
	/// </summary>
	public Coroutine Show()
	{
		if (!gameObject.activeSelf)
		{
			int showCount = _showCount;
			gameObject.SetActive(true);
			if (_showCount != showCount)
			{
				return _showRoutine;
			}
		}

		if (!gameObject.activeInHierarchy)
		{
			return null;
		}

		_showCount++;
		_showRoutine = StartCoroutine(ShowRoutine());
		return _showRoutine;
	}

	/// <summary>
	/// Starts HideRoutine. A running show routine is not stopped, since a panel may hide itself
	/// from inside its own ShowRoutine. An inactive panel has nothing to hide and returns null, as
	/// does a panel whose HideRoutine deactivated it at once.
	/// </summary>
	public Coroutine Hide()
	{
		if (!gameObject.activeInHierarchy)
		{
			_showRoutine = null;
			return null;
		}

		_showCount++;
		_showRoutine = StartCoroutine(HideRoutine());
		if (!gameObject.activeSelf)
		{
			_showRoutine = null;
		}

		return _showRoutine;
	}

	/// <summary>
	/// A panel with no show animation is shown once it is active; the transition ends a frame
	/// later so callers yielding on Show resume after the panel has been seen.
	/// </summary>
	public virtual IEnumerator ShowRoutine()
	{
		yield return null;
		_showRoutine = null;
	}

	/// <summary>
	/// A panel with no hide animation deactivates at once.
	/// </summary>
	public virtual IEnumerator HideRoutine()
	{
		gameObject.SetActive(false);
		_showRoutine = null;
		yield break;
	}

	/// <summary>
	/// A panel can be shown while it is not already up; an active panel is showing, shown or
	/// hiding.
	/// </summary>
	public bool CanShow()
	{
		return !gameObject.activeSelf;
	}

	/// <summary>
	/// True when this panel is the top one of the active panels under the UIManager (the one
	/// opened last).
	/// </summary>
	public bool IsTopActivePanel()
	{
		return UIManager.GetTopActivePanel<PanelBase>() == this;
	}
}
