/*
 * Plays freeplay_1 through its on-screen control images, loaded either straight or from the
 * free-play menu, and checks the train, the camera, the panels and the messages after each press.
 * LoadLevel waits until the level's controls take input and Image_GO is shown. Crawl then keeps
 * the train slow by pressing GO and STOP around a target speed and brings it to a stand, so a test
 * can stop at a given block, coupling or station. C and T read controls.CTRL again on each use, so
 * they follow a change of the driven train, and the tests that need the cargo station share
 * DriveIntoTheCargoStation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// The level's controls clicked the way a player does, once the level has loaded (jobs 14-18, 24).
public class LevelControlsTest : GameTest
{
	static controls C => controls.CTRL;
	/// <summary>
	/// After the minimap's drive button T names the newly driven train, which is why a test keeps
	/// the old one in a local variable.
	/// </summary>
	static MainTrain T => controls.CTRL.train;

	// straight into the level, or started from the free-play menu
	void LoadLevel(bool fromMenu = false, int missionsComplete = 0)
	{
		// MissionComplete is saved after the menu loads but before the panel opens, so the panel
		// shows the completed missions; the free-play start then loads the level.
		if (fromMenu) { Load("main_menu"); PlayerPrefs.SetInt("MissionComplete", missionsComplete); Click("Button_FreePlay"); Click("Button_Start_FreePlay"); }
		else Load("freeplay_1");
		// Up to 600 frames for loading; C is tested first through Unity's bool conversion, so
		// while no controls object exists the condition ends before any field is read.
		for (int i = 0; i < 600 && !(C && C.keyboard_input_enabled && Find("Image_GO").activeInHierarchy); i++) Engine.Frames(1);
	}

	// taps go and stop to keep to a crawl until done, then stops
	static void Crawl(Func<bool> done, float v = 4.5f)
	{
		// At most 20000 frames. GO is pressed only when below v with the engine off, STOP only
		// when at or above v with it on, otherwise a frame passes, so the speed hovers around v
		// (4.5 by default) and no control is pressed twice in a row.
		for (int i = 0; i < 20000 && !done(); i++)
		{
			if (T.speed < v && T.engine_force_mult == 0f) Click("Image_GO");
			else if (T.speed >= v && T.engine_force_mult > 0f) Click("Image_STOP");
			else Engine.Frames(1);
		}
		// Then STOP and up to 600 frames to stand still; when done is already true at the start,
		// only this braking runs, as in DoorsOpenOnlyWhenStopped.
		Click("Image_STOP");
		for (int i = 0; i < 600 && T.speed > 0f; i++) Engine.Frames(1);
	}

	[Fact]
	public void DrivesOverTheTurnedSwitchAndTakesTheFreeTrain()
	{
		LoadLevel();
		FreeTrain free = Find("FreeTrain_cargo_1").GetComponent<FreeTrain>();
		Click("Image_SWITCH");  // the switch ahead turns to the cargo line
		Click("Image_GO");
		Engine.Frames(120);
		// 120 frames under power bring the train above 3 before Crawl holds it slow.
		Assert.True(T.speed > 3f);
		Crawl(() => T.cur == 138);
		// Stopping at block 138 with 137 as the last passed point shows that the turned switch
		// sent the train onto the cargo line.
		Assert.Equal(137, T.points_passed[T.points_passed_cur]);
		// Crawl stops once the mirror reports a touch, so the train stands against the free train,
		// ready to couple.
		Crawl(() => T.freetrainMirror.touch != null);
		Assert.Equal(0f, T.speed);
		Assert.Equal("0", Get<Text>("Text_SPEED").text);
		Click("Image_CONNECT");
		Assert.True(T.connect_status);
		// Coupling takes the free train's wagons over: the main train counts 5 and the free train
		// 0.
		Assert.Equal(5, T.Real_wagon_count);
		Assert.Equal(0, free.Real_wagon_count);
		Assert.Equal(1f, Get<Image>("Image_CONNECT_lamp").color.a);
		Crawl(() => T.station_number_cur == 3);
		Assert.Equal(3, T.station_type_cur);
		// At station 3, of type 3, uncoupling leaves the main train with 3 wagons.
		Click("Image_DISCONNECT");
		Assert.False(T.connect_status);
		Assert.Equal(3, T.Real_wagon_count);
		int inc = T.increment;
		Click("Image_REVERSE");
		// Reverse also flips the sign of increment.
		Assert.True(T.reversed && T.increment == -inc);
		Click("Image_RESTART");  // after the couplings the switch in the train's own block still turns
		Engine.Frames(30);
		Click("Image_SWITCH");
		// The crawl ends at block 138 or 8, whichever comes first; 138 shows the restarted train
		// was again routed onto the cargo line.
		Crawl(() => T.cur == 138 || T.cur == 8);
		Assert.Equal(138, T.cur);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void CamerasSwitchAndTheSlidersMoveTheView()
	{
		LoadLevel();
		Camera cam = Get<Camera>("Main Camera");
		Click("Image_CAMERA_v2");
		// One CAMERA_v2 press gives a far clip of 1000; after three presses it is 600.
		Assert.Equal(1000f, cam.farClipPlane);
		Click("Image_CAMERA_v2");
		Click("Image_CAMERA_v2");
		Assert.Equal(600f, cam.farClipPlane);
		Click("Image_CAMERA_POINT");
		Assert.Equal(1, C.camerapointcur);
		Click("Image_SETTINGS");
		// The distance slider sets the field of view at once, while the angle slider moves the
		// camera only over later frames, hence the 60 frames before the position is compared.
		Get<Slider>("Slider_CAMERA_DISTANCE").value = 30f;
		Assert.Equal(30f, cam.fieldOfView);
		Vector3 before = cam.transform.position;
		Get<Slider>("Slider_CAMERA_ANGLE").value = 60f;
		Engine.Frames(60);
		Assert.NotEqual(before, cam.transform.position);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void TrainPanelLightsSignalAndPause()
	{
		LoadLevel();
		Click("Image_SETTINGS");
		Assert.True(Find("SETTINGS_PARENT").activeInHierarchy);
		Assert.False(Find("Image_INSIDELIGHT").activeInHierarchy);  // by day
		Assert.False(Find("Image_ALL_POWER").activeInHierarchy);  // not before mission 16
		Click("Image_HEADLIGHT");
		Assert.True(T.headlight_status && Find("Image_HEADLIGHT_lamp").activeInHierarchy);
		Click("Image_HEADLIGHT");
		Assert.False(T.headlight_status || Find("Image_HEADLIGHT_lamp").activeInHierarchy);
		// Three SIGNAL presses fade the top interface to alpha 0, and a fourth brings it back to
		// 1.
		for (int i = 0; i < 3; i++) Click("Image_SIGNAL");
		Assert.Equal(0f, Get<CanvasGroup>("Panel_top_interface").alpha);
		Click("Image_SIGNAL");
		Assert.Equal(1f, Get<CanvasGroup>("Panel_top_interface").alpha);
		Click("Image_PAUSE");
		// Pause sets timeScale to 0; the second press resumes at 1 and leaves no dialog open.
		Assert.True(C.pause);
		Assert.Equal(0f, Time.timeScale);
		Click("Image_PAUSE");  // the control toggles
		Assert.False(C.pause || Find("Panel_Dialog").activeSelf);
		Assert.Equal(1f, Time.timeScale);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void MinimapFollowsTheTrainAndMessagesOpen()
	{
		LoadLevel();
		Click("Image_MAP");
		Assert.True(Find("Panel_Minimap").activeInHierarchy && Find("Camera_minimap").activeInHierarchy);
		Assert.True(Find("minimap_target").activeInHierarchy);
		Assert.Equal(new Vector3(700f, 0f, 0f), Find("minimap_target").transform.position);  // at the target station
		// Opening the map also stops time, and closing it restores 1.
		Assert.Equal(0f, Time.timeScale);
		Click("Image_FOLLOW_TRAIN");
		Engine.Frames(40);
		Assert.Equal(1f, Get<Image>("Image_FOLLOW_TRAIN_lamp").color.a);
		// After 40 frames of following, the minimap camera's x equals the head wagon's to 2
		// decimal places.
		Assert.Equal(T.wagon_pos[0].x, Find("Camera_minimap").transform.position.x, 2);
		Click("Image_SHOW_ICONS");
		// SHOW_ICONS is on at first, so one press switches it off and hides its lamp.
		Assert.False(Find("Image_SHOW_ICONS_lamp").activeInHierarchy);
		Click("Image_MAP");
		Assert.False(Find("Panel_Minimap").activeInHierarchy);
		Assert.Equal(1f, Time.timeScale);
		Click("Image_MESSAGES");
		Assert.True(Find("Panel_Messages").activeInHierarchy);
		Click("Image_MESSAGES");
		Assert.False(Find("Panel_Messages").activeInHierarchy);
		// The horn press here only has to leave the error log empty.
		Click("Image_HORN");
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ACrashPutsRepairSignsOnTheWagonsAndAMessageThatShowsTheTrain()
	{
		LoadLevel();
		Click("Image_SWITCH");  // onto the cargo line, into FreeTrain_cargo_1 at speed
		Click("Image_GO");
		// Up to 3000 frames at power into the free train, ending when train_collided is set.
		for (int i = 0; i < 3000 && !T.train_collided; i++) Engine.Frames(1);
		Transform wagon = T.wagon[0].transform;
		// One repair sign hangs on the main train's head wagon, the other on a child object of
		// FreeTrain_cargo_1.
		Assert.Equal(wagon, Find("ukazatel_1").transform.parent);
		Assert.Equal(Find("FreeTrain_cargo_1").transform, Find("ukazatel_2").transform.parent.parent);
		Click("Image_MESSAGES");
		// Message rows are named Message_ followed by their index in Messages.MES.messages, so the
		// crash row is found through the train's id.
		int k = Messages.MES.messages.FindIndex(m => m.train_id == T.train_id);
		Assert.EndsWith(LocalDictionary.dictionary["message_crash"], Get<Text>("Message_" + k + "/Text").text);
		// The row's button opens the minimap with the target arrow aimed at the crashed head
		// wagon.
		Click("Message_" + k + "/Button");
		Assert.True(Find("Panel_Minimap").activeInHierarchy);
		Assert.Equal(wagon, Get<Signal_Arrow_on_screen>("Image_TARGET_ARROW").target);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void HornSendsBackTheAITrainStandingAhead()
	{
		LoadLevel(true);  // hard, as the menu starts: the AI trains run
		FreeTrain ai = Find("dummy_passenger_1(Clone)_1").GetComponent<FreeTrain>();
		// Waits, for up to 3000 frames, until the AI train is past x 100 and has stopped.
		for (int i = 0; i < 3000 && (ai.pos.x < 100f || ai.speed > 0f); i++) Engine.Frames(1);  // it comes up behind the main train and waits
		Click("Image_REVERSE");
		Engine.Frames(120);
		// After the reverse the AI train still keeps increment 1; only the horn turns it to -1 and
		// moves it back below x 100.
		Assert.Equal(1, ai.increment);
		Click("Image_HORN");
		Engine.Frames(300);
		Assert.Equal(-1, ai.increment);
		Assert.True(ai.pos.x < 100f);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ATappedWagonOnTheMinimapMakesItsTaskCurrent()
	{
		LoadLevel(true);  // the cargo task: couple FreeTrain_cargo_1, then bring its wagons to the cargo station
		Assert.Equal(0, C.currentTarget);
		Click("Image_MAP");
		// Tapping a wagon of FreeTrain_cargo_1 on the open map offers to activate its task;
		// confirming makes target 1 current and closes the map.
		Engine.Tap(Find("FreeTrain_cargo_1/wagon_2"));
		Engine.Frames(1);
		Assert.Equal(LocalDictionary.dictionary["activate_task"], Get<Text>("Button_Minimap/Text").text);
		Click("Button_Minimap");
		Assert.Equal(1, C.currentTarget);
		Assert.False(Find("Panel_Minimap").activeInHierarchy);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void QuickRestartPutsTheTrainBack()
	{
		LoadLevel();
		int start = T.cur;
		Click("Image_GO");
		Engine.Frames(600);
		Assert.NotEqual(start, T.cur);
		Click("Image_RESTART");
		Engine.Frames(30);
		// After 30 frames Restart has put the train back on its start block with speed and engine
		// force at 0 and the level timer below 1.
		Assert.Equal((start, 0f, 0f), (T.cur, T.speed, T.engine_force_mult));
		Assert.True(C.timer < 1f);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AllPowerTakesTheAddedLocomotive()
	{
		// With 16 missions complete the ALL_POWER control is available; on a plain load it stays
		// hidden.
		LoadLevel(true, missionsComplete: 16);
		DriveIntoTheCargoStation();
		Click("Image_ADD_TRAIN");
		// Three Next_Train presses select the shunter in the add-train list, and Button_1 accepts
		// the offer.
		for (int i = 0; i < 3; i++) Click("Button_Next_Train");
		Click("Button_Add_Train");
		Click("Button_1");
		Engine.Frames(2);
		// The shunter stands ahead, so crawling to the touch and connecting joins it to the cargo
		// train before ALL_POWER is switched on.
		Crawl(() => T.freetrainMirror.touch != null);
		Click("Image_CONNECT");
		Click("Image_SETTINGS");
		Click("Image_ALL_POWER");
		Engine.Frames(5);
		Assert.True(T.all_power_status && Find("Image_ALL_POWER_lamp").activeInHierarchy);
		// After coupling realMainTrainCount is 1, and once GO is pressed engine_force_ext turns
		// positive.
		Assert.Equal(1, C.realMainTrainCount);
		AudioSource second = Get<AudioSource>("main_train_sound_secondary");  // the added shunter sounds beside the cargo train
		Assert.True(second.isPlaying && second.clip.name == "engine_shunter_1");
		Click("Image_GO");
		Engine.Frames(10);
		Assert.True(T.engine_force_ext > 0f);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void DoorsOpenOnlyWhenStopped()
	{
		LoadLevel();
		Click("Image_GO");
		Engine.Frames(120);
		// Pressed at speed, OPEN_DOOR does nothing: 150 frames later the doors neither opened nor
		// began to move.
		Click("Image_OPEN_DOOR");
		Engine.Frames(150);
		Assert.False(T.doors_status || T.doors_moving);
		Crawl(() => true);  // brake to a stand
		Click("Image_OPEN_DOOR");
		Engine.Frames(150);
		Assert.True(T.doors_status);
		Assert.Equal(1f, Get<Image>("Image_OPEN_DOOR_lamp").color.a);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AddTrainRefusedAwayFromACargoStation()
	{
		LoadLevel();
		Click("Image_ADD_TRAIN");
		// Away from a cargo station the panel stays closed and the screen message gives the
		// cargo-station requirement instead.
		Assert.False(Find("Panel_Add_Train").activeInHierarchy);
		Assert.Equal(LocalDictionary.dictionary["message_cargostationfunc"], Get<Text>("Text_SCREEN_MESSAGE").text);
		Assert.Empty(Engine.errors);
	}

	// the train taken at the cargo line stops with its head just inside the cargo station
	void DriveIntoTheCargoStation()
	{
		// The route of DrivesOverTheTurnedSwitchAndTakesTheFreeTrain: turn the switch, couple
		// FreeTrain_cargo_1, then crawl to station 3.
		Click("Image_SWITCH");
		Crawl(() => T.freetrainMirror.touch != null);
		Click("Image_CONNECT");
		Crawl(() => T.station_number_cur == 3);
	}

	[Fact]
	public void AddsATrainAtTheCargoStationByRewardedAd()
	{
		LoadLevel(true);
		DriveIntoTheCargoStation();
		Click("Image_ADD_TRAIN");
		Assert.True(Find("Panel_Add_Train").activeInHierarchy);
		// The panel has already built its first list entry as addedTrainFromJSONGameobject before
		// anything is bought, and that train measures over 70.
		Assert.True(C.addedTrainFromJSONGameobject.GetComponent<FreeTrain>().calculate_train_length() > 70f);  // the first train of the list
		Click("Button_Add_Train");
		// Without enough points the offer falls back to an ad: the message says so and the first
		// button is labelled as the ad.
		Assert.Equal(LocalDictionary.dictionary["add_train_points_not_enough"], Get<Text>("Text_Message").text);
		Assert.Equal(LocalDictionary.dictionary["ad"], Get<Text>("Text_btn1").text);
		// Button_1 places the train within two frames, recorded as the single entry of
		// addedTrainsDictionary, and closes the panel.
		Click("Button_1");
		Engine.Frames(2);
		Assert.Single(C.addedTrainsDictionary);
		Assert.False(Find("Panel_Add_Train").activeInHierarchy);
		Click("Image_ADD_TRAIN");  // the added train stands ahead now
		Click("Button_Add_Train");
		// The second add is refused before any dialog opens, with the not-enough-space screen
		// message.
		Assert.False(Find("Panel_Dialog").activeInHierarchy);
		Assert.Equal(LocalDictionary.dictionary["message_notenoughspace"], Get<Text>("Text_SCREEN_MESSAGE").text);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void WagonsAddedAndRemovedInThePanel()
	{
		LoadLevel(true);
		DriveIntoTheCargoStation();
		Click("Image_ADD_TRAIN");
		for (int i = 0; i < 4; i++) Click("Button_Next_Train");  // the wagon set
		Click("Button_Add_Wagon");
		Click("Button_Add_Wagon");
		// The count starts at 1: two adds show 3 and one remove shows 2, equal to the preview
		// train's Real_wagon_count.
		Assert.Equal("3", Get<Text>("Text_WAGON_COUNT").text);
		Click("Button_Remove_Wagon");
		Assert.Equal("2", Get<Text>("Text_WAGON_COUNT").text);
		Assert.Equal(2, C.addedTrainFromJSONGameobject.GetComponent<FreeTrain>().Real_wagon_count);
		Click("Button_Prev_Train");
		// Stepping back to a locomotive entry hides both wagon buttons.
		Assert.False(Find("Button_Add_Wagon").activeInHierarchy || Find("Button_Remove_Wagon").activeInHierarchy);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AnAddedTrainTappedOnTheMinimapIsRemovedOrDriven()
	{
		LoadLevel(true);
		DriveIntoTheCargoStation();
		// Kept so the old train can be checked after T has moved to the driven one.
		MainTrain cargo = T;
		Click("Image_ADD_TRAIN");
		for (int i = 0; i < 4; i++) Click("Button_Next_Train");  // the wagon set, by rewarded ad
		Click("Button_Add_Train");
		Click("Button_1");
		Engine.Frames(2);
		// An added train is named after its source with _custom_000 appended.
		GameObject set = Find("FreeTrain_cargo_wagons_custom_000");
		// The wagon id is read before removal, to check afterwards that its wagon_tc_dictionary
		// entry is gone.
		int wagon = set.GetComponentInChildren<TrainCollisionMain>().wagon_id;
		Click("Image_MAP");
		Engine.Tap(Find("FreeTrain_cargo_wagons_custom_000/wagon_1"));
		Engine.Frames(1);
		Assert.False(Find("Button_Minimap_2").activeInHierarchy);  // no locomotive
		Assert.Equal(LocalDictionary.dictionary["remove_train"], Get<Text>("Button_Minimap_3/Text").text);
		Click("Button_Minimap_3");
		// A destroyed GameObject converts to false in Unity, so set fails this check unless the
		// removal destroyed it.
		Assert.False(set || C.wagon_tc_dictionary.ContainsKey(wagon) || C.addedTrainsDictionary.Count > 0);
		Click("Image_ADD_TRAIN");  // room again ahead: the shunter
		Click("Button_Prev_Train");
		Click("Button_Add_Train");
		Click("Button_1");
		Engine.Frames(2);
		Click("Image_MAP");
		Engine.Tap(Find("train_shunter_1_custom_000/wagon_1"));
		Engine.Frames(1);
		Assert.Equal(LocalDictionary.dictionary["drive_train"], Get<Text>("Button_Minimap_2/Text").text);
		// Drive moves controls.CTRL.train to the shunter, so T now names it, and after GO only it
		// moves while the cargo train stays at 0.
		Click("Button_Minimap_2");
		Assert.Equal("train_shunter_1_custom_000", T.name);
		Click("Image_GO");
		Engine.Frames(120);
		Assert.True(T.speed > 1f && cargo.speed == 0f);
		Assert.Empty(Engine.errors);
	}
}
