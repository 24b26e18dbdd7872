using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MissionMenuTest : GameTest
{
	[Fact]
	public void ChooseSkipAndStartAsksForTheMissionScene()
	{
		Load("main_menu");
		Click("Button_Missions");
		Assert.Equal("Mission 1", Get<Text>("Text_Mission").text);
		Click("Button_Mission_Easy");
		Assert.Equal(Get<Mission_Menu>("Panel_Mission_Menu").difficulty_on_color, Get<Text>("Button_Mission_Easy/Text").color);
		Assert.Equal(Get<Mission_Menu>("Panel_Mission_Menu").difficulty_off_color, Get<Text>("Button_Mission_Hard/Text").color);
		Click("Button_TimeOfDay_Random_Missions");
		Click("Button_Weather_Missions");
		Assert.Equal("season_button", Get<Image>("Button_Weather_Missions").sprite.name);
		// Skip_test marks mission 1 complete and moves on.
		Click("Button_Skip_test");
		Assert.Equal(1, PlayerPrefs.GetInt("MissionComplete"));
		Assert.Equal("Mission 2", Get<Text>("Text_Mission").text);  // the next one is shown
		Click("Button_Prev");
		// Not shown for a mission already complete.
		Assert.False(Find("Button_Skip_test").activeSelf);

		// Called without Click's extra frame, so the scene request is still pending when the menu
		// is checked.
		Find("Button_Start").GetComponent<Button>().onClick.Invoke();
		Assert.Equal("Mission_1", Engine.PendingScene);
		// Start and Back are locked while the scene is requested.
		Assert.False(Get<Button>("Button_Start").interactable);
		Assert.False(Get<Button>("Button_Back").interactable);
		Assert.Equal(60, DataSettings.DS.Max_wagon_count);
		Assert.Equal(1, PlayerPrefs.GetInt("Mission"));
		Assert.Equal(0, PlayerPrefs.GetInt("Mission_Difficulty"));
		Assert.Equal(3, PlayerPrefs.GetInt("Missions_Time_Of_Day"));
		Assert.Equal(1, PlayerPrefs.GetInt("Missions_Sediment"));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void OnlyTheFirstUnfinishedMissionIsOpenAndSkippedByAd()
	{
		Load("main_menu");
		Click("Button_Missions");
		Assert.Equal(2, Prefs.mission_number_value);
		Assert.False(Find("Button_Prev").activeSelf);
		Assert.False(Get<Image>("Image_Mission_Lock").enabled);
		// Mission 2 shows without Skip or Next while mission 1 is open.
		Click("Button_Next");  // mission 2 is locked until mission 1 is done or skipped
		Assert.Equal("Mission 2", Get<Text>("Text_Mission").text);
		Assert.True(Get<Image>("Image_Mission_Lock").enabled);
		Assert.False(Get<Button>("Button_Start").interactable);
		Assert.False(Find("Button_Skip").activeSelf || Find("Button_Next").activeSelf);
		Click("Button_Prev");
		Click("Button_Skip");
		// Skipping goes through one rewarded ad.
		Assert.Equal(1, AdsSdk.Ads.rewardedShown);
		Assert.Equal(1, Prefs.mission_complete_value);
		Assert.Equal("Mission 2", Get<Text>("Text_Mission").text);
		Assert.False(Get<Image>("Image_Mission_Lock").enabled);
		Assert.True(Get<Button>("Button_Start").interactable);
		Click("Button_Back");
		Click("Button_Missions");
		// Skip now appears for mission 2, the first one still open.
		Assert.True(Find("Button_Skip").activeSelf);  // mission 2 may be skipped in its turn
		Assert.Empty(Engine.errors);
	}
}
