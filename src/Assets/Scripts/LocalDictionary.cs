using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

// The texts of the current language, read from Resources/Localization/<language>.json; setting the language loads them.
public static class LocalDictionary
{
	public static Dictionary<string, string> dictionary = new Dictionary<string, string>();
	private static string currentLanguage = "";

	static LocalDictionary()
	{
		CurrentLanguage = SystemLanguage.English.ToString();
	}

	public static string CurrentLanguage
	{
		get { return currentLanguage; }
		set
		{
			currentLanguage = value;
			dictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(Resources.Load<TextAsset>("Localization/" + value).text);
		}
	}
}
