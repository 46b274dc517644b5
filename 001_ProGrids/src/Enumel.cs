using System.Collections.Generic;
using System.Reflection;
using LinqTools;
using UnityEngine;

/// <summary>
/// Class that acts as a container for a specific Enum value
/// </summary>
public class Enumel<T> where T : struct
{
    /// <summary>
    /// Display name of Enum, for use in inspector
    /// </summary>
    [HideInInspector] public string name = string.Empty;
    /// <summary>
    /// Enum value used to lookup serialized data
    /// </summary>
    [HideInInspector] public T enumType = default(T);
}

/// <summary>
/// Keeps a list of Enumel entries in step with the values of enum T.
/// </summary>
public static class EnumelUtils
{
    /// <summary>
    /// Ensures that all values of T are represented in data as a single element in data. This allows new elements to be added when scripts are recompiled.
    /// </summary>
    public static void ValidateData<T, K>(List<K> data) where T : struct where K : Enumel<T>
    {
        // Every declared enum value is expected to appear exactly once in data.
        T[] enumValues = (T[])System.Enum.GetValues(typeof(T));
        // The pass runs only when the count differs from the number of enum values.
        if (data.Count != enumValues.Length)
        {
            //Make a new list for any new types
            List<K> newCDs = new List<K>();
            //Make a new list for any types that are duplicated in the exiting data
            List<K> duplicateCDs = new List<K>();
            for (int i = 0; i < enumValues.Length; i++)
            {
                // Matching uses Equals on the enum value; name is ignored.
                List<K> matchingCDs = data.Where(cd => cd.enumType.Equals(enumValues[i])).ToList();
                if (matchingCDs.Count == 0)
                {
                    System.Type datatype = typeof(K);
                    // K needs a public parameterless constructor, or GetConstructor returns null.
                    ConstructorInfo ctr = datatype.GetConstructor(new System.Type[] { });
                    K newCD = (K)ctr.Invoke(new object[0]);
                    newCD.name = enumValues[i].ToString();
                    newCD.enumType = enumValues[i];
                    newCDs.Add(newCD);
                }
                else if (matchingCDs.Count > 1)
                {
                    // The first match is kept; every later one is queued for removal.
                    for (int j = 1; j < matchingCDs.Count; j++)
                    {
                        duplicateCDs.Add(matchingCDs[j]);
                    }
                }
            }
            // Removals and additions happen after the scan, so data is not changed while it is
            // being searched.
            foreach (K dupCD in duplicateCDs)
            {
                data.Remove(dupCD);
            }
            // New entries are appended at the end, so list order need not follow enum order.
            foreach (K newCD in newCDs)
            {
                data.Add(newCD);
            }
        }
    }
}
