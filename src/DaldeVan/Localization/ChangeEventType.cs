/*
 * Carries the previous and the new language code as event arguments when the language changes.
 */
using System;
namespace DaldeVan.Localization {
	
	
	public class ChangeEventType : EventArgs {
		public ChangeEventType(string oldLanguage, string newLanguage)
		{
			OldLanguage = oldLanguage;
			NewLanguage = newLanguage;
		}
		
		public string OldLanguage { get; private set; }
		public string NewLanguage { get; private set; }
	}
}
