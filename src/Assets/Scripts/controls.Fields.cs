/*
 * Holds the scene-wide state of a level (trains, interface references, player-pref keys, scores,
 * timers and the task list `targets`) and the methods the other parts of `controls` share. `Start`
 * wires up the references, then starts two coroutines that wait for `keyboard_input_enabled`
 * before showing the driving controls and starting the tasks; `Update` refreshes the HUD only
 * after that flag is set. Task progress is tracked by polling coroutines that capture
 * `currentTarget` when they start and quit once it changes, so a task can be replaced at any time.
 * The `*_running` flags stop a second copy of a coroutine from starting, and `freetrain_temp`
 * carries the train chosen on the minimap or by task generation until the next action uses it and
 * clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

using Random = UnityEngine.Random;

// The fields of controls, and the methods that the other pieces share.
public partial class controls
{
    /// <summary>
    /// Other classes reach the level's controls through this static, for example `TrackRoughness`
    /// and `TrainCollisionMain.ForceCollide` via `controls.CTRL`.
    /// </summary>
    public static controls CTRL;
    /// <summary>
    /// Read by `braker` when routing a rolling cut: 0 picks the sorting path by wagon type, 1 by
    /// the destination the player gave the wagon.
    /// </summary>
    public static int sortType;

    /** level, trains and helpers **/
    public ObjectsGenerator objgen;
    public PathAnalizer pathanalizer;
    /// <summary>
    /// The train the player drives now; `Switch_main_train_everywhere` makes every other locomotive
    /// run as a free train.
    /// </summary>
    public MainTrain train;
    /// <summary>
    /// Filled in `Start` with the objects of all `FreeTrain`s present at that time; trains added
    /// later are kept in `addedTrainsDictionary` instead, and random task generation picks only
    /// from this array.
    /// </summary>
    public GameObject[] trains = new GameObject[0];
    public FreeTrain[] freetrainpool = new FreeTrain[0];
    public List<MainTrain> maintrainpool = new List<MainTrain>();
    public List<FreeTrain> ftmaintrainpool = new List<FreeTrain>();
    public Car[] cars = new Car[0];
    public Blocker[] blockers = new Blocker[0];
    public AudioManager audiomanager;
    public CameraControl cameracontrol;
    public DisableFarObjects disablefarobjects;
    public Sediment sediment;
    public MissionProgress missionProgress;
    public Target_wagons_indicator target_wagons_indicator;
    public Disconnect_Indicator disconnect_indicator;
    public GameObject locomotive_indicator;
    public GameObject cleaner;
    public GameObject returnobj;
    /// <summary>
    /// Repair signs; `ForceCollide` takes the first inactive one for a crashed wagon, and
    /// `ShowRepairSignsOnMap` shows the minimap icons of the active ones.
    /// </summary>
    public Ukazatel[] ukazatel_pool = new Ukazatel[0];
    public Transform ukazatel_pool_parent;
    public SmokeDiesel[] smoke_diesel = new SmokeDiesel[0];
    public SmokeDiesel[] smoke_diesel_dummy = new SmokeDiesel[0];
    /// <summary>
    /// Only the first `realMainTrainCount` entries are read: the powered trains whose fuel and
    /// presence the fuel and power coroutines check.
    /// </summary>
    public MainTrain[] mainTrainsInCurrentTrain = new MainTrain[0];
    /// <summary>
    /// The train chosen by a minimap tap or by random task generation; each action that uses it
    /// sets it back to null.
    /// </summary>
    public FreeTrain freetrain_temp;
    public DummyTrain dummytrain;
    public DummyTrain horn_dummy;
    public TrainCollisionMain clicked_wagon;
    public TrainCollisionMain last_clicked_wagon_for_repair;
    /// <summary>
    /// Keyed by each wagon's `wagon_id`; removing an added train takes its wagons out first.
    /// </summary>
    public Dictionary<int, TrainCollisionMain> wagon_tc_dictionary = new Dictionary<int, TrainCollisionMain>();
    /// <summary>
    /// Keyed by train object name, which `RemoveFreetrainFromMap` uses for lookup and `SaveData`
    /// uses as the key of its born wagon count.
    /// </summary>
    public Dictionary<string, FreeTrain> addedTrainsDictionary = new Dictionary<string, FreeTrain>();
    public FreePlay_Menu.Trains trainsFromJSON;
    public GameObject addedTrainFromJSONGameobject;
    public TextAsset brakersTextAsset;
    public int Max_wagon_count;
    public int realMainTrainCount;
    public int soundSecondaryEngineIndex = -1;
    public float maxSpeedAllPower;
    public int currentTrainFromJSON, currentTrainColorFromJSON;
    public int add_wagon_count = 1;
    public int scores_needed;
    public float freeDistance;
    /// <summary>
    /// Layers in this mask are skipped by the minimap raycast, which casts against `~mask`.
    /// </summary>
    public LayerMask mask;
    public Vector3 horn_height = new Vector3(0f, 1.5f, 0f);
    public Ray ray;
    public RaycastHit horn_hit;

    /** level mode and settings **/
    public string Full_level_name;
    public int currentMission;
    public bool freeplay, free_hunt_mode, loadedFromSave;
    public int difficulty;
    public int season;
    public string targets_text = "";
    public float decouple_speed_limit = 7f;
    public float difficulty_blocker_prop_easy, difficulty_blocker_prop_medium, difficulty_blocker_prop_hard;
    public bool level_with_sorting_hill, level_with_rotation_switch, level_with_sort_type_control;
    public bool allowAllPower, allowFreeDisconnect;
    public bool train_breakdown;
    public bool keyboard_input_enabled;
    public bool pause;
    /// <summary>
    /// `Pause` restores `Time.timeScale` to this value, not to 1, when unpausing.
    /// </summary>
    public float timeMult = 1f;
    public float touchtime;
    public Vector3 touch_pos;
    public bool verticalWasPressed;
    /// <summary>
    /// -1 while no door animation runs; while it is 0 or more, `Update` leaves the door lamp to
    /// `animate_doors`.
    /// </summary>
    public float door_anim = -1f;
    public float reversed_last_time = -1f;
    public float lastmessagetime = -100f;
    public int last_switch = -1, last_switch_state = -1, last_block_point_to_check = -1;
    public int last_train_id;
    public bool connect_status_last;
    public bool inverted_index_wagon_need_recalculate;
    public bool cruise_control_enabled, track_repair_in_progress;
    public bool horned_before_target, horned_before_go;

    /** player prefs keys (as the menu's MenuPlayerPrefs writes them) and their values **/
    private string antialiasing = "AntiAliasing";
    private string shadowquality = "ShadowQuality";
    private string fxvolume = "FXVolume";
    private string musicvolume = "MusicVolume";
    private string mission_complete = "MissionComplete";
    private string simple_terrain_shader = "Simple_Terrain_Shader";
    private string realistic_mode = "Realistic_Mode";
    private string cameraangle = "CameraAngle";
    private string available_points = "Available_Points";
    private string time_of_day_missions = "Missions_Time_Of_Day";
    private string sediment_missions = "Missions_Sediment";
    private string use_different_wagon_color_multiplier = "Wagon_Color_Variation";
    private string use_postprocess = "Post_Process";
    private string z_depth_quality = "Z_Depth_Quality";
    private string mission_difficulty = "Mission_Difficulty";
    private string exeed_length = "Exeed_Length";
    private string day_length = "Day_Length";
    private string random_placement = "Random_Placement";
    private string speeding_fines = "Speeding_Fines";
    private string station_passenger_speed = "Passenger_Station_Speed";
    private string station_cargo_speed = "Cargo_Station_Speed";
    public float fxvolume_value, musicvolume_value, cameraangle_value;
    /// <summary>
    /// `mission_complete_value` is the highest mission number finished, and
    /// `mission_complete_window` only ever raises it. `night_mode_value` 3 and
    /// `sediment_mode_value` 1 make `LoadData` start the day cycle and the weather.
    /// </summary>
    public int mission_complete_value, time_of_day_missions_value, sediment_mode_value, night_mode_value, z_depth_quality_value;
    public bool realistic_mode_value, simple_terrain_shader_value, use_different_wagon_color_multiplier_value, use_postprocess_value;
    public int available_points_value, best_score;
    public int exeed_length_value, exeed_length_value_meters = -1, day_length_value, random_placement_value, speeding_fines_value;
    public int station_passenger_speed_value, station_cargo_speed_value;

    /** scores and timers **/
    public float timer;
    public double timerDouble;
    /// <summary>
    /// The HUD and the end dialog show `round(score) + score_add`.
    /// </summary>
    public float score, scoreLoad;
    /// <summary>
    /// Task bonuses, added by the task checks in whole points.
    /// </summary>
    public int score_add;
    public int score_passenger_transportation = 500;
    public int score_free_train_transportation = 500;
    public int score_free_train_connect = 200;
    public int score_crazy_train_stop = 1000;
    public int score_open_door_penalty = -100;
    public float missionTimelimit;
    public bool mission_failed;
    /// <summary>
    /// One instance each, reused by the polling coroutines instead of a new wait object per loop.
    /// </summary>
    public WaitForSeconds delay = new WaitForSeconds(1f);
    public WaitForSeconds delay_5sec = new WaitForSeconds(5f);
    public WaitForSeconds speed_check_delay = new WaitForSeconds(0.5f);
    public WaitForSeconds time_check_delay = new WaitForSeconds(1f);
    public WaitForSeconds check_open_door_delay = new WaitForSeconds(3f);

    /** targets **/
    public Targets[] targets = new Targets[0];
    public Targets[] targets_1, targets_2;
    /// <summary>
    /// `save_target` holds the task a minimap tap offered, for the button's handler.
    /// </summary>
    public int currentTarget, currentTargetArray = -1, targetForCheck, targetNumSave = -1, save_target;
    public int lastActivePassenderTarget, target_shift_for_mission_progress, find_freetrain_by_wagon_result;
    /// <summary>
    /// Free-hunt tasks fill slots 1 up to this index minus one; with 3 that is slot 1 (connect) and
    /// slot 2 (delivery). `SaveData` sizes its array with it.
    /// </summary>
    public int freehunt_target_slots_last_index = 3;
    public bool target_path_reserved, all_target_wagons_are_connected;
    /// <summary>
    /// Each `*_running` flag is true while its coroutine runs, so a second start is refused.
    /// </summary>
    public bool check_target_pereodicaly_running, check_sorting_hill_target_pereodicaly_running;
    public bool check_not_fully_complete_sorting_targets_running, set_target_to_freetrain_unsorted_running;
    public int check_not_fully_complete_sorting_targets_count;
    public bool generate_random_sorting_task_running, generate_random_passenger_task_running, generate_random_task_running;
    public bool calculateAllPower_running, breakdown_coroutine_running, check_snow_pereodicaly_for_clean_running;
    public bool breakWheelsOnBrake_running, checkSpeedPereodicaly_running, add_train_running, penaltyForSpeeding_running;
    public bool fuel_coroutine_running, Animate_follow_train_running, animate_camera_angle_by_key_coroutine, passenger_load_running;

    /** time of day and weather **/
    public MaterialChangedByTimeofDay[] MaterialChangedByTimeofDay = new MaterialChangedByTimeofDay[0];
    /// <summary>
    /// One entry per time of day, indexed 0 to 3 as in `TimeOfDaySettings`.
    /// </summary>
    public TimeOfDaySettings[] timeOfDaySettingsArray = new TimeOfDaySettings[4];
    public float timeOfDay;
    public float TimeOfDayLightnessMultiplier;
    public float dayNightDuration, sunriseSunsetDuration;
    public int _Opacity, _Emission;
    public Light dirLight;
    public Color dirLightColorStart;
    public float dirLightIntensityStart;
    public float offsetX, offsetY, offsetXRain, offsetYRain;
    public UnityEvent TurnOnOffHeadLightsEvent = new UnityEvent();
    public UnityEvent TurnOnOffInsideLightsEvent = new UnityEvent();

    /** cameras **/
    public Camera maincamera;
    public int cameranumber = 3, camerapointnumber = 3;
    public int cameracur, camerapointcur;
    public float cameraangle_value_last, cameraheight_value_last, cameradistance_value_last;

    /** interface **/
    public Canvas canvas;
    public RectTransform canvasRect, messagesScrollRect;
    public CanvasGroup transparent_interface, top_interface, speed_limit, type_set_interface, dialog_interface;
    public RectTransform type_set_interface_rect;
    public Text speed_limit_text;
    public int speed_limit_text_state;
    public RectTransform signalrect;
    public Vector2 signalstartpos, signalendpos;
    public Image cur_image;
    public Color opaque_color = new Color(1f, 1f, 1f);
    public Color transparent_color = new Color(1f, 1f, 1f, 0.4f);
    public Image door_1_image, door_2_image, door_status_lamp, connect_status_lamp, disconnect_status_lamp, connect_free_lamp, connect_free_image;
    public RectTransform door1rect, door2rect;
    /// <summary>
    /// End positions are the open doors; `animate_doors` lerps between start and end.
    /// </summary>
    public Vector3 door1startpos, door2startpos, door1endpos, door2endpos;
    /// <summary>
    /// The alpha mirrors the state: 1 when doors are open or the train is coupled, 0 otherwise.
    /// `Update` compares the alpha to the train to notice a change.
    /// </summary>
    public Color door_status_color, connect_status_color;
    public Image switch_rotation_image, sort_type_image;
    public Button banner;
    public GameObject dialog_panel, dialog_panel_v2;
    public BoxCollider dialog_interface_box_collider;
    public Button dialog_btn1, dialog_btn2, dialog_btn_close, dialog_v2_btn1, dialog_v2_btn2, dialog_v2_btn3, dialog_v2_btn_close;
    public RectTransform dialog_btn1_rect;
    public Text dialog_text, dialog_btn1_text, dialog_btn2_text, dialog_v2_text, dialog_v2_btn1_text, dialog_v2_btn2_text, dialog_v2_btn3_text;
    public Image follow_train_lamp, show_icons_lamp;
    public Color follow_train_status_color;
    public GameObject minimapCamera, minimapTarget, minimapBackground, minimapMainTrain, minimapMap, minimap_button;
    public Camera Minimapcamera;
    public CameraMinimap camMinimap;
    public GameObject[] minimapFreetrainDisplayTarget = new GameObject[10];
    public Text txt_use_zoom, minimap_button_text, minimap_button_text_2, minimap_button_text_3;
    public Button minimap_button_btn, minimap_button_btn_2, minimap_button_btn_3;
    public bool minimap_enabled, minimap_follow_train_status, map_zoom_was_used;
    public Image headlight_lamp, insidelight_lamp, insideLight_image, all_power_image, all_power_lamp, snowplow_image, snowplow_image_lamp;
    public Image repair_track_image, repair_track_image_lamp, measure_track_image, measure_track_image_lamp;
    public Image cruise_control_image, cruise_control_image_lamp, grinding_image, grinding_image_lamp, settings_lamp;
    public GameObject settings_parent, messagesPanel, savePanel, addTrainPanel, colorSelectOfTrainToAdd;
    public Image messages_lamp;
    public Color messages_status_lamp_color = new Color(1f, 1f, 1f);
    public Text txt_score_add_train, txt_score_add_train_full, add_wagon_counter;
    public Button add_train_btn, add_wagon_btn, remove_wagon_btn;
    public Button[] colorAddTrainButtons;
    public Vector3[] colorAddTrainButtonsStartPos;
    public Slider fuel_slider, recover_slider, repair_slider, speed_shock_slider;
    public Image fuel_slider_image, speed_shock_slider_progress_image;
    public GameObject fuel_parent, recover_parent, repair_parent;
    public Color fuel_normal_color = new Color(1f, 1f, 1f);
    public Color fuel_warning_color = new Color(1f, 0f, 0f);
    public Text txt_repair, txt_score, txt_best, txt_speed, txt_time, txt_timelimit, txt_timelimit_name;
    public Color default_text_color = new Color(1f, 1f, 1f);
    public Color positive_shock_color = new Color(0f, 1f, 0f);
    public Color negative_shock_color = new Color(1f, 0f, 0f);
    public int shock_type_last;
    public Signal_Arrow_on_screen signal_arrow_on_screen;
    public Signal_Arrow sarrow;
    public Image opened_door_image_hl, connect_image_hl, disconnect_image_hl, go_image_hl, reverse_image_hl, stop_image_hl, switch_image_hl;
    public Image switch_rotation_image_hl, target_image_hl, camera_image_hl, horn_image_hl, map_image_hl, crane_image_hl, settings_image_hl;
    public Image all_power_hl, snowplow_hl, repair_track_hl, cruise_image_hl, measure_image_hl, focus_image;
    /// <summary>
    /// `mission_help` pulses `hl_color` on the control to use next and fades `focus_color` in on
    /// the focus ring.
    /// </summary>
    public Color focus_color, hl_color;
    public Image busy_indicator, open_door_progress;
    public RectTransform busy_indicator_rect;
    public Color busy_indicator_color = new Color(1f, 1f, 1f);
    public Color open_door_progress_color = new Color(1f, 1f, 1f);

    /** start: the level's trains; the driving controls come up when the level has loaded **/
    void Start()
    {
        // The objects named "path" and "train" must exist in the scene. `objgen` must already be
        // set, because the far-object switcher is taken from it.
        pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();
        train = GameObject.Find("train").GetComponent<MainTrain>();
        disablefarobjects = objgen.GetComponent<DisableFarObjects>();
        // Only trains present now are gathered; trains added during play are handled through
        // `addedTrainsDictionary`.
        trains = Array.ConvertAll(FindObjectsOfType<FreeTrain>(), t => t.gameObject);
        trainsFromJSON = JsonUtility.FromJson<FreePlay_Menu.Trains>(Resources.Load<TextAsset>("FreePlay").text);
        // Keeps the camera slider values as they are at start.
        cameraangle_value_last = settings_parent.transform.Find("Slider_CAMERA_ANGLE").GetComponent<Slider>().value;
        cameraheight_value_last = settings_parent.transform.Find("Slider_CAMERA_HEIGHT").GetComponent<Slider>().value;
        cameradistance_value_last = settings_parent.transform.Find("Slider_CAMERA_DISTANCE").GetComponent<Slider>().value;
        // Shows the fuel, door and power controls of the starting train before the load finishes;
        // both coroutines below then wait on `keyboard_input_enabled`.
        set_controls_for_train_type();
        StartCoroutine(show_controls_after_load());
        StartCoroutine(start_tasks_after_load());
    }

    /// <summary>
    /// Polls once a frame until input is enabled, then activates each driving control by its name
    /// under the canvas.
    /// </summary>
    IEnumerator show_controls_after_load()
    {
        while (!keyboard_input_enabled) yield return null;
        foreach (string n in new[] { "Image_GO", "Image_REVERSE", "Image_STOP", "Image_SWITCH", "Image_HORN", "Image_CAMERA_v2", "Image_CAMERA_POINT", "Image_SETTINGS" })
            canvas.transform.Find(n).gameObject.SetActive(true);
        if (level_with_rotation_switch) set_rotation_switch_controller_opacity(1f);
        pathanalizer.switch_detect_shift();
    }

    void Update()
    {
        // Until input is enabled, nothing updates, so `timer` starts counting from that moment.
        if (!keyboard_input_enabled) return;
        timer += Time.deltaTime;
        timerDouble += Time.deltaTime;
        // The cast applies to `timer` before the division: 125.7 s gives 125/60 = 2 and 125 % 60 =
        // 5, shown as "02:05".
        txt_time.text = ((int)timer / 60).ToString("00") + ":" + ((int)timer % 60).ToString("00");
        // A speed of 10 shows as 18.
        txt_speed.text = Mathf.RoundToInt(train.speed * 1.8f).ToString();  // in the units of the limit signs
        // A score of 1234.6 with `score_add` 500 rounds to 1235 + 500 and shows "01735".
        txt_score.text = (Mathf.RoundToInt(score) + score_add).ToString("00000");
        // The lamps are set only when the alpha no longer matches the train's state, not every
        // frame.
        if (connect_status_color.a != (train.connect_status ? 1f : 0f)) set_connect_lamps();  // also after a restart or a change of the main train
        // While a door animation runs, the lamp is left alone; `animate_doors` snaps it when it
        // ends.
        if (door_anim < 0f && door_status_color.a != (train.doors_status ? 1f : 0f)) set_door_lamp();
        if (minimap_enabled) minimap_tap();
    }

    /** minimap: a tap (not a drag) on a wagon of a delivery or sorting task other than the current one offers that task on Button_Minimap;
        on a wagon of an added train standing as itself (not driven) it chooses that train: Button_Minimap_3 removes it, Button_Minimap_2 (a locomotive) drives it **/
    private void minimap_tap()
    {
        // The press position is kept so the release can be told apart from a drag.
        if (Input.GetMouseButtonDown(0)) touch_pos = Input.mousePosition;
        // Only a release within 10 pixels of its press counts as a tap. Every other frame returns
        // here before the buttons are touched.
        if (!Input.GetMouseButtonUp(0) || Vector3.Distance(touch_pos, Input.mousePosition) > 10f) return;
        int found = -1;
        FreeTrain added = null;
        RaycastHit hit;
        // Casts from the tapped minimap point as far as the minimap camera sees, ignoring the
        // masked layers, and accepts only a wagon collider.
        if (Physics.Raycast(Minimapcamera.ScreenPointToRay(Input.mousePosition), out hit, Minimapcamera.farClipPlane, ~(int)mask) && hit.collider.CompareTag("wagon"))
        {
            clicked_wagon = hit.collider.GetComponent<TrainCollisionMain>();
            // The wagon is held by its own `FreeTrain` and is in no main train, and that train is
            // one of the added ones.
            if (clicked_wagon.ftcur == clicked_wagon.ft && clicked_wagon.mtcur == null && addedTrainsDictionary.ContainsValue(clicked_wagon.ft)) added = clicked_wagon.ft;
            // Stops at the first unfinished delivery or sorting task, other than the current one,
            // that lists the tapped wagon.
            for (int i = 0; i < targets.Length && found < 0; i++)
            {
                if ((targets[i].type == 1 || targets[i].type == 10) && i != currentTarget && targets[i].completeTime < 0f
                    && targets[i].wagons_tc != null && Array.IndexOf(targets[i].wagons_tc, clicked_wagon) >= 0) found = i;
            }
        }
        // Overwritten on every tap, so a tap that misses an added train clears the choice and
        // hides both of its buttons.
        freetrain_temp = added;
        minimap_button_btn_3.gameObject.SetActive(added != null);
        // Only an added train that has its own `MainTrain` can be driven.
        minimap_button_btn_2.gameObject.SetActive(added != null && added.GetComponent<MainTrain>() != null);
        minimap_button_text_2.text = LocalDictionary.dictionary["drive_train"];
        minimap_button_text_3.text = LocalDictionary.dictionary["remove_train"];
        minimap_button.SetActive(found >= 0);
        if (found < 0) return;
        save_target = found;
        minimap_button_text.text = LocalDictionary.dictionary["activate_task"];
    }

    /** driving: doors, coupling and the switch ahead, with their lamps **/
    private void door_action()
    {
        // The target state is read before `doors()` changes it. When `doors()` returns false,
        // nothing further happens.
        bool open = !train.doors_status;
        if (!train.doors()) return;
        StartCoroutine(animate_doors(open));
        // The flag keeps a second load from starting while one still runs.
        if (open && !passenger_load_running) StartCoroutine(Passenger_Load_One());  // passengers board at the target station
        if (open) StartCoroutine(Check_Open_Door_Pereodicaly());
    }

    // one load at a time; it ends when the doors close before the passengers are in
    IEnumerator Passenger_Load_One()
    {
        passenger_load_running = true;
        // The inner load is stepped by hand: each `MoveNext` runs one step and its yield value is
        // passed on. Once the doors are shut and not moving, the loop stops and the inner load is
        // never finished.
        IEnumerator load = Passenger_Load_Progress();
        while ((train.doors_status || train.doors_moving) && load.MoveNext()) yield return load.Current;
        // The progress image goes away whether the load finished or was cut off.
        open_door_progress.enabled = false;
        passenger_load_running = false;
    }

    IEnumerator animate_doors(bool open)
    {
        // `door_anim` grows by `deltaTime / door_time` each frame, so it reaches 1 after
        // `door_time` seconds; with `door_time` 2 at 60 fps it adds about 0.0083 per frame. The
        // loop runs as long as the train reports its doors moving.
        for (door_anim = 0f; train.doors_moving; door_anim += Time.deltaTime / train.door_time)
        {
            // The clamp keeps overshoot at 1; closing runs the same fraction backwards.
            float t = Mathf.Clamp01(open ? door_anim : 1f - door_anim);
            door1rect.localPosition = Vector3.Lerp(door1startpos, door1endpos, t);
            door2rect.localPosition = Vector3.Lerp(door2startpos, door2endpos, t);
            yield return null;
        }
        // Back to -1, so `Update` resumes checking the lamp; the lamp is then snapped to the final
        // door state.
        door_anim = -1f;
        set_door_lamp();
    }

    void set_door_lamp()
    {
        door1rect.localPosition = train.doors_status ? door1endpos : door1startpos;
        door2rect.localPosition = train.doors_status ? door2endpos : door2startpos;
        door_status_color.a = train.doors_status ? 1f : 0f;
        door_status_lamp.color = door_status_color;
    }

    private void connect_action()
    {
        // When `connect()` returns false, no task is checked.
        if (!train.connect()) return;
        if (currentTarget >= 0 && targets[currentTarget].type == 2 && check_all_target_wagons_are_connected(-1)) next_target_or_complete(currentTarget, score_free_train_connect);  // train formed
        else if (currentTarget >= 0 && targets[currentTarget].type == 1) set_target_after_connect();
        if (train.contains_broken_wheels_wagon)  // the slow limit of a wagon with broken wheels, and the breakdown above it
        {
            StartStopShowSpeedLimit();
            if (!checkSpeedPereodicaly_running) StartCoroutine(Check_Speed_Pereodicaly());
        }
    }

    private void disconnect_action()
    {
        // Both flags are read before `disconnect()` changes the consist.
        bool broken = train.contains_broken_wheels_wagon, sorting = level_with_sorting_hill && currentTarget >= 0 && targets[currentTarget].type == 10;
        // `first` is used as the number of wagons ahead of the main train's own wagons.
        int first = train.GetFirstMainTrainWagon();
        if (sorting && first > 0)  // over the hump the leading cut of one wagon type rolls off, the braker sends it to the path of its type
        {
            int d = 0;
            while (d + 1 < first && train.wagon_tc[d + 1].type == train.wagon_tc[0].type) d++;
            train.disconnect_index = d;
        }
        // When `disconnect()` returns false, the speed limit and the sorting checks are left as
        // they were.
        if (!train.disconnect()) return;
        if (broken) StartStopShowSpeedLimit();
        // Starts the check of sorting tasks that are not fully complete.
        if (sorting) Start_Check_Not_Fully_Complete_Sorting_Targets();
    }

    void set_connect_lamps()
    {
        // The uncouple lamp is shown only while the train is coupled.
        connect_status_last = train.connect_status;
        connect_status_color.a = train.connect_status ? 1f : 0f;
        connect_status_lamp.color = connect_status_color;
        disconnect_status_lamp.gameObject.SetActive(train.connect_status);
    }

    private void switch_action()
    {
        // Moves the path analyzer's switch pointer to the next switch ahead of the train.
        pathanalizer.set_pos_to_next_switch();
        int s = pathanalizer.switch_num;
        // Asks for the opposite state (1 - 0 = 1, 1 - 1 = 0); the click plays only when the switch
        // actually changes.
        if (pathanalizer.switch_switch_to_state(s, 1 - pathanalizer.switch_state[s], train.train_id)) audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
    }

    /** save and load (free play) **/
    public void LoadData(ref GameData data)
    {
        // Fields restored here must match those written in `SaveData`.
        realistic_mode_value = data.realistic_mode_value;
        timeOfDay = data.timeOfDay;
        offsetX = data.offsetX;
        offsetY = data.offsetY;
        offsetXRain = data.offsetXRain;
        offsetYRain = data.offsetYRain;
        if (night_mode_value == 3)  // Awake leaves the running day to the load
        {
            StartCoroutine(TimeOfTheDayCoroutine());
        }
        // The light's color and intensity are captured before the weather starts.
        if (sediment_mode_value == 1)
        {
            dirLightColorStart = dirLight.color;
            dirLightIntensityStart = dirLight.intensity;
            StartCoroutine(SedimentControl());
        }
        currentTarget = data.currentTarget;
        // Slot 0 is not saved, so the loop starts at 1. `targets` must already have at least as
        // many entries as the saved array.
        for (int i = 1; i < data.targets.Length; i++)  // the free-hunt tasks made in game
        {
            TargetsData t = data.targets[i];
            // An empty saved name means the task names no object.
            targets[i] = new Targets(t.type, t.station, t.path, t.start, t.end, t.gameobject != "" ? GameObject.Find(t.gameobject) : null, t.gameobject, -100, -100, -100);
            // Wagons are stored by key and turned back into wagon references through
            // `FreeTrain.wagons_by_keys`.
            targets[i].wagons_tc = FreeTrain.wagons_by_keys(t.wagons_tc);
            targets[i].wagons_tc_full = FreeTrain.wagons_by_keys(t.wagons_tc_full);
        }
    }

    public void SaveData(ref GameData data)
    {
        data.realistic_mode_value = realistic_mode_value;
        data.currentTarget = currentTarget;
        // Outside free hunt, no tasks are saved. In free hunt, entry 0 stays empty and entries 1
        // up to the last slot index minus one are written; with 3, that is entries 1 and 2.
        data.targets = new TargetsData[free_hunt_mode ? freehunt_target_slots_last_index : 0];
        for (int i = 1; i < data.targets.Length; i++)
        {
            Targets t = targets[i];
            // The Unity object test is false for a missing or destroyed object, which is then
            // saved as an empty name.
            data.targets[i] = new TargetsData { type = t.type, station = t.station, path = t.path, start = t.start, end = t.end, gameobject = t.gameobject ? t.gameobject.name : "",
                                                wagons_tc = FreeTrain.wagon_keys(t.wagons_tc), wagons_tc_full = FreeTrain.wagon_keys(t.wagons_tc_full) };
        }
        data.timeOfDay = timeOfDay;
        data.offsetX = offsetX;
        data.offsetY = offsetY;
        data.offsetXRain = offsetXRain;
        data.offsetYRain = offsetYRain;
        List<string> addedTrains = new List<string>();
        // Each added train is saved by its source name, and its born wagon count by its name.
        // `data.FreetrainBornCount` must already exist for the indexer to write to.
        foreach (KeyValuePair<string, FreeTrain> added in addedTrainsDictionary)
        {
            addedTrains.Add(added.Value.sourceName);
            data.FreetrainBornCount[added.Key] = added.Value.bornWagonCount;
        }
        data.addedTrains = addedTrains.ToArray();
    }

    /** dialogs, pause, mission end **/
    private void BannerAction()
    {
        banner.gameObject.SetActive(false);
        // The ad object may be absent, so it is checked before use.
        if (Advertisment.AD) Advertisment.AD.HideBanner();
    }

    public void dialog_window(string text, string button1_text, string button2_text, UnityAction btn1_event, UnityAction btn2_event,
                              bool close_button, bool single_button, int escapeFunctionIndex = -1, bool pause_game = false)
    {
        dialog_panel.SetActive(true);
        dialog_interface.alpha = 1f;
        dialog_interface.interactable = true;
        dialog_interface_box_collider.enabled = true;
        dialog_text.text = text;
        dialog_btn1_text.text = button1_text;
        dialog_btn2_text.text = button2_text;
        // Old listeners are removed so that actions from an earlier dialog do not fire too.
        dialog_btn1.onClick.RemoveAllListeners();
        dialog_btn2.onClick.RemoveAllListeners();
        if (btn1_event != null) dialog_btn1.onClick.AddListener(btn1_event);
        if (btn2_event != null) dialog_btn2.onClick.AddListener(btn2_event);
        // A button labelled with the ad text can be clicked only while a rewarded ad is loaded.
        dialog_btn1.interactable = button1_text != LocalDictionary.dictionary["ad"] || Advertisment.AD.RewardedAdIsLoaded();
        dialog_btn2.interactable = button2_text != LocalDictionary.dictionary["ad"] || Advertisment.AD.RewardedAdIsLoaded();
        dialog_btn2.gameObject.SetActive(!single_button);
        Vector2 pos = dialog_btn1_rect.anchoredPosition;  // one button in the middle, two side by side
        // Button 2's x is mirrored for button 1: with button 2 at x = 150, button 1 goes to -150.
        // With a single button, button 1 is centred at 0.
        pos.x = single_button ? 0f : -Mathf.Abs(dialog_btn2.GetComponent<RectTransform>().anchoredPosition.x);
        dialog_btn1_rect.anchoredPosition = pos;
        dialog_btn_close.gameObject.SetActive(close_button);
        // `Pause` toggles, so it is called only when the game is not already paused.
        if (pause_game && !pause)
        {
            Pause();
        }
    }

    public void close_dialog_window()
    {
        // Reverses each step of `dialog_window`, including the collider that blocks taps behind
        // the dialog.
        dialog_interface.alpha = 0f;
        dialog_interface.interactable = false;
        dialog_interface_box_collider.enabled = false;
        dialog_panel.SetActive(false);
    }

    public void close_dialog_window_v2()
    {
        dialog_panel_v2.SetActive(false);
    }

    public void Pause()
    {
        // A toggle: two calls bring the game back to its speed before the pause.
        pause = !pause;
        Time.timeScale = pause ? 0f : timeMult;
        AudioListener.pause = pause;
    }

    // the pause control toggles; while paused its dialog leads back to the menu
    private void pause_action()
    {
        Pause();
        // The single button returns to the menu; the second button's text is empty and the button
        // is hidden.
        if (pause) dialog_window(LocalDictionary.dictionary["pause"] + "\n" + txt_score.text, LocalDictionary.dictionary["menu"], "", return_to_menu, null, false, true);
        else close_dialog_window();
    }

    private void return_to_menu()
    {
        // The points are saved in free play only.
        SaveUserPrefs();
        if (freeplay) SavePointsPref();
        // `Time.timeScale` and the audio pause are global, so they are cleared before the menu
        // scene loads, whether or not the game was paused.
        Time.timeScale = 1f;
        AudioListener.pause = false;
        SceneManager.LoadScene("main_menu");
    }

    public void mission_complete_window()
    {
        // After a failure, the complete window never opens.
        if (mission_failed) return;
        if (missionProgress != null) missionProgress.mission_complete = true;
        SaveUserPrefs();
        if (!freeplay)
        {
            // Stored progress only goes up; replaying an earlier mission leaves it unchanged.
            if (currentMission > mission_complete_value)
            {
                mission_complete_value = currentMission;
                PlayerPrefs.SetInt(mission_complete, mission_complete_value);
            }
            DontDestroyOnLoad(returnobj);  // the menu opens the next mission
        }
        // The last argument pauses the game behind the dialog.
        dialog_window(LocalDictionary.dictionary["mission_complete"] + "\n" + (Mathf.RoundToInt(score) + score_add).ToString("00000"),
                      LocalDictionary.dictionary["menu"], LocalDictionary.dictionary["restart"], return_to_menu, quick_restart, false, false, -1, true);
    }

    public void mission_fail_window()
    {
        // The flag is set first, so a second failure shows nothing, the complete window refuses to
        // open, and polling loops that check `mission_failed` end.
        if (mission_failed) return;
        mission_failed = true;
        dialog_window(LocalDictionary.dictionary["mission_failed"], LocalDictionary.dictionary["menu"], LocalDictionary.dictionary["restart"],
                      return_to_menu, quick_restart, false, false, -1, true);
    }

    /** main train **/
    public void set_controls_for_train_type()
    {
        // The fuel gauge is shown only for a train that is not electric.
        fuel_parent.SetActive(!train.is_electric);
        if (!train.is_electric)
        {
            // Fuel 30 of a starting 200 gives 0.15, below 0.2, so the gauge turns to the warning
            // color.
            fuel_slider.value = train.fuel / train.fuel_start;
            fuel_slider_image.color = fuel_slider.value < 0.2f ? fuel_warning_color : fuel_normal_color;
            // Started only once; after that, the running coroutine keeps updating the gauge for
            // whichever train is current.
            if (!fuel_coroutine_running) StartCoroutine("train_fuel_coroutine");
        }
        door_1_image.gameObject.SetActive(train.allow_door_open);
        door_2_image.gameObject.SetActive(train.allow_door_open);
        door_status_lamp.gameObject.SetActive(train.allow_door_open);
        all_power_image.gameObject.SetActive(allowAllPower);
        snowplow_image.gameObject.SetActive(season == (int)Season.Winter);
    }

    private void Switch_main_train_everywhere()
    {
        // Goes over both the level's trains and the added ones, so exactly the chosen locomotive
        // keeps `MainTrain` on.
        for (int i = 0; i < trains.Length; i++)
        {
            MainTrain mt = trains[i].GetComponent<MainTrain>();
            if (mt != null) mt.enabled = mt == train;  // a locomotive with MainTrain off runs as a free train
        }
        foreach (FreeTrain added in addedTrainsDictionary.Values)
        {
            MainTrain mt = added.GetComponent<MainTrain>();
            if (mt != null) mt.enabled = mt == train;
        }
        // The camera and the path analyzer follow the new train.
        cameracontrol.train = train;
        pathanalizer.train = train;
        set_controls_for_train_type();
        if (free_hunt_mode) signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
    }

    private void SetNewMaintrain()
    {
        // Only a train with its own `MainTrain` can be driven.
        if (freetrain_temp == null || freetrain_temp.GetComponent<MainTrain>() == null) return;
        train = freetrain_temp.GetComponent<MainTrain>();
        // The new train starts uncoupled; `Update` then brings the lamps in line.
        train.connect_status = false;
        Switch_main_train_everywhere();
        freetrain_temp = null;
        minimap(false, false);
    }

    private void RemoveFreetrainFromMap()
    {
        // Only added trains can be removed; they are found by object name.
        if (freetrain_temp == null || !addedTrainsDictionary.ContainsKey(freetrain_temp.name)) return;
        // The wagons leave the id dictionary before the object is destroyed.
        freetrain_temp.RemoveWagonsFromDictionary(ref wagon_tc_dictionary);
        addedTrainsDictionary.Remove(freetrain_temp.name);
        Destroy(freetrain_temp.gameObject);
        freetrain_temp = null;
        minimap(false, false);
    }

    private IEnumerator train_fuel_coroutine()
    {
        fuel_coroutine_running = true;
        fuel_parent.SetActive(true);
        while (true)
        {
            // An electric main train shows a full gauge.
            float fuel = train.is_electric ? 1f : train.fuel / train.fuel_start;
            // With all power on, the gauge shows the lowest fraction among the powered diesel
            // trains; main at 0.5 and another at 0.3 shows 0.3.
            if (train.all_power_status)
            {
                for (int i = 0; i < realMainTrainCount; i++)
                {
                    if (!mainTrainsInCurrentTrain[i].is_electric)
                        fuel = Mathf.Min(fuel, mainTrainsInCurrentTrain[i].fuel / mainTrainsInCurrentTrain[i].fuel_start);
                }
            }
            fuel_slider.value = fuel;
            fuel_slider_image.color = fuel < 0.2f ? fuel_warning_color : fuel_normal_color;
            // Updated once a second.
            yield return delay;
        }
    }

    private IEnumerator train_power_check_coroutine()
    {
        while (true)
        {
            yield return delay;
            if (!train.all_power_status) continue;
            int found = 0;  // the powered trains must still be in the consist
            for (int i = 0; i < realMainTrainCount; i++)
            {
                // A powered train counts once if any wagon of the consist belongs to it.
                for (int j = 0; j < train.Real_wagon_count; j++)
                {
                    if (train.wagon_tc[j].mt_this_train == mainTrainsInCurrentTrain[i])
                    {
                        found++;
                        break;
                    }
                }
            }
            // With 2 powered trains and one of them uncoupled, `found` is 1, so all power is
            // turned off.
            if (found != realMainTrainCount)
            {
                train.all_power_status = false;
                StartCoroutine(DisableAllPower());
            }
        }
    }

    private IEnumerator Breakdown_Coroutine()
    {
        breakdown_coroutine_running = true;
        // Waits 2 to 10 minutes, then until the train is moving at speed 1 or more and has not
        // crashed.
        yield return new WaitForSeconds(Random.Range(120f, 600f));
        while (train.speed < 1f || train.train_collided)
        {
            yield return delay;
        }
        train.BrakedownTrain();
        // The flag is cleared only after the breakdown, so a new breakdown can be started
        // afterwards.
        breakdown_coroutine_running = false;
    }

    private bool recovery_in_progress()
    {
        return recover_parent.activeSelf || repair_parent.activeSelf;
    }

    /** interface helpers **/
    private void set_rotation_switch_controller_opacity(float opacity)
    {
        Color color = switch_rotation_image.color;
        color.a = opacity;
        switch_rotation_image.color = color;
        // The control is hidden at opacity 0.
        switch_rotation_image.gameObject.SetActive(opacity > 0f);
    }

    private void set_sort_type_controller_opacity(float opacity)
    {
        Color color = sort_type_image.color;
        color.a = opacity;
        sort_type_image.color = color;
        type_set_interface.alpha = opacity;
        // Taps are accepted only while the controller is visible.
        type_set_interface.interactable = opacity > 0f;
    }

    private void ShowRepairSignsOnMap(bool show)
    {
        for (int i = 0; i < ukazatel_pool.Length; i++)
        {
            // The `true` argument includes inactive children in the search.
            SpriteRenderer icon = ukazatel_pool[i].GetComponentInChildren<SpriteRenderer>(true);  // minimap icons are sprites
            // Only signs in use, that is active ones, show an icon.
            if (icon != null) icon.enabled = show && ukazatel_pool[i].gameObject.activeSelf;
        }
    }

    /** targets **/
    private bool check_all_target_wagons_are_connected(int target_number = -1)
    {
        // -1 stands for the current task.
        int t = target_number == -1 ? currentTarget : target_number;
        // Cleared first, so the field is false after every early return.
        all_target_wagons_are_connected = false;
        if (t < 0 || targets[t].wagons_tc == null) return false;
        for (int i = 0; i < targets[t].wagons_tc.Length; i++)
        {
            // Every wagon must be in a main train, and that main train must be the one driven now.
            // An empty wagon list passes.
            if (targets[t].wagons_tc[i].collision_type != 0 || targets[t].wagons_tc[i].mtcur != train) return false;
        }
        all_target_wagons_are_connected = true;
        return true;
    }

    private bool check_all_target_wagons_speed()
    {
        for (int i = 0; i < targets[currentTarget].wagons_tc.Length; i++)
        {
            // Only wagons still in free trains are checked; this reads the current task, so its
            // `wagons_tc` must be set.
            if (targets[currentTarget].wagons_tc[i].collision_type == 1 && targets[currentTarget].wagons_tc[i].ftcur.speed > 0.01f) return false;
        }
        return true;
    }

    private void set_target_after_connect()
    {
        // With all wagons coupled, the display points at the task's station and the arrival
        // polling starts. Otherwise it points back at the free train that still holds some of
        // them.
        if (check_all_target_wagons_are_connected(-1))
        {
            signal_arrow_on_screen.Set_Train_to_Display(null);
            pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
            if (!check_target_pereodicaly_running) StartCoroutine("Check_Target_Pereodicaly");
        }
        else
        {
            set_target_to_freetrain();
            pathanalizer.displaytarget_by_num_queue(2, currentTarget, 1);
        }
    }

    private void next_target_or_complete(int completed, int score_for_it)
    {
        // Awards the points and stamps the task's `completeTime` before moving on.
        score_add += score_for_it;
        targets[completed].completeTime = timer;
        // Finishing the last task ends the mission.
        if (completed < targets.Length - 1)
        {
            audiomanager.Play_UI_Sound(audiomanager.objective_complete);
            currentTarget = completed + 1;
            signal_arrow_on_screen.Set_Train_to_Display(null);
            pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
            // A delivery whose wagons are already all coupled starts its arrival polling right
            // away. It is started by name, so it can be stopped by name.
            if (targets[currentTarget].type == 1 && check_all_target_wagons_are_connected(-1) && !check_target_pereodicaly_running)
                StartCoroutine("Check_Target_Pereodicaly");
        }
        else
        {
            audiomanager.Play_UI_Sound(audiomanager.mission_complete);
            mission_complete_window();
        }
    }

    private IEnumerator Check_Target_Pereodicaly_For_Accident()
    {
        // The task index is captured so the loop ends as soon as another task becomes current.
        int t = currentTarget;
        yield return delay;
        while (currentTarget == t && !mission_failed)
        {
            // A crash of any wagon in the full set, including wagons already delivered elsewhere,
            // fails the mission.
            for (int i = 0; i < targets[t].wagons_tc_full.Length; i++)
            {
                if (targets[t].wagons_tc_full[i].collided)
                {
                    audiomanager.Play_UI_Sound(audiomanager.mission_fail);
                    mission_fail_window();
                    yield break;
                }
            }
            yield return delay;
        }
    }

    private IEnumerator Check_Target_Pereodicaly_Form_Train()
    {
        int t = currentTarget;
        yield return delay;
        while (!check_all_target_wagons_are_connected(t))
        {
            // Stops once the task changes, for example when `connect_action` has already completed
            // it.
            if (currentTarget != t) yield break;
            yield return delay;
        }
        // The task is checked again so it is not completed twice.
        if (currentTarget == t) next_target_or_complete(t, score_free_train_connect);
    }

    private IEnumerator Check_Target_Pereodicaly_Train_Switch()
    {
        int t = currentTarget;
        yield return delay;
        // Waits until the train is at 0.1 or slower and the task's wagons are on its station,
        // either still coupled or standing as free wagons.
        while (train.speed > 0.1f || !(pathanalizer.check_wagons_of_maintrain_is_on_station(t) || pathanalizer.check_wagons_is_on_station(t)))
        {
            if (currentTarget != t) yield break;
            yield return delay;
        }
        if (currentTarget == t) next_target_or_complete(t, score_free_train_transportation);
    }

    private IEnumerator Check_Target_Pereodicaly_Stop_Crazy_Train()
    {
        int t = currentTarget;
        yield return delay;
        while (dummytrain.enabled && !dummytrain.train_collided)  // the runaway train stops when it is caught
        {
            if (currentTarget != t) yield break;
            yield return delay;
        }
        // A crash of the runaway train fails the mission. Otherwise the runaway train was disabled
        // while this task was still current, which completes it.
        if (dummytrain.train_collided)
        {
            audiomanager.Play_UI_Sound(audiomanager.mission_fail);
            mission_fail_window();
        }
        else if (currentTarget == t)
        {
            next_target_or_complete(t, score_crazy_train_stop);
        }
    }

    private void Check_Snow_Pereodicaly_For_Clean_Run()
    {
        if (check_snow_pereodicaly_for_clean_running) return;
        StartCoroutine(Check_Snow());

        IEnumerator Check_Snow()
        {
            check_snow_pereodicaly_for_clean_running = true;
            int t = currentTarget;
            // Polls once a second until no uncleared snowdrift is left (-1) or the task changes.
            while (currentTarget == t && Snowdrifts.SD.GetFirstSnowdriftNotClear(-1, -1) != -1)
            {
                yield return delay;
            }
            if (currentTarget == t)
            {
                score_add += score_free_train_transportation;
                targets[t].completeTime = timer;
                audiomanager.Play_UI_Sound(audiomanager.objective_complete);
                // Clears the target display and returns to task 0, pointing the arrow at the main
                // train again.
                pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
                currentTarget = 0;
                signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
            }
            // The flag is cleared whether the task was completed or replaced.
            check_snow_pereodicaly_for_clean_running = false;
        }
    }

    /** free hunt cargo task: connect a free train, then take its wagons to cargo station paths (more than one in the complex task) **/
    private IEnumerator generate_random_complex_task()
    {
        // Asks for the last slot index minus 2 stages, so the connect task and the deliveries fit
        // below that index; with 3 that is 1 stage. It returns the inner enumerator, so starting
        // this coroutine runs the generator.
        return generate_random_task(freehunt_target_slots_last_index - 2);
    }

    private IEnumerator generate_random_task(int stages = 1)
    {
        if (generate_random_task_running) yield break;
        generate_random_task_running = true;
        StartCoroutine(ShowBusyIndicator());
        // Whether the train came from a minimap tap decides which panel closes at the end.
        bool preselected_freetrain = freetrain_temp != null;
        int count = 0;
        while (freetrain_temp == null)
        {
            FreeTrain ft = trains[Random.Range(0, trains.Length)].GetComponent<FreeTrain>();
            // Only an active, enabled train whose name contains "FreeTrain" is accepted, one
            // random try per frame.
            if (ft != null && ft.name.Contains("FreeTrain") && ft.isActiveAndEnabled) freetrain_temp = ft;
            // Gives up after 101 tries.
            if (++count > 100) break;
            yield return null;
        }
        if (freetrain_temp == null)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1, 5, true);
            generate_random_task_running = false;
            yield break;
        }
        int wagons = freetrain_temp.Real_wagon_count;
        // At least one stage and at most one per wagon; 3 stages with 2 wagons become 2.
        stages = Mathf.Max(1, Mathf.Min(stages, wagons));
        // Each stage's path must hold an equal share of the train: a 60 m train in 2 stages needs
        // paths longer than 32 m.
        float group_length = freetrain_temp.calculate_train_length() / stages;
        int[] station = new int[stages];
        int[] path = new int[stages];
        for (int s = 0; s < stages; s++)
        {
            count = 0;
            // Stored station and path numbers are 1-based, so 0 means not found yet.
            while (station[s] == 0)
            {
                // After 199 tries the task is dropped and the chosen train released.
                if (++count > 199)
                {
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1, 5, true);
                    freetrain_temp = null;
                    generate_random_task_running = false;
                    yield break;
                }
                int random_station = Random.Range(0, pathanalizer.stations.Length);
                // Each station holds two entries per path, the first being its point; a station
                // array of 6 entries has 3 paths, and path 2's point is at index 4.
                int random_path = Random.Range(0, pathanalizer.stations[random_station].Length / 2);
                int point_number = pathanalizer.stations[random_station][random_path * 2];
                bool used = false;
                // Two stages never get the same path.
                for (int k = 0; k < s; k++) used |= station[k] == random_station + 1 && path[k] == random_path + 1;
                // The path's point must have station type 3, must have enough electricity (0.5 or
                // more) when the main train is electric, and must be longer than the group plus 2.
                if (!used && pathanalizer.station_type[point_number][0] == 3
                    && (!train.is_electric || pathanalizer.get_current_point_electricity(point_number) >= 0.5f)
                    && pathanalizer.calculate_station_legth(random_station, random_path) > group_length + 2)
                {
                    station[s] = random_station + 1;
                    path[s] = random_path + 1;
                }
                // One try per frame keeps the search from stalling the game.
                yield return null;
            }
        }
        if (target_path_reserved)
        {
            // The old task's reserved path is freed before its slot is overwritten.
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, last_train_id);
            target_path_reserved = false;
        }
        // Stopping by name works because the polling coroutine is always started by name.
        StopCoroutine("Check_Target_Pereodicaly");
        check_target_pereodicaly_running = false;
        // Slot 1 is the connect task naming the chosen train.
        targets[1] = new Targets(2, -1, -1, 0, 100, freetrain_temp.gameObject, freetrain_temp.gameObject.name, -100, -100, -100);
        targets[1].wagons_tc = new TrainCollisionMain[wagons];
        // Copies the train's real wagons so the task keeps them even after the train changes.
        Array.Copy(freetrain_temp.wagon_tc, targets[1].wagons_tc, wagons);
        targets[1].wagons_tc_full = targets[1].wagons_tc;
        int from = 0;
        for (int s = 0; s < stages; s++)
        {
            // Wagons are split evenly, with the last stage taking the remainder: 7 wagons in 2
            // stages give 3 and 4.
            int n = s == stages - 1 ? wagons - from : wagons / stages;
            targets[2 + s] = new Targets(1, station[s], path[s], 0, 100, null, "none", -100, -100, -100);
            targets[2 + s].wagons_tc = new TrainCollisionMain[n];
            Array.Copy(freetrain_temp.wagon_tc, from, targets[2 + s].wagons_tc, 0, n);
            // Every stage's full set is the whole train, so the accident check covers all its
            // wagons.
            targets[2 + s].wagons_tc_full = targets[1].wagons_tc;
            from += n;
        }
        // The slots left over are cleared to type -100.
        for (int i = 2 + stages; i < freehunt_target_slots_last_index; i++)
        {
            targets[i] = new Targets(-100, -1, -1, 0, 100, null, "none", -100, -100, -100);
        }
        // Waits one frame before making the new task current.
        yield return null;
        currentTarget = 1;
        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
        set_target_to_freetrain();
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_generated"], 0, 5, true);
        target_wagons_indicator.Hide();
        // Closes the minimap when the train was picked there; otherwise it calls `messages()`.
        if (preselected_freetrain)
        {
            minimap(false, false);
        }
        else
        {
            messages();
        }
        freetrain_temp = null;
        generate_random_task_running = false;
    }

    /** tasks: started once the level has loaded, as quick_restart starts them again **/
    IEnumerator start_tasks_after_load()
    {
        for (int i = 0; i < targets.Length; i++)  // a task names its free train; the tasks after it take the same wagons
        {
            FreeTrain ft = targets[i].gameobject ? targets[i].gameobject.GetComponent<FreeTrain>() : null;
            // A task that names a free train takes a copy of that train's own wagons, so later
            // consist changes do not alter it.
            if (ft != null) targets[i].wagons_tc = (TrainCollisionMain[])ft.own.Clone();
            else if (i > 0 && targets[i].type == 1) targets[i].wagons_tc = targets[i - 1].wagons_tc;
            // Until something replaces it, the full set is the same array as the task's wagons.
            targets[i].wagons_tc_full = targets[i].wagons_tc;
        }
        while (!keyboard_input_enabled) yield return null;
        // Everything below runs only after the level has loaded.
        SetSpeedLimits(true);
        txt_best.text = best_score.ToString("00000");
        Set_Target_Train_at_Start();  // after a load too: the trains are back by now
        StartCoroutine(train_power_check_coroutine());
        if (train_breakdown) StartCoroutine(Breakdown_Coroutine());
        // The helper coroutine is started by name, so a level named "mission_1" runs
        // `mission_1_help`; the method name must match exactly.
        if (Full_level_name.Contains("mission")) StartCoroutine(Full_level_name + "_help");
        Transform new_task = messagesPanel.transform.Find("Button_New_Task");
        new_task.gameObject.SetActive(free_hunt_mode);
        // The new task button appears only in free hunt.
        new_task.GetComponent<Button>().onClick.AddListener(new_task_dialog);
    }

    /** free hunt: the new task button of the messages panel offers a passenger, cargo or (with a sorting hill) sorting task **/
    private void new_task_dialog()
    {
        dialog_panel_v2.SetActive(true);
        dialog_v2_text.text = LocalDictionary.dictionary["new_task"];
        dialog_v2_btn1_text.text = LocalDictionary.dictionary["passenger_task"];
        dialog_v2_btn2_text.text = LocalDictionary.dictionary["cargo_task"];
        dialog_v2_btn3_text.text = LocalDictionary.dictionary["sorting_task"];
        // Old listeners are removed so that each button calls only its current action.
        dialog_v2_btn1.onClick.RemoveAllListeners();
        dialog_v2_btn2.onClick.RemoveAllListeners();
        dialog_v2_btn3.onClick.RemoveAllListeners();
        dialog_v2_btn1.onClick.AddListener(generate_random_passenger_task_run);
        dialog_v2_btn2.onClick.AddListener(ChooseCargoTaskType);
        dialog_v2_btn3.onClick.AddListener(generate_random_sorting_task_for_current_freetrain);
        // The sorting choice is offered only on a level with a sorting hill.
        dialog_v2_btn3.gameObject.SetActive(level_with_sorting_hill);
    }

    /** mission help: the control to use next flashes under the focus **/
    private IEnumerator mission_1_help()  // go, stop at the target station, doors
    {
        // Evaluated every frame. At the target station: stop while moving, then open the doors.
        // Elsewhere, when stopped: close open doors, or else go.
        return mission_help(() =>
        {
            bool at_target = currentTarget >= 0 && targets[currentTarget].type == 0
                             && pathanalizer.check_train_is_near_right_station(targets[currentTarget].station, targets[currentTarget].path);
            bool stopped = train.speed < 0.01f && !train.doors_moving;
            if (at_target) return train.speed > 0.01f ? stop_image_hl : (stopped && !train.doors_status ? opened_door_image_hl : null);
            if (stopped) return train.doors_status ? opened_door_image_hl : go_image_hl;
            return null;
        });
    }

    private IEnumerator mission_2_help()  // connect at the target wagons, uncouple them at the target station
    {
        return mission_help(() =>
        {
            // Nothing is shown while the train moves.
            if (currentTarget < 0 || targets[currentTarget].wagons_tc == null || train.speed > 0.01f) return null;
            // Points at coupling when the train touches one of the task's wagons.
            if (System.Array.IndexOf(targets[currentTarget].wagons_tc, train.freetrainMirror.touch) >= 0) return connect_image_hl;
            // With every wagon coupled at the target station, a delivery points at uncoupling.
            if (check_all_target_wagons_are_connected(-1) && pathanalizer.check_train_is_near_right_station(targets[currentTarget].station, targets[currentTarget].path))
                return targets[currentTarget].type == 1 ? disconnect_image_hl : null;
            return null;
        });
    }

    private IEnumerator mission_help(Func<Image> next_control)
    {
        Image hl = null;
        // Runs once a frame until the mission ends; `missionProgress` must be set.
        while (!mission_failed && !missionProgress.mission_complete)
        {
            Image need = next_control();
            // On a change, the old highlight turns transparent and the focus ring moves to the new
            // control, fading in again from 0.
            if (need != hl)
            {
                if (hl != null) hl.color = new Color(hl_color.r, hl_color.g, hl_color.b, 0f);
                hl = need;
                focus_color.a = 0f;
                focus_image.enabled = hl != null;
                if (hl != null) focus_image.rectTransform.position = hl.rectTransform.position;
            }
            if (hl != null)
            {
                // Alpha swings between 0 and 1 at 6 radians a second, about one pulse per 1.05 s.
                hl_color.a = 0.5f + 0.5f * Mathf.Sin(Time.time * 6f);
                hl.color = hl_color;
                // The focus ring fades in over half a second to half opacity.
                focus_color.a = Mathf.Min(focus_color.a + Time.deltaTime, 0.5f);
                focus_image.color = focus_color;
            }
            yield return null;
        }
        // When the mission ends, the highlight and the focus ring are removed.
        if (hl != null) hl.color = new Color(hl_color.r, hl_color.g, hl_color.b, 0f);
        focus_image.enabled = false;
    }
}
