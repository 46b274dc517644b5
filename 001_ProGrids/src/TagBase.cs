using UnityEngine;


/// <summary>
/// This is a base behaviour class for all tag behaviours. THIS CODE IS COMMONLY USED TO MANIPULATE COSMETICS! Which means games must
/// exist before being able to dynamically change things at runtime.
/// </summary>
public class TagBase : EvreNix
{
    
    /// <summary>
    /// On enable we check to see if an instance exists of the TagManager.
    /// If there is a TagManager, we register this instance of the tag
    /// through the Singleton.
    /// </summary>
    protected virtual void OnEnable()
    {
        // Registration follows enable state, so the SetActive calls made by hidable tags also
        // register and deregister them. A tag enabled before any TagManager exists is not
        // registered here.
        if (Singleton<TagManager>.DoesExist())
            TagManager.RegisterTag(this);
    }

    /// <summary>
    /// On disable we check to see if an instance exists of the TagManager.
    /// If there is a TagManager, we deregistery the instance of the tag
    /// through the Singleton.
    /// </summary>
    protected virtual void OnDisable()
    {
        if (Singleton<TagManager>.DoesExist())
            TagManager.DeregisterTag(this);
    }
}
