/*
 * Drives the main menu's free-play panel the way a player does, then checks the menu's fields, the
 * saved PlayerPrefs and the texts and images on screen. Each test loads main_menu afresh and opens
 * the panel with Button_FreePlay. Every press goes through GameTest's Click, which refuses a
 * hidden or non-interactable button, so a wrongly disabled control fails at the press itself.
 * Menu, Shown and Locked look their objects up again on each read, so they see the state left by
 * the frame that each click advances.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FreePlayMenuTest : GameTest
{
	/// <summary>
	/// Looked up by path on every read, so after a click it shows the panel's current choices; the
	/// train is indexed as Menu.trains.train[Menu.train].
	/// </summary>
	static FreePlay_Menu Menu => Get<FreePlay_Menu>("Panel_FreePlay_Menu");
	/// <summary>
	/// Reads activeSelf, the object's own flag, rather than activeInHierarchy, so a dialog panel
	/// counts as hidden only when it was switched off itself.
	/// </summary>
	static bool Shown(string path) => Find(path).activeSelf;
	/// <summary>
	/// A lock is shown by enabling its Image component rather than by activating the object, so the
	/// check reads Image.enabled.
	/// </summary>
	static bool Locked(string image) => Get<Image>(image).enabled;

	/// <summary>
	/// Saves points before main_menu loads, so the panel finds them on opening; 4000 points show as
	/// the five-digit text 04000.
	/// </summary>
	void OpenWithPoints(int points)
	{
		PlayerPrefs.SetFloat("Version", 0.877f); // points earned in earlier games
		PlayerPrefs.SetInt("Available_Points", points);
		Load("main_menu");
		Click("Button_FreePlay"); // a later start: task 0 stays, the passenger train
	}

	[Fact]
	public void BrowseChooseOptionsAndUnlockAColourByAd()
	{
		Load("main_menu");
		Click("Button_FreePlay");
		Assert.Equal("Green Valley", Get<Text>("Text_Name_FreePlay").text);
		Assert.Equal("Collect the cargo wagons and bring them to the depot.", Get<Text>("Text_Description_FreePlay").text);
		Assert.Equal("train_cargo_1", Menu.trains.train[Menu.train].name);
		// On a first start the panel opens on the cargo task; one Prev_Task step reaches the
		// passenger task and its first train.
		Click("Button_Prev_Task");
		Assert.Equal("train_passenger_1", Menu.trains.train[Menu.train].name);
		// The speed slider is a fraction of 180, so the passenger train's 160 reads as 160/180,
		// about 0.889.
		Assert.Equal(160 / 180f, Get<Slider>("Slider_Speed").value);
		Click("Button_Color_2");
		Assert.Equal(2, Menu.train_color_number);
		Click("Button_Season_Winter");
		Click("Button_TimeOfDay_Night");
		Click("Button_Weather");
		Click("Button_Hard");
		// Winter and Night both give index 2, one Weather press sets sediment to 1 and Hard sets
		// difficulty 2; the tuple compares all four in one assertion.
		Assert.Equal((2, 2, 1, 2), (Menu.season, Menu.timeOfDay, Menu.sediment, Menu.difficulty));
		// Only the selected season's button carries the activated sprite; the others keep the
		// not_activated one.
		Assert.Equal("season_button", Get<Image>("Button_Season_Winter").sprite.name);
		Assert.Equal("season_button_not_activated", Get<Image>("Button_Season_Summer").sprite.name);

		Click("Button_Options_FreePlay");
		// The option is picked by setting Dropdown.value directly; the saved keys are read only
		// after the options panel is closed.
		Get<Dropdown>("Dropdown_Wagon_Max").value = 2;
		Get<Toggle>("Toggle_Speeding_Penalty").isOn = true;
		Click("Button_Close_Options");
		Assert.Equal(2, PlayerPrefs.GetInt("Wagon_Limit"));
		Assert.Equal(1, PlayerPrefs.GetInt("Speeding_Fines"));
		// Dropdown option 2 comes out as a limit of 140 wagons, while option 1 gives 100 in the
		// start test.
		Assert.Equal(140, Menu.GetMaxWagonCountSetting());

		Click("Button_Color_3");
		// Colour 3 is paid, so Start stays disabled until the colour is opened.
		Assert.False(Get<Button>("Button_Start_FreePlay").interactable);
		Click("Button_Buy_Train");
		Assert.Equal("Not enough points", Get<Text>("Panel_Dialog/Image_DIALOG/Text_Message").text);
		// With no points the dialog says so, and its Button_2 takes the other way: it closes the
		// dialog and saves train_passenger_1_3 as 1, which enables Start.
		Click("Panel_Dialog/Image_DIALOG/Button_2");
		Assert.False(Shown("Panel_Dialog"));
		Assert.Equal(1, PlayerPrefs.GetInt("train_passenger_1_3"));
		Assert.True(Get<Button>("Button_Start_FreePlay").interactable);
		// Opened colours come back as train name and colour number joined by a colon; the train
		// list puts both passenger trains before the cargo one.
		Assert.Equal("train_passenger_1:3", Menu.GetOpenTrainsString());
		Assert.Equal(new[] { "train_passenger_1", "train_passenger_2", "train_cargo_1" }, Menu.GetTainsList());
		Escape();
		Assert.True(Shown("Panel_Menu"));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void NextAndPrevAreHiddenAtTheEnds()
	{
		Load("main_menu");
		Click("Button_FreePlay");
		Assert.False(Shown("Button_Prev_FreePlay"));
		Click("Button_Next_FreePlay");
		Assert.False(Shown("Button_Next_FreePlay"));
		Assert.True(Shown("Button_Prev_FreePlay"));
		Click("Button_Prev_FreePlay");
		Assert.False(Shown("Button_Prev_FreePlay"));
		Assert.True(Shown("Button_Next_FreePlay"));

		// The panel opens on the middle of three tasks: one Next_Task reaches the last task, and
		// two Prev_Task presses reach the first.
		Click("Button_Next_Task");
		Assert.False(Shown("Button_Next_Task"));
		Click("Button_Prev_Task");
		Click("Button_Prev_Task");
		Assert.False(Shown("Button_Prev_Task"));
		Assert.True(Shown("Button_Next_Task"));

		Assert.False(Shown("Button_Prev_Train"));
		// The passenger task has two trains, so one Next_Train reaches the end.
		Click("Button_Next_Train");
		Assert.False(Shown("Button_Next_Train"));
		Click("Button_Prev_Train");
		Assert.False(Shown("Button_Prev_Train"));
		Click("Button_Next_Task"); // the one cargo train
		Assert.False(Shown("Button_Prev_Train"));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void LevelsAndTrainsOpenByMissionsAndPaidColoursByPoints()
	{
		Load("main_menu");
		Click("Button_FreePlay");
		// The second level is locked on a first start: lock image and unlock text are shown, Start
		// is disabled and the buy button hidden, since points do not open it.
		Click("Button_Next_FreePlay");
		Assert.True(Locked("Image_Map_FreePlay_Lock"));
		Assert.True(Get<Text>("Text_Unlock").enabled);
		Assert.False(Get<Button>("Button_Start_FreePlay").interactable);
		Assert.False(Shown("Button_Buy_Train"));
		Click("Button_Prev_FreePlay");
		Click("Button_Prev_Task");
		// The second passenger train is locked as well, and Start is disabled with it.
		Click("Button_Next_Train");
		Assert.True(Locked("Image_Train_FreePlay_Lock"));
		Assert.False(Get<Button>("Button_Start_FreePlay").interactable);
		Click("Button_Back_from_FreePlay");
		// After five Button_Cheat presses on the main menu, the reopened panel shows that same
		// train unlocked with Start enabled.
		for (int i = 0; i < 5; i++) Click("Button_Cheat");
		Click("Button_FreePlay");
		Assert.False(Locked("Image_Train_FreePlay_Lock"));
		Assert.True(Get<Button>("Button_Start_FreePlay").interactable);
		Click("Button_Prev_Train");
		Click("Button_Color_4");
		// Colour 4 of the first passenger train stays locked by points even then, at 6000; colour
		// 3 costs 3000.
		Assert.True(Locked("Image_Train_FreePlay_Lock"));
		Assert.Equal("Unlock for 6000 points", Get<Text>("Text_Unlock_by_Points").text);
		Click("Button_Color_3");
		Assert.Equal(3000, Menu.price);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void BuyingTakesThePointsAndTooFewPointsBuyNothing()
	{
		OpenWithPoints(4000);
		Assert.Equal("04000", Get<Text>("Text_Points_Value").text);
		// 4000 points cover colour 3's price of 3000: confirming with Button_1 leaves 1000, shown
		// as 01000, and enables Start.
		Click("Button_Color_3");
		Click("Button_Buy_Train");
		Assert.Equal("Unlock this train colour?", Get<Text>("Panel_Dialog/Image_DIALOG/Text_Message").text);
		Click("Panel_Dialog/Image_DIALOG/Button_1");
		Assert.Equal(1000, PlayerPrefs.GetInt("Available_Points"));
		Assert.Equal("01000", Get<Text>("Text_Points_Value").text);
		Assert.True(Get<Button>("Button_Start_FreePlay").interactable);

		// Colour 4 at 6000 exceeds the 1000 left, so Button_1 only closes the dialog: the points
		// stay, no key for the colour is saved and Start stays disabled.
		Click("Button_Color_4");
		Click("Button_Buy_Train");
		Assert.Equal("Not enough points", Get<Text>("Panel_Dialog/Image_DIALOG/Text_Message").text);
		Click("Panel_Dialog/Image_DIALOG/Button_1");
		Assert.False(Shown("Panel_Dialog"));
		Assert.Equal(1000, PlayerPrefs.GetInt("Available_Points"));
		Assert.False(PlayerPrefs.HasKey("train_passenger_1_4"));
		Assert.False(Get<Button>("Button_Start_FreePlay").interactable);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ChineseBuildGivesPointsBySeasonAndAdFiveTimesADay()
	{
		// LoadScene without Load's frame lets Is_Chinese be set before the first frame runs, so
		// the menu starts already in the Chinese mode.
		Engine.LoadScene("main_menu");
		Advertisment.AD.Is_Chinese = true; // a scene field of the Chinese build
		Engine.Frames(1);
		Click("Button_FreePlay");
		// In this build the season asks first and leaves season at 0 until Button_1 accepts;
		// accepting sets season 2 and saves level_0_2 as 1.
		Click("Button_Season_Winter");
		Assert.Equal("Watch an ad to open this season?", Get<Text>("Panel_Dialog/Image_DIALOG/Text_Message").text);
		Assert.Equal(0, Menu.season);
		Click("Panel_Dialog/Image_DIALOG/Button_1");
		Assert.Equal(2, Menu.season);
		Assert.Equal(1, PlayerPrefs.GetInt("level_0_2"));
		// Five rewarded ads bring the points to 5000, after which Button_Get_Points is disabled.
		for (int i = 0; i < 5; i++)
		{
			Click("Button_Get_Points");
			Click("Panel_Dialog_Single_Button/Image_DIALOG/Button_1");
		}
		Assert.Equal(5000, PlayerPrefs.GetInt("Available_Points"));
		Assert.False(Get<Button>("Button_Get_Points").interactable);
		Click("Button_Prev_Task");
		// Here colour 4 of train_passenger_1 costs 2000 rather than the 6000 seen without the
		// Chinese build.
		Click("Button_Color_4");
		Assert.Equal(2000, Menu.price);
		Assert.Empty(Engine.errors);
	}
}
