/*
 * Starts freeplay_1 and mission_1 either straight by scene with a saved difficulty or through the
 * free-play menu, and checks what the level has set up: tiles, materials, targets, speed limits,
 * AI trains, shock zones and the on-screen indicators. WaitLoaded is the shared gate: the loading
 * panel must close within 600 frames and keyboard input must be on. Near rebuilds the
 * tile-visibility rule from DisableFarObjects' unit and dist, so AssertTilesFollow can check every
 * tile as the train moves.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// The level start (jobs 11-13, 25-27): the free-play level and the mission loaded as a player starts them.
public class LevelStartTest : GameTest
{
	static controls C => controls.CTRL;
	static MainTrain T => controls.CTRL.train;
	static PathAnalizer PA => PathAnalizer.PA;

	static void WaitLoaded()
	{
		for (int i = 0; i < 600 && Find("Panel_Progress").activeSelf; i++) Engine.Frames(1);
		Assert.False(Find("Panel_Progress").activeSelf);
		Assert.True(C.keyboard_input_enabled);
		Engine.Frames(1);  // the driving controls come up
	}

	void LoadLevel(string scene, int difficulty = 0)
	{
		// Saved before Load, so the level finds the difficulty while it loads.
		PlayerPrefs.SetInt("Mission_Difficulty", difficulty);
		Load(scene);
		WaitLoaded();
	}

	/// <summary>
	/// The listed menu buttons are pressed between opening the panel and pressing Start.
	/// </summary>
	void StartFreePlay(params string[] menuClicks)
	{
		Load("main_menu");
		Click("Button_FreePlay");
		foreach (string b in menuClicks) Click(b);
		Click("Button_Start_FreePlay");
		WaitLoaded();
	}

	// a tile is near when the camera or the head or tail of the train is within DisableFarObjects.dist tiles of it
	static bool Near(Transform tile, DisableFarObjects dfo)
	{
		// Tile names hold their grid indices around an x: "-1x0" splits into -1 and 0.
		string[] xz = tile.name.Split('x');
		Vector3[] at = { Find("Main Camera").GetComponent<CameraControl>().curpos, T.wagon_pos[0], T.wagon_pos[T.Real_wagon_count - 1] };
		// Manhattan distance in tiles: each position is floored by unit into a tile index; the
		// nearest of camera, head and tail counts. For a unit of 400, x 1500 floors to tile 3,
		// which is 2 tiles from 5x0.
		return at.Min(p => Mathf.Abs(int.Parse(xz[0]) - Mathf.Floor(p.x / dfo.unit)) + Mathf.Abs(int.Parse(xz[1]) - Mathf.Floor(p.z / dfo.unit))) <= dfo.dist;
	}

	static void AssertTilesFollow()
	{
		Transform objects = Find("objects").transform;
		DisableFarObjects dfo = objects.GetComponent<DisableFarObjects>();
		// Every child of objects must be active exactly when Near says so; the child's name
		// becomes the failure message.
		for (int i = 0; i < objects.childCount; i++)
			Assert.True(objects.GetChild(i).gameObject.activeSelf == Near(objects.GetChild(i), dfo), objects.GetChild(i).name);
	}

	[Fact]
	public void LevelLoadsItsObjectsThenFarTilesGoOffAndNearOnesOnAsTheTrainMoves()
	{
		PlayerPrefs.SetInt("ShadowQuality", 2);  // as the menu's first start saves it
		Load("freeplay_1");
		// While Panel_Progress shows, time is held at 0; once loaded it runs at 1 with the
		// progress slider full.
		Assert.Equal(0f, Time.timeScale);
		Assert.True(Find("Panel_Progress").activeSelf);
		WaitLoaded();
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(1f, Get<Slider>("Slider_Progress").value, 3);
		// 16 tiles sit under objects; the terrain of 0x0 gets its _ShadowTex through a property
		// block, in a texture named after tiles 0x0, 1x0 and 2x0.
		Assert.Equal(16, Find("objects").transform.childCount);
		Assert.Equal("terrain", Find("objects/0x0/terrain0x0").tag);
		MaterialPropertyBlock shadows = new MaterialPropertyBlock();
		Find("objects/0x0/terrain0x0").GetComponent<Renderer>().GetPropertyBlock(shadows);
		Assert.Equal("0x0_1x0_2x0", shadows.GetTexture("_ShadowTex").name);  // the tiles' shadow map
		Assert.Equal(-2f, Find("objects/1x0/water_!1x0:").transform.position.y);
		// The level load creates tree_1 on 0x0, which the editor generator did not place.
		Assert.NotNull(Find("objects/0x0/tree_1"));
		Assert.Equal(72, Find("objects/5x0/semaphore_lights").GetComponentInChildren<semaphore>(true).point);
		Assert.Equal(4, T.start_cur);
		Engine.Frames(10);
		AssertTilesFollow();
		// At the start tile 6x0 is too far; after 3600 frames under power the head is past x 1500,
		// 6x0 is on and -1x0 off.
		Assert.False(Find("objects/6x0").activeSelf);
		Click("Image_GO");
		Engine.Frames(3600);
		Assert.True(T.wagon_pos[0].x > 1500f);
		AssertTilesFollow();
		Assert.True(Find("objects/6x0").activeSelf);
		Assert.False(Find("objects/-1x0").activeSelf);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AwakeReadsTheFreeHuntTaskFileSeasonTimeOfDayAndDifficulty()
	{
		StartFreePlay("Button_Next_Task", "Button_Season_Winter", "Button_TimeOfDay_Night", "Button_Hard");
		Assert.True(C.freeplay && C.free_hunt_mode);
		Assert.Equal(new[] { 12, 11, 8 }, C.targets.Skip(3).Select(t => t.type));  // after the task line and two free-hunt slots
		Assert.Equal(6, C.targets.Length);
		Assert.Equal(("train_passenger_1", 4, 1), (ObjectsGenerator.OG.Main_train_name, T.start_cur, T.start_increment));
		Assert.Equal(new[] { 4, 98 }, T.start_points);
		Assert.Equal(("_winter", 2), (ObjectsGenerator.OG.Material_sufix, C.season));
		Assert.Equal((2, 2f), (C.night_mode_value, C.timeOfDay));
		// On hard free play every blocker gets a probability of 10, the value the hard mission
		// also uses.
		Assert.All(C.blockers, b => Assert.Equal(10f, b.propability));
		Assert.False(C.level_with_sorting_hill);
		Assert.Empty(Engine.errors);
	}

	[Theory]
	[InlineData(0, 90f, 440f)]
	[InlineData(1, 50f, 420f)]
	[InlineData(2, 10f, 400f)]
	public void MissionBlockersAndTaskTimesFollowTheDifficulty(int difficulty, float blockerRemoved, float secondTaskTime)
	{
		PlayerPrefs.SetInt("Mission_Difficulty", difficulty);
		Load("mission_1");
		Assert.False(C.freeplay);
		// Read right after Load's single frame, while the level is still loading, so targets and
		// blockers are already set at that point.
		Assert.Equal(new[] { 120f, secondTaskTime }, C.targets.Select(t => t.timeLimit));
		Assert.Equal(("_summer", 0), (ObjectsGenerator.OG.Material_sufix, C.season));
		Assert.All(C.blockers, b => Assert.Equal(blockerRemoved, b.propability));
		WaitLoaded();
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void StationLimitsTheSwitchRestartAndTheTrainOnTheStationOnlyWithAllWagonsIn()
	{
		PlayerPrefs.SetInt("Passenger_Station_Speed", 1);
		PlayerPrefs.SetInt("Cargo_Station_Speed", 2);
		LoadLevel("freeplay_1");
		Engine.Frames(30);
		// Station speed settings 1 and 2 come out as limits of 33 on blocks 10 and 18 and 50 on
		// block 140.
		Assert.Equal((33, 33, 50), (PA.speed_limit_in_block[10][0], PA.speed_limit_in_block[18][0], PA.speed_limit_in_block[140][0]));
		int start = T.cur;
		Click("Image_SWITCH");
		// switch_num names the switch the button turns; its state goes from 0 to 1, and Restart
		// sets it back to 0 with the train on its start block.
		int turned = PA.switch_num;
		Assert.Equal(1, PA.switch_state[turned]);
		Click("Image_GO");
		Engine.Frames(120);
		Click("Image_RESTART");
		Engine.Frames(30);
		Assert.Equal((0, start), (PA.switch_state[turned], T.cur));
		// Restart leaves the station limit as it was.
		Assert.Equal(33, PA.speed_limit_in_block[10][0]);
		Click("Image_GO");
		bool headIn = false, allIn = false;
		// Each frame until the head passes block 18: while the head is in (cur at least 10) but
		// the tail point, points_passed at sec_point, is below 10, the train is not on station 1;
		// once the tail is in too, it is, and station_number_cur is 1.
		for (int i = 0; i < 3000 && T.cur <= 18; i++)
		{
			Engine.Frames(1);
			bool tailIn = T.points_passed[T.sec_point] >= 10;
			if (T.cur >= 10 && !tailIn) { headIn = true; Assert.False(PA.check_train_is_on_station(1, 1, 0, 100)); }
			if (tailIn && T.cur <= 18) { allIn = true; Assert.True(PA.check_train_is_on_station(1, 1, 0, 100)); Assert.Equal(1, T.station_number_cur); }
		}
		// Both phases must have been seen, or the checks in the loop would prove nothing.
		Assert.True(headIn && allIn);
		Assert.Empty(Engine.errors);
	}

	/// <summary>
	/// Ordered by train_id, so the AI trains keep one order between reads.
	/// </summary>
	static DummyTrain[] Ai() => UnityEngine.Object.FindObjectsOfType<DummyTrain>().OrderBy(t => t.train_id).ToArray();

	[Fact]
	public void AiTrainsAlongTheLineFromTheFirstGeneratorInFreePlayAndTheSecondInTheMission()
	{
		LoadLevel("freeplay_1", difficulty: 2);  // hard: every train is made
		DummyTrain[] ai = Ai();
		// Hard free play makes two AI trains starting at blocks 0 and 68; their names are sorted
		// before comparing, since the id order need not follow them.
		Assert.Equal(new[] { 0, 68 }, ai.Select(t => t.start_cur));
		Assert.Equal(new[] { "dummy_cargo_1", "dummy_passenger_1" }, ai.Select(t => t.sourceName).OrderBy(n => n));
		Vector3[] at = ai.Select(t => t.wagon[0].position).ToArray();
		Engine.Frames(600);
		// At least one train has moved over 10 in 600 frames; at is indexed by each train's place
		// in ai.
		Assert.Contains(ai, t => Vector3.Distance(t.wagon[0].position, at[Array.IndexOf(ai, t)]) > 10f);
		LoadLevel("mission_1", difficulty: 2);
		ai = Ai();
		// The mission also makes two, each electric exactly where its start block has electricity
		// above 0.5, and at least one is a diesel.
		Assert.Equal(2, ai.Length);
		Assert.All(ai, t => Assert.Equal(t.is_electric, PA.electricity[t.start_cur] > 0.5f));  // a diesel goes where there is no wire
		Assert.Contains(ai, t => !t.is_electric);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void ShockZonesOnElectrifiedSwitchesChangeColourAndShockOnlyAPantograph()
	{
		LoadLevel("freeplay_1");
		GameObject zone = Find("electric_shock(Clone)0");
		ElectricShock shock = zone.GetComponent<ElectricShock>();
		Renderer rend = zone.transform.GetChild(0).GetComponent<Renderer>();
		MaterialPropertyBlock block = new MaterialPropertyBlock();
		Color Tint() { rend.GetPropertyBlock(block); return block.GetColor(Shader.PropertyToID("_TintColor")); }
		bool on = false, off = false;
		// The seed makes the restarts' picks repeat from run to run; up to 40 restarts are tried
		// until the zone has been both hidden and shown and ends shown.
		UnityEngine.Random.InitState(3);
		for (int i = 0; i < 40 && !(on && off && zone.activeSelf); i++)
		{
			Find("ElectricShockGenerator").GetComponent<ElectricShockGenerator>().restart();
			// The switch point under the zone is found by an exact position match; the zone is
			// active only where electricity there is above 0.5.
			int p = PA.switch_point_number.First(k => PA.points[k] == zone.transform.position);
			Assert.Equal(PA.electricity[p] > 0.5f, zone.activeSelf);
			on |= zone.activeSelf; off |= !zone.activeSelf;
		}
		Assert.True(on && off && zone.activeSelf);  // hidden on a switch without wire, shown again on one with it
		var seen = new System.Collections.Generic.HashSet<Color>();
		UnityEngine.Random.InitState(5);
		// A tint read every 420 frames must change at least once over five reads.
		for (int i = 0; i < 5; i++) { Engine.Frames(420); seen.Add(Tint()); }  // a new type every 7 s
		Assert.True(seen.Count > 1);
		Collider pantograph = Find("train/wagon_1/pantograf").GetComponent<Collider>();
		while (rend.enabled) shock.gettype();
		Assert.Equal(Color.grey, Tint());
		Engine.Call(shock, "OnTriggerEnter", pantograph);
		Assert.Equal(0, T.shock_type);
		while (!rend.enabled) shock.gettype();
		// Called until it shows again: a blue part of 1 marks type 1 with tint (0, 103/255, 1),
		// otherwise type -1 with red and blue swapped.
		int type = Tint().b == 1f ? 1 : -1;
		Assert.Equal(type == 1 ? new Color(0f, 103f / 255, 1f) : new Color(1f, 103f / 255, 0f), Tint());
		// A wagon body gives no shock; only the pantograph sets shock_type to the zone's type and
		// fills the shock-time slider above 0.9, and shock_type is back to 0 after 320 frames.
		Engine.Call(shock, "OnTriggerEnter", T.wagon[0].GetComponent<Collider>());
		Engine.Frames(1);
		Assert.Equal(0, T.shock_type);
		Engine.Call(shock, "OnTriggerEnter", pantograph);
		Engine.Frames(1);
		Assert.Equal(type, T.shock_type);
		Assert.True(Get<Slider>("Slider_Speed_Shock_Time").value > 0.9f);
		Engine.Frames(320);
		Assert.Equal(0, T.shock_type);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void FpsLabelMinimapMarkerSoundDisconnectIndicatorAndFocusImage()
	{
		StartFreePlay("Button_Prev_Task");
		Click("Image_GO");
		Engine.Frames(180);
		// The drawn label joins the version 0.877 and a frame rate of 60 with three spaces.
		Assert.Contains("0.877   60", GUI.labels);
		Click("Image_MAP");
		// The minimap marker sits 40 above the head wagon.
		Assert.Equal(T.wagon[0].position + new Vector3(0f, 40f, 0f), Find("minimapMainTrain").transform.position);
		Click("Image_MAP");
		// The engine sound hangs on the first wagon of the main train.
		Assert.Equal(T.wagon[T.GetFirstMainTrainWagon()].transform, Find("main_train_sound").transform.parent);
		Transform w = T.wagon[T.disconnect_index].transform;
		// The disconnect indicator sits 0.2 behind the first axle of the wagon at
		// disconnect_index, placed in that wagon's local space.
		Assert.Equal(w.TransformPoint(new Vector3(0f, 0f, -T.wagon_tc[T.disconnect_index].first_axis - 0.2f)), Find("disconnect_indicator").transform.position);
		Click("Image_STOP");
		Engine.Frames(600);
		Assert.Equal(100 / 255f, Find("disconnect_indicator").GetComponent<Renderer>().sharedMaterial.GetColor("_TintColor").a, 3);  // shown when slow enough to uncouple
		Canvas canvas = Get<Canvas>("Canvas");
		// The focus image is a square twice the canvas's larger side in canvas units: 1920 by 1080
		// at scale factor 1 gives 3840.
		float size = Mathf.Max(canvas.pixelRect.width, canvas.pixelRect.height) / canvas.scaleFactor * 2f;
		Assert.Equal(new Vector2(size, size), Get<Image>("Image_BUTTON_FOCUS").rectTransform.sizeDelta);
		Assert.Empty(Engine.errors);
	}
}
