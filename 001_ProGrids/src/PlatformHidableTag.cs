using System.Linq;
using UnityEngine;

/// <summary>
/// Create a component that enables or disables gameobject based on platfrom. ie Steam, Switch, Mobile, Microsoft, ect
/// </summary>

public class PlatformHidableTag : EvreNix
{
    [SerializeField]
    PlatformID[] _shownPlatforms;

    void Awake()
    {
        // This can only hide, never show. An empty list hides the object on every platform when
        // PlatformServices exists.
        if (Singleton<PlatformServices>.DoesExist() && !_shownPlatforms.Contains(PlatformServices.CurrentPlatform.GetPlatformID()))
        {
            gameObject.SetActive(false);
        }
    }
}
