/*
 * Sets this Image's sprite to the one named key in Resources/LocalizedImages under the current
 * language's folder.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizeImage : MonoBehaviour
{
	public string key;

	public void UpdateLocale()
	{
		GetComponent<Image>().sprite = Resources.Load<Sprite>("LocalizedImages/" + LocalDictionary.CurrentLanguage + "/" + key);
	}
}
