/*
 * Scripts a story quest where Allie leaves offscreen, Scout explains, and a saved progress flag
 * decides whose side the players take. If they help Scout, they find Allie with Scout following
 * and join Red; otherwise Allie comes to Scout and the players join Blue. The post-match routine
 * runs the base win or lose handling, then briefly locks the players while Allie goes offscreen.
 */
using System.Collections;
using UnityEngine;

public class TheLastHotdogQuest : SimpleStoryQuest {
    protected override IEnumerator IntroRoutine() {
        yield return PlayDialogue(_introDialogue, true);

        PlayerNPCInput allie = GetNPC(CharacterType.Allie);
        SendNPCOffscreen(allie, LocationSortType.Random);
        yield return new WaitForSeconds(1.7f);

        yield return PlayDialogue(_scoutExplainDialogue, true);

        PlayerNPCInput scout = GetNPC(CharacterType.Scout);

        if (AdventureManager.Progress.GetBool("TheLastHotDog.HelpScout")) {
            yield return PlayDialogue(_helpScoutDialogue);

            scout.SetFollowedActor(GetLeadPlayer());
            QuestTask findAllieTask = new QuestTask(this, LocUtils.Translate("Find Allie!"), SkinType.Allie);

            yield return WaitTillNearNPC(allie, true);
            findAllieTask.MarkComplete();
            yield return GetNPC(CharacterType.Scout).GoToLocation(allie.GetLocationTag().GetLocation(), QuestSubLocation.Random);

            yield return PlayDialogue(_calmAllieDialogue, true);

            _playerTeamID = TeamID.Red;
        } else {
            // If Allie is not visible, she is first snapped to the nearest offscreen position
            // before walking to Scout's location.
            if (!allie.IsVisible())
                allie.SnapToNearestOffscreenPos();
            yield return allie.GoToLocation(scout.GetLocationTag().GetLocation(), QuestSubLocation.Random);

            _playerTeamID = TeamID.Blue;
        }

        yield return PlayDialogue(_conflictDialogue);

        RegisterNPCAI(CharacterType.Scout, TeamID.Red);
        RegisterNPCAI(CharacterType.Allie, TeamID.Blue);
    }

    protected override IEnumerator PostMatchRoutine() {
        // The base routine is awaited through the quest-routine starter, so its input reset and
        // dialogue finish before Allie leaves.
        yield return AdventureManager.StartQuestRoutine(base.PostMatchRoutine());

        SetPlayersLocked(true);
        SendNPCOffscreen(GetNPC(CharacterType.Allie), LocationSortType.Random);
        yield return new WaitForSeconds(0.8f);

        SetPlayersLocked(false);
    }

    [SerializeField] private DialogueChunk[] _scoutExplainDialogue, _helpScoutDialogue, _calmAllieDialogue, _conflictDialogue;
}
