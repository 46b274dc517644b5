/*
 * Keeps one floating name tag per player, spawned from a prefab onto the world UI canvas and
 * stored in a dictionary keyed by player. RegisterPlayer creates a tag only for a new player, but
 * it retargets and recolors the tag on every call. GetPlayerFollowWidget returns null for players
 * it does not know. DeregisterPlayer recycles the tag and drops the entry.
 */
using System.Collections.Generic;

using TMPro;

using UnityEngine;

public class ScoreManager : Singleton<ScoreManager> {
	[SerializeField]
	private WidgetTextFollowTarget _playerTextPrefab;
	private Dictionary<Player, WidgetTextFollowTarget> _playerUIInfos = new Dictionary<Player, WidgetTextFollowTarget>();

	public static WidgetTextFollowTarget GetPlayerFollowWidget(Player player) {
		WidgetTextFollowTarget playerFollowWidget = null;
		instance._playerUIInfos.TryGetValue(player, out playerFollowWidget);
		return playerFollowWidget;
	}

	public static WidgetTextFollowTarget RegisterPlayer(Player player) {
		WidgetTextFollowTarget playerFollowWidget = null;
		if (!instance._playerUIInfos.TryGetValue(player, out playerFollowWidget)) {
			playerFollowWidget = instance._playerTextPrefab.Spawn();
			playerFollowWidget.transform.SetParent(UIManager.GetWorldUICanvas().transform);
			// The transform is reset after parenting so the tag sits at the canvas origin, then it
			// is given the prefab's own scale.
			playerFollowWidget.transform.ResetLocals(WadeUtils.ResetType.PosRotScale);
			playerFollowWidget.transform.localScale = instance._playerTextPrefab.transform.localScale;
			instance._playerUIInfos[player] = playerFollowWidget;
		}
		playerFollowWidget.SetTarget(player.GetPhysics().GetSausage().transform);
		playerFollowWidget.SetTextWithColor(player.GetInfo().GetShortName(), Tweakables.Common.GetTeamColor(player.GetInfo().teamID));
		return playerFollowWidget;
	}

	public static void DeregisterPlayer(Player player) {
		if (instance._playerUIInfos.ContainsKey(player)) {
			WidgetTextFollowTarget playerFollowWidget = instance._playerUIInfos[player];
			// Recycle is skipped if the widget has been destroyed, but the entry is removed either
			// way.
			if (playerFollowWidget) {
				playerFollowWidget.Recycle();
			}
			instance._playerUIInfos.Remove(player);
		}
	}
}
