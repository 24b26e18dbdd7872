/*
 * Checks the main menu's start-up panels for the Chinese build: once Advertisment.AD.Is_Chinese is
 * set, the question panel stays until the agreement toggle is on and its button is clicked, which
 * stores terms_are_accepted, and the two timed panels then close one after the other. Without the
 * flag, or with the terms already accepted, the question panel never shows, and the terms can
 * still be opened from the settings.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ChineseStartTest : GameTest
{
	static bool Shown(string path) => Find(path).activeInHierarchy;

	void StartChineseBuild()
	{
		Engine.LoadScene("main_menu");
		Advertisment.AD.Is_Chinese = true; // a scene field of the Chinese build, set before Start
		Engine.Frames(1);
	}

	[Fact]
	public void StartScreensFadeAndTermsMustBeAccepted()
	{
		StartChineseBuild();
		Assert.True(Shown("Panel_Chinese") && Shown("Panel_Chinese_Health") && Shown("Panel_Chinese_Question"));
		Assert.False(Get<Button>("CQ_Button_2").interactable);
		Click("CQ_Button_Terms");
		Assert.True(Shown("Panel_Chinese_Terms"));
		Click("Button_Close_Chinese_Terms");
		Click("CQ_Button_Privacy");
		Click("Button_Close_Chinese_Privacy");
		Assert.False(Shown("Panel_Chinese_Privacy"));
		Get<Toggle>("Toggle_User_Agree_CQ").isOn = true;
		Click("CQ_Button_2");
		Assert.False(Shown("Panel_Chinese_Question"));
		Assert.Equal(1, PlayerPrefs.GetInt("terms_are_accepted"));
		// At timeScale 1 the stub's Time gives each frame 1/60 s, so 60 * 5 + 10 frames wait just
		// past five seconds, and the later step waits just past four more.
		Engine.Frames(60 * 5 + 10);
		Assert.False(Shown("Panel_Chinese"));
		Assert.True(Shown("Panel_Chinese_Health"));
		Engine.Frames(60 * 4 + 10);
		Assert.False(Shown("Panel_Chinese_Health"));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void StartScreensOnlyWhereAdvertismentSays()
	{
		Load("main_menu");
		Assert.False(Shown("Chinese_Panels"));
		Click("Button_Settings");
		Click("Button_Show_Terms_Chinese");
		Assert.True(Shown("Panel_Chinese_Terms"));
		Assert.False(Shown("Panel_Chinese_Question"));
		Assert.Empty(Engine.errors);

		Engine.Reset();
		// The pref is set after Reset and before the scene loads, so the second start already
		// finds the terms accepted.
		PlayerPrefs.SetInt("terms_are_accepted", 1);
		StartChineseBuild();
		Assert.True(Shown("Panel_Chinese"));
		Assert.False(Shown("Panel_Chinese_Question"));
		Engine.LoadScene("main_menu"); // back in the menu from a level
		Engine.Frames(1);
		Assert.False(Shown("Chinese_Panels"));
		Assert.Empty(Engine.errors);
	}
}
