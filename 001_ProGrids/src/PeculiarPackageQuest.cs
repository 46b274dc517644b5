/*
 * Runs an intro in which Jaws appears from the nearest offscreen point, walks up to Hedgie and
 * accuses them, setting the players and Hedgie on Red against Jaws on Blue. After the match,
 * Hedgie leaves for a random offscreen spot and Jaws follows.
 */
using System.Collections;
using UnityEngine;

public class PeculiarPackageQuest : SimpleStoryQuest
{
    [SerializeField]
    private DialogueChunk[] _accuseDialogue;

    protected override IEnumerator IntroRoutine()
    {
        yield return PlayDialogue(_introDialogue, true);

        PlayerNPCInput hedgie = GetNPC(CharacterType.Hedgie);
        PlayerNPCInput jaws = GetNPC(CharacterType.Jaws);

        // Snapping first makes Jaws walk in from offscreen rather than from wherever it stood.
        jaws.SnapToNearestOffscreenPos();
        yield return jaws.GoToLocation(hedgie.location, QuestSubLocation.Random);

        yield return PlayDialogue(_accuseDialogue, false);

        _playerTeamID = TeamID.Red;
        RegisterNPCAI(CharacterType.Hedgie, TeamID.Red);
        RegisterNPCAI(CharacterType.Jaws, TeamID.Blue);
    }

    protected override IEnumerator PostMatchRoutine()
    {
        for (int i = 0; i < PlayerManager.GetNPCs().Count; ++i)
        {
            PlayerManager.GetNPCs()[i].ResetInputs();
        }

        yield return PlayDialogue(_winDialogue, true);

        PlayerNPCInput hedgie = GetNPC(CharacterType.Hedgie);
        PlayerNPCInput jaws = GetNPC(CharacterType.Jaws);

        // Jaws follows Hedgie's player and, after 1.7 seconds, is also sent to Hedgie's location;
        // the players are unlocked after another 1.7 seconds.
        jaws.SetFollowedActor(hedgie.GetPlayer());
        SendNPCOffscreen(hedgie, LocationSortType.Random);
        yield return new WaitForSeconds(1.7f);

        jaws.GoToLocation(hedgie.location);
        yield return new WaitForSeconds(1.7f);

        SetPlayersLocked(false);
    }
}
