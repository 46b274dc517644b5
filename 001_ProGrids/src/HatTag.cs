/*
 * Recolours a hat for a team: each material on each child renderer that has a _TeamColor property
 * gets the team colour from Tweakables; Renderer.materials hands out per-renderer instances, so
 * shared materials stay untouched.
 */
using UnityEngine;

//script on hat to apply certain cosmetic changes to it

public class HatTag : EvreNix
{
	public HatType hatType = HatType.HotDog;

	public void SetTeam(TeamID teamID)
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		for (int i = 0; i < renderers.Length; i++)
		{
			Material[] materials = renderers[i].materials;
			for (int j = 0; j < materials.Length; j++)
			{
				if (materials[j].HasProperty("_TeamColor"))
				{
					materials[j].SetColor("_TeamColor", Tweakables.Common.GetTeamColor(teamID));
				}
			}
		}
	}
}
