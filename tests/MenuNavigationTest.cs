/*
 * Drives the main menu scene through its buttons and the Escape key, then checks which panels are
 * active. A fresh start shows the age question first, so both tests answer it before anything
 * else; StartAndAnswerAge does this by typing an age and confirming. The first test opens and
 * leaves each submenu, the load and login panels, clicks the outside links and exits. The second
 * checks that each Escape press closes only the topmost open panel, keeps changed options, and
 * requests quit once no panel is open.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuNavigationTest : GameTest
{
	/// <summary>
	/// activeInHierarchy rather than activeSelf, so a panel whose parent is inactive counts as
	/// hidden.
	/// </summary>
	static bool Shown(string path) => Find(path).activeInHierarchy;

	void StartAndAnswerAge()
	{
		Load("main_menu");
		Get<InputField>("InputField_Age").text = "30";
		Click("Button_1_Age");
	}

	[Fact]
	public void PanelsOpenAndGoBackAndLinksOpen()
	{
		StartAndAnswerAge();
		// Each tuple is the opening button, the panel it shows and the button that leaves it;
		// after every round the main panel must be back and the submenu hidden.
		foreach (var (open, panel, back) in new[] { ("Button_Missions", "Panel_Mission_Menu", "Button_Back"), ("Button_FreePlay", "Panel_FreePlay_Menu", "Button_Back_from_FreePlay"), ("Button_Settings", "Panel_Settings_Menu", "Button_Back_from_Settings") })
		{
			Click(open);
			Assert.True(Shown(panel));
			Assert.False(Shown("Panel_Menu"));
			Click(back);
			Assert.False(Shown(panel));
			Assert.True(Shown("Panel_Menu"));
		}
		// The load panel is reached from inside the free play menu, so that menu is opened first
		// and left again afterwards.
		Click("Button_FreePlay");
		Click("Button_Load_FreePlay");
		Assert.True(Shown("Panel_Load"));
		Click("Button_Back_from_Load");
		Assert.False(Shown("Panel_Load"));
		Click("Button_Back_from_FreePlay");
		Click("Button_Login_Logout");
		Assert.True(Shown("Panel_Login_Register"));
		Click("Button_Close_Login");
		Assert.False(Shown("Panel_Login_Register"));
		// Six link buttons: the count of six checks that each click opened one address, and the
		// first entry checks that the order is kept.
		foreach (string b in new[] { "Button_Soc_Discord", "Button_Soc_Youtube", "Button_Soc_Telegram", "Button_Soc_Vk", "Button_Soc_Rutube", "Button_Ad" }) Click(b);
		Assert.Equal(6, Application.openedUrls.Count);
		Assert.StartsWith("https://discord.gg/", Application.openedUrls[0]);
		// Checked before exiting, so the flag is known to come from the exit button.
		Assert.False(Application.quitRequested);
		Click("Button_Exit");
		Assert.True(Application.quitRequested);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void EscapeClosesOnlyTheOpenPanel()
	{
		Load("main_menu");
		Escape(); // the age question takes Escape as OK; an empty field is not taken
		Assert.True(Shown("Panel_Dialog_GDPR"));
		Get<InputField>("InputField_Age").text = "30";
		Escape();
		Assert.False(Shown("Panel_Dialog_GDPR"));

		Click("Button_FreePlay");
		Click("Button_Options_FreePlay");
		// The dropdown value must reach PlayerPrefs when Escape closes the options, not only
		// through their close button.
		Get<Dropdown>("Dropdown_Day_Len").value = 2;
		Escape();
		Assert.False(Shown("Panel_Freeplay_Options"));
		Assert.True(Shown("Panel_FreePlay_Menu"));
		Assert.Equal(2, PlayerPrefs.GetInt("Day_Length"));
		// A second Escape leaves the free play menu for the main menu.
		Escape();
		Assert.True(Shown("Panel_Menu"));

		Click("Button_Missions");
		Escape();
		Assert.True(Shown("Panel_Menu"));

		Click("Button_Settings");
		Get<Slider>("Slider_MusicVolume").value = 0.2f;
		Escape();
		Assert.True(Shown("Panel_Menu"));
		Assert.Equal(0.2f, PlayerPrefs.GetFloat("MusicVolume"));

		Click("Button_Login_Logout");
		Escape();
		Assert.False(Shown("Panel_Login_Register"));
		Assert.False(Application.quitRequested);
		// With no panel left open, Escape requests quit.
		Escape();
		Assert.True(Application.quitRequested);
		Assert.Empty(Engine.errors);
	}
}
