/*
 * Checks the age and consent flow of the first menu start and its reopening from the settings.
 * Outside the GDPR region a confirmed age closes the dialog, stores the age and starts the ads
 * with personalized ads. With a German culture an adult first gets the GDPR choice, which decides
 * Non_Personalized_Ads before the ads start; a child's age sets non-personalized ads without
 * showing that choice.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PrivacyTest : GameTest
{
	static InputField Age => Get<InputField>("InputField_Age");
	static bool Shown(string path) => Find(path).activeInHierarchy;

	[Fact]
	public void FirstStartAsksTheAgeAndIgnoresAnEmptyField()
	{
		Load("main_menu");
		Assert.True(Shown("Panel_Age"));
		// An empty field is not accepted: the dialog stays and no Age key is stored.
		Click("Button_1_Age");
		Assert.True(Shown("Panel_Dialog_GDPR"));
		Assert.False(PlayerPrefs.HasKey("Age"));
		// The counter stops at 99, so add after 99 leaves 99; an emptied field followed by add and
		// subtract ends on 1.
		Click("Button_Age_Substact");
		Assert.Equal("99", Age.text);
		Click("Button_Age_Add");
		Assert.Equal("99", Age.text);
		Age.text = "";
		Click("Button_Age_Add");
		Click("Button_Age_Substact");
		Assert.Equal("1", Age.text);
		Age.text = "30";
		Click("Button_1_Age");
		Assert.False(Shown("Panel_Dialog_GDPR"));
		Assert.Equal(30, PlayerPrefs.GetInt("Age"));
		Assert.Equal(0, PlayerPrefs.GetInt("Non_Personalized_Ads"));
		Assert.True(AdsSdk.Ads.initialized && AdsSdk.Ads.bannerShown);

		Click("Button_Settings");
		Click("Button_Privacy_Protection_Settings");
		// Reopening the privacy settings puts the stored age back into the field.
		Assert.Equal("30", Age.text);
		Click("Button_Privacy_Settings");
		Assert.Equal("http://game-site.example/et_privacy_policy.html", Application.openedUrls[0]);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void InTheGdprRegionAdultsChooseAndChildrenGetNonPersonalizedAds()
	{
		// The culture decides the region: with de-DE the GDPR panel follows the age question.
		CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
		Load("main_menu");
		Age.text = "30";
		Click("Button_1_Age");
		Assert.True(Shown("Panel_GDPR"));
		Assert.False(Shown("Panel_Age"));
		// The ads wait until the GDPR choice is made.
		Assert.False(AdsSdk.Ads.initialized);
		Click("Button_2_GDPR");
		Assert.False(Shown("Panel_Dialog_GDPR"));
		Assert.Equal(1, PlayerPrefs.GetInt("Non_Personalized_Ads"));
		Assert.True(AdsSdk.Ads.initialized && AdsSdk.Ads.nonPersonalized);

		Click("Button_Settings");
		Click("Button_Privacy_Protection_Settings");
		// Confirming the age again from the settings leads to the GDPR choice, and its first
		// button sets personalized ads.
		Click("Button_1_Age");
		Click("Button_1_GDPR");
		Assert.Equal(0, PlayerPrefs.GetInt("Non_Personalized_Ads"));
		Click("Button_Privacy_Protection_Settings");
		// Cleared so the next asserts can tell whether the settings path starts the ads again.
		AdsSdk.Ads.initialized = false;
		// An age of 12 skips the GDPR choice and forces non-personalized ads.
		Age.text = "12";
		Click("Button_1_Age");
		Assert.False(Shown("Panel_Dialog_GDPR"));
		Assert.Equal(1, PlayerPrefs.GetInt("Non_Personalized_Ads"));
		Assert.False(AdsSdk.Ads.initialized); // from the settings the ads are not started again
		Assert.Empty(Engine.errors);
	}
}
