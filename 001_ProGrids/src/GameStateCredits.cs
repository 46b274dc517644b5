/*
 * Credits state. On entry it registers teams and restores cached player infos, or preset ones when
 * skipMenu is set and none exist. It then loads the credits scene, starts credits music, disables
 * the camera through a lens request and resets its transform and FOV. Each player is spawned at
 * the credits panel's spawn point with the same index. A spawn event starts a coroutine that, one
 * frame later, disables collisions between the player's neck colliders and the panel's ignore
 * colliders, then makes the camera follow a single player. Killed players respawn at the nearest
 * RespawnPoint. Exit removes the listeners, clears players and the cache, stops the music and
 * lifts its lens requests.
 */
using System.Collections;
using System.Collections.Generic;
using LinqTools;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameStateCredits : GameStatePlayMode
{
	/// <summary>
	/// Records whether the lookup succeeded; once true, the panel is not looked up again.
	/// </summary>
	private bool _hasCreditsPanel;
	private PanelCredits _creditsPanel;
	private List<RespawnPoint> _respawnPoints = new List<RespawnPoint>();

	public override GameStateType GetAssociatedGameStateType()
	{
		return GameStateType.Credits;
	}

	private PanelCredits GetCreditsPanel()
	{
		if (!_hasCreditsPanel)
		{
			_creditsPanel = UIManager.GetPanel<PanelCredits>();
			_hasCreditsPanel = (bool)_creditsPanel;
		}
		return _creditsPanel;
	}

	public override IEnumerator OnEnterStateRoutine()
	{
		yield return StartCoroutine(SetupTeams());
		// A player cache takes priority; presets load only when there is no cache, no player infos
		// and skipMenu is set.
		if (PlayerManager.HasPlayerCache())
		{
			PlayerManager.LoadCachedPlayerInfos();
		}
		else if (PlayerManager.GetPlayerInfos().Count == 0 && SausageSoccerPrefs.skipMenu)
		{
			LoadPresetPlayerInfos();
		}
		yield return GetLoadSavePanel().Open(PanelLoadSave.OpenMode.Load);
		yield return GetLoadSavePanel().LoadScene(GameScenes.CreditsScene, LoadSceneMode.Single);
		GameSounds.PostMusicEvent(GameSound.Music_Credits);
		CameraManager.instance.enableLens.AddRequest(new LensHandle<bool>(this, false));
		CameraManager.instance.transform.position = Vector3.zero;
		CameraManager.instance.transform.rotation = Quaternion.identity;
		CameraManager.ResetFOV();
		GetCreditsPanel().gameObject.SetActive(value: true);
		GetQuickLoadPanel().gameObject.SetActive(value: false);
		GameEvents.AddListener<GameEventPlayerSpawned>(OnPlayerSpawned);
		GameEvents.AddListener<GameEventPlayerKilled>(OnPlayerDeath);
		// Collects only the RespawnPoint spawn points, read after the credits scene is loaded.
		_respawnPoints = (from sp in PlayerManager.GetSpawnPoints()
			where sp is RespawnPoint
			select (RespawnPoint)sp).ToList();
		List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
		SpawnPoint[] spawnPoints = GetCreditsPanel().GetSpawnPoints();
		// Player i uses spawnPoints[i], so the panel must provide at least as many spawn points as
		// there are players.
		for (int i = 0; i < playerInfos.Count; i++)
		{
			Player player = PlayerManager.SpawnPlayer(playerInfos[i], spawnPoints[i].transform, GameStateType.Credits);
			_spawnedPlayers.Add(player);
			// The spawned event is dispatched after the listener is added above, so
			// OnPlayerSpawned runs for each player.
			GameEvents.Dispatch(GameEventPlayerSpawned.Create(player));
		}
		yield return GetLoadSavePanel().Hide();
		GetPausePanel().pauseAllowedLens.AddRequest(new LensHandle<bool>(this, true));
	}

	public override void OnExitState()
	{
		GameEvents.RemoveListener<GameEventPlayerSpawned>(OnPlayerSpawned);
		GameEvents.RemoveListener<GameEventPlayerKilled>(OnPlayerDeath);
		PlayerManager.ClearPlayersAndCache();
		GameSounds.PostMusicEvent(GameSound.Music_Credits, Fabric.EventAction.StopSound);
		CameraManager.instance.enableLens.RemoveRequestsWithContext(this);
		GetPausePanel().pauseAllowedLens.RemoveRequestsWithContext(this);
		GetCreditsPanel().gameObject.SetActive(value: false);
		base.OnExitState();
	}

	protected void OnPlayerSpawned(GameEventPlayerSpawned inEvent)
	{
		StartCoroutine(WaitAndIgnoreNeckCollision(inEvent.GetPlayer()));
	}

	private IEnumerator WaitAndIgnoreNeckCollision(Player player)
	{
		yield return null;
		Collider[] ignoreNeckColliders = GetCreditsPanel().GetIgnoreNeckColliders();
		Collider[] neckColliders = player.GetPhysics().GetBody().GetNeckColliders();
		for (int i = 0; i < neckColliders.Length; i++)
		{
			for (int j = 0; j < ignoreNeckColliders.Length; j++)
			{
				Physics.IgnoreCollision(neckColliders[i], ignoreNeckColliders[j]);
			}
		}
		CameraManager.FollowSinglePlayer();
	}

	protected void OnPlayerDeath(GameEventPlayerKilled inEvent)
	{
		Player player = inEvent.GetPlayer();
		if (!_spawnedPlayers.Contains(player))
		{
			return;
		}
		_spawnedPlayers.Remove(player);
		// Keeps the point with the smallest distance. Example: distances 5 then 3 select the
		// second point; on a tie the earlier point is kept.
		float closestDistance = float.PositiveInfinity;
		RespawnPoint respawnPoint = null;
		for (int i = 0; i < _respawnPoints.Count; i++)
		{
			float distance = Vector3.Distance(_respawnPoints[i].transform.position, inEvent.GetPlayer().transform.position);
			if (distance < closestDistance)
			{
				closestDistance = distance;
				respawnPoint = _respawnPoints[i];
			}
		}
		respawnPoint.RespawnPlayer(player);
		// Detaches the player's parent to the scene root and keeps its world position.
		player.transform.parent.SetParent(null, worldPositionStays: true);
		_spawnedPlayers.Add(player);
	}
}
