// Stand-in for I2 Localization (namespace I2.Loc): a term table per language that the host or a test fills
// (LocalizationManager.AddTranslation) and a current language. A term with no entry translates to itself.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		private static readonly Dictionary<string, Dictionary<string, string>> _terms = new Dictionary<string, Dictionary<string, string>>();

		public static string CurrentLanguage { get; set; } = "English";

		/// <summary>Host/test hook: sets the translation of a term in a language.</summary>
		public static void AddTranslation(string language, string term, string translation)
		{
			Dictionary<string, string> table;
			if (!_terms.TryGetValue(language, out table))
			{
				_terms[language] = table = new Dictionary<string, string>();
			}
			table[term] = translation;
		}

		/// <summary>Host/test hook: empties every language's table.</summary>
		public static void ClearTranslations()
		{
			_terms.Clear();
		}

		/// <summary>
		/// Looks the term up in overrideLanguage's (or the current language's) table. A term with no entry translates
		/// to itself, so this returns false only for a null or empty term. RTL fixing and parameters are not applied.
		/// </summary>
		public static bool TryGetTranslation(string term, out string translation, bool fixForRTL = true, int maxLineLengthForRTL = 0,
			bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
		{
			translation = term;
			if (string.IsNullOrEmpty(term))
			{
				return false;
			}
			Dictionary<string, string> table;
			string entry;
			if (_terms.TryGetValue(overrideLanguage ?? CurrentLanguage ?? string.Empty, out table) && table.TryGetValue(term, out entry))
			{
				translation = entry;
			}
			return true;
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
