/*
 * Scripts a story quest where Spit stays hidden until the intro, then follows the player while
 * Flop patrols, and the player must bring Spit to the HubStatue location without going near Flop.
 * Reaching the monument ends the quest without a match by clearing _playMatch. If any spawned
 * player or Spit comes within _minNearDist of Flop, the escort stops and a match is set up with
 * Spit on Blue against Flop on Red. Flop's chat trigger is disabled during the escort, and that
 * request is removed at the end of the post-match routine.
 */
using System.Collections;
using UnityEngine;

public class SpitsPoemQuest : SimpleStoryQuest {
    public override string GetQuestName() {
        return "Spit's Poem Quest";
    }

    protected override void Start() {
        base.Start();
        AdventureManager.StartQuestRoutine(StartRoutine());
    }

    private IEnumerator StartRoutine() {
        yield return null; // Wait for NPCs to spawn
        PlayerNPCInput spit = GetNPC(CharacterType.Spit);
        spit.gameObject.SetActive(false);
    }

    protected override IEnumerator IntroRoutine() {
        PlayerNPCInput flop = GetNPC(CharacterType.Flop);
        PlayerNPCInput spit = GetNPC(CharacterType.Spit);

        yield return PlayDialogue(_introDialogue);

        spit.gameObject.SetActive(true);

        QuestTask findSpitTask = new QuestTask(this, LocUtils.Translate("Find Spit!"), SkinType.Spit);
        yield return WaitTillNearNPC(spit, true);
        findSpitTask.MarkComplete();

        yield return PlayDialogue(_spitHelpDialogue);

        spit.SetFollowedActor(GetLeadPlayer());
        flop.PatrolSpline();
        flop.GetPayload().GetChatTrigger().enabledLens.AddRequest(new LensHandle<bool>(this, false));

        QuestLocationTag locationTag = AdventureManager.GetLocationTag(QuestLocation.HubStatue);
        QuestSubLocationTag subLocationTag = locationTag.GetSubLocationTag(QuestSubLocation.Random);

        _playerTeamID = TeamID.Red;
        QuestTask escortSpitTask = new QuestTask(this, LocUtils.Translate("Get Spit to the SSC monument!"));
        // The loop compares the lead player's distance to a random sub-location of the statue
        // against _minNearDist, and the escort task completes once the player is within that
        // distance.
        float focusDist = Vector3.Distance(GetLeadPlayer().transform.position, subLocationTag.transform.position);
        while (focusDist > _minNearDist) {
            yield return null;

            focusDist = Vector3.Distance(GetLeadPlayer().transform.position, subLocationTag.transform.position);

            bool tooCloseToFlop = false;
            var players = PlayerManager.GetSpawnedPlayers();
            for (int i = 0; i < players.Count; i++)
                if (Vector3.Distance(players[i].transform.position, flop.transform.position) < _minNearDist) {
                    tooCloseToFlop = true;
                    break;
                }
            // Spit walking into Flop's range also triggers the encounter, even if no player is
            // close.
            if (!tooCloseToFlop && Vector3.Distance(spit.transform.position, flop.transform.position) < _minNearDist) {
                tooCloseToFlop = true;
            }

            if (tooCloseToFlop) {
                escortSpitTask.Hide();

                spit.ClearRoutines();
                flop.ClearRoutines();

                yield return PlayDialogue(_runIntoFlopDialogue, true);
                // The players switch to Blue with Spit, so a Blue win counts as a player win in
                // PostMatchRoutine; yield break ends the intro, and the base class then starts the
                // match.
                _playerTeamID = TeamID.Blue;

                RegisterNPCAI(CharacterType.Spit, TeamID.Blue);
                RegisterNPCAI(CharacterType.Flop, TeamID.Red);

                yield break;
            }
        }

        escortSpitTask.MarkComplete();

        spit.GoToLocation(QuestLocation.HubStatue, QuestSubLocation.Random);
        yield return new WaitForSeconds(1.7f);

        // Clearing _playMatch makes the base QuestRoutine skip both the match and the post-match
        // routine.
        _playMatch = false;

        yield return PlayDialogue(_winDialogue);
    }

    protected override IEnumerator PostMatchRoutine() {
        foreach (PlayerNPCInput npc in PlayerManager.GetNPCs())
            npc.ResetInputs();

        PlayerNPCInput flop = GetNPC(CharacterType.Flop);
        bool playersWin = _matchResults.GetWinner().teamID == _playerTeamID;
        // Flop gets angry and leaves only when the players win.
        if(playersWin) {
            yield return PlayDialogue(_flopAngryDialogue);
            SendNPCOffscreen(flop, LocationSortType.Random);
            yield return new WaitForSeconds(1.7f);
        }
        yield return PlayDialogue(playersWin ? _winDialogue : _loseDialogue);

        flop.GetPayload().GetChatTrigger().enabledLens.RemoveRequestsWithContext(this);
    }

    [SerializeField] private DialogueChunk[] _flopAngryDialogue, 
                                             _spitHelpDialogue, 
                                             _runIntoFlopDialogue;
}
