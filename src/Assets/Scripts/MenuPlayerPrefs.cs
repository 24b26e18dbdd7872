/*
 * Loads, seeds and saves the game's menu settings and progress through PlayerPrefs, keeping each
 * value in a public field that other scripts change before calling one of the Save methods. Awake
 * writes defaults on first launch, raises the stored version, then reads every key into its field
 * and counts the mission scenes. Update routes the Escape key to the topmost open menu panel, and
 * SetVersionText builds the version label.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class MenuPlayerPrefs : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs key names; renaming one makes its stored value unreachable, and reads then
	/// return 0 or an empty string.
	/// </summary>
	private string version = "Version";
	private string version_string = "Version_String";
	private string antialiasing = "AntiAliasing";
	private string shadowquality = "ShadowQuality";
	private string fxvolume = "FXVolume";
	private string musicvolume = "MusicVolume";
	private string mission = "Mission";
	private string mission_complete = "MissionComplete";
	private string task = "Freeplay_Task";
	private string level = "Freeplay_Level";
	private string train = "Freeplay_Train";
	private string train_color = "Freeplay_Train_Color";
	private string difficulty = "Difficulty_Train";
	private string simple_terrain_shader = "Simple_Terrain_Shader";
	private string realistic_mode = "Realistic_Mode";
	private string cameraangle = "CameraAngle";
	private string language = "Language"; 
	private string available_points = "Available_Points";
	private string season = "Season";
	private string time_of_day_missions = "Missions_Time_Of_Day";
	private string time_of_day = "Freeplay_Time_Of_Day";
	private string sediment_missions = "Missions_Sediment";
	private string sediment = "Freeplay_Sediment";
	private string use_different_wagon_color_multiplier = "Wagon_Color_Variation";
	private string use_postprocess = "Post_Process";
	private string z_depth_quality = "Z_Depth_Quality";
	private string mission_difficulty = "Mission_Difficulty";
	private string exeed_length = "Exeed_Length";
	private string day_length = "Day_Length";
	private string random_placement = "Random_Placement";
	private string wagon_limit = "Wagon_Limit";
	private string speeding_fines = "Speeding_Fines";
	private string station_passenger_speed = "Passenger_Station_Speed";
	private string station_cargo_speed = "Cargo_Station_Speed";

	/// <summary>
	/// Login keys, written as strings by SaveLoginPrefs.
	/// </summary>
	private string email = "EMail";
	private string token = "Token";

	/// <summary>
	/// Cached values of the keys above; NonSerialized keeps them out of the Inspector so scene data
	/// cannot override what Awake loads.
	/// </summary>
	[System.NonSerialized] public int antialiasing_value;
	[System.NonSerialized] public int shadowquality_value;
	[System.NonSerialized] public float fxvolume_value;
	[System.NonSerialized] public float musicvolume_value;
	[System.NonSerialized] public float cameraangle_value;
	[System.NonSerialized] public int mission_complete_value;
	/// <summary>
	/// Never stored; Awake counts it from the build scenes.
	/// </summary>
	[System.NonSerialized] public int mission_number_value;
	[System.NonSerialized] public int mission_value = 1;
	[System.NonSerialized] public int level_value;
	[System.NonSerialized] public int train_value;
	[System.NonSerialized] public int train_color_value;
	[System.NonSerialized] public int realistic_mode_value;
	[System.NonSerialized] public int simple_terrain_shader_value;
	[System.NonSerialized] public int available_points_value;
	[System.NonSerialized] public int season_value;
	[System.NonSerialized] public int time_of_day_value;
	[System.NonSerialized] public int time_of_day_missions_value;
	[System.NonSerialized] public int sediment_value;
	[System.NonSerialized] public int sediment_missions_value;
	[System.NonSerialized] public int use_different_wagon_color_multiplier_value;
	[System.NonSerialized] public int use_postprocess_value;
	[System.NonSerialized] public int z_depth_quality_value;
	[System.NonSerialized] public int exeed_length_value;
	[System.NonSerialized] public int day_length_value;
	[System.NonSerialized] public int random_placement_value;
	[System.NonSerialized] public int wagon_limit_value;
	[System.NonSerialized] public int speeding_fines_value;
	[System.NonSerialized] public int station_passenger_speed_value;
	[System.NonSerialized] public int station_cargo_speed_value;

	/// <summary>
	/// On first launch SaveFreeplayPrefs writes task 1 and difficulty 2 before Awake reads them
	/// back; later launches replace these with the stored values.
	/// </summary>
	[System.NonSerialized] public int task_value = 1;
	[System.NonSerialized] public int difficulty_value = 2;
	/// <summary>
	/// Together these form the label text and the version written to storage.
	/// </summary>
	[System.NonSerialized] public float version_value = 0.877f;
	[System.NonSerialized] public string version_string_value = "b";
	[System.NonSerialized] public string language_value = "";
	[System.NonSerialized] public int mission_difficulty_value = 2;

	[System.NonSerialized] public string email_value = "";
	[System.NonSerialized] public string token_value = "";

	void Awake()
	{
		// Turns off Unity's logger for the whole app, not just this script.
		Debug.unityLogger.logEnabled = false;
		// A missing realistic-mode key also resets the terrain-shader key to 0.
		if (!PlayerPrefs.HasKey(realistic_mode))
		{
			PlayerPrefs.SetInt(realistic_mode, 0);
			PlayerPrefs.SetInt(simple_terrain_shader, 0);
			PlayerPrefs.Save();
		}
		if (!PlayerPrefs.HasKey(z_depth_quality))
		{
			z_depth_quality_value = 1;
			PlayerPrefs.SetInt(z_depth_quality, z_depth_quality_value);
			PlayerPrefs.Save();
		}
		if (!PlayerPrefs.HasKey(mission_difficulty))
		{
			PlayerPrefs.SetInt(mission_difficulty, mission_difficulty_value);
			PlayerPrefs.Save();
		}
		// No stored version means a first launch: defaults are set and all three Save groups are
		// written.
		if (!PlayerPrefs.HasKey(version))
		{
			antialiasing_value = 0;
			shadowquality_value = 1;
			// These later assignments win, so new installs get antialiasing 1 and shadow quality
			// 2.
			antialiasing_value = 1;
			shadowquality_value = 2;
			fxvolume_value = 1f;
			musicvolume_value = 0.5f;
			mission_complete_value = 0;
			cameraangle_value = 0.625f;			
			PlayerPrefs.SetInt(mission_complete, mission_complete_value);
			PlayerPrefs.SetFloat(cameraangle, cameraangle_value);
			// A fresh install starts with 0 points, while an existing install that lacks the key
			// gets 5000 below.
			PlayerPrefs.SetInt(available_points, 0);
			SavePrefs();
			SaveFreeplayPrefs();
			SaveMissionPrefs();
		} else
        {
			// Only raises the stored version; a higher stored value is left as is.
			if (PlayerPrefs.GetFloat(version) < version_value)
			{
				PlayerPrefs.SetFloat(version, version_value);
			}
			if (!PlayerPrefs.HasKey(available_points))
			{
				PlayerPrefs.SetInt(available_points, 5000);
			}
		}
		// Read back after seeding, so every field reflects storage; keys still absent read as 0 or
		// 0f.
		antialiasing_value = PlayerPrefs.GetInt(antialiasing);
		shadowquality_value = PlayerPrefs.GetInt(shadowquality);
		fxvolume_value = PlayerPrefs.GetFloat(fxvolume);
		musicvolume_value = PlayerPrefs.GetFloat(musicvolume);

		realistic_mode_value = PlayerPrefs.GetInt(realistic_mode);
		simple_terrain_shader_value = PlayerPrefs.GetInt(simple_terrain_shader);
		use_different_wagon_color_multiplier_value = PlayerPrefs.GetInt(use_different_wagon_color_multiplier);
		use_postprocess_value = PlayerPrefs.GetInt(use_postprocess);
		z_depth_quality_value = PlayerPrefs.GetInt(z_depth_quality);

		mission_complete_value = PlayerPrefs.GetInt(mission_complete);
		mission_value = PlayerPrefs.GetInt(mission);
		time_of_day_missions_value = PlayerPrefs.GetInt(time_of_day_missions);
		sediment_missions_value = PlayerPrefs.GetInt(sediment_missions);
		// Missions are numbered from 1, so a stored or missing 0 becomes 1, in the field only.
		if (mission_value == 0)
		{
			mission_value = 1;
		}
		task_value = PlayerPrefs.GetInt(task);

		level_value = PlayerPrefs.GetInt(level);
		train_value = PlayerPrefs.GetInt(train);
		train_color_value = PlayerPrefs.GetInt(train_color);

		difficulty_value = PlayerPrefs.GetInt(difficulty);
		available_points_value = PlayerPrefs.GetInt(available_points);
		season_value = PlayerPrefs.GetInt(season);
		time_of_day_value = PlayerPrefs.GetInt(time_of_day);
		sediment_value = PlayerPrefs.GetInt(sediment);
		mission_difficulty_value = PlayerPrefs.GetInt(mission_difficulty);
		exeed_length_value = PlayerPrefs.GetInt(exeed_length);
		day_length_value = PlayerPrefs.GetInt(day_length);
		random_placement_value = PlayerPrefs.GetInt(random_placement);
		wagon_limit_value = PlayerPrefs.GetInt(wagon_limit);
		speeding_fines_value = PlayerPrefs.GetInt(speeding_fines);
		station_passenger_speed_value = PlayerPrefs.GetInt(station_passenger_speed);
		station_cargo_speed_value = PlayerPrefs.GetInt(station_cargo_speed);

		// Counts build scenes whose path contains "mission_", so three such scenes give 3; it adds
		// to the field, so it assumes a single Awake per instance.
		for (int t = 0; t < SceneManager.sceneCountInBuildSettings; t++)
		{
			string scenePath = SceneUtility.GetScenePathByBuildIndex(t);
			if (scenePath.Contains("mission_"))
			{
				mission_number_value++;
			}
		}

		// First launch stores empty login strings; later launches load the saved ones.
		if (!PlayerPrefs.HasKey(email))
        {
			PlayerPrefs.SetString(email, email_value);
			PlayerPrefs.SetString(token, token_value);
		} else
        {
			email_value = PlayerPrefs.GetString(email);
			token_value = PlayerPrefs.GetString(token);
		}

		SetVersionText();
	}

    private void Start()
    {
        // Only pushes to the server when a WebSyncManager instance exists.
        if (WebSyncManager.WSM != null)
        {
			WebSyncManager.WSM.SaveToServerRun();
		}
	}

    /// <summary>
    /// Writes the graphics, audio and mode settings plus the current version, then flushes to disk.
    /// </summary>
    public void SavePrefs()
	{
		PlayerPrefs.SetInt(z_depth_quality, z_depth_quality_value);
		PlayerPrefs.SetInt(antialiasing, antialiasing_value);
		PlayerPrefs.SetInt(shadowquality, shadowquality_value);
		PlayerPrefs.SetFloat(fxvolume, fxvolume_value);
		PlayerPrefs.SetFloat(musicvolume, musicvolume_value);
		PlayerPrefs.SetInt(realistic_mode, realistic_mode_value);
		PlayerPrefs.SetInt(simple_terrain_shader, simple_terrain_shader_value);
		PlayerPrefs.SetInt(use_different_wagon_color_multiplier, use_different_wagon_color_multiplier_value);
		PlayerPrefs.SetInt(use_postprocess, use_postprocess_value);
		PlayerPrefs.SetFloat(version, version_value);
		PlayerPrefs.SetString(version_string, version_string_value);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Writes the freeplay setup fields and flushes; callers set the _value fields first.
	/// </summary>
	public void SaveFreeplayPrefs()
	{
		PlayerPrefs.SetInt(task, task_value);
		
		PlayerPrefs.SetInt(level, level_value);
		PlayerPrefs.SetInt(train, train_value);
		PlayerPrefs.SetInt(train_color, train_color_value);

		PlayerPrefs.SetInt(difficulty, difficulty_value);
		PlayerPrefs.SetInt(season, season_value);
		PlayerPrefs.SetInt(time_of_day, time_of_day_value);
		PlayerPrefs.SetInt(sediment, sediment_value);
		PlayerPrefs.SetInt(exeed_length, exeed_length_value);
		PlayerPrefs.SetInt(day_length, day_length_value);
		PlayerPrefs.SetInt(random_placement, random_placement_value);
		PlayerPrefs.SetInt(wagon_limit, wagon_limit_value);
		PlayerPrefs.SetInt(speeding_fines, speeding_fines_value);
		PlayerPrefs.SetInt(station_passenger_speed, station_passenger_speed_value);
		PlayerPrefs.SetInt(station_cargo_speed, station_cargo_speed_value);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Writes the mission choice with its time of day, sediment and difficulty, then flushes.
	/// </summary>
	public void SaveMissionPrefs()
	{
		PlayerPrefs.SetInt(mission, mission_value);
		PlayerPrefs.SetInt(time_of_day_missions, time_of_day_missions_value);
		PlayerPrefs.SetInt(sediment_missions, sediment_missions_value);
		PlayerPrefs.SetInt(mission_difficulty, mission_difficulty_value);

		PlayerPrefs.Save();
	}

	/// <summary>
	/// Updates the fields and storage together so both hold the same login.
	/// </summary>
	public void SaveLoginPrefs(string _email, string _token)
	{
		email_value = _email;
		token_value = _token;
		PlayerPrefs.SetString(email, email_value);
		PlayerPrefs.SetString(token, token_value);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Sets the key without calling Save, so the value reaches disk on a later save or when the app
	/// quits.
	/// </summary>
	public void SaveAvailablePoints()
	{
		PlayerPrefs.SetInt(available_points, available_points_value);
	}

	/// <summary>
	/// Stores points and the completed-mission count, again without an explicit Save.
	/// </summary>
	public void SaveSync()
	{
		PlayerPrefs.SetInt(available_points, available_points_value);
		PlayerPrefs.SetInt(mission_complete, mission_complete_value);
	}

	public void SaveCheat()
	{
		// Overwrites the completed-mission count with a fixed 26, whatever its current value.
		mission_complete_value = 26;
		PlayerPrefs.SetInt(mission_complete, mission_complete_value);
	}

	public void SaveSkipMission()
	{
		// Adds one to the completed count, so 4 becomes 5, and stores it without Save.
		mission_complete_value++;
		PlayerPrefs.SetInt(mission_complete, mission_complete_value);
	}

	void LateUpdate()
	{
	}

	void Update()
	{
		// Only one handler runs per press: each check needs dont_show_main_menu still true, so the
		// first open panel in this order wins: mission, freeplay, GDPR, login, settings, then the
		// main panel. GameObject.Find only returns active objects, so closed panels are skipped.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			bool dont_show_main_menu = true;
			if (GameObject.Find("Panel_Mission_Menu"))
			{
				GameObject.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().Escape();
				dont_show_main_menu = false;
			}
			if (GameObject.Find("Panel_FreePlay_Menu") && dont_show_main_menu)
			{
				GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().Escape();
				dont_show_main_menu = false;
			}
			// Under the GDPR dialog, both the age and GDPR buttons are pressed in the same frame
			// if both panels are active.
			if (GameObject.Find("Panel_Dialog_GDPR") && dont_show_main_menu)
            {
				if (GameObject.Find("Panel_Age"))
					GameObject.Find("Button_1_Age").GetComponent<Button>().onClick.Invoke();
				if (GameObject.Find("Panel_GDPR"))
					GameObject.Find("Button_2_GDPR").GetComponent<Button>().onClick.Invoke();
				dont_show_main_menu = false;
			}
			if (GameObject.Find("Panel_Login_Register") && dont_show_main_menu)
			{
				GameObject.Find("Canvas").GetComponent<WebSyncManager>().Escape();
				dont_show_main_menu = false;
			}
			if (GameObject.Find("Panel_Settings_Menu") && dont_show_main_menu)
			{
				GameObject.Find("Button_Back_from_Settings").GetComponent<Button>().onClick.Invoke();
				dont_show_main_menu = false;
			}
			if (GameObject.Find("Panel_Menu") && dont_show_main_menu)
			{
				GameObject.Find("Panel_Menu").GetComponent<Panel_Menu>().Escape();
			}
		}
	}

	/// <summary>
	/// Does nothing unless the ad system reports the pro version; then it hides the ad button if
	/// one is active and rebuilds the label with its suffix.
	/// </summary>
	public void SetToPro()
    {
		if (Advertisment.AD.Is_Pro)
		{
			if (GameObject.Find("Button_Ad"))
            {
				GameObject.Find("Button_Ad").SetActive(false);
			}
			SetVersionText();
		}
	}

	public void SetVersionText()
    {
		// Runs only in the scene named main_menu; elsewhere the label path is never looked up.
		if (SceneManager.GetActiveScene().name == "main_menu")
		{
			// Reads the version from the MenuPlayerPrefs on Canvas; 0.877 and "b" give "v0.877b",
			// formatted to three decimals under the current culture.
			GameObject.Find("Canvas").transform.Find("Panel_Menu").transform.Find("Text_version").GetComponent<Text>().text = "v" + GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().version_value.ToString("0.000") + GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().version_string_value;
			if (Advertisment.AD.Is_Pro)
			{
				// Pro builds get "v0.877b_Pro".
				GameObject.Find("Canvas").transform.Find("Panel_Menu").transform.Find("Text_version").GetComponent<Text>().text += "_Pro";
			}
		}
	}

}
