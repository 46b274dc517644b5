/*
 * PropTag labels an object with a PropType, and PropUtils searches a transform's descendants,
 * inactive ones included, for those labels.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//script for identifying which objects are props

public class PropTag : EvreNix
{
    public PropType propType;
}

public static class PropUtils
{
    /// <summary>
    /// Returns the first match in GetComponentsInChildren order, or null.
    /// </summary>
    public static PropTag GetPropTagInChildren(this Transform t, PropType propType, bool requireResult = false)
    {
        var propTags = t.GetComponentsInChildren<PropTag>(true);
        for (var i = 0; i < propTags.Length; i++)
        {
            if (propTags[i].propType == propType) 
                return propTags[i];
        }
        return null;

    }

    /// <summary>
    /// Filters in place: stepping i back after RemoveAt re-checks the element that moved into slot
    /// i, and an empty list means no match.
    /// </summary>
    public static List<PropTag> GetPropTagsInChildren(this Transform t, PropType propType, bool requireResult = false)
    {
        var propTags =  t.GetComponentsInChildren<PropTag>(true).ToList();
        for (var i = 0; i < propTags.Count; i++)
        {
            if (propTags[i].propType != propType)
            {
                propTags.RemoveAt(i);
                i--;
            }
        }
        return propTags;
    }
}
