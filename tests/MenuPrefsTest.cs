/*
 * Checks PlayerPrefs handling at menu start: a first start writes defaults and the version text, a
 * later start after Engine.Reset reads the stored values into the Prefs fields, and a save with an
 * older Version is raised to 0.877 and given 5000 starting points.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuPrefsTest : GameTest
{
	[Fact]
	public void FirstStartWritesDefaultsAndLaterStartLoadsThem()
	{
		Load("main_menu");
		Assert.Equal("v0.877b", Get<Text>("Text_version").text);
		Assert.Equal(1f, PlayerPrefs.GetFloat("FXVolume"));
		Assert.Equal(2, PlayerPrefs.GetInt("ShadowQuality"));
		Assert.Equal(0, PlayerPrefs.GetInt("Available_Points"));
		Assert.Equal(1, PlayerPrefs.GetInt("Freeplay_Task"));
		// Four clicks on the cheat button leave MissionComplete at 0; only the fifth sets it to
		// 26.
		for (int i = 0; i < 4; i++) Click("Button_Cheat");
		Assert.Equal(0, PlayerPrefs.GetInt("MissionComplete"));
		Click("Button_Cheat");
		Assert.Equal(26, PlayerPrefs.GetInt("MissionComplete"));
		Assert.Empty(Engine.errors);

		// The Prefs fields are checked after the reset, so 26 can only come from the stored value
		// written by the cheat.
		Engine.Reset();
		Load("main_menu");
		Assert.Equal(26, Prefs.mission_complete_value);
		Assert.Equal(2, Prefs.shadowquality_value);
		Assert.Equal(0.5f, Prefs.musicvolume_value);
		Assert.Equal(1, Prefs.task_value);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AnOlderSaveIsRaisedToThisVersionAndGetsStartingPoints()
	{
		PlayerPrefs.SetFloat("Version", 0.8f);
		Load("main_menu");
		Assert.Equal(0.877f, PlayerPrefs.GetFloat("Version"));
		Assert.Equal(5000, Prefs.available_points_value);
		Assert.Equal(1, Prefs.mission_value);
		Assert.Empty(Engine.errors);
	}
}
