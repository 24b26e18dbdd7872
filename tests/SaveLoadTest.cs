/*
 * Plays a free hunt level to a crash or to a coupled cargo train, saves it from the level, reloads
 * it through the menu's load panel and compares the restored level with snapshots taken before
 * saving. The static helpers turn wagons, tasks, camera helpers and AI trains into strings,
 * vectors and dictionaries so whole states compare with Assert.Equal. FreeHuntTask needs the menu
 * loaded, and SaveAndLoadFromMenu needs a running level. The last test checks that loading with no
 * save file stays in the menu.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// Free hunt played, saved from the level and loaded from the menu.
public class SaveLoadTest : GameTest
{
	/// <summary>
	/// C and T are shorthand for the controls singleton and its main train.
	/// </summary>
	static controls C => controls.CTRL;
	static MainTrain T => controls.CTRL.train;
	/// <summary>
	/// Positions of the three camera collision helpers, suffixed 1 to 3.
	/// </summary>
	static Vector3[] Helpers() => Enumerable.Range(1, 3).Select(i => Find("Cam_collision_helper_" + i).transform.position).ToArray();
	/// <summary>
	/// Each AI train as name@start_cur, sorted so the comparison does not depend on the order
	/// FindObjectsOfType returns.
	/// </summary>
	static string[] AiTrains() => Object.FindObjectsOfType<DummyTrain>().Select(t => t.name + "@" + t.start_cur).OrderBy(s => s).ToArray();

	// every wagon but the AI trains': the train it runs in, its place there, crashed or not, where it stands
	static Dictionary<string, string> Wagons() => Object.FindObjectsOfType<TrainCollisionMain>().Where(w => w.dt == null).ToDictionary(
		w => w.transform.parent.name + "/" + w.name, w => w.ftcur.name + "#" + w.index + (w.collided ? " crashed " : " ") + w.transform.position.x.ToString("F1") + "," + w.transform.position.z.ToString("F1"));

	/// <summary>
	/// The current target index followed by the first three targets as
	/// type/station/path/object/wagons; a missing object or wagon list becomes an empty field
	/// instead of a null access.
	/// </summary>
	static string Tasks() => C.currentTarget + ": " + string.Join(", ", C.targets.Take(3).Select(t => t.type + "/" + t.station + "/" + t.path + "/" + (t.gameobject ? t.gameobject.name : "")
		+ "/" + (t.wagons_tc == null ? "" : string.Join("+", t.wagons_tc.Select(w => w.transform.parent.name + "/" + w.name)))));

	static void FreeHuntTask(string kind)
	{
		Click("Panel_Menu/Button_FreePlay");
		while (Find("Button_Next_Task").activeInHierarchy) Click("Button_Next_Task");
		Click("Button_Start_FreePlay");
		// 600 frames for the level to load and start before the messages panel is opened.
		Engine.Frames(600);
		Click("Image_MESSAGES");
		Click("Panel_Messages/Button_New_Task");
		// kind is a button of the new-task panel; the generated task becomes target 1.
		Click(kind);
		Engine.Frames(300);
		Assert.Equal(1, C.currentTarget);
	}

	// the AI trains as saved
	string[] SaveAndLoadFromMenu()
	{
		Click("Image_SAVE");
		Click("Panel_Save/Button_Save");
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "freeplay_save.json")));
		// Read right after saving and before the scene changes, so the list reflects what was
		// written.
		string[] ai = DataPersistenceManager.DPM.GetData().DummyTrains.Select(d => d.Key + "@" + d.Value.start_cur).OrderBy(s => s).ToArray();
		Assert.NotEmpty(ai);
		Load("main_menu");
		Click("Panel_Menu/Button_FreePlay");
		Click("Button_Load_FreePlay");
		Click("Panel_Load/Button_Load_Game");
		// One frame lets the scene switch happen.
		Engine.Frames(1);
		Assert.Equal("freeplay_1", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.True(C.loadedFromSave);
		return ai;
	}

	[Fact]
	public void CrashedTrainWithItsTaskLoadsFromMenu()
	{
		Load("main_menu");
		FreeHuntTask("Button_1_v2");  // a passenger task
		Click("Image_SWITCH");
		Click("Image_GO");
		Engine.Frames(1200);  // at speed into FreeTrain_cargo_1
		Assert.True(T.train_collided);
		Dictionary<string, string> wagons = Wagons();
		Assert.Contains(" crashed ", wagons["FreeTrain_cargo_1/wagon_1"]);
		string tasks = Tasks();
		Vector3[] cams = Helpers();
		float timeOfDay = C.timeOfDay;

		// The AI trains found after loading must match the saved list exactly.
		Assert.Equal(SaveAndLoadFromMenu(), AiTrains());
		Engine.Frames(600);
		// After 600 frames the progress panel must be closed.
		Assert.False(Find("Panel_Progress").activeSelf);
		Assert.True(T.train_collided);
		Assert.Equal(wagons, Wagons());
		Assert.Equal(tasks, Tasks());
		Assert.Equal(cams, Helpers());
		// Time of day may move on by up to one unit while loading, hence a range.
		Assert.InRange(C.timeOfDay, timeOfDay, timeOfDay + 1f);
		Click("Image_GO");
		Engine.Frames(120);
		// A crashed train must not move when GO is pressed after loading.
		Assert.Equal(0f, T.speed);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void TrainWithTheTakenWagonsLoadsFromMenuAndGoesOnWithTheTask()
	{
		Load("main_menu");
		FreeHuntTask("Button_2_v2");  // a cargo task: FreeTrain_cargo_1 to the cargo station
		Click("Image_SWITCH");
		for (int i = 0; i < 3000 && T.freetrainMirror.touch == null; i++)  // at walking pace up to it
		{
			// Below 4 GO, at 4 or more STOP, checked every 10 frames; the loop ends on the
			// mirror's touch or after 3000 rounds.
			Click(T.speed < 4f ? "Image_GO" : "Image_STOP");
			Engine.Frames(10);
		}
		Click("Image_STOP");
		Engine.Frames(120);
		Click("Image_CONNECT");
		// Coupling completes target 1 and moves on to target 2.
		Assert.Equal(2, C.currentTarget);
		Dictionary<string, string> wagons = Wagons();
		string tasks = Tasks();

		SaveAndLoadFromMenu();
		Engine.Frames(600);
		Assert.True(T.connect_status);
		Assert.Equal(wagons, Wagons());
		Assert.Equal(tasks, Tasks());
		// After loading, the periodic target check must run again so the task can be finished.
		Assert.True(C.check_target_pereodicaly_running);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void LoadWithoutSaveIsRefused()
	{
		Load("main_menu");
		Click("Panel_Menu/Button_FreePlay");
		Click("Button_Load_FreePlay");
		Click("Panel_Load/Button_Load_Game");
		// Without a save file the scene stays and the link's loadFromFile remains empty.
		Assert.Equal("main_menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Equal("", Find("Freeplay_link").GetComponent<Freeplay_link>().loadFromFile);
	}
}
