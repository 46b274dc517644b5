/*
 * A bookshelf trigger that opens a WidgetUnlockBook listing one UnlockType's unlocks for the
 * interacting player. While the widget is open, a lens request turns off every spawned player's
 * bottom control. A coroutine waits for the widget to disable itself, then recycles it and lifts
 * those requests.
 */
using System.Collections;
using BelroRen;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Bookshelf in Hall of Heroes. Opens a menu showing what unlocks you have
/// acquired for your currently selected player.
/// </summary>
public class UnlockBookTrigger : InteractTrigger
{
    [SerializeField]
    private Canvas _bookCanvas;
    [SerializeField]
    private SkinnedMeshRenderer _parentBook;
    [SerializeField]
    private SkinnedMeshRenderer _childBook;

    /// <summary>
    /// Shared by every book: set when any book's hover starts and cleared when any hover ends.
    /// </summary>
    private static bool _anyUsed = false;

    [SerializeField]
    private UnlockType _unlockType = UnlockType.Hat;
    
    private Coroutine _waitForMenuRoutine;

    public UnlockType GetUnlockType()
    {
        return _unlockType;
    }

    public Canvas GetBookCanvas()
    {
        return _bookCanvas;
    }

    public SkinnedMeshRenderer GetParentBook()
    {
        return _parentBook;
    }

    public SkinnedMeshRenderer GetChildBook()
    {
        return _childBook;
    }

    public override string GetInteractionName()
    {
        return "Check " + _unlockType.ToString() + " Unlocks";
    }

    public override bool CanBeUsed(PlayerManualInput input)
    {
        // Blocked while this book's menu is open or while another book is being hovered.
        return base.CanBeUsed(input) && _waitForMenuRoutine == null && (!_anyUsed || playerManualInput == input);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Deactivating the object stops its coroutines, so the handle is reset here to keep the
        // book usable after it is re-enabled.
        _waitForMenuRoutine = null;
    }
    
    public override void OnStartHover(Transform inHoverTarget)
    {
        base.OnStartHover(inHoverTarget);
        _anyUsed = true;
    }

    public override void OnEndHover()
    {
        base.OnEndHover();
        _anyUsed = false;
    }

    public override Coroutine Interact(PlayerManualInput input)
    {
        foreach (Player player in PlayerManager.GetSpawnedPlayers())
        {
            // Each request uses this book as its context, which WaitForMenu uses to remove them.
            player.GetInput().bottomControlLens.AddRequest(new LensHandle<bool>(this, false));
        }

        WidgetUnlockBook unlockBookWidget = WidgetUnlockBook.SpawnWidget(input.GetPlayer(), this);
        unlockBookWidget.gameObject.SetActive(true);
        unlockBookWidget.enabled = true;
        
        GameSounds.PostEvent(GameSound.SFX_OW_BookOpen, _childBook.gameObject);

        _waitForMenuRoutine = StartCoroutine(WaitForMenu(unlockBookWidget));

        return base.Interact(input);
    }

    private IEnumerator WaitForMenu(WidgetUnlockBook unlockBookWidget)
    {
        // Polls once per frame until the widget's enabled flag turns off.
        while (unlockBookWidget.enabled)
        {
            yield return null;
        }
        
        unlockBookWidget.Recycle();

        foreach (Player player in PlayerManager.GetSpawnedPlayers())
        {
            player.GetInput().bottomControlLens.RemoveRequestsWithContext(this);
        }

        if (GameManager.GSM.IsInState(GameStateType.UnlockHallTutorial))
        {
            // During the UnlockHallTutorial state, each closed book adds 1 to the
            // UnlockHallOpenBooks progress value.
            AdventureManager.Progress.SetRelative("UnlockHallOpenBooks", 1);
        }

        // Clearing the handle lets CanBeUsed allow this book again.
        _waitForMenuRoutine = null;
    }
}
