/*
 * Keeps an icon for one player at the edge of the screen while that player is out of view. Each
 * frame Update projects the target's position, mirrored in front of the camera when behind it, to
 * the viewport, and scales the indicator in when it passes a small margin outside the screen and
 * out when it returns. While the stem is active, PointStemAtTarget aims the stem at the target and
 * clamps the indicator inside the notifications panel's stem bounds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class WidgetOffscreenIndicator : EvreNix
{
    [SerializeField]
    private Image _playerIcon;
    [SerializeField]
    private Image _spriteStem;
    [SerializeField]
    private Image _background;
    [SerializeField]
    private RawImage _pattern;

    private Vector3 _offset = Vector3.zero;
    /// <summary>
    /// Viewport margin: a point counts as off screen only below -0.05 or above 1.05 on either axis.
    /// </summary>
    private float _offscreenMinimum = 0.05f;
    /// <summary>
    /// Subtracted from the team color to darken the pattern by 0.08 per color channel while leaving
    /// alpha unchanged.
    /// </summary>
    private Color _patternOffset = new Color(0.08f, 0.08f, 0.08f, 0);
    private PanelGameNotifications _notificationsPanel;

    private Player _target;
    private bool _playerWasOffscreen;

    private float _scaleIndicatorTime = 0.3f;
    private Coroutine _scaleIndicatorRoutine;

    /// <summary>
    /// Reused buffer for GetWorldCorners so no array is allocated each frame.
    /// </summary>
    private Vector3[] _fourCorners = new Vector3[4];

    private void OnEnable()
    {
        if (CameraManager.DoesExist())
        {
            // Parks the indicator 1000 units to the right until PointStemAtTarget moves it.
            rectTransform.anchoredPosition = (Vector2.right * 1000);
        }
        if (_notificationsPanel == null)
        {
            _notificationsPanel = UIManager.GetPanel<PanelGameNotifications>();
        }
        // Starts hidden at zero scale; Update scales it in on the first frame the target is off
        // screen.
        transform.localScale = Vector3.zero;
        _playerWasOffscreen = false;
    }

    public void SetTarget(Player inTarget, Vector3 inOffset = default(Vector3))
    {
        _target = inTarget;
        _offset = inOffset;

        _playerIcon.sprite = inTarget.GetInfo().skinData.GetSprite();
        Color teamColour = Tweakables.Common.GetTeamColor(inTarget.GetInfo().teamID);
        _background.color = teamColour;

        // A random pattern texture is picked each time a target is set.
        _pattern.texture = Tweakables.UI.patternTextures.Random();
        _pattern.color = teamColour - _patternOffset;
    }

    /// <summary>
    /// Returns the target point plus offset; when it lies behind the camera, its forward component
    /// is flipped while its sideways component is kept and its height restored, so it projects on
    /// the correct side. Example: 5 behind and 2 right of the camera becomes 5 ahead and 2 right.
    /// </summary>
    private Vector3 GetSafeTargetPos()
    {
        Vector3 targetPos = _target.transform.position + _offset;
        Transform cameraTransform = CameraManager.instance.transform;

        Vector3 toTarget = (targetPos - cameraTransform.position);
        if (Vector3.Dot(cameraTransform.forward, toTarget) < 0)
        {
            bool targetOnRight = (Vector3.Dot(toTarget, cameraTransform.right) > 0);
            Vector3 normal = cameraTransform.right * (targetOnRight ? 1 : -1);
            Vector3 reflection = Vector3.Reflect(-toTarget, normal);
            targetPos = (cameraTransform.position + reflection).SetY(targetPos.y);
        }

        return targetPos;
    }

    private void Update()
    {
        if (!_target)
        {
            return;
        }

        if (_spriteStem.gameObject.activeInHierarchy)
        {
            PointStemAtTarget();
        }

        bool playerIsOffscreen = false;
        Vector3 playerScreenPoint = CameraManager.instance.camera.WorldToViewportPoint(GetSafeTargetPos());
        if (playerScreenPoint.x < -_offscreenMinimum || 
            playerScreenPoint.x > 1 + _offscreenMinimum || 
            playerScreenPoint.y < -_offscreenMinimum || 
            playerScreenPoint.y > 1 + _offscreenMinimum)
        {
            playerIsOffscreen = true;
        }

        // Tweens start only on a change of state, and a new tween stops any running one so the
        // scale never animates two ways at once.
        if (_playerWasOffscreen && !playerIsOffscreen)
        {
            if (_scaleIndicatorRoutine != null)
            {
                StopCoroutine(_scaleIndicatorRoutine);
            }
            _scaleIndicatorRoutine = StartCoroutine(ShowIndicator(false));
        }
        else if (!_playerWasOffscreen && playerIsOffscreen)
        {
            if (_scaleIndicatorRoutine != null)
            {
                StopCoroutine(_scaleIndicatorRoutine);
            }
            _scaleIndicatorRoutine = StartCoroutine(ShowIndicator(true));
        }

        _playerWasOffscreen = playerIsOffscreen;
    }

    private void PointStemAtTarget()
    {
        Vector3 mappedPos = GetSafeTargetPos();
        Vector3 screenPos = CameraManager.instance.camera.WorldToScreenPoint(mappedPos);
        // Converts the screen point onto the plane of the stem bounds rect, giving a world
        // position the stem can aim at.
        RectTransformUtility.ScreenPointToWorldPointInRectangle(_notificationsPanel.GetStemBoundsRect(), screenPos, null, out mappedPos);
        _spriteStem.transform.LookAt2D(mappedPos);

        _notificationsPanel.GetStemBoundsRect().GetWorldCorners(_fourCorners);
        // Corners 0 and 2 from GetWorldCorners are bottom-left and top-right, so the clamp keeps
        // the indicator within the rect.
        mappedPos = mappedPos.Clamp(_fourCorners[0], _fourCorners[2]);
        this.transform.position = mappedPos;
    }

    /// <summary>
    /// Linear scale tween from the current scale, so an interrupted tween continues from where it
    /// stopped.
    /// </summary>
    IEnumerator ShowIndicator(bool setShown)
    {
        Vector3 fromScale = this.transform.localScale;
        Vector3 toScale = setShown ? Vector3.one : Vector3.zero;
        float scaleIndicatorTimer = 0;
        while (scaleIndicatorTimer < _scaleIndicatorTime)
        {
            scaleIndicatorTimer += Time.deltaTime;
            transform.localScale = Vector3.Lerp(fromScale, toScale, scaleIndicatorTimer / _scaleIndicatorTime);
            yield return null;
        }
        _scaleIndicatorRoutine = null;
    }
}
