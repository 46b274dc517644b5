/*
 * Starts an NPC conversation when a player interacts. A dialogue is picked once per trigger and
 * kept; then all players are locked, the speaker walks to a listening pose, and the dialogue panel
 * plays the lines before players are unlocked. The picker draws from hint dialogues and, after day
 * one, from lines for the NPC's character and biome. It skips any dialogue already heard through
 * any chat trigger, using the shared static list. When the NPC is kinematic, a secondary trigger
 * is placed at the player's feet and kept active until the NPC moves or stops being kinematic.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChatTrigger : InteractTrigger
{
    /// <summary>
    /// Shared by every ChatTrigger, so a dialogue heard from one NPC is skipped by the others until
    /// the pool runs out. Entries are matched by array reference.
    /// </summary>
    private static List<DialogueChunk[]> _heardDialogues = new List<DialogueChunk[]>();

    private PlayerNPCInput _npc = default;
    [SerializeField] private SphereCollider _remoteTrigger = default;
    /// <summary>
    /// Filled on the first chat and reused afterwards, so talking through the same trigger again
    /// repeats the same lines.
    /// </summary>
    private DialogueChunk[] _cachedDialogue;
    /// <summary>
    /// Other code can veto chatting by adding requests; CanBeUsed reads the combined result through
    /// the lens's bool conversion.
    /// </summary>
    public LensManager<bool> enabledLens = new LensManager<bool>(requests => requests.AllTrue(true));
    private Coroutine _chatRoutine;
    private Coroutine _hideTriggerOnMoveRoutine;

    public void SetNPC(PlayerNPCInput npc)
    {
        _npc = npc;
    }

    public override bool CanBeUsed(PlayerManualInput input)
    {
        return enabledLens && _chatRoutine == null && base.CanBeUsed(input);
    }

    public override string GetInteractionName()
    {
        return "Talk To " + _npc.GetPlayer().GetInfo().character;
    }

    private void Awake()
    {
        // Starts hidden; only ChatRoutine shows it, and only for a kinematic NPC.
        _remoteTrigger.gameObject.SetActive(false);
    }

    public override Coroutine Interact(PlayerManualInput input)
    {
        base.Interact(input);

        _chatRoutine = StartCoroutine(ChatRoutine(input.GetPlayer()));
        return _chatRoutine;
    }

    private DialogueChunk[] GetRandomChatDialogue(Player player)
    {
        List<DialogueWrapper> chatDialogues = new List<DialogueWrapper>();
        chatDialogues.AddRange(AdventureManager.GetChatDialogueCache().hintChatDialogues);

        // Prevent any other contextual dialog showing on day one -
        // an overall "inexperienced player" day.
        if (AdventureManager.GetCurrentDay() > 1)
        {
            // Fetch and add any character-specific dialog
            List<DialogueWrapper> characterChatDialogues = AdventureManager.GetChatDialogueCache().GetCharacterChatDialogues(_npc.GetPlayer().GetInfo().character);
            if (characterChatDialogues != null)
            {
                chatDialogues.AddRange(characterChatDialogues);
            }

            // Fetch and add any biome-specific dialog
            List<DialogueWrapper> biomeChatDialogues = null;
            if (_npc.GetLocationTag())
            {
                biomeChatDialogues = AdventureManager.GetChatDialogueCache().GetBiomeChatDialogues(_npc.GetLocationTag().GetBiome());
            }
            if (biomeChatDialogues != null)
            {
                chatDialogues.AddRange(biomeChatDialogues);
            }
        }

        List<DialogueWrapper> nonHeardChatDialogues = new List<DialogueWrapper>();
        // With nothing heard yet the filter is skipped and every candidate is eligible.
        if (_heardDialogues.Count > 0)
        {
            for (int i = 0; i < chatDialogues.Count; i++)
            {
                if (!_heardDialogues.Contains(chatDialogues[i].dialogue))
                {
                    nonHeardChatDialogues.Add(chatDialogues[i]);
                }
            }
        }
        else
        {
            nonHeardChatDialogues.AddRange(chatDialogues);
        }

        // If nonheard is empty, clear list and repopulate
        if (nonHeardChatDialogues.Count == 0)
        {
            // Example: with three candidates that are all in the heard list, none remain, so the
            // heard list is emptied and all three become eligible again. The pick below then
            // becomes the first heard entry.
            _heardDialogues.Clear();
            nonHeardChatDialogues.Clear();
            nonHeardChatDialogues.AddRange(chatDialogues);
        }

        // The chosen array is recorded as heard at once, so the next call on any chat trigger
        // excludes it.
        DialogueChunk[] randomChat = WadeUtils.Random(nonHeardChatDialogues).dialogue;
        _heardDialogues.Add(randomChat);
        return randomChat;
    }

    private IEnumerator ChatRoutine(Player player)
    {
        PanelGameNotifications notificationsPanel = UIManager.GetPanel<PanelGameNotifications>();
        notificationsPanel.showOffscreenWidgetsLens.AddRequest(new LensHandle<bool>(this, false));

        if (_cachedDialogue == null)
        {
            _cachedDialogue = GetRandomChatDialogue(player);
        }

        // Assign the NPC's character to every dialogue chunk
        for (int i = 0; i < _cachedDialogue.Length; i++) _cachedDialogue[i].character = _npc.GetPlayer().GetInfo().character;

        // Locks with this trigger as owner; the same owner unlocks at the end of the chat or in
        // OnDisable.
        PlayerManager.SetPlayersLocked(true, this);

        // An empty dialogue skips the walk to the listen pose.
        if (_cachedDialogue.Length > 0)
        {
            yield return player.MovePlayerToListenPose(_npc);
        }

        if (_npc.GetPlayer().GetPhysics().rigidbody.isKinematic)
        {
            // Placed 0.15 units below the listening player's position.
            _remoteTrigger.transform.position = player.transform.position - Vector3.up * 0.15f;
            _remoteTrigger.gameObject.SetActive(true);

            if (_hideTriggerOnMoveRoutine != null)
            {
                // Only one watcher may control the remote trigger, so any earlier one is stopped
                // before a new one starts.
                StopCoroutine(_hideTriggerOnMoveRoutine);
            }
            _hideTriggerOnMoveRoutine = StartCoroutine(HideTriggerOnMoveRoutine());
        }

        yield return UIManager.GetPanel<PanelDialogue>().ReadDialogue(_cachedDialogue, FacingMode.FacePlayer);

        PlayerManager.SetPlayersLocked(false, this);

        notificationsPanel.showOffscreenWidgetsLens.RemoveRequestsWithContext(this);

        _chatRoutine = null;
    }

    private IEnumerator HideTriggerOnMoveRoutine()
    {
        WaitForSeconds moveWait = new WaitForSeconds(1f);
        Vector3 startPos = _npc.GetPlayer().GetPhysics().transform.position;
        // Checks once per second and exits when the NPC is no longer kinematic or has moved 0.05
        // units or more from where it stood when the routine began.
        while (_npc.GetPlayer().GetPhysics().rigidbody.isKinematic && (_npc.GetPlayer().GetPhysics().transform.position - startPos).magnitude < 0.05f)
        {
            yield return moveWait;
        }

        _remoteTrigger.gameObject.SetActive(false);
        _hideTriggerOnMoveRoutine = null;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Coroutines are stopped by Unity on disable, so an unfinished chat's lock and request are
        // released and the handles cleared here.
        if (_chatRoutine != null && PlayerManager.DoesExist())
        {
            PlayerManager.SetPlayersLocked(false, this);
            UIManager.GetPanel<PanelGameNotifications>().showOffscreenWidgetsLens.RemoveRequestsWithContext(this);
        }
        // Cleared because disabling stops the watcher too, and ChatRoutine checks this handle
        // before stopping an old watcher.
        _hideTriggerOnMoveRoutine = null;
        _chatRoutine = null;
    }
}
