/*
 * Scripts a race-horse story quest on top of SimpleStoryQuest. The intro picks a dialogue branch
 * from a saved progress flag, sends Piotr and Young offscreen and back as a staged race, then sets
 * the teams for the match. After the match, the post-match routine resets every NPC's inputs and
 * plays win or lose dialogue. It then sends Piotr offscreen on a player win or Young on a loss,
 * and unlocks the players. The base class drives both routines, running the intro first and the
 * post-match routine only after a match.
 */
using System.Collections;
using UnityEngine;

public class RaceHorseQuest : SimpleStoryQuest {
    protected override IEnumerator IntroRoutine() {
        yield return PlayDialogue(_introDialogue);
        if (AdventureManager.Progress.GetBool("RaceHorseQuest.GuessPiotr"))
            yield return PlayDialogue(_guessPiotrDialogue);
        else
            yield return PlayDialogue(_guessYoungDialogue);
        yield return PlayDialogue(_startRaceDialogue, true);

        PlayerNPCInput piotr = GetNPC(CharacterType.Piotr);
        PlayerNPCInput young = GetNPC(CharacterType.Young);
        // Piotr's location and sub-location are saved before the race so he can return to exactly
        // the same spot; Young returns to a random sub-location instead.
        QuestLocation prevLocation = piotr.location;
        QuestSubLocation prevSubLocation = piotr.GetSubLocationTag().GetSubLocation();

        QuestTask seeWhoWinsTask = new QuestTask(this, LocUtils.Translate("See who wins!"));
        QuestLocation nearestOffscreenLocation = AdventureManager.GetOffscreenLocationTag(LocationSortType.Nearest).GetLocation();
        // Piotr's walk is not awaited, so both start together, and the coroutine waits only on
        // Young reaching the offscreen spot.
        piotr.GoToLocation(nearestOffscreenLocation, QuestSubLocation.Random);
        yield return young.GoToLocation(nearestOffscreenLocation, QuestSubLocation.Random);
        yield return new WaitForSeconds(1f);
        piotr.GoToLocation(prevLocation, prevSubLocation);
        yield return new WaitForSeconds(1.5f);
        yield return young.GoToLocation(prevLocation, QuestSubLocation.Random);
        seeWhoWinsTask.MarkComplete();

        yield return PlayDialogue(_youngAccuseDialogue);

        // The player team matches Piotr's, so PostMatchRoutine counts a Blue win as the players
        // winning.
        _playerTeamID = TeamID.Blue;
        RegisterNPCAI(CharacterType.Piotr, TeamID.Blue);
        RegisterNPCAI(CharacterType.Young, TeamID.Red);
    }

    protected override IEnumerator PostMatchRoutine() {
        foreach (PlayerNPCInput npc in PlayerManager.GetNPCs())
            npc.ResetInputs();

        bool playersWin = _matchResults.GetWinner().teamID == _playerTeamID;
        if (playersWin) {
            yield return PlayDialogue(_winDialogue, true);

            PlayerNPCInput piotr = GetNPC(CharacterType.Piotr);
            SendNPCOffscreen(piotr, LocationSortType.Random);
            yield return new WaitForSeconds(1.7f);
        } else {
            yield return PlayDialogue(_loseDialogue, true);
            
            PlayerNPCInput young = GetNPC(CharacterType.Young);
            SendNPCOffscreen(young, LocationSortType.Random);
            yield return new WaitForSeconds(1.7f);
        }
        SetPlayersLocked(false);
    }

    [SerializeField] private DialogueChunk[] _guessYoungDialogue,
                                             _guessPiotrDialogue,
                                             _startRaceDialogue,
                                             _youngAccuseDialogue;
}
