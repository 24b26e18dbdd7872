/*
 * Drives the main menu. Each menu button carries its own instance of this component. Awake hooks
 * up onClick, which then acts according to the GameObject's name, so a button's behaviour depends
 * only on how it is named in the scene. Clicks mostly switch which panel under Canvas is active,
 * pass choices on to the Mission_Menu or FreePlay_Menu panel, or copy selections into the
 * MenuPlayerPrefs component on Canvas and save them before a scene loads. Awake also reopens the
 * mission panel when a return_in_menu_link object is left over from a previous scene. The private
 * age and consent handlers run the dialog opened by the privacy protection button and decide when
 * Advertisment.AD.Init_Ads is called.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// Needs a Button on the same GameObject, because Awake uses it without a null check.
/// </summary>
public class Main_menu : MonoBehaviour
{
	/// <summary>
	/// Button on this same GameObject; Awake attaches onClick to its click event.
	/// </summary>
	private UnityEngine.UI.Button btn;
	/// <summary>
	/// The scene's Canvas, cached once. transform.Find on it reaches panels even while they are
	/// inactive, which GameObject.Find cannot do.
	/// </summary>
	private GameObject canvas;
	/// <summary>
	/// Object left over from a previous scene that names the scene the player came back from; it is
	/// null when the menu opens fresh.
	/// </summary>
	GameObject returnobj;
	/// <summary>
	/// Text colours that set_difficulty_color gives the selected and unselected difficulty buttons.
	/// </summary>
	private Color difficulty_on_color;
	private Color difficulty_off_color;
	/// <summary>
	/// Menu audio player found by name in Awake; almost every case plays its click sound before
	/// acting.
	/// </summary>
	AudioManagerMenu audiomanager;
	/// <summary>
	/// Kept per button. Only the first press of Button_Missions loads the saved mission number into
	/// the mission panel, so later presses keep whichever mission the player has browsed to.
	/// </summary>
	private bool first_mission_open = false;
	/// <summary>
	/// Click counter for Button_Cheat. SaveCheat runs on exactly the fifth click; later clicks keep
	/// counting but never call it again.
	/// </summary>
	private int cheatcount = 0;

	void Awake()
	{
		// Lets the device dim and sleep according to the system setting while the menu is shown.
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		// timeScale is global and persists across scene loads, so it is reset here to run the menu
		// at normal speed whatever the previous scene left it at.
		Time.timeScale = 1.0F;

		// GameObject.Find returns only active objects, so an active AudioManager with
		// AudioManagerMenu must exist when the menu loads.
		audiomanager = GameObject.Find("AudioManager").GetComponent<AudioManagerMenu>();

		btn = gameObject.GetComponent<UnityEngine.UI.Button>();
		btn.onClick.AddListener (onClick);


		canvas = GameObject.Find ("Canvas");		

		// Present only when a previous scene left it behind; otherwise the menu opens on its
		// default panel.
		returnobj = GameObject.Find ("return_in_menu_link");
		if (returnobj != null)
		{
			string sceneName = returnobj.GetComponent<return_in_menu>().scene_name;
			// Contains is case-sensitive, so only names holding lowercase mission take this path.
			if (sceneName.Contains ("mission"))
			{
				// Example: a scene_name of mission_7 becomes 7, and the mission panel opens on
				// mission 8 instead of the main menu. int.Parse throws if anything other than
				// digits is left after the prefix is removed.
				sceneName = sceneName.Replace ("mission_", "");
				int level = int.Parse (sceneName);
				canvas.transform.Find ("Panel_Mission_Menu").gameObject.SetActive (true);
				canvas.transform.Find ("Panel_Mission_Menu").GetComponent<Mission_Menu>().mission = level + 1;
				canvas.transform.Find ("Panel_Menu").gameObject.SetActive (false);
				// Destroying the link stops a later visit to the menu from applying the same
				// return again.
				Object.DestroyObject(returnobj);
				
			}
		}
		
	}

	/// <summary>
	/// Builds the label from v, then the numeric version with three decimals, then the version
	/// suffix string; for example, 1.2 with suffix b gives v1.200b. It appends _Pro when the
	/// Advertisment on Adv reports Is_Pro. Nothing happens unless an active Text_version exists,
	/// and Adv must exist when it does.
	/// </summary>
	public void SetVersionText()
	{
		if (GameObject.Find ("Text_version")) 
		{
			GameObject.Find ("Text_version").GetComponent<Text> ().text = "v" + GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().version_value.ToString ("0.000") + GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().version_string_value;
			if (GameObject.Find ("Adv").GetComponent<Advertisment> ().Is_Pro)
			{
				GameObject.Find ("Text_version").GetComponent<Text> ().text = GameObject.Find ("Text_version").GetComponent<Text> ().text + "_Pro";
			}
		}
		
	}

    /// <summary>
    /// Colours the text of the three free-play difficulty buttons. The one matching difficulty (0
    /// easy, 1 medium, 2 hard) gets the on colour and the others the off colour; any other value
    /// leaves all three off. All three buttons must be active for Find to see them.
    /// </summary>
    public void set_difficulty_color(int difficulty)
    {
        GameObject.Find("Button_Easy").GetComponentInChildren<Text>().color = (difficulty == 0 ? difficulty_on_color : difficulty_off_color);
        GameObject.Find("Button_Medium").GetComponentInChildren<Text>().color = (difficulty == 1 ? difficulty_on_color : difficulty_off_color);
        GameObject.Find("Button_Hard").GetComponentInChildren<Text>().color = (difficulty == 2 ? difficulty_on_color : difficulty_off_color);
    }

    /// <summary>
    /// Chooses an action by this GameObject's name; a name with no case does nothing. The
    /// GameObject.Find lookups below see only active objects, so each case assumes the panel it
    /// touches is shown, while canvas.transform.Find can also reach hidden panels.
    /// </summary>
    void onClick()
    {
        switch (gameObject.name)
        {
		    // No click sound is played for this button.
		    case "Button_Cheat":
			    cheatcount++;
			    if (cheatcount == 5)
			    {
				    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs>().SaveCheat();
			    }
                break;

		    case "Button_Missions":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    if (!first_mission_open)
				    {
					    // The mission number is seeded before the panel is activated, and only on
					    // the first open.
					    canvas.transform.Find ("Panel_Mission_Menu").GetComponent<Mission_Menu>().mission = GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().mission_value;					 
					    first_mission_open = true;
				    }
				    canvas.transform.Find ("Panel_Mission_Menu").gameObject.SetActive (true);
				    canvas.transform.Find ("Panel_Menu").gameObject.SetActive (false);
                break;

		    case "Button_FreePlay":
				    audiomanager.Play_UI_Sound(audiomanager.click);
                    // check_lock runs only once the free-play panel reports started; on the very
                    // first open the panel is simply activated.
                    if (canvas.transform.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().started)
                    {
                        canvas.transform.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().check_lock();
                    }
                    canvas.transform.Find ("Panel_FreePlay_Menu").gameObject.SetActive (true);
				    canvas.transform.Find ("Panel_Menu").gameObject.SetActive (false);			
                break;

		    case "Button_Settings":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    canvas.transform.Find ("Panel_Settings_Menu").gameObject.SetActive (true);
				    canvas.transform.Find ("Panel_Menu").gameObject.SetActive (false);			
                break;

		    case "Button_Exit":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    // Application.Quit is ignored in the Unity editor, so the menu stays open
				    // there.
				    Application.Quit ();
                break;
			

		    case "Button_Ad":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    // Opens a fixed store link in the system browser.
				    UnityEngine.Application.OpenURL ("https://apps.apple.com/us/app/example-app/id0000000000");
                break;


		    // Back
		    case "Button_Back":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    canvas.transform.Find ("Panel_Mission_Menu").gameObject.SetActive (false);
				    canvas.transform.Find ("Panel_Menu").gameObject.SetActive (true);
                break;

		    case "Button_Back_from_FreePlay":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    canvas.transform.Find ("Panel_FreePlay_Menu").gameObject.SetActive (false);
				    canvas.transform.Find ("Panel_Menu").gameObject.SetActive (true);
                break;

		    case "Button_Back_from_Load":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    // Only hides the load panel; the free-play panel opened beneath it is left as
				    // it is.
				    canvas.transform.Find ("Panel_Load").gameObject.SetActive (false);
                break;
            
		    case "Button_Back_from_Settings":
				    // Settings are read straight from the controls. Slider values are cast to int,
				    // which truncates (2.9 becomes 2), and Convert.ToInt32 turns each toggle into
				    // 1 when on and 0 when off.
				    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().antialiasing_value = (int)GameObject.Find ("Slider_Antialiasing").GetComponent<Slider> ().value;
				    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().shadowquality_value = (int)GameObject.Find ("Slider_ShadowQuality").GetComponent<Slider> ().value;
				    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().fxvolume_value = GameObject.Find ("Slider_FXVolume").GetComponent<Slider> ().value;
				    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().musicvolume_value = GameObject.Find ("Slider_MusicVolume").GetComponent<Slider> ().value;
				    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().realistic_mode_value = System.Convert.ToInt32 (GameObject.Find ("Toggle_Realistic_Mode").GetComponent<Toggle> ().isOn);
				    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().simple_terrain_shader_value = System.Convert.ToInt32 (GameObject.Find ("Toggle_TerrainShader").GetComponent<Toggle> ().isOn);
				    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().use_postprocess_value = System.Convert.ToInt32 (GameObject.Find ("Toggle_PostProcess").GetComponent<Toggle> ().isOn);
				    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().use_different_wagon_color_multiplier_value = System.Convert.ToInt32 (GameObject.Find ("Toggle_ColorMultiplier").GetComponent<Toggle> ().isOn);
				    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().z_depth_quality_value = System.Convert.ToInt32(GameObject.Find ("Toggle_ZDepthQuality").GetComponent<Toggle> ().isOn);
				    // Every value is assigned before SavePrefs, so the single save call sees all
				    // of them.
				    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().SavePrefs ();
                    // The new FX volume is applied to the audio manager before the click sound
                    // plays, unlike other cases, which play the click first.
                    audiomanager.setFXVolume(GameObject.Find("Slider_FXVolume").GetComponent<Slider>().value);
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    canvas.transform.Find ("Panel_Settings_Menu").gameObject.SetActive (false);
				    canvas.transform.Find ("Panel_Menu").gameObject.SetActive (true);
                break;

		    // change language
		    case "Button_Prev_Language":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    // Uses GameObject.Find, so Panel_Settings_Menu must be active for both
				    // language buttons to work.
				    GameObject.Find ("Panel_Settings_Menu").GetComponent<Settings_Menu> ().prev_language ();
                break;

		    case "Button_Next_Language":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_Settings_Menu").GetComponent<Settings_Menu> ().next_language ();
                break;


            case "Button_Privacy_Settings":
                audiomanager.Play_UI_Sound(audiomanager.click);

                // Two switches choose among four pages: Advertisment.AD.noadv picks between two
                // policy pages, and a UI language of Russian picks the localized copy of either
                // one.
                if (Advertisment.AD.noadv == true)
                {
                    if (GameObject.Find("Canvas").GetComponent<LocalizeMain>().GetLanguage() == "Russian")
                    {
                        UnityEngine.Application.OpenURL("http://game-site.example/privacy_policy_ru.html");
                    }
                    else
                    {
                        UnityEngine.Application.OpenURL("http://game-site.example/privacy_policy.html");
                    }
                }
                else
                {
                    if (GameObject.Find("Canvas").GetComponent<LocalizeMain>().GetLanguage() == "Russian")
                    {
                        UnityEngine.Application.OpenURL("http://game-site.example/et_privacy_policy_ru.html");
                    }
                    else
                    {
                        UnityEngine.Application.OpenURL("http://game-site.example/et_privacy_policy.html");
                    }
                }
                break;


            case "Button_Privacy_Protection_Settings":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // Opens the consent dialog on its age step with the consent step hidden. The
                // dialog is activated first so that GameObject.Find can reach Image_DIALOG_GDPR on
                // the next lines.
                canvas.transform.Find("Panel_Dialog_GDPR").gameObject.SetActive(true);
                GameObject.Find("Image_DIALOG_GDPR").transform.Find("Panel_Age").gameObject.SetActive(true);
                GameObject.Find("Image_DIALOG_GDPR").transform.Find("Panel_GDPR").gameObject.SetActive(false);
                // Pre-fills the age field with the stored age_value, so the add and subtract
                // buttons start from it.
                GameObject.Find("InputField_Age").GetComponent<InputField>().text = Advertisment.AD.age_value.ToString();
                break;

		    case "Button_TimeOfDay_Random_Missions":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    // Value 3 is the same value the free-play random time button passes to
				    // FreePlay_Menu.
				    GameObject.Find ("Panel_Mission_Menu").GetComponent<Mission_Menu> ().set_time_of_day (3);
                break;

		    case "Button_Weather_Missions":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_Mission_Menu").GetComponent<Mission_Menu> ().set_sediment ();
                break;

		    // start mission
		    case "Button_Start":
				    {
					    audiomanager.Play_UI_Sound(audiomanager.click);
					    // The scene name is Mission_ followed by the panel's mission number; for
					    // example, mission 8 loads Mission_8.
					    string scenename = "Mission_" + GameObject.Find ("Panel_Mission_Menu").GetComponent<Mission_Menu> ().mission.ToString ();
					    // Missions always use a wagon count of 60, while free play takes its count
					    // from the free-play panel.
					    DataSettings.DS.SetWagonCount(60);
					    GameObject.Find ("Panel_Mission_Menu").GetComponent<Mission_Menu> ().set_play_not_pressed ();					
					    // Start, Back and, when present, Skip are disabled so they cannot be
					    // pressed while the scene loads; Skip may be absent, so it is checked
					    // first.
					    GameObject.Find ("Button_Start").GetComponent<Button>().interactable = false;
					    GameObject.Find ("Button_Back").GetComponent<Button>().interactable = false;
					    if (GameObject.Find ("Button_Skip"))
					    {
						    GameObject.Find ("Button_Skip").GetComponent<Button>().interactable = false;
					    }
					    // The chosen mission is saved before LoadScene, so the first Missions
					    // press on a later visit starts from it.
					    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().mission_value = GameObject.Find ("Panel_Mission_Menu").GetComponent<Mission_Menu> ().mission;
					    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().SaveMissionPrefs ();
					    SceneManager.LoadScene (scenename);
				    }
				    break;

		    // skip mission
		    case "Button_Skip":
                    audiomanager.Play_UI_Sound(audiomanager.click);
                    // The skip happens only through the rewarded ad; if no ad is loaded, the press
                    // just plays the click.
                    if (Advertisment.AD.RewardedAdIsLoaded() == true)
                    {
                        Advertisment.AD.ShowRewardedAd();                         
                    }
                    break;

            case "Button_Skip_test":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // Skips through Mission_Menu directly, with no ad involved.
                GameObject.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().skip_mission();
                break;

		    case "Button_Next":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_Mission_Menu").GetComponent<Mission_Menu> ().next_mission ();				
                break;

		    case "Button_Prev":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_Mission_Menu").GetComponent<Mission_Menu> ().prev_mission ();				
                break;

		    case "Button_Mission_Easy":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    // 0, 1 and 2 pick easy, medium and hard on the mission panel; the free-play
				    // buttons further down pass the same numbers to FreePlay_Menu.
				    GameObject.Find ("Panel_Mission_Menu").GetComponent<Mission_Menu> ().set_difficulty_color (0);
                break;

		    case "Button_Mission_Medium":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_Mission_Menu").GetComponent<Mission_Menu> ().set_difficulty_color (1);
                break;

		    case "Button_Mission_Hard":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_Mission_Menu").GetComponent<Mission_Menu>().set_difficulty_color(2);
                break;

		    case "Button_Next_FreePlay":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().next_level ();
                break;

		    case "Button_Prev_FreePlay":	
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().prev_level ();
                break;

		    case "Button_Next_Task":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().next_task ();
                break;

		    case "Button_Prev_Task":	
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().prev_task ();
                break;

		    case "Button_Next_Train":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().next_train ();
                break;

		    case "Button_Prev_Train":	
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().prev_train ();
                break;

		    case "Button_Easy":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().set_difficulty_color (0);
                break;

		    case "Button_Medium":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().set_difficulty_color (1);
                break;

		    case "Button_Hard":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().set_difficulty_color (2);
                break;
             

		    case "Button_Start_FreePlay":
				    {
					    audiomanager.Play_UI_Sound(audiomanager.click);
					    // Start, Back, Options and, when present, Load are disabled so they cannot
					    // be pressed while the level loads.
					    GameObject.Find ("Button_Start_FreePlay").GetComponent<Button>().interactable = false;
					    GameObject.Find ("Button_Back_from_FreePlay").GetComponent<Button>().interactable = false;
					    if (GameObject.Find ("Button_Load_FreePlay"))
					    {
						    GameObject.Find ("Button_Load_FreePlay").GetComponent<Button>().interactable = false;
					    }
					    GameObject.Find ("Button_Options_FreePlay").GetComponent<Button>().interactable = false;
					    
					    // DontDestroyOnLoad keeps Freeplay_link alive through the LoadScene at the
					    // end of this case, so the fields set below reach the level scene.
					    Object.DontDestroyOnLoad (GameObject.Find ("Freeplay_link").gameObject);
					    // train is an index into trains.train; the link gets that train's name and
					    // power type rather than the index.
					    int train = GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().train;
					    GameObject.Find ("Freeplay_link").GetComponent<Freeplay_link> ().task = (GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().taskkey);
					    GameObject.Find ("Freeplay_link").GetComponent<Freeplay_link> ().train = GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().trains.train [train].name;
					    // The link gets train_color_number, while the prefs below store
					    // train_color_number_real; the two are separate fields.
					    GameObject.Find ("Freeplay_link").GetComponent<Freeplay_link> ().train_color_version = GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().train_color_number; 
					    GameObject.Find ("Freeplay_link").GetComponent<Freeplay_link> ().train_power_type = GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().trains.train [train].powertype; 
					    GameObject.Find ("Freeplay_link").GetComponent<Freeplay_link> ().difficulty = GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().difficulty;  
					    GameObject.Find ("Freeplay_link").GetComponent<Freeplay_link> ().season = GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().season; 					
					    GameObject.Find ("Freeplay_link").GetComponent<Freeplay_link> ().time_of_day = GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().timeOfDay;
					    GameObject.Find ("Freeplay_link").GetComponent<Freeplay_link> ().sediment = GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().sediment;

					    int level = GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().level;
					    // The same selections are copied into MenuPlayerPrefs as indices and
					    // stored with SaveFreeplayPrefs before the scene changes.
					    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().task_value = GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().task;
					    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().level_value = GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().level;
					    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().train_value = GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().train;
					    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().train_color_value = GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().train_color_number_real; 
					    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().difficulty_value = GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().difficulty;  
					    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().season_value = GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().season; 					
					    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().time_of_day_value = GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().timeOfDay;
					    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().sediment_value = GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().sediment;
					    GameObject.Find ("Canvas").GetComponent<MenuPlayerPrefs> ().SaveFreeplayPrefs ();

                        // level is an index into levels.level. The same levelname goes to NewGame
                        // and then to LoadScene, so the new save and the loaded scene name the
                        // same level.
                        GameObject.Find("DataPersistenceManager").GetComponent<DataPersistenceManager>().NewGame(GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().levels.level[level].levelname);

                        // The wagon count is set before the scene loads, from the panel's maximum
                        // wagon setting.
                        DataSettings.DS.SetWagonCount(GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().GetMaxWagonCountSetting());
                        SceneManager.LoadScene (GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().levels.level [level].levelname);
				    }
				    break;		
	     
		    case "Button_Load_FreePlay":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    // Opens the load panel over the free-play panel; Button_Back_from_Load hides
				    // it again.
				    canvas.transform.Find ("Panel_Load").gameObject.SetActive (true);
                break;
		    case "Button_Load_Game":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    // Loading is left entirely to DataPersistenceManager, which must be an active
				    // object in the scene.
				    GameObject.Find("DataPersistenceManager").GetComponent<DataPersistenceManager>().LoadGame();
                break;
          
		    case "Button_Login_Logout":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    canvas.transform.Find ("Panel_Login_Register").gameObject.SetActive (true);
				    // The login panel is activated before WebSyncManager is told the window has
				    // opened.
				    WebSyncManager.WSM.OnWindowOpen ();
                break;
            
		    case "Button_Color_1":
				    audiomanager.Play_UI_Sound(audiomanager.click);
			        // Colour buttons pass 1 to 5, counting from one rather than zero.
			        GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().set_train_color (1);
                break;

		    case "Button_Color_2":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().set_train_color (2);
                break;

		    case "Button_Color_3":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().set_train_color (3);
                break;

		    case "Button_Color_4":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().set_train_color (4);
                break;

		    case "Button_Color_5":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().set_train_color (5);
                break;

		    // buy train -->
		    case "Button_Buy_Train":
                    // The purchase goes ahead when points equal or exceed the price: with 500
                    // points and a price of 500 the unlock window opens, and with 499 the
                    // not-enough window opens. No click sound is played here.
                    if (GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().available_points_value < GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().price)
                    {
                        GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().not_enough_points_window();
                    }
                    else
                    {
                        GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().unlock_train_by_buy_window();
                    }
                break;

		    case "Button_Season_Summer":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    // Seasons map summer to 0, autumn to 1, winter to 2 and spring to 3.
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().set_season (0);
                break;

		    case "Button_Season_Autumn":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().set_season (1);
                break;

		    case "Button_Season_Winter":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().set_season (2);
                break; 		       

		    case "Button_Season_Spring":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().set_season (3);
                break;

		    case "Button_TimeOfDay_Day":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    // Time of day maps day to 0, sunset to 1, night to 2 and random to 3.
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().set_time_of_day (0);
                break;

		    case "Button_TimeOfDay_Sunset":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().set_time_of_day (1);
                break;

		    case "Button_TimeOfDay_Night":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().set_time_of_day (2);
                break;
				
		    case "Button_TimeOfDay_Random":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().set_time_of_day (3);
                break;

		    case "Button_Weather":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().set_sediment ();
                break;

		    case "Button_Get_Points":
				    audiomanager.Play_UI_Sound(audiomanager.click);
				    // Points are earned through FreePlay_Menu's ad path; this case only forwards
				    // the press.
				    GameObject.Find ("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu> ().get_points_by_ad ();
                break;

            // GDPR protection settings
            case "Button_Age_Substact":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // The age buttons call the private helpers below, which keep button-driven values
                // within 1 to 99.
                Button_Age_Substact();
                break;

            case "Button_Age_Add":
                audiomanager.Play_UI_Sound(audiomanager.click);
                Button_Age_Add();
                break;

            case "Button_1_Age":
                audiomanager.Play_UI_Sound(audiomanager.click);
                Button_Age_Ok();
                break;

            case "Button_1_GDPR":
                audiomanager.Play_UI_Sound(audiomanager.click);
                Button_Yes_GDPR();
                break;

            case "Button_2_GDPR":
                audiomanager.Play_UI_Sound(audiomanager.click);
                Button_No_GDPR();
                break;
            // social buttons 

            case "Button_Soc_Discord":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // Each social button opens a fixed external link in the system browser.
                UnityEngine.Application.OpenURL("https://discord.gg/EXAMPLE_INVITE");
                break;

            case "Button_Soc_Youtube":
                audiomanager.Play_UI_Sound(audiomanager.click);
                UnityEngine.Application.OpenURL("https://www.youtube.com/@examplechannel");
                break;

            case "Button_Soc_Telegram":
                audiomanager.Play_UI_Sound(audiomanager.click);
                UnityEngine.Application.OpenURL("https://t.me/examplechannel");
                break;

            case "Button_Soc_Vk":
                audiomanager.Play_UI_Sound(audiomanager.click);
                UnityEngine.Application.OpenURL("https://vk.com/examplechannel");
                break;

            case "Button_Soc_Rutube":
                audiomanager.Play_UI_Sound(audiomanager.click);
                UnityEngine.Application.OpenURL("https://rutube.ru/channel/00000000/");
                break;

            // Chinese settings

            case "CQ_Button_1":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // The first answer to the terms question quits the application.
                Application.Quit();
                break;

            case "CQ_Button_2":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // Terms are accepted through MenuChineseStart before the question panel is hidden.
                GameObject.Find("Canvas").transform.Find("Chinese_Panels").GetComponent<MenuChineseStart>().AcceptTerms();
                GameObject.Find("Canvas").transform.Find("Chinese_Panels").transform.Find("Panel_Chinese_Question").gameObject.SetActive(false);
                break;

            case "CQ_Button_Terms":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Canvas").transform.Find("Chinese_Panels").transform.Find("Panel_Chinese_Terms").gameObject.SetActive(true);
                break;

            case "CQ_Button_Privacy":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Canvas").transform.Find("Chinese_Panels").transform.Find("Panel_Chinese_Privacy").gameObject.SetActive(true);
                break;

            case "Button_Close_Chinese_Terms":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Canvas").transform.Find("Chinese_Panels").transform.Find("Panel_Chinese_Terms").gameObject.SetActive(false);
                break;

            case "Button_Close_Chinese_Privacy":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Canvas").transform.Find("Chinese_Panels").transform.Find("Panel_Chinese_Privacy").gameObject.SetActive(false);
                break;

            case "Button_Show_Privacy_Chinese":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // The Chinese_Panels container is activated first, then its children are set so
                // that only privacy is visible and the terms and question panels are hidden.
                GameObject.Find("Canvas").transform.Find("Chinese_Panels").gameObject.SetActive(true);
                GameObject.Find("Canvas").transform.Find("Chinese_Panels").transform.Find("Panel_Chinese_Privacy").gameObject.SetActive(true);
                GameObject.Find("Canvas").transform.Find("Chinese_Panels").transform.Find("Panel_Chinese_Terms").gameObject.SetActive(false);
                GameObject.Find("Canvas").transform.Find("Chinese_Panels").transform.Find("Panel_Chinese_Question").gameObject.SetActive(false);
                break;

            case "Button_Show_Terms_Chinese":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // Same pattern as the privacy case, but only the terms panel is left visible.
                GameObject.Find("Canvas").transform.Find("Chinese_Panels").gameObject.SetActive(true);
                GameObject.Find("Canvas").transform.Find("Chinese_Panels").transform.Find("Panel_Chinese_Privacy").gameObject.SetActive(false);
                GameObject.Find("Canvas").transform.Find("Chinese_Panels").transform.Find("Panel_Chinese_Terms").gameObject.SetActive(true);
                GameObject.Find("Canvas").transform.Find("Chinese_Panels").transform.Find("Panel_Chinese_Question").gameObject.SetActive(false);
                break;

            case "Button_Options_FreePlay":
                audiomanager.Play_UI_Sound(audiomanager.click);
                // set_options is called before the options panel is shown, and get_options before
                // it is hidden, so FreePlay_Menu is called at both ends while its panel is still
                // active.
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().set_options();
                canvas.transform.Find("Panel_Freeplay_Options").gameObject.SetActive(true);
                break;

            case "Button_Close_Options":
                audiomanager.Play_UI_Sound(audiomanager.click);
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().get_options();
                canvas.transform.Find("Panel_Freeplay_Options").gameObject.SetActive(false);
                break;            
        }
    }

    /// <summary>
    /// Forces English as the current language, using the name SystemLanguage.English gives as a
    /// string, then refreshes every LocalizeText and LocalizeImage. Resources.FindObjectsOfTypeAll
    /// also returns inactive objects, so hidden panels are refreshed too.
    /// </summary>
    public void SetLanguage()
    {
        LocalDictionary.CurrentLanguage = SystemLanguage.English.ToString();

        LocalizeText[] localizeElements = Resources.FindObjectsOfTypeAll<LocalizeText>();
        LocalizeImage[] localizeImages = Resources.FindObjectsOfTypeAll<LocalizeImage>();

        for (int i = 0; i < localizeElements.Length; i++)
        {
            localizeElements[i].UpdateLocale();
        }

        for (int i = 0; i < localizeImages.Length; i++)
        {
            localizeImages[i].UpdateLocale();
        }
    }


    /// <summary>
    /// Lowers the age in the field but never below 1. An empty field counts as 100, so the first
    /// press shows 99. int.Parse throws on text that is not a whole number.
    /// </summary>
    private void Button_Age_Substact()
    {     
        string age;
        age = GameObject.Find("InputField_Age").GetComponent<InputField>().text;
        if (age == "")
        {
            age = "100";
        }
        int ag = int.Parse(age);
        if (ag > 1)
        {
            ag--;
        }
        GameObject.Find("InputField_Age").GetComponent<InputField>().text = ag.ToString();
    }

    /// <summary>
    /// Raises the age, capped at 99. An empty field counts as 0, so the first press shows 1.
    /// Together with the subtract helper, this keeps button-driven values within the 1 to 99 range
    /// that Button_Age_Ok accepts.
    /// </summary>
    private void Button_Age_Add()
    {      
        string age;
        age = GameObject.Find("InputField_Age").GetComponent<InputField>().text;
        if (age == "")
        {
            age = "0";
        }
        int ag = int.Parse(age);
        if (ag < 99)
        {
            ag++;
        }
        GameObject.Find("InputField_Age").GetComponent<InputField>().text = ag.ToString();
    }

    /// <summary>
    /// Checks the entered age and picks the next step. Empty text returns with the dialog still
    /// open, and ages outside 1 to 99 are ignored the same way.
    /// </summary>
    private void Button_Age_Ok()
    {
        string age;
        age = GameObject.Find("InputField_Age").GetComponent<InputField>().text;
        if (age == "")
        {
            return;
        }

        int ag = int.Parse(age);
        if (ag > 0 && ag < 100)
        {        
            // When europe_value is 1 and the age is over 12, the dialog moves on to the consent
            // step; for example, 30 shows Panel_GDPR. Otherwise the dialog closes and the age is
            // saved directly, with the flag true for 12 or under: 10 saves (10, true), and 30
            // outside that region saves (30, false).
            if (Advertisment.AD.europe_value == 1 && ag > 12)
            {
                GameObject.Find("Image_DIALOG_GDPR").transform.Find("Panel_Age").gameObject.SetActive(false);
                GameObject.Find("Image_DIALOG_GDPR").transform.Find("Panel_GDPR").gameObject.SetActive(true);
            }
            else
            {
                GameObject.Find("Panel_Dialog_GDPR").gameObject.SetActive(false);
                if (ag > 12)
                {
                    Advertisment.AD.SaveRegionPrefs(ag, false);
                }
                else
                {
                    Advertisment.AD.SaveRegionPrefs(ag, true);
                }

                // Ads are initialised only when the dialog was not opened over the settings menu;
                // when opened from settings, the choice is only saved.
                if (!canvas.transform.Find("Panel_Settings_Menu").gameObject.activeSelf)
                {
                    Advertisment.AD.Init_Ads();
                }
            }
        }
    }

    /// <summary>
    /// Yes answer of the consent step: saves the age with the flag false. The field is reached
    /// through transform.Find because Panel_Age is hidden at this step and GameObject.Find would
    /// not see it.
    /// </summary>
    private void Button_Yes_GDPR()
    {
        string age;
        age = GameObject.Find("Image_DIALOG_GDPR").transform.Find("Panel_Age").transform.Find("InputField_Age").GetComponent<InputField>().text;
        int ag = int.Parse(age);
        Advertisment.AD.SaveRegionPrefs(ag, false);

        if (!canvas.transform.Find("Panel_Settings_Menu").gameObject.activeSelf)
        {
            Advertisment.AD.Init_Ads();
        }

        // The dialog closes only after the ad check, so Panel_Settings_Menu is read while the
        // dialog is still open.
        GameObject.Find("Panel_Dialog_GDPR").gameObject.SetActive(false);
    }

    /// <summary>
    /// No answer: same steps as the yes answer but saves the flag as true, the same flag
    /// Button_Age_Ok saves for ages 12 and under.
    /// </summary>
    private void Button_No_GDPR()
    {
        string age;
        age = GameObject.Find("Image_DIALOG_GDPR").transform.Find("Panel_Age").transform.Find("InputField_Age").GetComponent<InputField>().text;
        int ag = int.Parse(age);
        Advertisment.AD.SaveRegionPrefs(ag, true);

        if (!canvas.transform.Find("Panel_Settings_Menu").gameObject.activeSelf)
        {
            Advertisment.AD.Init_Ads();
        }
        GameObject.Find("Panel_Dialog_GDPR").gameObject.SetActive(false);
    }
}
