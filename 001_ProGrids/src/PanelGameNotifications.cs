using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps one off-screen indicator per registered player and scales them all out when the show lens
/// turns false.
/// </summary>
public class PanelGameNotifications : PanelBase
{
    [SerializeField] private WidgetOffscreenIndicator _offscreenWidgetTemplate = null;
    [SerializeField] private RectTransform            _stemBoundsRect          = null;

    Coroutine _hideOffscreenWidgetsRoutine = null;
    Dictionary<Player, WidgetOffscreenIndicator> _playerToOffscreenWidgetMap = new Dictionary<Player, WidgetOffscreenIndicator>();

    /// <summary>
    /// Widgets are shown only when every request is true; the second argument applies when there
    /// are no requests.
    /// </summary>
    public LensManager<bool> showOffscreenWidgetsLens = new LensManager<bool>((List<bool> requests) =>
    {
        return LensUtils.AllTrue(requests, true);
    });

    [SerializeField] private float  _hideOffscreenWidgetsTime   = 0.2f;

    #region Accessors

    public RectTransform GetStemBoundsRect()
    {
        return _stemBoundsRect;
    }
    #endregion

    private void OnEnable()
    {
        // PUBLIC LENS
        showOffscreenWidgetsLens.evaluateCallback += OnChangeShowOffscreenWidget;
    }

    public void RegisterPlayer(Player inPlayer)
    {
        // If he already has a widget, just re-enable it.
        WidgetOffscreenIndicator widget = null;
        // Re-registering reuses the existing widget, so the map never holds duplicates.
        if(_playerToOffscreenWidgetMap.TryGetValue(inPlayer, out widget))
        {
            widget.gameObject.SetActive(true);
            widget.enabled = true;
        }
        else // Create a new one.
        {
            widget = _offscreenWidgetTemplate.Spawn(this.transform);
            widget.SetTarget(inPlayer, Vector3.up);
            widget.enabled = true;
            _playerToOffscreenWidgetMap.Add(inPlayer, widget);
        }
    }

    public void DeregisterPlayer(Player inPlayer)
    {
        // If he has a widget, recycle it.
        WidgetOffscreenIndicator widget = null;
        // Null guard, since Dictionary lookups throw on a null key.
        if(inPlayer != null && _playerToOffscreenWidgetMap.TryGetValue(inPlayer, out widget))
        {
            widget.Recycle();
            _playerToOffscreenWidgetMap.Remove(inPlayer);
        }
    }

    private void OnChangeShowOffscreenWidget(bool showOffscreenWidgets)
    {
        // Show (enable script on) all widgets.
        foreach (KeyValuePair<Player, WidgetOffscreenIndicator> kvp in _playerToOffscreenWidgetMap)
        {
            if(kvp.Value != null)
            {
                // Only need to concern showing the widget if there is going to be an evaluation 
                // of size at the end of the frame (scale out tweens).
                if(showOffscreenWidgets)
                {
                    kvp.Value.gameObject.SetActive(true);
                }
                // This just toggles the evaluation for size.
                kvp.Value.enabled = showOffscreenWidgets;
            }
        }

        // Stop any old hiding routines.
        if (_hideOffscreenWidgetsRoutine != null)
        {
            StopCoroutine(_hideOffscreenWidgetsRoutine);
            _hideOffscreenWidgetsRoutine = null;
        }

        // Show/Hide all the widgets.
        if(!showOffscreenWidgets)
        {
            _hideOffscreenWidgetsRoutine = StartCoroutine(HideOffscreenWidgetsRoutine());
        }
    }

    private IEnumerator HideOffscreenWidgetsRoutine()
    {
        // Cache off the widgets into a list.
        List<WidgetOffscreenIndicator> offscreenWidgets = new List<WidgetOffscreenIndicator>();
        // Snapshot, so widgets registered mid-tween are not touched, and the map can change
        // without breaking this loop.
        foreach(KeyValuePair<Player, WidgetOffscreenIndicator> kvp in _playerToOffscreenWidgetMap)
        {
            offscreenWidgets.Add(kvp.Value);
        }

        // Cache off starting sizes.
        Vector3[] startSizes = new Vector3[offscreenWidgets.Count];
        for(int i = 0; i < startSizes.Length; ++i)
        {
            startSizes[i] = offscreenWidgets[i].transform.localScale;
        }

        // Update them all to scale to zero.
        float timer = 0f;
        while(timer < _hideOffscreenWidgetsTime)
        {
            // Update scales;
            timer += Time.deltaTime;
            for(int i = 0; i < offscreenWidgets.Count; ++i)
            {
                offscreenWidgets[i].transform.localScale = Vector3.Lerp(startSizes[i], Vector3.zero, timer / _hideOffscreenWidgetsTime);
            }

            yield return null;
        }

        // Disable the widgets.
        for(int i = 0; i < offscreenWidgets.Count; ++i)
        {
            offscreenWidgets[i].gameObject.SetActive(false);
        }

        _hideOffscreenWidgetsRoutine = null;
    }

    private void OnDisable()
    {
        // Disable all the widgets.
        foreach (KeyValuePair<Player, WidgetOffscreenIndicator> kvp in _playerToOffscreenWidgetMap)
        {
            if(kvp.Value != null)
            {
                kvp.Value.gameObject.SetActive(false);
                // Left enabled so the next show is ready to evaluate size once reactivated.
                kvp.Value.enabled = true;
            }
        }

        // PUBLIC LENS
        showOffscreenWidgetsLens.evaluateCallback -= OnChangeShowOffscreenWidget;
    }
}
