/*
 * Runs the unlock hall tutorial on top of the base side-room entry, which already hides the loader
 * and allows pausing. It spawns Scout, turns the players toward the camera and locks their
 * controls. The intro dialogue plays only on the first visit, marked by AdventureVisitUnlockHall.
 * Controls are then freed, and the open-books step runs only until OpenBookTutorialComplete
 * exists. It ends by switching the tutorial flags from the unlock hall to the hat shop. It queues
 * a hat shop quest if that shop has never been visited.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A side room where we tutorialize the unlock hall
/// </summary>
public class GameStateUnlockHallTutorial : GameStateSideRoom
{
    public override GameStateType GetAssociatedGameStateType() { return GameStateType.UnlockHallTutorial; }

    public override IEnumerator OnEnterStateRoutine()
    {
        // The base routine already hides the load panel and adds the pause lens, so this routine
        // does neither.
        yield return StartCoroutine(base.OnEnterStateRoutine());

        QuestLocationTag tutorialLocationTag = AdventureManager.GetLocationTag(QuestLocation.UnlockHallTutorial);
        var scoutNPC = PlayerManager.SpawnNPC(new PlayerInfo(CharacterType.Scout), tutorialLocationTag.transform);

        // face toward the camera and lock their controls
        foreach (Player player in PlayerManager.GetSpawnedPlayers())
        {
            Vector3 lookTarget = CameraManager.instance.transform.position;
            lookTarget.y = player.GetPhysics().transform.position.y;
            player.GetPhysics().transform.LookAt(lookTarget);
            // Unlike the gym and hat shop, Scout here is not made kinematic and its chat trigger
            // is left as it is.
            player.GetInput().bottomControlLens.AddRequest(new LensHandle<bool>(this, false));
        }

        // start gameplay!
        if (!AdventureManager.Progress.GetBool("AdventureVisitUnlockHall"))
        {
            // mark that we've visited now
            AdventureManager.Progress.Set("AdventureVisitUnlockHall", true);

            yield return new WaitForSeconds(0.8f);

            yield return GetDialoguePanel().ReadDialogue(_unlockHallTutorialDialogue, FacingMode.FacePlayer);
        }

        // player inputs are free from here on out
        foreach (Player player in PlayerManager.GetSpawnedPlayers())
        {
            player.GetInput().bottomControlLens.RemoveRequestsWithContext(this);
        }

        yield return StartCoroutine(UnlockTutorialRoutine());


        // mark that we've finished the unlock hall tutorial
        AdventureManager.Progress.Set("AdventureUnlockHallTutorial", false);
        AdventureManager.Progress.Set("AdventureHatShopTutorial", true);

        // HasKey checks only that the key exists, not its value.
        if (!AdventureManager.Progress.HasKey("AdventureVisitHatShop"))
            new QuestTask(this, LocUtils.Translate("Visit the Hat Shop!"), SkinType.None, new ProgressCondition("AdventureVisitHatShop", CompareType.Equal, true, false));
    }

    private DialogueChunk[] _unlockHallTutorialDialogue =
    {
        new DialogueChunk("You made it! What do you think, fancy huh?", CharacterType.Scout),
        new DialogueChunk("This is the Unlock Hall. You can come here to check out all the goodies you've unlocked...", CharacterType.Scout),
        new DialogueChunk("And to get a peek at ones you haven't unlocked yet. Have a look!", CharacterType.Scout, EmoteType.None, false)
    };

    /// <summary>
    /// Played once, right after the open-books step completes.
    /// </summary>
    private DialogueChunk[] _finishAndChandelierDialogue =
    {
        new DialogueChunk("There's a lot of stuff, huh? If you put in the work, one day it could all be yours!", CharacterType.Scout),
        new DialogueChunk("I've just got one more thing to show you, meet me over at the Hat Shop when you're ready.", CharacterType.Scout, EmoteType.None, false),
        new DialogueChunk("Oh and careful on your way out. You almost bumped the chandelier...", CharacterType.Scout)
    };


    private IEnumerator UnlockTutorialRoutine()
    {
        // Once the key exists, the whole step, including its closing dialogue, is skipped.
        if (!AdventureManager.Progress.HasKey("OpenBookTutorialComplete"))
        {
            // next quest - open three books
            if (TaskManager.AnyTasksWithContext(this))
                yield return TaskManager.WaitForTasksWithContext(this);
            else
            {
                // Needs UnlockHallOpenBooks to reach at least 3.
                yield return new QuestTask(this, LocUtils.Translate("Check out some unlocks!") + " {0}/{1}", SkinType.None, new ProgressCondition("UnlockHallOpenBooks", CompareType.GEqual, 3, 0));
            }
            // mark that we've completed the open book tutorial
            AdventureManager.Progress.Set("OpenBookTutorialComplete", true);

            yield return GetDialoguePanel().ReadDialogue(_finishAndChandelierDialogue, FacingMode.FacePlayer);
        }
    }
}
