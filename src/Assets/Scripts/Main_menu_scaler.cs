/*
 * Switches the Canvas's CanvasScaler between matching width and matching height by the main
 * camera's aspect, once in Start and again in any frame where the aspect differs from the last one
 * applied.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Main_menu_scaler : MonoBehaviour
{
	/// <summary>
	/// Aspect applied last; Update compares against it so the scaler is only reset after a resize.
	/// </summary>
	private float last_aspect;
	private float matchWidthOrHeight;
	
	IEnumerator AnimateMatchWidthOrHeight()
	{
		for (float anim = 0f; anim < 1f; anim += Time.deltaTime)
		{
			GameObject.Find("Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = Mathf.SmoothStep(0.5f, matchWidthOrHeight, anim);
			yield return null;
		}
		GameObject.Find("Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = matchWidthOrHeight;
	}
	
	void Start()
    {
		// Wider than about 16:9 matches height: 2340x1080 gives 2.17, so 1, while 1920x1080 gives
		// 1.777, so 0.
		if (Camera.main.aspect > 1.78f)
		{
			GameObject.Find("Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = 1f;
		}
		else
		{
			GameObject.Find("Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = 0f;
		}
		last_aspect = Camera.main.aspect;
	}

    void Update()
    {
		if (last_aspect != Camera.main.aspect)
		{
			if (Camera.main.aspect > 1.78f)
			{
				GameObject.Find("Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = 1f;
			}
			else
			{
				GameObject.Find("Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = 0f;
			}
			last_aspect = Camera.main.aspect;
		}
	}
}
