/*
 * Shared base for game states. It tracks a root state type, lazily caches UI panels, checks each
 * update whether a human pressed pause, and offers editor context-menu commands to push, clear and
 * push, or pop states. It also builds preset player infos for quick starts. The params classes at
 * the end carry the root type and label flag, plus the skip flag, level and origin scene for play
 * modes.
 */
using UnityEngine;
using Tilde;

public abstract class SSCGameState : GameStateBase
{
	protected GameStateType _rootGameStateType;

	private PanelLoadSave _panelLoadSave;
	private PanelQuickLoad _panelQuickLoad;
	private PanelDialogue _panelDialogue;
	/// <summary>
	/// Stored separately from the panel so that lookups stop once one succeeds; while the panel is
	/// null, each call looks again.
	/// </summary>
	private bool _hasPausePanel;
	private PanelPauseMenu _pausePanel;

	protected SSCGameState()
	{}

	/// <summary>
	/// NONE means this state is its own root.
	/// </summary>
	public GameStateType GetRootGameStateType() { return _rootGameStateType == GameStateType.NONE ? GetAssociatedGameStateType() : _rootGameStateType; }
	/// <summary>
	/// This compares the raw field, so a state whose root is NONE matches only NONE, not its own
	/// type.
	/// </summary>
	public bool IsRootGameStateType(GameStateType inRootGameStateType) { return _rootGameStateType == inRootGameStateType; }

	protected PanelLoadSave GetLoadSavePanel()
	{
		if(!_panelLoadSave)
			_panelLoadSave = UIManager.GetPanel<PanelLoadSave>();

		return _panelLoadSave;
	}

	protected PanelQuickLoad GetQuickLoadPanel()
	{
		if (!_panelQuickLoad)
			_panelQuickLoad = UIManager.GetPanel<PanelQuickLoad>();

		return _panelQuickLoad;
	}

	protected PanelDialogue GetDialoguePanel()
	{
		if (!_panelDialogue)
			_panelDialogue = UIManager.GetPanel<PanelDialogue>();

		return _panelDialogue;
	}

	protected PanelPauseMenu GetPausePanel()
	{
		if(!_hasPausePanel)
		{
			_pausePanel = UIManager.GetPanel<PanelPauseMenu>();
			_hasPausePanel = _pausePanel;
		}

		return _pausePanel;
	}

	public override void OnUpdateState()
	{
		base.OnUpdateState();
		CheckForPause();
	}

	#region Debug

	[ContextMenu("Push State")]
	public void PushState()
	{
		GameManager.GSM.PushGameState(GetAssociatedGameStateType());
	}

	[ContextMenu("Clear And Push State")]
	public void ClearAndPushState()
	{
		GameManager.GSM.ClearGameStates();
		GameManager.GSM.PushGameState(GetAssociatedGameStateType());
	}

	/// <summary>
	/// The Pop State menu item is enabled only while this state is the active one.
	/// </summary>
	[ContextMenu("Pop State", true)]
	private bool PopStateValidate()
	{
		return (GameManager.GSM.GetActiveState() == this);
	}

	[ContextMenu("Pop State")]
	public void PopState()
	{
		GameManager.GSM.PopGameState();
	}


	#endregion


	protected void CheckForPause()
	{
		// Nothing happens while the Tilde console is visible or pausing is disallowed. The first
		// human found pressing pause pushes the pause menu.
		if(!Singleton<TildeManager>.instance.Visible &&
		   GetPausePanel().pauseAllowedLens)
		{
			var players = PlayerManager.GetSpawnedPlayers();
			for (int i = 0; i < players.Count; i++)
			{
				Player player = players[i];
				if (player.GetInfo().IsHuman() && player.GetInput().AnyPausePressed())
				{
					// pause time
					GameManager.GSM.PushGameState<GameStatePauseMenu>();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Builds player infos for skip-menu starts: one human on device 0 only when a skin override is
	/// set, then up to botCount bots, stopping once 8 infos exist. Bot numbers follow the humans,
	/// so with one human, bot 0 gets number 1.
	/// </summary>
	protected void LoadPresetPlayerInfos()
	{
		int humanCount = 0;

		if (SausageSoccerPrefs.skinOverride)
		{
			PlayerInfo playerInfo = PlayerManager.RegisterDevice(InControl.InputManager.Devices[0]);
			playerInfo.playerNumber = 0;
			// Each new info joins the team that is least populated at that moment, which spreads
			// players across teams.
			playerInfo.teamID = GameManager.GetLeastPopulatedTeam().teamID;

			if (SausageSoccerPrefs.skinOverride)
				playerInfo.skinData = SausageSoccerPrefs.skinOverride;
			else
				playerInfo.skinData = PlayerManager.GetRandomUnusedUnlockedSkin();

			playerInfo.character = playerInfo.skinData.GetCharacter();
			playerInfo.hat = SausageSoccerPrefs.hatOverride;
			playerInfo.saveData = PlatformServices.GetPlayerSaves()[0];
			// Without a hat override, the human wears the last hat stored in the first player
			// save.
			if (SausageSoccerPrefs.hatOverride == HatType.None)
				playerInfo.hat = playerInfo.saveData.lastWornHat;
			humanCount++;
		}

		for (int i = 0; i < SausageSoccerPrefs.botCount; i++)
		{
			if (PlayerManager.GetPlayerInfos().Count >= 8)
				break;

			PlayerInfo playerInfo = PlayerManager.RegisterAI();
			playerInfo.playerNumber = i + humanCount;
			playerInfo.teamID = GameManager.GetLeastPopulatedTeam().teamID;

			// Bot overrides apply by index; with two skin overrides, the third bot gets a random
			// unused unlocked skin.
			if(SausageSoccerPrefs.botSkinOverrides != null && i < SausageSoccerPrefs.botSkinOverrides.Length)
				playerInfo.skinData = SausageSoccerPrefs.botSkinOverrides[i];
			else
				playerInfo.skinData = PlayerManager.GetRandomUnusedUnlockedSkin();

			if(SausageSoccerPrefs.botHatOverrides != null && i < SausageSoccerPrefs.botHatOverrides.Length)
				playerInfo.hat = SausageSoccerPrefs.botHatOverrides[i];
			else
				playerInfo.hat = HatUtils.GetRandomHatType();
		}
	}
}

public class SSCGameStateParams : GameStateParams
{
	public GameStateType rootGameStateType;

	/// <summary>
	/// The label is shown unless the caller turns it off.
	/// </summary>
	public bool allowShowLabel = true;
}

public class GameStatePlayModeParams : SSCGameStateParams
{
	public bool skipPlayerSelect;
	/// <summary>
	/// By default a play mode targets the overworld, coming from the entrance hub.
	/// </summary>
	public GameScenes level = GameScenes.Overworld;
	public GameScenes fromLevel = GameScenes.EntranceHub;
}
