/*
 * Checks that changes made in the settings panel are written to PlayerPrefs and applied when the
 * panel is left by its back button, and that the language buttons swap texts and localized images.
 * A stored language without texts falls back to English, and stepping back from English wraps to
 * the end of the language list.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTest : GameTest
{
	[Fact]
	public void BackSavesSettingsAndLanguageSwitchesTexts()
	{
		Load("main_menu");
		Click("Button_Settings");
		// First start defaults: full effects volume and z-depth quality on.
		Assert.Equal(1f, Get<Slider>("Slider_FXVolume").value);
		Assert.True(Get<Toggle>("Toggle_ZDepthQuality").isOn);
		Get<Slider>("Slider_FXVolume").value = 0.25f;
		Get<Slider>("Slider_ShadowQuality").value = 0f;
		Get<Toggle>("Toggle_Realistic_Mode").isOn = true;
		Get<Toggle>("Toggle_ZDepthQuality").isOn = false;
		Click("Button_Back_from_Settings");
		Assert.Equal(0.25f, PlayerPrefs.GetFloat("FXVolume"));
		Assert.Equal(0, PlayerPrefs.GetInt("ShadowQuality"));
		Assert.Equal(1, PlayerPrefs.GetInt("Realistic_Mode"));
		Assert.Equal(0, PlayerPrefs.GetInt("Z_Depth_Quality"));
		// The audio manager's volume follows the effects slider, 0.25 in both.
		Assert.Equal(0.25f, Get<AudioSource>("AudioManager").volume);

		Click("Button_Settings");
		Click("Button_Next_Language");
		Assert.Equal("Русский", Get<Text>("Text_Language").text);
		Assert.Equal("Легко", Get<Text>("Panel_FreePlay_Menu/Button_Easy/Text").text);
		Assert.Equal("Russian", PlayerPrefs.GetString("Language"));
		// Localized images come from Resources under LocalizedImages/ followed by the language
		// name.
		Assert.Same(Resources.Load<Sprite>("LocalizedImages/Russian/logo"), Get<Image>("Image_Logo").sprite);
		// SetLanguage, called on the Main_menu component of the settings button, sets English
		// here.
		Find("Button_Settings").GetComponent<Main_menu>().SetLanguage();
		Assert.Equal("English", Get<Text>("Text_Language").text);
		// The mission menu's texts change as well, not only the free play menu's.
		Assert.Equal("Easy", Get<Text>("Panel_Mission_Menu/Button_Mission_Easy/Text").text);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void LanguageWithoutTextsFallsBackToEnglishAndTheListWraps()
	{
		PlayerPrefs.SetString("Language", "German");
		Load("main_menu");
		// German has no texts, so English is used.
		Assert.Equal("English", LocalDictionary.CurrentLanguage);
		Click("Button_Settings");
		// From English the previous button goes to Russian and then back to English, so the list
		// wraps.
		Click("Button_Prev_Language");
		Assert.Equal("Русский", Get<Text>("Text_Language").text);
		Click("Button_Prev_Language");
		Assert.Equal("English", Get<Text>("Text_Language").text);
		Assert.Empty(Engine.errors);
	}
}
