/*
 * Fills this Text with the current dictionary's entry for key, on Start and whenever LocalizeMain
 * changes the language.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizeText : MonoBehaviour
{
	public string key;

	public void Start()
	{
		UpdateLocale();
	}

	public void UpdateLocale()
	{
		GetComponent<Text>().text = LocalDictionary.dictionary[key];
	}
}
