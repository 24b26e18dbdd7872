using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SaveLoadTest : GameTest
{
	static Vector3[] Helpers() => Enumerable.Range(1, 3).Select(i => Find("Cam_collision_helper_" + i).transform.position).ToArray();
	static string[] AiTrains() => Object.FindObjectsOfType<DummyTrain>().Select(t => t.name + "@" + t.start_cur).OrderBy(s => s).ToArray();

	[Fact]
	public void FreePlaySavedInLevelLoadsFromMenu()
	{
		Load("main_menu");
		Click("Panel_Menu/Button_FreePlay");
		Click("Button_Prev_Task");
		Click("Button_Start_FreePlay");
		Assert.Equal("task_passenger_1", Find("Freeplay_link").GetComponent<Freeplay_link>().task);
		Engine.Frames(600);
		controls.CTRL.currentTarget = 1;
		Object.FindObjectOfType<CameraControl>().save_positions_after_collision_run();
		Click("Image_SAVE");
		Click("Panel_Save/Button_Save");
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "freeplay_save.json")));
		Vector3[] cams = Helpers();
		Assert.NotEqual(Vector3.zero, cams[1]);
		Vector3 firstWagon = Object.FindObjectOfType<CameraControl>().train_first_wagon_pos_save;
		float timeOfDay = controls.CTRL.timeOfDay;
		string[] ai = DataPersistenceManager.DPM.GetData().DummyTrains.Select(d => d.Key + "@" + d.Value.start_cur).OrderBy(s => s).ToArray();
		Assert.NotEmpty(ai);

		Load("main_menu");
		Click("Panel_Menu/Button_FreePlay");
		Click("Button_Load_FreePlay");
		Click("Panel_Load/Button_Load_Game");
		Engine.Frames(1);
		Assert.Equal("freeplay_1", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.True(controls.CTRL.loadedFromSave);
		Assert.Equal(ai, AiTrains());
		Engine.Frames(600);
		Assert.False(Find("Panel_Progress").activeSelf);
		Assert.Equal(cams, Helpers());
		Assert.Equal(firstWagon, Object.FindObjectOfType<CameraControl>().train_first_wagon_pos_save);
		Assert.Equal(1, controls.CTRL.currentTarget);
		Assert.InRange(controls.CTRL.timeOfDay, timeOfDay, timeOfDay + 1f);
	}

	[Fact]
	public void LoadWithoutSaveIsRefused()
	{
		Load("main_menu");
		Click("Panel_Menu/Button_FreePlay");
		Click("Button_Load_FreePlay");
		Click("Panel_Load/Button_Load_Game");
		Assert.Equal("main_menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Equal("", Find("Freeplay_link").GetComponent<Freeplay_link>().loadFromFile);
	}
}
