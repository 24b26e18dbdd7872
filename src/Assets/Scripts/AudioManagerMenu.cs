/*
 * Plays menu UI sounds through the AudioSource on this object. Start applies the effects volume
 * held by the Canvas's MenuPlayerPrefs, and setFXVolume changes it later.
 */
using UnityEngine;

public class AudioManagerMenu : MonoBehaviour
{
	public AudioClip click;
	private AudioSource source;

	void Awake()
	{
		source = GetComponent<AudioSource>();
	}

	void Start()
	{
		setFXVolume(GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().fxvolume_value);
	}

	public void Play_UI_Sound(AudioClip clip)
	{
		source.PlayOneShot(clip);
	}

	public void setFXVolume(float volume)
	{
		source.volume = volume;
	}
}
