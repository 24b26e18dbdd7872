/*
 * Fills the settings panel from MenuPlayerPrefs each time the panel is shown. It also steps the
 * interface language forward or back through the localization files and wraps at either end.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Settings_Menu : MonoBehaviour
{
	// the panel shows the saved settings; Back in Main_menu reads them back
	void OnEnable()
	{
		MenuPlayerPrefs prefs = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>();
		transform.Find("Slider_Antialiasing").GetComponent<Slider>().value = prefs.antialiasing_value;
		transform.Find("Slider_ShadowQuality").GetComponent<Slider>().value = prefs.shadowquality_value;
		transform.Find("Slider_FXVolume").GetComponent<Slider>().value = prefs.fxvolume_value;
		transform.Find("Slider_MusicVolume").GetComponent<Slider>().value = prefs.musicvolume_value;
		// Any stored value other than 1 leaves the toggle off.
		transform.Find("Toggle_Realistic_Mode").GetComponent<Toggle>().isOn = prefs.realistic_mode_value == 1;
		transform.Find("Toggle_TerrainShader").GetComponent<Toggle>().isOn = prefs.simple_terrain_shader_value == 1;
		transform.Find("Toggle_PostProcess").GetComponent<Toggle>().isOn = prefs.use_postprocess_value == 1;
		transform.Find("Toggle_ColorMultiplier").GetComponent<Toggle>().isOn = prefs.use_different_wagon_color_multiplier_value == 1;
		transform.Find("Toggle_ZDepthQuality").GetComponent<Toggle>().isOn = prefs.z_depth_quality_value == 1;
	}

	public void prev_language()
	{
		change_language(-1);
	}

	public void next_language()
	{
		change_language(1);
	}

	// the languages are the text files in Resources/Localization, in name order
	private void change_language(int step)
	{
		string[] languages = Resources.LoadAll<TextAsset>("Localization").Select(t => t.name).ToArray();
		int current = Array.IndexOf(languages, LocalDictionary.CurrentLanguage);
		// With three files and current 0, a step of -1 gives (0 - 1 + 3) % 3 = 2, the last file.
		// An unknown current language gives -1, so Next picks the first file.
		int next = (current + step + languages.Length) % languages.Length;
		GameObject.Find("Canvas").GetComponent<LocalizeMain>().SetCurrentLanguage(languages[next]);
	}
}
