/*
 * Runs an intro in which BonBon follows the lead player to Sniff, after which a saved progress
 * flag decides which side the players take: with Sniff on Red or with BonBon on Blue. After the
 * match, Sniff leaves for a random offscreen spot whatever the result, and the players are
 * unlocked 1.7 seconds later.
 */
using System.Collections;
using UnityEngine;

public class MakeoverTakeoverQuest : SimpleStoryQuest
{
    [SerializeField]
    private DialogueChunk[] _sniffExplainDialogue;
    [SerializeField]
    private DialogueChunk[] _bonBonOffendedDialogue;
    [SerializeField]
    private DialogueChunk[] _sniffPanickDialogue;

    protected override IEnumerator IntroRoutine()
    {
        yield return PlayDialogue(_introDialogue, false);

        PlayerNPCInput bonbon = GetNPC(CharacterType.BonBon);
        bonbon.SetFollowedActor(GetLeadPlayer());

        QuestTask findSniffTask = new QuestTask(this, "Find Sniff!".Translate(), SkinType.Sniff);

        PlayerNPCInput sniff = GetNPC(CharacterType.Sniff);
        yield return WaitTillNearNPC(sniff, true);

        findSniffTask.MarkComplete();

        MovePlayersToListenPose(sniff);
        yield return bonbon.GoToLocation(sniff.location, QuestSubLocation.Random);
        yield return PlayDialogue(_sniffExplainDialogue, false);

        // Sniff is always Red and BonBon always Blue; only _playerTeamID changes with the choice
        // below.
        RegisterNPCAI(CharacterType.Sniff, TeamID.Red);
        RegisterNPCAI(CharacterType.BonBon, TeamID.Blue);

        if (AdventureManager.Progress.GetBool("MakeoverTakeoverQuest.HelpSniff"))
        {
            _playerTeamID = TeamID.Red;
            yield return PlayDialogue(_bonBonOffendedDialogue, false);
        }
        else
        {
            _playerTeamID = TeamID.Blue;
            yield return PlayDialogue(_sniffPanickDialogue, false);
        }
    }

    protected override IEnumerator PostMatchRoutine()
    {
        for (int i = 0; i < PlayerManager.GetNPCs().Count; ++i)
        {
            PlayerManager.GetNPCs()[i].ResetInputs();
        }

        // The result dialogue follows Sniff's team, not the players': if the players sided with
        // BonBon and won, Blue wins and the lose dialogue plays.
        bool sniffWins = _matchResults.GetWinner().teamID == TeamID.Red;

        yield return PlayDialogue(sniffWins ? _winDialogue : _loseDialogue, true);

        PlayerNPCInput sniff = GetNPC(CharacterType.Sniff);
        SendNPCOffscreen(sniff, LocationSortType.Random);

        yield return new WaitForSeconds(1.7f);

        SetPlayersLocked(false);
    }
}
