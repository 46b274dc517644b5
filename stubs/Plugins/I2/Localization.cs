// Stand-in for I2 Localization (namespace I2.Loc): no term tables ship here, so every term translates to itself;
// the current language is held.
using System;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		public static string CurrentLanguage { get; set; } = "English";

		/// <summary>
		/// A term translates to itself, so this returns false only for a null or empty term. RTL fixing and parameters
		/// are not applied.
		/// </summary>
		public static bool TryGetTranslation(string term, out string translation, bool fixForRTL = true, int maxLineLengthForRTL = 0,
			bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
		{
			translation = term;
			return !string.IsNullOrEmpty(term);
		}
	}

	/// <summary>A term whose text is its translation in the current language.</summary>
	public class LocalizedString
	{
		public string mTerm;

		public LocalizedString(string term)
		{
			mTerm = term;
		}

		public override string ToString()
		{
			string translation;
			LocalizationManager.TryGetTranslation(mTerm, out translation);
			return translation;
		}
	}

	/// <summary>Inspector hint: shows a term picker for a string field (no editor here).</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TermsPopupAttribute : PropertyAttribute
	{
		public string Filter { get; private set; }

		public TermsPopupAttribute(string filter = null)
		{
			Filter = filter;
		}
	}
}
