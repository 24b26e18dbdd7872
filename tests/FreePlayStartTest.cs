/*
 * Picks the passenger task, colour 2, autumn and wagon option 1, then presses Start and checks
 * what goes to the level: the pending scene, the Freeplay_link fields, the saved prefs, the saved
 * game data and the wagon limit.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FreePlayStartTest : GameTest
{
	[Fact]
	public void StartFillsTheLinkSavesAndAsksForTheLevel()
	{
		Load("main_menu");
		Click("Button_FreePlay");
		Click("Button_Prev_Task");
		Click("Button_Color_2");
		Click("Button_Season_Autumn");
		Click("Button_Options_FreePlay");
		Get<Dropdown>("Dropdown_Wagon_Max").value = 1;
		Click("Button_Close_Options");
		// Invoked without Click's extra frame, so the checks see the state straight after the
		// press, with Start and Back already disabled.
		Find("Button_Start_FreePlay").GetComponent<Button>().onClick.Invoke();

		Assert.Equal("freeplay_1", Engine.PendingScene);
		Freeplay_link link = Get<Freeplay_link>("Freeplay_link");
		Assert.Equal(("task_passenger_1", "train_passenger_1", 2, 0, 1), (link.task, link.train, link.train_color_version, link.train_power_type, link.season));
		Assert.Equal(0, PlayerPrefs.GetInt("Freeplay_Task"));
		Assert.Equal(2, PlayerPrefs.GetInt("Freeplay_Train_Color"));
		Assert.Equal(1, PlayerPrefs.GetInt("Season"));
		Assert.Equal("freeplay_1", DataPersistenceManager.DPM.GetData().levelName);
		Assert.Equal("train_passenger_1", DataPersistenceManager.DPM.GetData().train);
		Assert.Equal(100, DataSettings.DS.Max_wagon_count);
		Assert.False(Get<Button>("Button_Start_FreePlay").interactable);
		Assert.False(Get<Button>("Button_Back_from_FreePlay").interactable);
		Assert.Empty(Engine.errors);
	}
}
