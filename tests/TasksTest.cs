/*
 * Plays tasks and missions from the main menu by pressing the level's on-screen buttons and
 * running frames, then checks targets, scores, PlayerPrefs and dialogs. Start loads the menu,
 * picks free play or missions and waits until keyboard input is enabled. Drive, Crawl and
 * PushAndUncouple steer the main train by toggling GO and STOP from its speed, and Doors presses
 * the door button and waits. StartMission2 and StartYard first press the skip button in the
 * missions menu. Every test ends by asserting that the engine logged no errors.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// Tasks played from the menu by driving with the level's buttons (jobs 19-23).
public class TasksTest : GameTest
{
	static controls C => controls.CTRL;
	static MainTrain T => controls.CTRL.train;

	/// <summary>
	/// For a mission it opens the missions menu, runs menu, then starts; for free play it clicks
	/// taskButton until it hides, reaching one end of the task list, runs menu, then starts. The
	/// default Prev_Task lands on the first task, Next_Task on the last.
	/// </summary>
	void Start(bool mission, string taskButton = "Button_Prev_Task", System.Action menu = null)
	{
		Load("main_menu");
		if (mission) { Click("Button_Missions"); menu?.Invoke(); Click("Panel_Mission_Menu/Button_Start"); }
		else
		{
			Click("Button_FreePlay");
			while (Find(taskButton).activeInHierarchy) Click(taskButton);
			menu?.Invoke();
			Click("Button_Start_FreePlay");
		}
		// Waits up to 600 frames; C && guards the frames before the controls singleton exists.
		for (int i = 0; i < 600 && !(C && C.keyboard_input_enabled); i++) Engine.Frames(1);
		// Five more frames after input is enabled before the test starts pressing buttons.
		Engine.Frames(5);
	}

	// go, and stop in the middle of the station (or keep under max speed)
	static void Drive(int station, float max = 1000f)
	{
		PathAnalizer pa = PathAnalizer.PA;
		// The target point is the midpoint of the two points that bound the station; station
		// numbers start at 1, hence station - 1.
		Vector3 mid = (pa.points[pa.stations[station - 1][0]] + pa.points[pa.stations[station - 1][1]]) * 0.5f;
		// Ends when the train stands at that station with the engine off, or after 36000 rounds
		// (60 * 600).
		for (int i = 0; i < 60 * 600 && !(T.speed == 0f && T.station_number_cur == station && T.engine_force_mult == 0f); i++)
		{
			float d = Vector3.Distance(T.pos, mid);
			// Go while the distance exceeds the braking estimate v*v/2.6 plus 20, unless already
			// in the station within 60, and while under max. Example: at speed 13, 169/2.6 = 65,
			// so the train keeps going only beyond 85 from the middle.
			bool go = d > T.speed * T.speed / 2.6f + 20f && !(T.station_number_cur == station && d < 60f) && T.speed < max;
			// A button is clicked only when the engine state must change; otherwise one frame
			// passes, so each round either toggles or advances time.
			if (go && T.engine_force_mult == 0f) Click("Image_GO");
			else if (!go && T.engine_force_mult > 0f) Click("Image_STOP");
			else Engine.Frames(1);
		}
	}

	/// <summary>
	/// Presses the door button and waits the given seconds at 60 frames each.
	/// </summary>
	static void Doors(int seconds) { Click("Image_OPEN_DOOR"); Engine.Frames(60 * seconds); }

	[Fact]
	public void FreeHuntGeneratesPassengerAndCargoTasks()
	{
		Start(false, "Button_Next_Task");
		Assert.True(C.free_hunt_mode);
		Click("Image_MESSAGES");
		Click("Panel_Messages/Button_New_Task");
		Click("Button_1_v2");
		Engine.Frames(60);
		Assert.Equal(1, C.currentTarget);
		// Targets 1 and 2 are both passenger stops (type 0) at different stations.
		Assert.True(C.targets[1].type == 0 && C.targets[2].type == 0 && C.targets[1].station != C.targets[2].station);
		Assert.False(C.messagesPanel.activeSelf);
		Assert.Contains(LocalDictionary.dictionary["task_is_generated"], Messages.MES.messages.Select(m => m.text));
		Click("Image_MESSAGES");
		Click("Panel_Messages/Button_New_Task");
		Assert.False(Find("Button_3_v2").activeSelf);  // no sorting task without a sorting hill
		Click("Button_2_v2");
		Engine.Frames(300);
		// The cargo task: target 1, type 2, names the free cargo train; target 2, type 1, is a
		// station whose first point has station type 3.
		Assert.Equal(2, C.targets[1].type);
		Assert.Equal("FreeTrain_cargo_1", C.targets[1].gameobject.name);
		Assert.True(C.targets[2].type == 1 && PathAnalizer.PA.station_type[PathAnalizer.PA.stations[C.targets[2].station - 1][0]][0] == 3);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void PassengerTaskCompletesWithDoorsOpenAtTheTargetStation()
	{
		Start(false);
		Assert.Equal(1, C.targets[0].station);
		Drive(2);  // past the target: doors at another station load nobody
		Doors(6);
		// No score and the target index unchanged.
		Assert.Equal(0, C.score_add);
		Assert.Equal(0, C.currentTarget);
		// Start reloads the menu, so the second run begins from a zero score.
		Start(false);
		Drive(1);
		Doors(6);
		// 500 for the passenger task; the score text is padded to five digits.
		Assert.Equal(500, C.score_add);
		Assert.Equal(1, C.currentTarget);
		Assert.Equal("00500", Get<Text>("Text_SCORE").text);
		Assert.Empty(Engine.errors);
	}

	// at walking pace until done
	static void Crawl(System.Func<bool> done)
	{
		// At most 18000 rounds with the same toggle rule at speed 4; then STOP and 480 frames to
		// come to rest.
		for (int i = 0; i < 60 * 300 && !done(); i++)
		{
			if (T.speed < 4f && T.engine_force_mult == 0f) Click("Image_GO");
			else if (T.speed >= 4f && T.engine_force_mult > 0f) Click("Image_STOP");
			else Engine.Frames(1);
		}
		Click("Image_STOP");
		Engine.Frames(60 * 8);
	}

	[Fact]
	public void CargoTaskFormsTheTrainAndLeavesItsWagonsAtTheStation()
	{
		// Prev_Task to the first task, then one Next_Task, selects the second task, a cargo task
		// (type 2).
		Start(false, "Button_Prev_Task", () => Click("Button_Next_Task"));
		Assert.Equal(2, C.targets[0].type);
		Click("Image_SWITCH");  // onto the siding of the free train
		Crawl(() => T.freetrainMirror.touch != null);
		Click("Image_CONNECT");
		Assert.Equal(1, C.currentTarget);
		// Coupling pays 200 and moves to target 1.
		Assert.Equal(200, C.score_add);
		// Uncouples once T.cur reaches 146.
		Crawl(() => T.cur >= 146);
		Click("Image_DISCONNECT");
		Engine.Frames(60 * 3);
		// Leaving the wagons adds 500, for 700 in all, and returns currentTarget to 0.
		Assert.Equal(700, C.score_add);
		Assert.Equal(0, C.currentTarget);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void DoorsOpenedTwiceAtTheStationLoadOnce()
	{
		Start(true);
		Click("Image_GO");
		while (T.cur < 8) Engine.Frames(1);
		Crawl(() => T.station_number_cur == 1);  // the tail still outside the station: nobody boards
		Doors(6);
		Assert.Equal(0, C.score_add);
		Doors(3);
		Crawl(() => T.points_passed[T.sec_point] > 10);
		Doors(6);
		// Only the later opening pays 500, and one target does not finish the mission.
		Assert.Equal(500, C.score_add);
		Assert.Equal(1, C.currentTarget);
		Assert.False(C.missionProgress.mission_complete);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void FreeHuntPaysForAStopAtAPassengerStation()
	{
		Start(false, "Button_Next_Task");
		Drive(1);
		Doors(6);
		// In free hunt a stop at a passenger station pays 500 while currentTarget stays 0.
		Assert.Equal(500, C.score_add);
		Assert.Equal(0, C.currentTarget);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AITrainTakesNoStationPathHeldByTheMainTrain()
	{
		Start(false);
		Drive(1);
		// While the main train stands in station 1, the block of its station path holds its
		// train_id.
		Assert.Equal(T.train_id, PathAnalizer.PA.blocks[PathAnalizer.PA.get_station_path_block(1, 1)]);
		// The AI train that uses passenger stations (station_type_to_use 1).
		DummyTrain ai = Object.FindObjectsOfType<DummyTrain>().First(d => d.station_type_to_use == 1);
		Engine.Frames(60 * 20);  // the AI passenger train comes up behind into the station
		Click("Image_GO");
		Engine.Frames(60 * 60);
		Assert.True(ai.GetComponent<FreeTrain>().cur > 18);  // it ran through without a stop
		// No station stop was counted for it.
		Assert.Equal(0, ai.station_stops_count);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void MissionCompletesOnTimeAndFailsWhenLate()
	{
		Start(true);
		Assert.True(Get<Image>("Image_GO_HL").color.a > 0f);  // the help shows what to press
		Drive(1);
		Doors(6);
		while (C.timer < 95f) Engine.Frames(60);  // departure not before its time
		Doors(3);
		Drive(2);
		Doors(6);
		Assert.True(C.dialog_panel.activeSelf && C.missionProgress.mission_complete);
		// The dialog shows the message, a newline and the five-digit score.
		Assert.Equal(LocalDictionary.dictionary["mission_complete"] + "\n01000", C.dialog_text.text);
		// The score is saved under mission_1 and MissionComplete becomes 1.
		Assert.Equal(1000, PlayerPrefs.GetInt("mission_1"));
		Assert.Equal(1, PlayerPrefs.GetInt("MissionComplete"));
		Click("Button_2");  // restart
		Assert.False(C.missionProgress.mission_complete);
		Assert.Equal("01000", Get<Text>("Text_BEST").text);  // the best score is kept
		Engine.Frames(60 * 100);  // not at the first station in time
		Assert.True(C.mission_failed);
		Assert.Equal(LocalDictionary.dictionary["mission_failed"], C.dialog_text.text);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void MissionFailsWhenLeavingBeforeDepartureTime()
	{
		Start(true);
		Drive(1);
		Doors(6);
		Doors(3);
		// Leaving right after the second door press, before the departure time, fails within 3
		// seconds.
		Click("Image_GO");
		Engine.Frames(60 * 3);
		Assert.True(C.mission_failed);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void SpeedLimitSignAndFineOnlyAboveTheLimit()
	{
		// fines sets the options of the free play menu: speed limit option 1 and the speeding
		// penalty on.
		System.Action fines = () =>
		{
			Click("Button_Options_FreePlay");
			Get<Dropdown>("Dropdown_Passenger_Speedlimit").value = 1;
			Get<Toggle>("Toggle_Speeding_Penalty").isOn = true;
			Click("Button_Close_Options");
		};
		Start(false, "Button_Prev_Task", fines);
		// A max of 30 keeps the train under the limit, so no penalty is taken.
		Drive(2, 30f);  // under the limit through the station
		Assert.Equal(0, C.score_add);
		Start(false, "Button_Prev_Task", () => { Click("Button_Next_Task"); fines(); });  // the cargo task's faster train, through the station at full power
		Click("Image_GO");
		while (T.speed_limit_in_block_cur == -1) Engine.Frames(1);
		Engine.Frames(60);
		Assert.True(Find("Image_SPEED_LIMIT").activeInHierarchy);
		Assert.Equal("60", Get<Text>("Text_SPEED_LIMIT_TEXT").text);
		// Up to 1800 frames until the block limit becomes 50, then one frame for the sign to
		// update.
		for (int i = 0; i < 60 * 30 && T.speed_limit_in_block_cur != 50; i++) Engine.Frames(1);
		Engine.Frames(1);
		Assert.Equal("90", Get<Text>("Text_SPEED_LIMIT_TEXT").text);  // past the station: the options' approach limit
		// 30 more seconds at full power must bring a speeding message and a negative score.
		Engine.Frames(60 * 30);
		Assert.Contains(LocalDictionary.dictionary["message_speeding"], Messages.MES.messages.Select(m => m.text));
		Assert.True(int.Parse(Get<Text>("Text_SPEED").text) > 60);  // the speedometer reads in the sign's units
		Assert.True(C.score_add < 0);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void TimeOfDayAdvancesAndWeatherChangesLight()
	{
		// Random time of day and weather set in the free play menu.
		Start(false, "Button_Prev_Task", () => { Click("Button_TimeOfDay_Random"); Click("Button_Weather"); });
		Light sun = Get<Light>("Directional Light");
		float day = C.timeOfDay, intensity = sun.intensity;
		Engine.Frames(60 * 60);
		Assert.NotEqual(day, C.timeOfDay);
		Assert.NotEqual(intensity, sun.intensity);
		// The house's emission red must match the time-of-day lightness multiplier within 0.06.
		Assert.InRange(Mathf.Abs(Get<Renderer>("house_1").sharedMaterial.GetColor("_Emission").r - C.TimeOfDayLightnessMultiplier), 0f, 0.06f);
		Assert.True(C.sediment);  // rain, with lightning and thunder
		System.Func<bool> thunder = () => C.audiomanager.GetComponentsInChildren<AudioSource>(true).Any(s => s.clip != null && s.clip.name.StartsWith("thunder"));
		// Polls once a second for up to 600 seconds for a thunder clip on any audio source,
		// inactive ones included.
		for (int i = 0; i < 600 && !thunder(); i++) Engine.Frames(60);
		Assert.True(thunder());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void LeavingFromThePauseSavesTheBestScoreAndPoints()
	{
		Start(false);
		Drive(1);
		Doors(6);  // in the first minute: no points yet
		Assert.Equal(0, PlayerPrefs.GetInt("Available_Points"));
		while (C.timer < 60f) Engine.Frames(60);
		Click("Image_PAUSE");
		Click("Button_1");  // menu
		// Leaving through the pause menu after the first minute saves the 500 points.
		Assert.Equal(500, PlayerPrefs.GetInt("Available_Points"));
		Start(false);
		// The best score is shown on the next start of the task.
		Assert.Equal("00500", Get<Text>("Text_BEST").text);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void PointsOfATaskAreSaved()
	{
		Start(false);
		Engine.Frames(60 * 60);  // a task done in the first minute gives no points yet
		Drive(1);
		Doors(6);
		Assert.Equal(500, PlayerPrefs.GetInt("Available_Points"));
		Assert.Empty(Engine.errors);
	}

	// mission 2: the free train with a broken-wheel wagon is taken to station 2, then the train is prepared there
	void StartMission2()
	{
		// The skip button in the missions menu leads to mission 2, as the level name asserted next
		// shows.
		Start(true, menu: () => Click("Button_Skip_test"));
		Assert.Equal("mission_2", C.Full_level_name);
		Click("Image_SWITCH");  // onto the siding of the free train
		Crawl(() => T.freetrainMirror.touch != null);
		Click("Image_CONNECT");
		Engine.Frames(120);
		// The coupled train now holds the broken-wheel wagon, and the sign shows its limit of 70.
		Assert.True(T.contains_broken_wheels_wagon);
		Assert.True(Find("Image_SPEED_LIMIT").activeInHierarchy);
		Assert.Equal("70", Get<Text>("Text_SPEED_LIMIT_TEXT").text);
	}

	[Fact]
	public void Mission2PreparesTheTrainAtTheStation()
	{
		StartMission2();
		// A max of 40 keeps the train under that limit.
		Drive(2, 40f);
		Click("Image_DISCONNECT");
		Engine.Frames(60 * 4);
		Assert.Equal(2, C.currentTarget);  // wagons left (type 1), train stopped at the station (type 5): now prepare the train
		Assert.True(C.minimap_enabled);  // the wagons shown on the map
		Assert.True(C.minimapFreetrainDisplayTarget[0].activeSelf);
		Click("Image_MAP");  // closed: the game runs on
		// With the wagons left behind the speed limit sign is gone.
		Assert.False(Find("Image_SPEED_LIMIT").activeInHierarchy);
		Crawl(() => T.freetrainMirror.touch != null);
		Click("Image_CONNECT");
		// Reverse after coupling, then crawl until every wagon of the main train is on station 2.
		Click("Image_REVERSE");
		Crawl(() => PathAnalizer.PA.check_wagons_of_maintrain_is_on_station(2));
		Engine.Frames(60 * 3);
		Assert.True(C.missionProgress.mission_complete);
		Assert.Equal(2, PlayerPrefs.GetInt("MissionComplete"));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void BrokenWheelsBreakDownAboveTheirLimitAndStayAfterRestart()
	{
		StartMission2();
		Click("Image_GO");  // full speed: above the limit of the broken wheels
		// Checked once a second for up to 90 seconds.
		for (int i = 0; i < 90 && !C.mission_failed; i++) Engine.Frames(60);
		Assert.True(C.mission_failed);
		// Either a crash or zero engine force counts as the breakdown.
		Assert.True(T.train_collided || T.engine_force_cur == 0f);
		Click("Button_2");  // restart
		// After restart wagon_2 of the cargo train still has broken_wheels set.
		Assert.True(Find("FreeTrain_cargo_1/wagon_2").GetComponent<TrainCollisionMain>().broken_wheels);
		Assert.Empty(Engine.errors);
	}

	// at pace until done, then uncouple while moving and stop
	static void PushAndUncouple(System.Func<bool> done)
	{
		// The Crawl rule at speed 10; once done, DISCONNECT comes before STOP so the cut is
		// released while moving, then 1200 frames to settle.
		for (int i = 0; i < 60 * 300 && !done(); i++)
		{
			if (T.speed < 10f && T.engine_force_mult == 0f) Click("Image_GO");
			else if (T.speed >= 10f && T.engine_force_mult > 0f) Click("Image_STOP");
			else Engine.Frames(1);
		}
		Click("Image_DISCONNECT");
		Click("Image_STOP");
		Engine.Frames(60 * 20);
	}

	// the Northern Yard opens with mission 1
	void StartYard(int task)
	{
		Load("main_menu");
		Click("Button_Missions");
		// Skip the test in the missions menu and go back before opening free play.
		Click("Button_Skip_test");
		Click("Button_Back");
		Click("Button_FreePlay");
		Click("Button_Next_FreePlay");
		while (Find("Button_Prev_Task").activeInHierarchy) Click("Button_Prev_Task");
		for (int i = 0; i < task; i++) Click("Button_Next_Task");
		Click("Button_Start_FreePlay");
		// The same wait for keyboard input as in Start.
		for (int i = 0; i < 600 && !(C && C.keyboard_input_enabled); i++) Engine.Frames(1);
		Engine.Frames(5);
	}

	[Fact]
	public void FreeHuntOnTheYardGeneratesASortingTask()
	{
		StartYard(2);
		Assert.True(C.free_hunt_mode);
		Click("Image_MESSAGES");
		Click("Panel_Messages/Button_New_Task");
		// On the yard the third task button offers sorting.
		Assert.Equal("Sorting task", Get<Text>("Text_btn3_v2").text);
		Click("Button_3_v2");
		Engine.Frames(60 * 3);
		Assert.Equal(1, C.currentTarget);
		// Target 1 is a type 2 train to couple, target 2 the sorting (type 10).
		Assert.Equal((2, 10), (C.targets[1].type, C.targets[2].type));
		Assert.Equal("FreeTrain_mixed", C.targets[1].gameobject.name);  // the yard train has too few type changes to need it
		Assert.Contains(LocalDictionary.dictionary["task_is_generated"], Messages.MES.messages.Select(m => m.text));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void SortingTaskSendsTheCutsOverTheHumpToThePathsOfTheirTypes()
	{
		StartYard(1);
		// The chosen task is the yard's sorting level.
		Assert.StartsWith("freeplay_2_task_sorting_2_", C.Full_level_name);
		Assert.True(C.level_with_sorting_hill && braker.BR != null);
		Crawl(() => T.freetrainMirror.touch != null);
		Click("Image_CONNECT");
		// After coupling the current target is the sorting, type 10.
		Assert.Equal(10, C.targets[C.currentTarget].type);  // train formed: now sort it
		// Each push runs until cur is at least 23 at speed 9 or more, then uncouples; after the
		// first cut the mission is not yet complete.
		PushAndUncouple(() => T.cur >= 23 && T.speed >= 9f);
		Assert.False(C.missionProgress.mission_complete);
		PushAndUncouple(() => T.cur >= 23 && T.speed >= 9f);
		FreeTrain[] cuts = { Find("FreeTrain_yard/wagon_1").GetComponent<TrainCollisionMain>().ftcur, Find("FreeTrain_yard/wagon_3").GetComponent<TrainCollisionMain>().ftcur };
		// wagon_1's cut ends on station 2 path 1, wagon_3's on station 2 path 2.
		Assert.Equal((2, 1, 2, 2), (cuts[0].station_number_cur, cuts[0].station_path_number_cur, cuts[1].station_number_cur, cuts[1].station_path_number_cur));
		Assert.True(C.missionProgress.mission_complete);
		// The finished sorting shows a score of 700.
		Assert.Equal(LocalDictionary.dictionary["mission_complete"] + "\n00700", C.dialog_text.text);
		Assert.Empty(Engine.errors);
	}
}
