using System;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace DaldeVan.Localization {
	[Serializable]
	public class LocaleData
	{
		[SerializeField] public string[] Files;
	}
	
	public class LocalizationFiles: ScriptableObject {
		
		public string[] Files;
		
		#if UNITY_EDITOR
		// creates an asset in the Assets folder for you
		[MenuItem ("Assets/Create/Localization Files ")]
		public static void CreateAsset () {
			ScriptableObjectUtility.CreateAsset<LocalizationFiles> ("LocalizationFiles");
		}
		#endif
	}
}
