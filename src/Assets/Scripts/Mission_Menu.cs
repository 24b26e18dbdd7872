/*
 * Runs the main menu's mission selection panel. mission is kept between 1 and mission_number_value
 * from MenuPlayerPrefs, and show_mission redraws the title, arrows, lock, start, skip and option
 * buttons from those prefs on Start and on every later enable. The difficulty, time-of-day and
 * weather buttons write their choices straight into MenuPlayerPrefs. Advertisment calls
 * skip_mission after a rewarded ad; it saves the skip, moves on a mission and starts the server
 * sync.
 */
using UnityEngine;
using UnityEngine.UI;

public class Mission_Menu : MonoBehaviour
{
	public int mission = 1;

	public Color difficulty_on_color = new Color(1, 0.93333334f, 0.18039216f);
	public Color difficulty_off_color = new Color(121f / 255, 113f / 255, 22f / 255);

	private MenuPlayerPrefs prefs;
	private Sprite active_image;
	private Sprite not_active_image;
	private bool play_not_pressed = true;
	/// <summary>
	/// OnEnable runs once before Start. started skips that first call, because Start draws the
	/// panel itself.
	/// </summary>
	private bool started = false;

	void Awake()
	{
		prefs = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>();
		active_image = Resources.Load<Sprite>("textures/season_button");
		not_active_image = Resources.Load<Sprite>("textures/season_button_not_activated");
	}

	void Start()
	{
		started = true;
		show_mission();
	}

	void OnEnable()
	{
		if (started)
		{
			show_mission();
		}
	}

	// missions are open up to the first one not completed; that one may be skipped
	private void show_mission()
	{
		// The upper clamp runs first, so if mission_number_value is 0 the mission still ends up as
		// 1.
		if (mission > prefs.mission_number_value) mission = prefs.mission_number_value;
		if (mission < 1) mission = 1;

		transform.Find("Text_Mission").GetComponent<Text>().text = LocalDictionary.dictionary["mission"] + " " + mission.ToString();
		transform.Find("Button_Prev").gameObject.SetActive(mission > 1);
		transform.Find("Button_Next").gameObject.SetActive(mission < prefs.mission_number_value);

		// Example: with 3 missions complete, mission 4 is open and can be skipped, while mission 5
		// is locked.
		bool locked = mission > prefs.mission_complete_value + 1;
		transform.Find("Image_Mission_Lock").GetComponent<Image>().enabled = locked;
		transform.Find("Button_Start").GetComponent<Button>().interactable = !locked && play_not_pressed;

		bool can_skip = mission == prefs.mission_complete_value + 1;
		// The ad-based skip button shows only when ads are on; the test button shows whenever a
		// skip is allowed.
		transform.Find("Button_Skip").gameObject.SetActive(can_skip && !Advertisment.AD.noadv);
		transform.Find("Button_Skip_test").gameObject.SetActive(can_skip);

		set_difficulty_color(prefs.mission_difficulty_value);
		transform.Find("Button_TimeOfDay_Random_Missions").GetComponent<Image>().sprite = prefs.time_of_day_missions_value == 3 ? active_image : not_active_image;
		transform.Find("Button_Weather_Missions").GetComponent<Image>().sprite = prefs.sediment_missions_value == 1 ? active_image : not_active_image;
	}

	public void next_mission()
	{
		if (mission < prefs.mission_number_value) mission++;
		show_mission();
	}

	public void prev_mission()
	{
		if (mission > 1) mission--;
		show_mission();
	}

	public void set_difficulty_color(int difficulty)
	{
		prefs.mission_difficulty_value = difficulty;
		transform.Find("Button_Mission_Easy").GetComponentInChildren<Text>().color = difficulty == 0 ? difficulty_on_color : difficulty_off_color;
		transform.Find("Button_Mission_Medium").GetComponentInChildren<Text>().color = difficulty == 1 ? difficulty_on_color : difficulty_off_color;
		transform.Find("Button_Mission_Hard").GetComponentInChildren<Text>().color = difficulty == 2 ? difficulty_on_color : difficulty_off_color;
	}

	// the one button switches between the mission's own time of day and the given one
	public void set_time_of_day(int time_of_day)
	{
		// Example: with the value at 0, pressing with 3 sets 3; pressing again sets 0.
		prefs.time_of_day_missions_value = prefs.time_of_day_missions_value == time_of_day ? 0 : time_of_day;
		transform.Find("Button_TimeOfDay_Random_Missions").GetComponent<Image>().sprite = prefs.time_of_day_missions_value == time_of_day ? active_image : not_active_image;
	}

	public void set_sediment()
	{
		// Any value other than 0 becomes 0, so the stored value only ever alternates between 0 and
		// 1.
		prefs.sediment_missions_value = prefs.sediment_missions_value == 0 ? 1 : 0;
		transform.Find("Button_Weather_Missions").GetComponent<Image>().sprite = prefs.sediment_missions_value == 1 ? active_image : not_active_image;
	}

	// Start was pressed: the level is loading, the panel no longer answers
	public void set_play_not_pressed()
	{
		play_not_pressed = false;
	}

	public void skip_mission()
	{
		prefs.SaveSkipMission();
		// Moves on only when the prefs allow a higher mission; otherwise the current one is drawn
		// again.
		if (mission < prefs.mission_number_value) mission++;
		show_mission();
		WebSyncManager.WSM.SaveToServerRun();
	}

	public void Escape()
	{
		// After Start has been pressed, Escape does nothing.
		if (!play_not_pressed) return;
		gameObject.SetActive(false);
		GameObject.Find("Canvas").transform.Find("Panel_Menu").gameObject.SetActive(true);
	}
}
