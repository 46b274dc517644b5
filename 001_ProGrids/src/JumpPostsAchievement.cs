/*
 * Tracks, per player, which posts have been landed on in an unbroken run, and bumps the
 * JumpBetweenAllPosts stat when a run covers every post. Players are registered when their spawn
 * event arrives, and that is when their grounded callback is hooked.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awards players with an achievement if they jump on all posts(defined into this class).
/// </summary>
public class JumpPostsAchievement : MonoBehaviour {

  [SerializeField] List<Transform> _posts = new List<Transform>();

  Dictionary<Player, List<Transform>> _playerToJumpedPostsMap = new Dictionary<Player, List<Transform>>();

  void OnEnable() {
    if (Singleton<GameEvents>.DoesExist()) {
      GameEvents.AddListener<GameEventPlayerSpawned>(OnPlayerSpawned);
    }
  }

  void OnDisable() {
    if (Singleton<GameEvents>.DoesExist()) {
      GameEvents.RemoveListener<GameEventPlayerSpawned>(OnPlayerSpawned);
    }
  }

  void OnPlayerSpawned(GameEventPlayerSpawned inEvent) {
    if (!_playerToJumpedPostsMap.ContainsKey(inEvent.GetPlayer())) {
      _playerToJumpedPostsMap.Add(inEvent.GetPlayer(), new List<Transform>());

      // The ContainsKey guard ensures each player's grounded callback is hooked only once.
      inEvent.GetPlayer().GetPhysics().OnGroundedCallback += OnPlayerGrounded;
    }
  }

  void OnPlayerGrounded(ActorPhysics actorPhysics) {
    // Only spawned players were hooked, so the map lookups below find an entry.
    var sausage = (PlayerPhysics) actorPhysics;
    var trans = actorPhysics.GetGroundTransform();
    
    if (trans && _posts.Contains(trans)) {
      var jumpedPosts = _playerToJumpedPostsMap[sausage.GetPlayer()];
      if (!jumpedPosts.Contains(trans)) {
        jumpedPosts.Add(trans);
        if (jumpedPosts.Count == _posts.Count) {
          PlatformServices.GetGameSave().UpdateStat(GameStats.JumpBetweenAllPosts, 1f);

          // After a full set, the run restarts from the current post. With posts A, B and C,
          // landing on A, B, C counts once and leaves [C], so landing on A and B next counts
          // again.
          jumpedPosts.Clear();
          jumpedPosts.Add(trans);
        }
      }
    } else {
      // Landing on any non-post ground clears the run. Landing again on a post already in the run
      // changes nothing.
      _playerToJumpedPostsMap[sausage.GetPlayer()].Clear();
    }
  }
}
