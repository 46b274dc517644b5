/*
 * Lets a player open an arena picker widget and blocks reuse until it closes. Interact hides the
 * player's bottom controls and score text, spawns the widget, points the camera at it with
 * override settings, and starts a coroutine. That coroutine waits until the widget deactivates,
 * then undoes each of those steps and recycles the widget. On enable, the trigger's parent hides
 * itself when too few arenas or biomes are available, and disabling the object stops the wait
 * coroutine.
 */
using System.Collections;
using UnityEngine;

public class ArenaSelectTrigger : InteractTrigger
{
    /// <summary>
    /// Non-null from Interact until the wait coroutine finishes; CanBeUsed refuses any other player
    /// while it is set.
    /// </summary>
    private Coroutine _arenaSelectRoutine;

    [SerializeField] private CameraSettings _camSettings = new CameraSettings();

    public override string GetInteractionName()
    {
        return LocUtils.Translate("Change Arena");
    }

    public override bool CanBeUsed(PlayerManualInput input)
    {
        return base.CanBeUsed(input) && _arenaSelectRoutine == null;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Reset here because StopAllCoroutines in OnDisable can end the routine before it clears
        // this handle itself, which would keep CanBeUsed false.
        _arenaSelectRoutine = null;

        // Only allow if we have more than just Brawl Stadium
        if (Singleton<PlatformServices>.DoesExist() && Singleton<AdventureManager>.DoesExist())
        {
            // Adventure mode needs at least three allowed biomes; other modes need two or more
            // unlocked arenas, so a save with a single arena hides the whole parent object.
            if (SausageSoccerPrefs.adventureMode)
            {
                if (AdventureManager.AllowedBiomes().Count <= 2) // allow only for more than just dank roots and brawl stadium
                {
                    transform.parent.gameObject.SetActive(false);
                }
            }
            else
            {
                if (PlatformServices.GetGameSave().GetUnlockedArenas().Count < 2) // Only allow when it's more than just brawl stadium
                {
                    transform.parent.gameObject.SetActive(false);
                }
            }
        }
    }

    public override Coroutine Interact(PlayerManualInput input)
    {
        // Adds a false request with this trigger as context; the routine removes it by the same
        // context once selection ends.
        input.bottomControlLens.AddRequest(new LensHandle<bool>(this, false));

        var arenaSelectWidget = WidgetArenaSelect.SpawnWidget(input.GetPlayer(), transform);
        arenaSelectWidget.arenaSelectTrigger = this;
        arenaSelectWidget.gameObject.SetActive(true);

        // Both the follow target and the override settings are undone by the routine after the
        // widget closes.
        CameraManager.RegisterFollowTarget(arenaSelectWidget.transform, Vector3.zero, 15f);
        CameraManager.SetOverrideSettings(_camSettings);

        var textWidget = ScoreManager.GetPlayerFollowWidget(input.GetPlayer());
        if (textWidget)
        {
            textWidget.Hide();
        }

        _arenaSelectRoutine = StartCoroutine(WaitForFinishSelectionRoutine(input.GetPlayer(), arenaSelectWidget));

        base.Interact(input);
        return _arenaSelectRoutine;
    }

    /// <summary>
    /// Coroutine to wait for a player to finish selecting an arena
    /// </summary>
    private IEnumerator WaitForFinishSelectionRoutine(Player player, WidgetArenaSelect arenaSelectWidget)
    {
        // The widget deactivating itself is the only signal that the choice is done; the loop
        // polls it once per frame.
        while (arenaSelectWidget.gameObject.activeInHierarchy)
        {
            yield return null;
        }

        CameraManager.DeregisterFollowTarget(arenaSelectWidget.transform);
        CameraManager.SetOverrideSettings(null);

        WidgetTextFollowTarget textWidget = ScoreManager.GetPlayerFollowWidget(player);
        if (textWidget)
        {
            textWidget.gameObject.SetActive(true);
        }

        arenaSelectWidget.Recycle();

        // The player or its input may be gone by the time selection ends, so the request is
        // removed only when both still exist.
        if (player && player.GetInput())
        {
            player.GetInput().bottomControlLens.RemoveRequestsWithContext(this);
        }
        _arenaSelectRoutine = null;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        StopAllCoroutines();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (CameraManager.DoesExist())
        {
            // Deregisters this trigger's own transform and clears override settings, and only
            // while the camera manager still exists during teardown.
            CameraManager.DeregisterFollowTarget(transform);
            CameraManager.SetOverrideSettings(null);
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        // Draws a unit line from the trigger, turned around the vertical axis by lookAngle, to
        // preview the camera's look direction in the editor.
        Gizmos.DrawLine(transform.position, transform.position + Quaternion.Euler(0f, _camSettings.lookAngle, 0f) * Vector3.forward);
    }
}
