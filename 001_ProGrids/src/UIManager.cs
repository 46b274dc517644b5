using System;
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Root of the game's UI. The panels are its children (active or not) and are found by type; it
/// holds the world-space and screen-space canvases and the lenses that decide whether the cursor is
/// shown, how it is locked and whether UI navigation events are sent.
/// </summary>
public class UIManager : AutoSingleton<UIManager>
{
	/// <summary>
	/// The cursor shows while any request asks for it; with no requests it is hidden.
	/// </summary>
	public static LensManager<bool> cursorVisibleLens = new LensManager<bool>(requests => LensUtils.AnyTrue(requests, false));

	/// <summary>
	/// The least restrictive request wins (None, then Confined, then Locked); with no requests the
	/// cursor is locked.
	/// </summary>
	public static LensManager<CursorLockMode> cursorLockLens = new LensManager<CursorLockMode>(EvaluateCursorLock);

	/// <summary>
	/// Navigation events are sent unless some request turns them off.
	/// </summary>
	public static LensManager<bool> navigationLens = new LensManager<bool>(requests => LensUtils.AllTrue(requests, true));

	[SerializeField]
	private Canvas _worldUICanvas;
	[SerializeField]
	private Canvas _screenUICanvas;

	private Dictionary<Type, PanelBase> _typeToPanelMap = new Dictionary<Type, PanelBase>();
	/// <summary>
	/// Active panels in the order they became active; the last one is on top.
	/// </summary>
	private List<PanelBase> _activePanelOrder = new List<PanelBase>();

	private void OnEnable()
	{
		cursorVisibleLens.evaluateCallback += OnEvaluateCursorVisible;
		cursorLockLens.evaluateCallback += OnEvaluateCursorLock;
		navigationLens.evaluateCallback += OnEvaluateNavigation;

		cursorVisibleLens.EvaluateRequests();
		cursorLockLens.EvaluateRequests();
		navigationLens.EvaluateRequests();
	}

	private void OnDisable()
	{
		cursorVisibleLens.evaluateCallback -= OnEvaluateCursorVisible;
		cursorLockLens.evaluateCallback -= OnEvaluateCursorLock;
		navigationLens.evaluateCallback -= OnEvaluateNavigation;
	}

	private void Update()
	{
		RefreshActivePanelOrder();
	}

	#region Panels
	/// <summary>
	/// The panel of type T under the UIManager, found once (inactive panels included) and cached.
	/// Returns null when there is none.
	/// </summary>
	public static T GetPanel<T>() where T : PanelBase
	{
		UIManager uiManager = instance;
		PanelBase panel;
		if (uiManager._typeToPanelMap.TryGetValue(typeof(T), out panel) && panel)
		{
			return (T)panel;
		}

		T found = uiManager.GetComponentInChildren<T>(true);
		if (found)
		{
			uiManager._typeToPanelMap[typeof(T)] = found;
		}
		else
		{
			uiManager._typeToPanelMap.Remove(typeof(T));
		}

		return found;
	}

	/// <summary>
	/// The active panel of type T that is on top: of the active panels, the one that became active
	/// last, and of panels that became active in the same frame, the later one in the hierarchy.
	/// Returns null when no panel of type T is active.
	/// </summary>
	public static T GetTopActivePanel<T>() where T : PanelBase
	{
		UIManager uiManager = instance;
		uiManager.RefreshActivePanelOrder();
		for (int i = uiManager._activePanelOrder.Count - 1; i >= 0; i--)
		{
			T panel = uiManager._activePanelOrder[i] as T;
			if (panel)
			{
				return panel;
			}
		}

		return null;
	}

	/// <summary>
	/// Drops panels that went inactive and appends the newly active ones in hierarchy order.
	/// </summary>
	private void RefreshActivePanelOrder()
	{
		_activePanelOrder.RemoveAll(panel => !panel || !panel.gameObject.activeInHierarchy);

		PanelBase[] panels = GetComponentsInChildren<PanelBase>(false);
		for (int i = 0; i < panels.Length; i++)
		{
			if (!_activePanelOrder.Contains(panels[i]))
			{
				_activePanelOrder.Add(panels[i]);
			}
		}
	}
	#endregion // Panels

	#region Canvases
	public static Canvas GetWorldUICanvas()
	{
		return instance._worldUICanvas;
	}

	public static Canvas GetScreenUICanvas()
	{
		return instance._screenUICanvas;
	}

	public static RectTransform GetScreenUIRect()
	{
		Canvas screenCanvas = instance._screenUICanvas;
		return screenCanvas ? screenCanvas.GetComponent<RectTransform>() : null;
	}
	#endregion // Canvases

	#region Platform Icons
	/// <summary>
	/// Shows the button art of one platform on every PlatformUIOverride under root (inactive ones
	/// too). The platform is the given device's; without one it is the first attached controller's
	/// (keyboards aside), or else the platform the game runs on.
	/// </summary>
	public static void RefreshPlatformIcons(Component root, InputDevice inputDevice = null)
	{
		if (!root)
		{
			return;
		}

		PlatformID platformID = inputDevice != null ? inputDevice.GetPlatformID() : GetDefaultPlatformID();

		PlatformUIOverride[] overrides = root.GetComponentsInChildren<PlatformUIOverride>(true);
		for (int i = 0; i < overrides.Length; i++)
		{
			overrides[i].ShowPlatform(platformID);
		}
	}

	private static PlatformID GetDefaultPlatformID()
	{
		for (int i = 0; i < InputManager.Devices.Count; i++)
		{
			if (!InputManager.Devices[i].Name.Contains("Keyboard"))
			{
				return InputManager.Devices[i].GetPlatformID();
			}
		}

		if (Singleton<PlatformServices>.DoesExist() && PlatformServices.CurrentPlatform)
		{
			return PlatformServices.CurrentPlatform.GetPlatformID();
		}

		return PlatformID.DRMFree;
	}
	#endregion // Platform Icons

	#region Lenses
	private static CursorLockMode EvaluateCursorLock(List<CursorLockMode> requests)
	{
		if (requests.Count == 0)
		{
			return CursorLockMode.Locked;
		}

		if (requests.Contains(CursorLockMode.None))
		{
			return CursorLockMode.None;
		}

		if (requests.Contains(CursorLockMode.Confined))
		{
			return CursorLockMode.Confined;
		}

		return CursorLockMode.Locked;
	}

	private void OnEvaluateCursorVisible(bool visible)
	{
		Cursor.visible = visible;
	}

	private void OnEvaluateCursorLock(CursorLockMode lockMode)
	{
		Cursor.lockState = lockMode;
	}

	private void OnEvaluateNavigation(bool sendNavigation)
	{
		if (EventSystem.current)
		{
			EventSystem.current.sendNavigationEvents = sendNavigation;
		}
	}
	#endregion // Lenses
}
