/*
 * Extension lookup that scans a transform's descendants, inactive ones included, for the first
 * BoneLocationTag with the given location; with no match it returns null, logging an error only
 * when requireResult is set.
 */
using UnityEngine;

public static class BoneLocationUtils
{
    public static BoneLocationTag GetBoneTagInChildren(this Transform t, BoneLocation boneType, bool requireResult = false)
    {
        var propTags = t.GetComponentsInChildren<BoneLocationTag>(true);
        for (var i = 0; i < propTags.Length; i++)
        {
            if (propTags[i].boneLocation == boneType) 
                return propTags[i];
        }
        if (requireResult)
            Debug.LogError("No Bone Location Tag of type: " + boneType + "exists in children of " + t.gameObject.name, t.gameObject);

        return null;
    }
}
