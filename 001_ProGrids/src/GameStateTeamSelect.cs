/*
 * Team-select state. On entry it gives each player whose team is not registered the registered
 * team with the fewest players, then shows the team panel. On exit it deregisters every team left
 * with no players.
 */
using System.Collections;
using LinqTools;
using Fabric;

public class GameStateTeamSelect : SSCGameState
{
	public override GameStateType GetAssociatedGameStateType()
	{
		return GameStateType.TeamSelect;
	}

	#region Life Cycle

	public override void OnEnterState(GameStateParams gameStateParams = null)
	{
		base.OnEnterState(gameStateParams);

		GameSounds.PostMusicEvent(GameSound.Music_GenericMenu, EventAction.PlaySound);

		PlayerManager.LoadCachedPlayerInfos();

		// Make sure that players with an unselected team have one
		var playerInfos = PlayerManager.GetPlayerInfos();

		var teams = GameManager.GetTeamList();

		for (int i = 0; i < playerInfos.Count; i++)
		{
			bool hasTeam = false;
			for (int j = 0; j < teams.Count; j++)
			{
				if (playerInfos[i].teamID == teams[j].teamID)
					hasTeam = true;
			}

			// Counts are taken again for each assignment, so unassigned players spread out. With
			// team A holding 2 players and B holding 0, the first unassigned player joins B.
			if (!hasTeam)
				playerInfos[i].teamID = teams.OrderBy(t => playerInfos.Count(pi => pi.teamID == t.teamID)).First().teamID;
		}

		UIManager.GetPanel<PanelTeamSelect>().gameObject.SetActive(true);
	}

	public override IEnumerator OnEnterStateRoutine()
	{
		// The load-save panel is hidden only when it is active.
		if (GetLoadSavePanel().gameObject.activeSelf)
			yield return GetLoadSavePanel().Hide();
	}

	public override void OnExitState()
	{
		base.OnExitState();

		// Empty teams are collected into a list first and then deregistered.
		var teams =
			GameManager.GetTeamList().Where(t =>
				PlayerManager.GetPlayerInfos().Count(p => p.teamID == t.teamID) == 0).ToList();

		foreach (var team in teams)
			GameManager.DeregisterTeam(team);

		GameSounds.PostMusicEvent(GameSound.Music_GenericMenu, EventAction.StopSound);

		UIManager.GetPanel<PanelTeamSelect>().gameObject.SetActive(false);
	}

	#endregion
}
