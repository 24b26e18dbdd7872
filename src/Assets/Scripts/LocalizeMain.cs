/*
 * Picks the language in Awake: the stored preference, else the system language, with English used
 * when no localization file exists. It stores the choice and refreshes every LocalizeText and
 * LocalizeImage, inactive ones included, because FindObjectsOfTypeAll also returns inactive
 * objects.
 */
using UnityEngine;

public class LocalizeMain : MonoBehaviour
{
	private string language = "Language";

	void Awake()
	{
		SetCurrentLanguage(PlayerPrefs.HasKey(language) ? PlayerPrefs.GetString(language) : Application.systemLanguage.ToString());
	}

	public string GetLanguage()
	{
		return LocalDictionary.CurrentLanguage;
	}

	public void SetCurrentLanguage(string lang)
	{
		if (Resources.Load<TextAsset>("Localization/" + lang) == null)
		{
			lang = SystemLanguage.English.ToString();
		}
		LocalDictionary.CurrentLanguage = lang;
		PlayerPrefs.SetString(language, lang);

		foreach (LocalizeText text in Resources.FindObjectsOfTypeAll<LocalizeText>())
		{
			text.UpdateLocale();
		}
		foreach (LocalizeImage image in Resources.FindObjectsOfTypeAll<LocalizeImage>())
		{
			image.UpdateLocale();
		}
	}
}
