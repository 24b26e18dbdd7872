/*
 * Stores the active scene's name when this object first wakes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class return_in_menu : MonoBehaviour
{
	public string scene_name;

	void Awake()
	{
		scene_name = SceneManager.GetActiveScene().name;
	}
}
