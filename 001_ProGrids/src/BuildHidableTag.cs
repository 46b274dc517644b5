/*
 * On Awake, when a GameManager singleton exists, deactivates its GameObject unless the current
 * build mode from SausageSoccerPrefs is listed in _buildsShown, so an empty list hides it;
 * SetHidden toggles it later.
 */
using System.Linq;
using UnityEngine;

//hides and shows objects based pc build mode;

public class BuildHidableTag : TagBase
{
    [SerializeField]
    BuildMode[] _buildsShown;

    public BuildHidableTag() { }

    public BuildMode[] GetBuildsShown(){
        return _buildsShown;
    }

    void Awake ()
    {
        if (Singleton<GameManager>.DoesExist())
        {
            SetHidden(!_buildsShown.Contains(SausageSoccerPrefs.buildMode));
        }
    }

    public void SetHidden(bool setHidden)
    {
        gameObject.SetActive(!setHidden);
    }
}
