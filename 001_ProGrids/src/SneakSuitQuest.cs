/*
 * Scripts a story quest in which BonBon follows the player to Remmy, who rejects a hat, and a
 * match decides which hat Remmy ends up wearing. A saved progress flag decides which of the two
 * hat names counts as the choice, and that name is put into Remmy's rejection dialogue. After the
 * match, Remmy gets the chosen hat on a player win or the other one on a loss, and then Remmy and
 * BonBon go offscreen.
 */
using System.Collections;
using UnityEngine;

public class SneakSuitQuest : SimpleStoryQuest {
    protected override IEnumerator IntroRoutine() {
        yield return PlayDialogue(_introDialogue);

        if (!AdventureManager.Progress.GetBool("SneakSuitQuest.PickAnchorSpecs")) {
            // When the flag is false the two names swap, so the choice becomes Sherlock Hat and
            // the other becomes Anchor Specs.
            string _ = _hatChoice;
            _hatChoice = _notHatChoice;
            _notHatChoice = _;
        }

        PlayerNPCInput bonbon = GetNPC(CharacterType.BonBon);
        bonbon.SetFollowedActor(GetLeadPlayer());

        QuestTask findRemmyTask = new QuestTask(this, LocUtils.Translate("Find Remmy!"), SkinType.Remmy);
        PlayerNPCInput remmy = GetNPC(CharacterType.Remmy);
        yield return WaitTillNearNPC(remmy, true);
        findRemmyTask.MarkComplete();

        for (int i = 0; i < _remmyRejectDialogue.Length; i++)
            _remmyRejectDialogue[i].dialogue =
                _remmyRejectDialogue[i].dialogue.Replace("HATCHOICE", _hatChoice.Replace(" ", string.Empty)); ;

        MovePlayersToListenPose(remmy);
        yield return bonbon.GoToLocation(remmy.location, QuestSubLocation.Random);
        yield return PlayDialogue(_remmyRejectDialogue);
        _playerTeamID = TeamID.Blue;

        RegisterNPCAI(CharacterType.Remmy, TeamID.Red);
        RegisterNPCAI(CharacterType.BonBon, TeamID.Red);
    }

    protected override IEnumerator PostMatchRoutine() {
        foreach (PlayerNPCInput npc in PlayerManager.GetNPCs())
            npc.ResetInputs();

        bool playersWin = _matchResults.GetWinner().teamID == _playerTeamID;
        string remmyHat = playersWin ? _hatChoice : _notHatChoice;

        // Spaces are removed so the display name matches an enum member; for example, Sherlock Hat
        // parses as SherlockHat.
        HatType remmyHatType = (HatType)System.Enum.Parse(typeof(HatType), remmyHat.Replace(" ", string.Empty));
        PlayerNPCInput remmy = GetNPC(CharacterType.Remmy);
        remmy.GetPlayer().SetHat(remmyHatType);

        yield return PlayDialogue(_winDialogue, true);

        SendNPCOffscreen(remmy, LocationSortType.Random);
        yield return new WaitForSeconds(0.8f);
        
        PlayerNPCInput bonbon = GetNPC(CharacterType.BonBon);
        SendNPCOffscreen(bonbon, LocationSortType.Random);
        yield return new WaitForSeconds(1.7f);
        SetPlayersLocked(false);
    }

    [SerializeField] private DialogueChunk[] _remmyRejectDialogue;

    private string _hatChoice = "Anchor Specs", _notHatChoice = "Sherlock Hat";
}
