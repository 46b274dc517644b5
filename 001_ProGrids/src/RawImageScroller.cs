using UnityEngine;
using UnityEngine.UI;

public class RawImageScroller : EvreNix
{
  private RawImage _rawImage;

  [SerializeField]
  private float _scrollSpeed = 0.1f;

  [SerializeField]
  private Vector2 _scrollDir = Vector2.zero;

  public RawImage GetRawImage() => _rawImage;

  private void Awake() => _rawImage = GetComponent<RawImage>();

  private void OnEnable() => UpdateScroller();

  private void Update() => UpdateScroller();

  private void UpdateScroller()
  {
    // When timeLens is zero or below, unscaled delta keeps the scroll moving regardless of
    // Time.timeScale.
    float num = TimeManager.timeLens > 0f ? Time.deltaTime : Time.unscaledDeltaTime;
    Rect uvRect = _rawImage.uvRect;
    // Offsets grow without bound: direction (1,0) at speed 0.1 with a 0.5 s frame adds 0.05 to x.
    uvRect.x += _scrollDir.x * _scrollSpeed * num;
    uvRect.y += _scrollDir.y * _scrollSpeed * num;
    // Rect is a struct, so the edited copy must be assigned back.
    _rawImage.uvRect = uvRect;
  }

  public void SetScrollDirection(Vector2 inScrollDir) => _scrollDir = inScrollDir;
}
