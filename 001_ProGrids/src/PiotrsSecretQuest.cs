/*
 * Drives its own full quest routine instead of separate intro and post-match steps. After marking
 * the quest started and running the intro, it uses a saved flag to choose between helping Piotr
 * and helping Remmy. Each branch ends in a match whose result leads to one of two shared endings,
 * RemmyWinsRoutine or PiotrWinsRoutine. Sub-steps run through AdventureManager.StartQuestRoutine
 * and are awaited, so they run one after another.
 */
using System.Collections;
using UnityEngine;

public class PiotrsSecretQuest : StoryQuest
{
    [SerializeField]
    private DialogueChunk[] _remmyInquireDialogue;
    [SerializeField]
    private DialogueChunk[] _remmyHelpPiotrDialogue;
    [SerializeField]
    private DialogueChunk[] _remmyHelpPiotrDialogue2;
    [SerializeField]
    private DialogueChunk[] _revealSecretDialogue;
    [SerializeField]
    private DialogueChunk[] _remmyGloatDialogue;
    [SerializeField]
    private DialogueChunk[] _remmyHelpRemmyDialogue;
    [SerializeField]
    private DialogueChunk[] _piotrHelpRemmyDialogue;
    [SerializeField]
    private DialogueChunk[] _remmyPoutDialogue;
    [SerializeField]
    private DialogueChunk[] _piotrThanksDialogue;

    public override string GetQuestName()
    {
        return "Piotr's Secret Quest";
    }

    /// <summary>
    /// Order matters: the quest is marked started before the intro and marked complete only after
    /// the chosen branch and its ending finish, and _questRoutine is cleared last.
    /// </summary>
    protected override IEnumerator QuestRoutine()
    {
        AdventureManager.MarkQuestStarted(this);

        yield return AdventureManager.StartQuestRoutine(IntroRoutine());

        if (AdventureManager.Progress.GetBool("PiotrsSecret.HelpPiotr"))
        {
            yield return AdventureManager.StartQuestRoutine(HelpPiotrRoutine());
        }
        else
        {
            yield return AdventureManager.StartQuestRoutine(HelpRemmyRoutine());
        }

        // Players are unlocked here whichever branch ran.
        SetPlayersLocked(false);

        AdventureManager.MarkQuestComplete(this);
        _questRoutine = null;
    }

    IEnumerator IntroRoutine()
    {
        yield return PlayDialogue(_introDialogue, false);

        QuestTask findRemmyTask = new QuestTask(this, "Get Remmy to stop snooping!".Translate());

        PlayerNPCInput remmy = GetNPC(CharacterType.Remmy);
        yield return WaitTillNearNPC(remmy, true);

        findRemmyTask.MarkComplete();

        yield return PlayDialogue(_remmyInquireDialogue, false);
    }

    IEnumerator HelpPiotrRoutine()
    {
        PlayerNPCInput piotr = GetNPC(CharacterType.Piotr);
        PlayerNPCInput remmy = GetNPC(CharacterType.Remmy);

        yield return PlayDialogue(_remmyHelpPiotrDialogue, true);

        QuestTask helpPiotrTask = new QuestTask(this, "Go help Piotr!".Translate(), SkinType.Piotr);

        // Remmy's walk is not awaited; after 1.7 seconds the players are unlocked and can head to
        // Piotr while Remmy is still on the way.
        remmy.GoToLocation(piotr.location, QuestSubLocation.Random);
        yield return new WaitForSeconds(1.7f);

        SetPlayersLocked(false);
        yield return WaitTillNearNPC(piotr, true);

        helpPiotrTask.MarkComplete();

        MovePlayersToListenPose(piotr);
        // Remmy is placed at the sub-location given by its own tag rather than a random one.
        yield return remmy.GoToLocation(piotr.location, remmy.GetSubLocationTag().GetSubLocation());

        yield return PlayDialogue(_remmyHelpPiotrDialogue2, true);

        // In this branch Piotr is on Red with the players, so a Red win means Piotr won.
        _playerTeamID = TeamID.Red;
        RegisterNPCAI(CharacterType.Piotr, TeamID.Red);
        RegisterNPCAI(CharacterType.Remmy, TeamID.Blue);

        yield return PlayMatch();

        if(_matchResults.GetWinner().teamID == TeamID.Red)
        {
            yield return AdventureManager.StartQuestRoutine(PiotrWinsRoutine());
        }
        else
        {
            yield return AdventureManager.StartQuestRoutine(RemmyWinsRoutine());
        }
    }

    IEnumerator HelpRemmyRoutine()
    {
        PlayerNPCInput piotr = GetNPC(CharacterType.Piotr);
        PlayerNPCInput remmy = GetNPC(CharacterType.Remmy);

        yield return PlayDialogue(_remmyHelpRemmyDialogue, false);

        // Remmy follows the first spawned player rather than GetLeadPlayer.
        remmy.SetFollowedActor(PlayerManager.GetSpawnedPlayers().First());

        QuestTask talkToPiotrTask = new QuestTask(this, "Talk to Piotr!".Translate(), SkinType.Piotr);
        yield return WaitTillNearNPC(piotr, true);

        talkToPiotrTask.MarkComplete();

        MovePlayersToListenPose(piotr);
        yield return remmy.GoToLocation(piotr.location, QuestSubLocation.Random);

        yield return PlayDialogue(_piotrHelpRemmyDialogue, true);

        // Here Remmy is on Red, so the same Red-win check maps to Remmy winning; the team colours
        // are swapped relative to HelpPiotrRoutine.
        _playerTeamID = TeamID.Red;
        RegisterNPCAI(CharacterType.Remmy, TeamID.Red);
        RegisterNPCAI(CharacterType.Piotr, TeamID.Blue);

        yield return PlayMatch();

        bool remmyWins = _matchResults.GetWinner().teamID == TeamID.Red;

        yield return AdventureManager.StartQuestRoutine(remmyWins ? RemmyWinsRoutine() : PiotrWinsRoutine());
    }

    IEnumerator RemmyWinsRoutine()
    {
        yield return PlayDialogue(_revealSecretDialogue, true);

        PlayerNPCInput piotr = GetNPC(CharacterType.Piotr);
        // The losing Piotr walks to an open location in the assigned biome; the walk is not
        // awaited, and the 1.5 second pause lets it get under way before the gloat dialogue.
        piotr.GoToLocation(AdventureManager.GetOpenLocationTagInBiome(_assignedBiome).GetLocation());

        yield return new WaitForSeconds(1.5f);

        yield return PlayDialogue(_remmyGloatDialogue, false);
    }

    IEnumerator PiotrWinsRoutine()
    {
        yield return PlayDialogue(_remmyPoutDialogue, true);

        PlayerNPCInput remmy = GetNPC(CharacterType.Remmy);
        // Mirrors RemmyWinsRoutine, with Remmy as the one who walks away.
        remmy.GoToLocation(AdventureManager.GetOpenLocationTagInBiome(_assignedBiome).GetLocation());

        yield return new WaitForSeconds(1.5f);

        yield return PlayDialogue(_piotrThanksDialogue, false);
    }
}
