/*
 * Shows start-up splash panels and a terms dialog only on a first start in the Chinese mode of the
 * ad system, and otherwise switches the whole object off in Start. The splash panels fade out one
 * after the other in a coroutine, and the dialog's second button stays enabled only while its
 * agree toggle is on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuChineseStart : MonoBehaviour
{
	private string chinese_terms_are_accepted = "terms_are_accepted";

	void Start()
	{
		if (Advertisment.AD.Is_Chinese && Advertisment.AD.first_start)
		{
			transform.Find("Panel_Chinese").gameObject.SetActive(true);
			transform.Find("Panel_Chinese_Health").gameObject.SetActive(true);
			// The coroutine is started by name, so this string must match the method name.
			StartCoroutine("Animate_Start_Screens");
			// Only the key's presence is checked, so once AcceptTerms has stored it the dialog
			// never shows again.
			if (!PlayerPrefs.HasKey(chinese_terms_are_accepted))
			{
				transform.Find("Panel_Chinese_Question").gameObject.SetActive(true);
				transform.Find("Panel_Chinese_Question").transform.Find("Image_DIALOG_Chinese").transform.Find("Toggle_User_Agree_CQ").GetComponent<Toggle>().onValueChanged.AddListener(delegate { Toggle_User_Agree_CQ_value_changed(); });
			}
		} else
        {
			gameObject.SetActive(false);
		}
	}

	void Toggle_User_Agree_CQ_value_changed()
    {
		if (transform.Find("Panel_Chinese_Question").transform.Find("Image_DIALOG_Chinese").transform.Find("Toggle_User_Agree_CQ").GetComponent<Toggle>().isOn)
        {
			transform.Find("Panel_Chinese_Question").transform.Find("Image_DIALOG_Chinese").transform.Find("CQ_Button_2").GetComponent<Button>().interactable = true;
		} else
        {
			transform.Find("Panel_Chinese_Question").transform.Find("Image_DIALOG_Chinese").transform.Find("CQ_Button_2").GetComponent<Button>().interactable = false;
		}
	}

	public void AcceptTerms()
    {
		// There is no PlayerPrefs.Save here, so the value reaches disk on a later save or on quit.
		PlayerPrefs.SetInt(chinese_terms_are_accepted, 1);
	}

	IEnumerator Animate_Start_Screens()
	{
		CanvasGroup pChinese = transform.Find("Panel_Chinese").GetComponent<CanvasGroup>();
		CanvasGroup pChineseHealth = transform.Find("Panel_Chinese_Health").GetComponent<CanvasGroup>();
		yield return new WaitForSeconds(3f);
		// At 0.5 alpha per second, a panel starting at alpha 1 fades in about 2 s, so the whole
		// sequence runs roughly 3+2+2+2 = 9 s.
		while (pChinese.alpha > 0.001f)
		{
			pChinese.alpha -= Time.deltaTime * 0.5f;
			yield return null;
		}
		transform.Find("Panel_Chinese").gameObject.SetActive(false);
		
		yield return new WaitForSeconds(2f);
		while (pChineseHealth.alpha > 0.001f)
		{
			pChineseHealth.alpha -= Time.deltaTime * 0.5f;
			yield return null;
		}
		transform.Find("Panel_Chinese_Health").gameObject.SetActive(false);

	}
}
