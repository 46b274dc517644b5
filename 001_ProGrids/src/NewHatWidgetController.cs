/*
 * Shows a world-space UI widget over this object while any human player's saved hat coins cover
 * their hat unlock cost. Players are subscribed to coin changes as they spawn and unsubscribed
 * when killed, through game events, and every change re-checks all player infos. The widget is
 * spawned under the world UI canvas in Start and recycled on destroy, which also unsubscribes any
 * players still tracked.
 */
using System.Collections.Generic;
using UnityEngine;

public class NewHatWidgetController : EvreNix
{
	[SerializeField]
	private WidgetFollowTarget _newHatWidgetPrefab = null;
	private WidgetFollowTarget _newHatWidget = null;
	private readonly List<Player> _subscribedPlayers = new List<Player>();
	[SerializeField]
	private Vector3 _offset = Vector3.up;

	private void OnEnable()
	{
		if (Singleton<GameEvents>.DoesExist())
		{
			GameEvents.AddListener<GameEventPlayerSpawned>(OnPlayerSpawned);
			GameEvents.AddListener<GameEventPlayerKilled>(OnPlayerKilled);
		}
	}

	private void Start()
	{
		_newHatWidgetPrefab.gameObject.SetActive(false);
		_newHatWidget = _newHatWidgetPrefab.Spawn(UIManager.GetWorldUICanvas().transform);
		_newHatWidget.transform.ResetLocals();
		// The offset is converted from this object's local axes to world space at Start only.
		_newHatWidget.SetTarget(transform, transform.TransformDirection(_offset));

		_newHatWidget.gameObject.SetActive(true);

		// Checks once at start so the widget reflects current coins before any coin event arrives.
		OnCoinsChanged(null);
	}

	private void OnPlayerSpawned(GameEventPlayerSpawned inEvent)
	{
		inEvent.GetPlayer().OnCoinsChanged += OnCoinsChanged;
		_subscribedPlayers.Add(inEvent.GetPlayer());
	}

	private void OnPlayerKilled(GameEventPlayerKilled inEvent)
	{
		inEvent.GetPlayer().OnCoinsChanged -= OnCoinsChanged;
		_subscribedPlayers.Remove(inEvent.GetPlayer());
	}

	private void OnCoinsChanged(Player player)
	{
		bool hatUnlocked = false;

		var playerInfos = PlayerManager.GetPlayerInfos();
		for (int i = 0; i < playerInfos.Count; i++)
		{
			var playerInfo = playerInfos[i];
			// The player argument is unused; one human with save data and enough coins is enough
			// to show the widget.
			if (playerInfo.IsHuman() && playerInfo.saveData && playerInfo.saveData.hatCoins >= PlayerSave.GetHatUnlockCost(playerInfo.saveData))
			{
				hatUnlocked = true;
				break;
			}
		}	

		_newHatWidget.gameObject.SetActive(hatUnlocked);
	}

	private void OnDisable()
	{
		if (Singleton<GameEvents>.DoesExist())
		{
			GameEvents.RemoveListener<GameEventPlayerSpawned>(OnPlayerSpawned);
			GameEvents.RemoveListener<GameEventPlayerKilled>(OnPlayerKilled);
		}
	}

	private void OnDestroy()
	{
		for (int i = 0; i < _subscribedPlayers.Count; i++)
		{
			if (_subscribedPlayers[i] != null)
			{
				_subscribedPlayers[i].OnCoinsChanged -= OnCoinsChanged;
			}
		}
		_subscribedPlayers.Clear();

		if (_newHatWidget)
		{
			_newHatWidget.Recycle();
		}
	}
}
