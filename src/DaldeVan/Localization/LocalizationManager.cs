/*
 * Serves translated texts by key, loading every locale listed in LocaleData on the first lookup.
 * The locale comes from the saved Locale preference; without one it is ru when the system language
 * is Russian and en otherwise. Setting a different locale saves it and raises EventChangeLanguage
 * with the old and new names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DaldeVan.Localization {

	/// <summary>
	/// Texts by key from Resources/Localization: LocaleData.json lists the locales, each a file of
	/// key=value lines.
	/// </summary>
	public class LocalizationManager : Singleton<LocalizationManager> {

		public event EventHandler<ChangeEventType> EventChangeLanguage;

		Dictionary<string, Dictionary<string, string>> _locales;
		string _currentLocale;

		public string CurrentLocale {
			get {
				if (_currentLocale == null) {
					_currentLocale = PlayerPrefs.HasKey ("Locale") ? PlayerPrefs.GetString ("Locale")
						: Application.systemLanguage == SystemLanguage.Russian ? "ru" : "en";
				}
				return _currentLocale;
			}
			set {
				// The value is read through the getter so that the default is resolved before
				// comparing. An equal value changes nothing and raises no event.
				string old = CurrentLocale;
				if (old == value) return;
				_currentLocale = value;
				PlayerPrefs.SetString ("Locale", value);
				if (EventChangeLanguage != null)
					EventChangeLanguage (this, new ChangeEventType (old, value));
			}
		}

		public string GetValue (string key) {
			// Loaded on first use: the instance may be made by Player's static initializer.
			if (_locales == null) Load ();
			Dictionary<string, string> texts;
			string value;
			if (key != null && _locales.TryGetValue (CurrentLocale, out texts) && texts.TryGetValue (key, out value))
				return value;
			// A missing key or locale returns the key itself.
			return key;
		}

		void Load () {
			_locales = new Dictionary<string, Dictionary<string, string>> ();
			LocaleData data = JsonUtility.FromJson<LocaleData> (Resources.Load<TextAsset> ("Localization/LocaleData").text);
			foreach (string name in data.Files) {
				Dictionary<string, string> texts = new Dictionary<string, string> ();
				foreach (string raw in Resources.Load<TextAsset> ("Localization/" + name).text.Split ('\n')) {
					string line = raw.TrimEnd ('\r');
					int eq = line.IndexOf ('=');
					if (line.Trim ().Length == 0 || line.StartsWith ("#") || eq < 0) continue;
					// Each line splits at its first '=', and only the key is trimmed, so "title =
					// A=B" maps title to " A=B". A literal \n becomes a newline, and a later
					// duplicate key wins.
					texts[line.Substring (0, eq).Trim ()] = line.Substring (eq + 1).Replace ("\\n", "\n");
				}
				_locales[name] = texts;
			}
		}
	}
}
