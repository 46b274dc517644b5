/*
 * Adds a string extension that looks up a localized translation through I2's LocalizationManager,
 * forwarding every option unchanged.
 */
using I2.Loc;
using UnityEngine;

public static class LocUtils
{
    public static string Translate(this string term, bool fixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
    {
        string translation = string.Empty;
        bool success = LocalizationManager.TryGetTranslation(term,
            out translation,
            fixForRTL: fixForRTL,
            maxLineLengthForRTL: maxLineLengthForRTL,
            ignoreRTLnumbers: ignoreRTLnumbers,
            applyParameters: applyParameters,
            localParametersRoot: localParametersRoot,
            overrideLanguage: overrideLanguage);
        // When the term is missing, a warning is logged and the term itself is returned, so the
        // raw key shows on screen instead of an empty string.
        if (!success)
        {
            Debug.LogWarning($"Term {term} not found, uh-oh.");
            translation = term;
        }
        return translation;
    }
}
