using UnityEngine;

/// <summary>
/// Shows or hides the commentary objects according to the saved settings
/// </summary>
public class CommentaryRoot : EvreNix
{
    [SerializeField]
    private GameObject _commentaryGO;

    private void Start()
    {
        // Read once at Start, so a settings change applies only after this object starts again.
        _commentaryGO.gameObject.SetActive(PlatformServices.GetGameSave().GetSettings().commentaryEnabled);
    }
}
