/*
 * Hat helpers: one filters a transform's HatTag descendants, inactive ones included, by type; the
 * other picks a random HatType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class HatUtils
{
    public static List<HatTag> GetHatTagsInChildren(this Transform t, HatType hatType, bool requireResult = false)
    {
        var hats =  t.GetComponentsInChildren<HatTag>(true).ToList();
        // After RemoveAt, stepping i back re-checks the element that slid into slot i; an empty
        // list means no match.
        for (var i = 0; i < hats.Count; i++)
        {
            if (hats[i].hatType != hatType)
            {
                hats.RemoveAt(i);
                i--;
            }
        }
        return hats;
    }

    /// <summary>
    /// This pulls a random hat from the available HatType Enum.
    /// </summary>
    /// <returns>The random hat type.</returns>
    public static HatType GetRandomHatType()
    {
        Array values = Enum.GetValues(typeof(HatType));
        // Integer Random.Range excludes its maximum, so only indices 0 to Length-3 are drawn: with
        // 10 enum values, the last two are never returned.
        HatType result = (HatType)values.GetValue(UnityEngine.Random.Range(0, values.Length - 2));
        return result;
    }
}
