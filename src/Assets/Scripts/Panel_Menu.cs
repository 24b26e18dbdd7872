/*
 * Escape works like a click on the panel's Button_Exit and runs whatever its onClick holds.
 */
using UnityEngine;
using UnityEngine.UI;

public class Panel_Menu : MonoBehaviour
{
	public void Escape()
	{
		transform.Find("Button_Exit").GetComponent<Button>().onClick.Invoke();
	}
}
