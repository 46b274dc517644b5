/*
 * Scripts a story quest that puts Remmy and Jaws on Red against the players on Blue, picks help or
 * forced dialogue from a saved progress flag, and sends Remmy toward Jaws. The players are then
 * unlocked to find Jaws, and Remmy's begging dialogue plays once they are near; the base class
 * handles the post-match part.
 */
using System.Collections;
using UnityEngine;

public class SchemeTeamQuest : SimpleStoryQuest {
    protected override IEnumerator IntroRoutine() {
        yield return PlayDialogue(_introDialogue);

        RegisterNPCAI(CharacterType.Remmy, TeamID.Red);
        RegisterNPCAI(CharacterType.Jaws, TeamID.Red);

        bool helpRemmy = AdventureManager.Progress.GetBool("SchemeTeamQuest.HelpRemmy");
        yield return PlayDialogue(helpRemmy ? _helpRemmyDialogue : _remmyForceDialogue, true);

        _playerTeamID = TeamID.Blue;

        PlayerNPCInput jaws = GetNPC(CharacterType.Jaws);
        PlayerNPCInput remmy = GetNPC(CharacterType.Remmy);
        remmy.GoToLocation(jaws.location, QuestSubLocation.Random);
        yield return new WaitForSeconds(0.7f);
        SetPlayersLocked(false);

        QuestTask findJawsTask = new QuestTask(this, LocUtils.Translate("Find Jaws!"), SkinType.Jaws);
        yield return WaitTillNearNPC(jaws, true);
        findJawsTask.MarkComplete();

        yield return PlayDialogue(_remmyBegDialogue);
    }

    [SerializeField] private DialogueChunk[] _helpRemmyDialogue, _remmyForceDialogue, _remmyBegDialogue;
}
