using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public partial class controls : MonoBehaviour, IDataPersistence
{
    /// <summary>
    /// This sets up the scene: it registers the singleton, caches UI references, and wires buttons.
    /// It also parses the level targets, picks the season and lighting, and sets blocker
    /// probabilities.
    /// </summary>
    private void Awake()
    {
        // The newest instance wins. Only the previous controls component is destroyed, not its
        // GameObject.
        if (controls.CTRL != null)
        {
            Destroy(controls.CTRL);
        }
        controls.CTRL = this;
        this.Max_wagon_count = DataSettings.DS.Max_wagon_count;
        // DataSettings.DS must already exist, since the train array is sized from its wagon limit.
        this.mainTrainsInCurrentTrain = new MainTrain[this.Max_wagon_count];
        this.keyboard_input_enabled = false;
        // -1 is SleepTimeout.NeverSleep, which keeps the screen awake during play.
        Screen.sleepTimeout = -1;
        this.audiomanager = GameObject.Find("AudioManager").GetComponent<AudioManager>();
        this.objgen = GameObject.Find("objects").GetComponent<ObjectsGenerator>();
        this.maincamera = GameObject.Find("Main Camera").GetComponent<Camera>();

        this.transparent_interface = GameObject.Find("Panel_transparent_interface").GetComponent<CanvasGroup>();
        this.top_interface = GameObject.Find("Panel_top_interface").GetComponent<CanvasGroup>();
        this.speed_limit = GameObject.Find("Image_SPEED_LIMIT").GetComponent<CanvasGroup>();
        this.speed_limit_text = GameObject.Find("Text_SPEED_LIMIT_TEXT").GetComponent<Text>();
        this.speed_limit.gameObject.SetActive(false);

        this.signalrect = GameObject.Find("Image_SIGNAL").GetComponent<RectTransform>();
        this.signalstartpos = this.signalrect.anchoredPosition;
        this.signalendpos = this.signalstartpos;
        // The signal panel slides 70 units up from its start position.
        this.signalendpos.y += 70f;

        // On screens narrower than 16:9, the signal shrinks proportionally, e.g. 4:3 gives 1.333 /
        // 1.78, about 0.75.
        if (maincamera.aspect < 1.78f) // if camera aspect ration < 16:9
        {
            signalrect.localScale *= maincamera.aspect / 1.78f;
        }

        this.door_1_image = GameObject.Find("Image_OPEN_DOOR_door_1").GetComponent<Image>();
        this.door_2_image = GameObject.Find("Image_OPEN_DOOR_door_2").GetComponent<Image>();
        this.door1rect = GameObject.Find("Image_OPEN_DOOR_door_1").GetComponent<RectTransform>();
        this.door2rect = GameObject.Find("Image_OPEN_DOOR_door_2").GetComponent<RectTransform>();
        this.door1startpos = this.door1rect.localPosition;
        this.door2startpos = this.door2rect.localPosition;
        this.door1endpos = this.door1startpos;
        this.door2endpos = this.door2startpos;
        // The two door images slide 20 units apart, door 1 to the right and door 2 to the left.
        this.door1endpos.x = this.door1startpos.x + 20f;
        this.door2endpos.x = this.door2startpos.x - 20f;
        this.door_status_lamp = GameObject.Find("Image_OPEN_DOOR_lamp").GetComponent<Image>();
        this.door_status_color = this.door_status_lamp.color;
        // Zero alpha hides the lamp but keeps its RGB for when it is lit.
        this.door_status_color.a = 0f;
        this.door_status_lamp.color = this.door_status_color;
        this.connect_status_lamp = GameObject.Find("Image_CONNECT_lamp").GetComponent<Image>();
        this.connect_status_color = this.connect_status_lamp.color;
        this.connect_status_color.a = 0f;
        this.connect_status_lamp.color = this.connect_status_color;
        this.switch_rotation_image = GameObject.Find("Image_SWITCH_ROTATION").GetComponent<Image>();
        this.sort_type_image = GameObject.Find("Image_TYPE_SWITCH").GetComponent<Image>();
        this.type_set_interface = GameObject.Find("TYPE_SET").GetComponent<CanvasGroup>();
        this.type_set_interface_rect = GameObject.Find("TYPE_SET").GetComponent<RectTransform>();
        this.disconnect_status_lamp = GameObject.Find("Image_DISCONNECT_lamp").GetComponent<Image>();
        this.disconnect_status_lamp.gameObject.SetActive(false);
        this.connect_free_lamp = GameObject.Find("Image_CONNECT_FREE_lamp").GetComponent<Image>();
        this.connect_free_lamp.gameObject.SetActive(false);
        this.connect_free_image = GameObject.Find("Image_CONNECT_FREE").GetComponent<Image>();
        // Transform.Find also reaches inactive children, unlike GameObject.Find, so Banner and the
        // panels under Canvas are reached through Canvas.
        this.banner = GameObject.Find("Canvas").transform.Find("Banner").GetComponent<Button>();
        this.banner.onClick.AddListener(() => BannerAction());
        this.canvasRect = GameObject.Find("Canvas").GetComponent<RectTransform>();
        this.canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        this.messagesScrollRect = this.canvas.transform.Find("Panel_Messages").transform.Find("Scroll View").GetComponent<RectTransform>();

        this.dialog_panel = GameObject.Find("Canvas").transform.Find("Panel_Dialog").gameObject;
        this.dialog_interface = GameObject.Find("Canvas").transform.Find("Panel_Dialog").GetComponent<CanvasGroup>();
        this.dialog_interface_box_collider = GameObject.Find("Canvas").transform.Find("Panel_Dialog").GetComponent<BoxCollider>();
        this.dialog_btn1 = GameObject.Find("Button_1").GetComponent<Button>();
        this.dialog_btn1_rect = GameObject.Find("Button_1").GetComponent<RectTransform>();
        this.dialog_btn2 = GameObject.Find("Button_2").GetComponent<Button>();
        this.dialog_text = GameObject.Find("Text_Message").GetComponent<Text>();
        this.dialog_btn1_text = GameObject.Find("Text_btn1").GetComponent<Text>();
        this.dialog_btn2_text = GameObject.Find("Text_btn2").GetComponent<Text>();
        this.dialog_btn_close = GameObject.Find("Button_Close").GetComponent<Button>();
        this.dialog_btn_close.onClick.AddListener(() => close_dialog_window());

        this.dialog_panel_v2 = GameObject.Find("Canvas").transform.Find("Panel_Dialog_v2").gameObject;
        this.dialog_v2_btn1 = GameObject.Find("Button_1_v2").GetComponent<Button>();
        this.dialog_v2_btn2 = GameObject.Find("Button_2_v2").GetComponent<Button>();
        this.dialog_v2_btn3 = GameObject.Find("Button_3_v2").GetComponent<Button>();
        this.dialog_v2_text = GameObject.Find("Text_Message_v2").GetComponent<Text>();
        this.dialog_v2_btn1_text = GameObject.Find("Text_btn1_v2").GetComponent<Text>();
        this.dialog_v2_btn2_text = GameObject.Find("Text_btn2_v2").GetComponent<Text>();
        this.dialog_v2_btn3_text = GameObject.Find("Text_btn3_v2").GetComponent<Text>();
        this.dialog_v2_btn_close = GameObject.Find("Button_Close_v2").GetComponent<Button>();
        this.dialog_v2_btn_close.onClick.AddListener(() => close_dialog_window_v2());
        this.dialog_panel_v2.SetActive(false);

        this.follow_train_lamp = GameObject.Find("Image_FOLLOW_TRAIN_lamp").GetComponent<Image>();
        this.follow_train_lamp.color = this.follow_train_status_color;
        this.show_icons_lamp = GameObject.Find("Image_SHOW_ICONS_lamp").GetComponent<Image>();
        this.minimapCamera = GameObject.Find("Camera_minimap");
        this.Minimapcamera = this.minimapCamera.GetComponent<Camera>();
        this.camMinimap = this.minimapCamera.GetComponent<CameraMinimap>();
        this.minimapTarget = GameObject.Find("minimap_target");
        // The template must be found while still active, so it is hidden only after the clones are
        // made.
        this.minimapFreetrainDisplayTarget[0] = GameObject.Find("minimap_freetrain_disp_target");
        for (int i = 1; i < this.minimapFreetrainDisplayTarget.Length; i++)
        {
            this.minimapFreetrainDisplayTarget[i] = UnityEngine.Object.Instantiate<GameObject>(this.minimapFreetrainDisplayTarget[0].gameObject);
            this.minimapFreetrainDisplayTarget[i].name += "_" + i.ToString();
            this.minimapFreetrainDisplayTarget[i].gameObject.SetActive(false);
            // Clone i is labelled i + 1, so index 1 shows "2".
            this.minimapFreetrainDisplayTarget[i].transform.GetChild(0).GetComponent<TMPro.TMP_Text>().text = (i + 1).ToString();
            // Clones are re-parented to the template's parent so they sit in the same hierarchy.
            this.minimapFreetrainDisplayTarget[i].transform.SetParent(this.minimapFreetrainDisplayTarget[0].transform.parent);
        }
        this.minimapFreetrainDisplayTarget[0].SetActive(false);
        this.minimapBackground = GameObject.Find("Canvas").transform.Find("Panel_Minimap").gameObject;
        this.minimapMainTrain = GameObject.Find("minimapMainTrain").gameObject;
        // A "<Level_name>_scheme" prefab must exist in Resources. Otherwise Instantiate receives
        // null.
        this.minimapMap = (UnityEngine.Object.Instantiate(Resources.Load(this.objgen.Level_name + "_scheme")) as GameObject);
        this.txt_use_zoom = GameObject.Find("Text_USE_ZOOM").GetComponent<Text>();
        this.minimap_button = GameObject.Find("Button_Minimap").gameObject;
        this.minimap_button_btn = this.minimap_button.GetComponent<Button>();
        this.minimap_button_text = this.minimap_button.GetComponentInChildren<Text>();
        this.minimap_button.SetActive(false);
        this.minimap_button_btn_2 = GameObject.Find("Button_Minimap_2").GetComponent<Button>();
        this.minimap_button_btn_2.onClick.AddListener(() => SetNewMaintrain());
        this.minimap_button_text_2 = this.minimap_button_btn_2.GetComponentInChildren<Text>();
        this.minimap_button_btn_2.gameObject.SetActive(false);
        this.minimap_button_btn_3 = GameObject.Find("Button_Minimap_3").GetComponent<Button>();
        this.minimap_button_btn_3.onClick.AddListener(() => RemoveFreetrainFromMap());
        this.minimap_button_text_3 = this.minimap_button_btn_3.GetComponentInChildren<Text>();
        this.minimap_button_btn_3.gameObject.SetActive(false);
        this.headlight_lamp = GameObject.Find("Image_HEADLIGHT_lamp").GetComponent<Image>();
        this.insidelight_lamp = GameObject.Find("Image_INSIDELIGHT_lamp").GetComponent<Image>();
        this.insideLight_image = GameObject.Find("Image_INSIDELIGHT").GetComponent<Image>();
        this.all_power_image = GameObject.Find("Image_ALL_POWER").GetComponent<Image>();
        this.all_power_lamp = GameObject.Find("Image_ALL_POWER_lamp").GetComponent<Image>();
        this.snowplow_image = GameObject.Find("Image_SNOWBLADE").GetComponent<Image>();
        this.snowplow_image_lamp = GameObject.Find("Image_SNOWBLADE_lamp").GetComponent<Image>();

        this.repair_track_image_lamp = GameObject.Find("Image_TRACK_REPAIR_lamp").GetComponent<Image>();
        this.repair_track_image = GameObject.Find("Image_TRACK_REPAIR").GetComponent<Image>();
        this.measure_track_image_lamp = GameObject.Find("Image_TRACK_MEASURE_lamp").GetComponent<Image>();
        this.measure_track_image = GameObject.Find("Image_TRACK_MEASURE").GetComponent<Image>();

        this.cruise_control_image_lamp = GameObject.Find("Image_CRUISE_CONTROL_lamp").GetComponent<Image>();
        this.cruise_control_image = GameObject.Find("Image_CRUISE_CONTROL").GetComponent<Image>();
        this.grinding_image_lamp = GameObject.Find("Image_GRINDING_lamp").GetComponent<Image>();
        this.grinding_image = GameObject.Find("Image_GRINDING").GetComponent<Image>();
        this.settings_lamp = GameObject.Find("Image_SETTINGS_lamp").GetComponent<Image>();
        this.settings_lamp.gameObject.SetActive(false);
        this.headlight_lamp.gameObject.SetActive(false);
        this.insidelight_lamp.gameObject.SetActive(false);
        this.all_power_lamp.gameObject.SetActive(false);
        this.repair_track_image_lamp.gameObject.SetActive(false);
        this.settings_parent = GameObject.Find("SETTINGS_PARENT");
        this.messagesPanel = GameObject.Find("Canvas").transform.Find("Panel_Messages").gameObject;
        this.savePanel = GameObject.Find("Canvas").transform.Find("Panel_Save").gameObject;
        // DataPersistenceManager.DPM is looked up on each click, not here.
        this.savePanel.transform.Find("Button_Save").GetComponent<Button>().onClick.AddListener(() => DataPersistenceManager.DPM.SaveGame());
        this.addTrainPanel = GameObject.Find("Canvas").transform.Find("Panel_Add_Train").gameObject;
        this.txt_score_add_train = GameObject.Find("Text_SCORES_Add_Train").GetComponent<Text>();
        this.txt_score_add_train_full = GameObject.Find("Text_SCORES_FULL_Add_Train").GetComponent<Text>();
        this.add_wagon_counter  = GameObject.Find("Text_WAGON_COUNT").GetComponent<Text>();
        this.addTrainPanel.transform.Find("Button_Next_Train").GetComponent<Button>().onClick.AddListener(() => Next_Train());
        this.addTrainPanel.transform.Find("Button_Prev_Train").GetComponent<Button>().onClick.AddListener(() => Prev_Train());
        this.add_train_btn = this.addTrainPanel.transform.Find("Button_Add_Train").GetComponent<Button>();
        this.add_train_btn.onClick.AddListener(() => AddTrainButtonClick());
        this.colorAddTrainButtons = new Button[10];
        this.colorAddTrainButtonsStartPos = new Vector3[10];
        this.add_wagon_btn = this.addTrainPanel.transform.Find("Button_Add_Wagon").GetComponent<Button>();
        this.add_wagon_btn.onClick.AddListener(() => Add_Wagon());
        this.remove_wagon_btn = this.addTrainPanel.transform.Find("Button_Remove_Wagon").GetComponent<Button>();
        this.remove_wagon_btn.onClick.AddListener(() => Remove_Wagon());
        for (int i = 0; i < 10; i++)
        {
            this.colorAddTrainButtons[i] = this.addTrainPanel.transform.Find("Button_Color_" + (i + 1)).GetComponent<Button>();
            // A fresh copy per pass is needed because the lambda captures a variable, and the
            // for-loop's i is one variable shared by all passes. Capturing i directly would make
            // every button call Set_Train_Color(10). Button_Color_1 maps to color 0, and
            // Button_Color_10 maps to color 9.
            int colorNum = i;
            this.colorAddTrainButtons[i].onClick.AddListener(() => Set_Train_Color(colorNum));
            this.colorAddTrainButtonsStartPos[i] = this.colorAddTrainButtons[i].transform.position;
        }
        this.colorSelectOfTrainToAdd = this.addTrainPanel.transform.Find("Image_Button_Color_Select").gameObject;
        // These lambdas read train at click time, so they act on whichever train is assigned
        // later.
        GameObject.Find("Image_GO").GetComponent<Button>().onClick.AddListener(() => train.go());
        GameObject.Find("Image_STOP").GetComponent<Button>().onClick.AddListener(() => train.stop());
        GameObject.Find("Image_REVERSE").GetComponent<Button>().onClick.AddListener(() => train.reverse());
        GameObject.Find("Image_OPEN_DOOR").GetComponent<Button>().onClick.AddListener(door_action);
        GameObject.Find("Image_CONNECT").GetComponent<Button>().onClick.AddListener(connect_action);
        GameObject.Find("Image_DISCONNECT").GetComponent<Button>().onClick.AddListener(disconnect_action);
        GameObject.Find("Image_SWITCH").GetComponent<Button>().onClick.AddListener(switch_action);
        GameObject.Find("Image_HORN").GetComponent<Button>().onClick.AddListener(horn_action);
        GameObject.Find("Image_CAMERA_v2").GetComponent<Button>().onClick.AddListener(switchcamera);
        GameObject.Find("Image_CAMERA_POINT").GetComponent<Button>().onClick.AddListener(switchcamerapoint);
        GameObject.Find("Image_SETTINGS").GetComponent<Button>().onClick.AddListener(settings);
        GameObject.Find("Image_HEADLIGHT").GetComponent<Button>().onClick.AddListener(Headlight);
        GameObject.Find("Image_INSIDELIGHT").GetComponent<Button>().onClick.AddListener(InsideLight);
        GameObject.Find("Image_ALL_POWER").GetComponent<Button>().onClick.AddListener(AllPower);
        GameObject.Find("Image_SIGNAL").GetComponent<Button>().onClick.AddListener(move_interface_signal);
        GameObject.Find("Image_PAUSE").GetComponent<Button>().onClick.AddListener(pause_action);
        GameObject.Find("Image_MAP").GetComponent<Button>().onClick.AddListener(() => minimap(false, false));
        GameObject.Find("Image_FOLLOW_TRAIN").GetComponent<Button>().onClick.AddListener(minimap_follow_train);
        GameObject.Find("Image_SHOW_ICONS").GetComponent<Button>().onClick.AddListener(switch_icons);
        GameObject.Find("Image_MESSAGES").GetComponent<Button>().onClick.AddListener(messages);
        GameObject.Find("Image_SAVE").GetComponent<Button>().onClick.AddListener(Save);
        GameObject.Find("Image_ADD_TRAIN").GetComponent<Button>().onClick.AddListener(AddTrainPanel);
        GameObject.Find("Image_RESTART").GetComponent<Button>().onClick.AddListener(quick_restart);
        this.minimap_button_btn.onClick.AddListener(activate_task);
        GameObject.Find("Slider_CAMERA_ANGLE").GetComponent<Slider>().onValueChanged.AddListener(onAngleChanged);
        GameObject.Find("Slider_CAMERA_HEIGHT").GetComponent<Slider>().onValueChanged.AddListener(onHeightChanged);
        GameObject.Find("Slider_CAMERA_DISTANCE").GetComponent<Slider>().onValueChanged.AddListener(onDistanceChanged);

        // GameObject.Find only returns active objects, so these are hidden only after every lookup
        // and listener above has used them. Moving any of these lines earlier makes the matching
        // Find return null.
        GameObject.Find("Image_GO").SetActive(false);
        GameObject.Find("Image_REVERSE").SetActive(false);
        GameObject.Find("Image_STOP").SetActive(false);
        GameObject.Find("Image_SWITCH").SetActive(false);
        GameObject.Find("Image_HORN").SetActive(false);
        GameObject.Find("Image_CAMERA_v2").SetActive(false);
        GameObject.Find("Image_CAMERA_POINT").SetActive(false);
        GameObject.Find("Image_MAP_OFF").SetActive(false);
        GameObject.Find("Image_MAP_OFF_lamp").SetActive(false);
        GameObject.Find("Image_SWITCH_ROTATION").SetActive(false);
        GameObject.Find("Image_SETTINGS").SetActive(false);
        this.minimapCamera.SetActive(false);
        this.minimapTarget.SetActive(false);
        this.minimapBackground.SetActive(false);
        this.minimapMainTrain.SetActive(false);
        this.minimapMap.SetActive(false);
        this.messagesPanel.SetActive(false);
        this.savePanel.SetActive(false);
        this.addTrainPanel.SetActive(false);
        this.returnobj = GameObject.Find("return_in_menu_link");
        this.fuel_slider = GameObject.Find("Slider_FUEL").GetComponent<Slider>();
        this.fuel_slider_image = GameObject.Find("Slider_FUEL").transform.Find("Fill Area").Find("Fill").GetComponent<Image>();
        this.fuel_parent = GameObject.Find("FUEL_PARENT");
        this.recover_slider = GameObject.Find("Slider_RECOVER").GetComponent<Slider>();
        this.recover_parent = GameObject.Find("RECOVER_PARENT");
        this.recover_parent.SetActive(false);
        this.repair_slider = GameObject.Find("Slider_REPAIR").GetComponent<Slider>();
        this.repair_parent = GameObject.Find("REPAIR_PARENT");
        this.txt_repair = GameObject.Find("Text_REPAIR_NAME").GetComponent<Text>();
        this.repair_parent.SetActive(false);
        this.speed_shock_slider = GameObject.Find("Slider_Speed_Shock_Time").GetComponent<Slider>();
        this.speed_shock_slider_progress_image = GameObject.Find("Slider_Speed_Shock_Time").transform.Find("Fill Area").Find("Fill").GetComponent<Image>();
        this.cameracontrol = GameObject.Find("Main Camera").GetComponent<CameraControl>();
        this.signal_arrow_on_screen = GameObject.Find("Image_TARGET_ARROW").GetComponent<Signal_Arrow_on_screen>();
        this.sarrow = GameObject.Find("display_target_arrow").GetComponentInChildren<Signal_Arrow>();

        this.opened_door_image_hl = GameObject.Find("Image_OPEN_DOOR_HL").GetComponent<Image>();
        this.connect_image_hl = GameObject.Find("Image_CONNECT_HL").GetComponent<Image>();
        this.disconnect_image_hl = GameObject.Find("Image_DISCONNECT_HL").GetComponent<Image>();
        this.go_image_hl = GameObject.Find("Image_GO_HL").GetComponent<Image>();
        this.reverse_image_hl = GameObject.Find("Image_REVERSE_HL").GetComponent<Image>();
        this.stop_image_hl = GameObject.Find("Image_STOP_HL").GetComponent<Image>();
        this.switch_image_hl = GameObject.Find("Image_SWITCH_HL").GetComponent<Image>();
        this.switch_rotation_image_hl = GameObject.Find("Image_SWITCH_ROTATION_HL").GetComponent<Image>();
        this.target_image_hl = GameObject.Find("Image_TARGET_HL").GetComponent<Image>();
        this.camera_image_hl = GameObject.Find("Image_CAMERA_HL").GetComponent<Image>();
        this.horn_image_hl = GameObject.Find("Image_HORN_HL").GetComponent<Image>();
        this.map_image_hl = GameObject.Find("Image_MAP_HL").GetComponent<Image>();
        this.crane_image_hl = GameObject.Find("Image_CRANE_HL").GetComponent<Image>();
        this.settings_image_hl = GameObject.Find("Image_SETTINGS_HL").GetComponent<Image>();
        this.all_power_hl = GameObject.Find("Image_ALL_POWER_HL").GetComponent<Image>();
        this.snowplow_hl = GameObject.Find("Image_SNOWBLADE_HL").GetComponent<Image>();
        this.repair_track_hl = GameObject.Find("Image_TRACK_REPAIR_HL").GetComponent<Image>();
        this.cruise_image_hl = GameObject.Find("Image_CRUISE_HL").GetComponent<Image>();
        this.measure_image_hl = GameObject.Find("Image_MEASURE_HL").GetComponent<Image>();

        this.focus_image = GameObject.Find("Image_BUTTON_FOCUS").GetComponent<Image>();

        this.Full_level_name = SceneManager.GetActiveScene().name;
        // Mission scenes keep the highlight overlays but make them fully transparent. Other scenes
        // disable them outright.
        if (this.Full_level_name.Contains("mission"))
        {
            this.focus_color = new Color(0.5f, 0.5f, 0.5f, 0f);
            this.focus_image.color = this.focus_color;

            this.hl_color = new Color(1f, 1f, 1f, 0f);
            this.opened_door_image_hl.color = this.hl_color;
            this.connect_image_hl.color = this.hl_color;
            this.disconnect_image_hl.color = this.hl_color;
            this.go_image_hl.color = this.hl_color;
            this.reverse_image_hl.color = this.hl_color;
            this.stop_image_hl.color = this.hl_color;
            this.switch_image_hl.color = this.hl_color;
            this.switch_rotation_image_hl.color = this.hl_color;
            this.target_image_hl.color = this.hl_color;
            this.camera_image_hl.color = this.hl_color;
            this.horn_image_hl.color = this.hl_color;
            this.map_image_hl.color = this.hl_color;
            this.crane_image_hl.color = this.hl_color;
            this.settings_image_hl.color = this.hl_color;
            this.all_power_hl.color = this.hl_color;
            this.snowplow_hl.color = this.hl_color;
            this.repair_track_hl.color = this.hl_color;
            this.cruise_image_hl.color = this.hl_color;
            this.measure_image_hl.color = this.hl_color;
            // This expects the scene name to be exactly "mission_<number>", e.g. "mission_7" gives
            // 7. Any other name containing "mission" throws here.
            this.currentMission = int.Parse(this.Full_level_name.Replace("mission_", ""));
        }
        else
        {
            this.opened_door_image_hl.enabled = false;
            this.connect_image_hl.enabled = false;
            this.disconnect_image_hl.enabled = false;
            this.go_image_hl.enabled = false;
            this.reverse_image_hl.enabled = false;
            this.stop_image_hl.enabled = false;
            this.switch_image_hl.enabled = false;
            this.switch_rotation_image_hl.enabled = false;
            this.target_image_hl.enabled = false;
            this.camera_image_hl.enabled = false;
            this.horn_image_hl.enabled = false;
            this.map_image_hl.enabled = false;
            this.crane_image_hl.enabled = false;
            this.settings_image_hl.enabled = false;
            this.all_power_hl.enabled = false;
            this.snowplow_hl.enabled = false;
            this.repair_track_hl.enabled = false;
            this.cruise_image_hl.enabled = false;
            this.measure_image_hl.enabled = false;
        }
        this.focus_image.enabled = false;

        int startFromLine = 0;
        if (GameObject.Find("Freeplay_link"))
        {
            // Moving these into the active scene ties them to this scene, so they are unloaded
            // with it.
            SceneManager.MoveGameObjectToScene(GameObject.Find("Freeplay_link"), SceneManager.GetActiveScene());
            SceneManager.MoveGameObjectToScene(GameObject.Find("DataPersistenceManager"), SceneManager.GetActiveScene());
            // A non-empty loadFromFile marks a run resumed from a save. That flag later disables
            // blockers and skips the random time of day and the sediment coroutine.
            if (GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().loadFromFile != "") // if freeplay mode is loaded from save
            {
                this.loadedFromSave = true;
            }
            this.freeplay = true;
            this.decouple_speed_limit = 14f;
            GameObject.Find("Image_MISSION_PROGRESS").SetActive(false);
            // The freeplay level name becomes scene_task_difficulty, e.g. "level_3" with task
            // "free_hunt" and difficulty 1 gives "level_3_free_hunt_1".
            this.Full_level_name = ( this.Full_level_name + "_" +
                                     GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().task + "_" +
                                     GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().difficulty.ToString() ); // assign a new name to the level depending on the parameters set in the settings before start
            // The diesel targets file is used only for non-electric trains, and only when that
            // resource exists.
            if (GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train_power_type != (int)TrainPowerTypes.Electro &&
                    Resources.Load<TextAsset>("Freeplay/" + SceneManager.GetActiveScene().name + "_" + GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().task + "_diesel")
                ) // if not electric train and such targets textfile exists
            {
                this.targets_text = Resources.Load<TextAsset>("Freeplay/" + SceneManager.GetActiveScene().name + "_" + GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().task + "_diesel").text; // get for diesel train
            }
            // The base targets file is loaded only when no diesel text was loaded above, so a
            // found diesel file takes precedence.
            if (this.targets_text == "") // if target text is empty - means not diesel
            {
                this.targets_text = Resources.Load<TextAsset>("Freeplay/" + SceneManager.GetActiveScene().name + "_" + GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().task).text;
            }
            startFromLine = 1;
            if (GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().task.Contains("free_hunt"))
            {
                free_hunt_mode = true;
            }

            this.difficulty = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().difficulty;
            if (this.free_hunt_mode)
            {
                // Free hunt appends three extra targets of types 12, 11 and 8 with object "none".
                // It also inserts two "-100" lines after the header and the first target.
                this.targets_text = this.targets_text + "\n12:-1:-1:none\n11:-1:-1:none\n8:-1:-1:none";
                int pos = 0;
                // The appended block starts with "\n", so the text always has at least three
                // newlines, and both IndexOf calls succeed. The two "-100" lines land after the
                // header line and the first target line.
                for (int i = 0; i < 2; i++)  // find index of line after 2 very first lines
                {
                    pos = this.targets_text.IndexOf("\n", pos) + 1;
                }
                targets_text = targets_text.Insert(pos, "-100:-1:-1:none\n-100:-1:-1:none\n");
            }
            this.night_mode_value = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().time_of_day;
            this.sediment_mode_value = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().sediment;
        }
        else
        {
            this.targets_text = Resources.Load<TextAsset>("targets/" + SceneManager.GetActiveScene().name + "_targets").text;
        }
        string[] lines = this.targets_text.Split('\n');
        string[] fields;
        int[] startPoints;
        string[] optionParts;

        if (startFromLine == 1)
        {
            // In freeplay, the first line is a header and not a target. All its fields but the
            // last are start points, and the last is the increment. For example, "3:7:12:2" gives
            // start points {3, 7, 12}, start point 3 and increment 2.
            this.targets = new Targets[lines.Length - 1];
            fields = lines[0].Split(':');
            startPoints = new int[fields.Length - 1];
            for (int j = 0; j < startPoints.Length; j++)
            {
                startPoints[j] = int.Parse(fields[j]);
            }
            this.objgen.Main_train_name = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train;
            this.objgen.Main_train_color_version = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().train_color_version;
            this.objgen.Main_train_start_point = int.Parse(fields[0]);
            this.objgen.Main_train_start_points = startPoints;
            this.objgen.Main_train_start_increment = int.Parse(fields[fields.Length - 1]);
        }
        else
        {
            this.targets = new Targets[lines.Length];
        }
        if (GameObject.Find("Freeplay_link"))
        {
            this.season = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().season;
            switch (this.season)
            {
                case (int)Season.Summer:
                    this.objgen.Material_sufix = "_summer";
                    break;
                case (int)Season.Autumn:
                    this.objgen.Material_sufix = "_autumn";
                    break;
                case (int)Season.Winter:
                    this.objgen.Material_sufix = "_winter";
                    break;
                case (int)Season.Spring:
                    this.objgen.Material_sufix = "_spring";
                    break;
            }
        }
        else
        {
            // Missions take the season from the suffix already set on the ObjectsGenerator. An
            // unrecognised suffix leaves season unchanged.
            switch (this.objgen.Material_sufix)
            {
                case "_summer":
                    this.season = (int)(Season.Summer);
                    break;
                case "_autumn":
                    this.season = (int)(Season.Autumn);
                    break;
                case "_winter":
                    this.season = (int)(Season.Winter);
                    break;
                case "_spring":
                    this.season = (int)(Season.Spring);
                    break;
            }
        }
        Color newAmbientLightColor;
        ColorUtility.TryParseHtmlString("#E6F1FF", out newAmbientLightColor);
        if (this.objgen.Material_sufix == "_winter")
        {
            ColorUtility.TryParseHtmlString("#B2CEFF", out newAmbientLightColor);
        }
        RenderSettings.ambientLight = newAmbientLightColor;
        LoadUserPrefs();

        bool nextTargetIsSortTarget = false;
        int[] sortDecouplingSeq = { };
        for (int i = startFromLine; i < lines.Length; i++)
        {
            // Only this flag is reset per line. sortDecouplingSeq keeps its last value, but it is
            // passed on only when the flag is set.
            nextTargetIsSortTarget = false;
            // These defaults apply to lines without times or options. The -100 propagation values
            // are what Targets receives when no "time" option is given.
            float _starttime = 0f;
            float _endtime = 100f;
            float _staticpropagationtime = -100f;
            float _randompropagationtime = -100f;
            float _randompropagationtime_2 = -100f;
            float _differencepropagationtime = 0f;
            fields = lines[i].Split(':');
            // A CRLF file leaves "\r" only at the end of the last field of each line. Without
            // stripping it, a name like "station\r" would make GameObject.Find fail, and a
            // trailing number would fail to parse.
            fields[fields.Length - 1] = fields[fields.Length - 1].Replace("\r", "");
            // Field layout is type:a:b:objectName[:start:end][:option]. Six or more fields carry
            // start and end times. Five fields, or seven, put the option in the last field. Six
            // fields means times and no option.
            if (fields.Length >= 6)
            {
                // InvariantCulture makes "1.5" parse the same on devices whose locale uses a
                // decimal comma.
                _starttime = float.Parse(fields[4], CultureInfo.InvariantCulture);
                _endtime = float.Parse(fields[5], CultureInfo.InvariantCulture);
            }
            if (fields.Length == 5 || fields.Length == 7)
            {
                int index = 4;
                if (fields.Length == 7) 
                {
                    index = 6;
                }
                optionParts = fields[index].Split('|');
                // The option is "time|static|offset|difference". For example, "time|60|10|5" gives
                // static 60, random 60 - 10 = 50, and difference 5.
                if (fields[index].Contains("time"))
                {
                    _staticpropagationtime = float.Parse(optionParts[1], CultureInfo.InvariantCulture);
                    // In missions on difficulty 0 or 1, each target gets extra time that grows
                    // with its line index. For example, on difficulty 0 at i = 3: 60 + 3 * 40 =
                    // 180.
                    if (!this.freeplay && this.difficulty != 2)
                    {
                        float timePerTarget = 40f;
                        if (this.difficulty == 1)
                        {
                            timePerTarget = 20f;
                        }
                        _staticpropagationtime = _staticpropagationtime + ((float)i * timePerTarget);
                    }
                    _randompropagationtime = _staticpropagationtime - float.Parse(optionParts[2], CultureInfo.InvariantCulture);
                    _differencepropagationtime = float.Parse(optionParts[3], CultureInfo.InvariantCulture);
                }
                else if (fields[index].Contains("sort"))
                {
                    nextTargetIsSortTarget = true;
                    sortDecouplingSeq = new int[optionParts.Length - 1];
                    for (int j = 1; j < optionParts.Length; j++)
                    {
                        sortDecouplingSeq[j-1] = int.Parse(optionParts[j]);
                    }
                }
            }
            int targetType = int.Parse(fields[0]);
            bool pd_mode = false;
            // Type 101 is stored as type 1 with pd_mode set.
            if (targetType == 101)
            {
                targetType = 1;
                pd_mode = true;
            }
            if (nextTargetIsSortTarget)
            {
                // Subtracting startFromLine keeps targets zero-based when the freeplay header line
                // is skipped.
                this.targets[i - startFromLine] = new Targets(targetType,
                                                              int.Parse(fields[1]),
                                                              int.Parse(fields[2]),
                                                              _starttime,
                                                              _endtime,
                                                              GameObject.Find(fields[3]),
                                                              fields[3],
                                                              _randompropagationtime_2,
                                                              _staticpropagationtime,
                                                              _randompropagationtime,
                                                              _differencepropagationtime,
                                                              pd_mode,
                                                              sortDecouplingSeq);
            }
            else
            {
                this.targets[i - startFromLine] = new Targets(targetType, 
                                                              int.Parse(fields[1]),
                                                              int.Parse(fields[2]),
                                                              _starttime,
                                                              _endtime,
                                                              GameObject.Find(fields[3]),
                                                              fields[3],
                                                              _randompropagationtime_2,
                                                              _staticpropagationtime,
                                                              _randompropagationtime,
                                                              _differencepropagationtime,
                                                              pd_mode);
            }
        }
        // A difficulty outside 0..2 keeps the blocker probability at 1.
        float changeProp = 1f;
        switch (this.difficulty)
        {
            case 0:
                changeProp = this.difficulty_blocker_prop_easy;
                break;
            case 1:
                changeProp = this.difficulty_blocker_prop_medium;
                break;
            case 2:
                changeProp = this.difficulty_blocker_prop_hard;
                break;
        }
        this.blockers = GameObject.Find("tupiki").GetComponentsInChildren<Blocker>();
        for (int i = 0; i < this.blockers.Length; i++)
        {
            // Resumed freeplay disables every blocker, and its probability is set to 100.
            if (this.loadedFromSave) // if used load from file in freeplay, disable blocker
            {
                this.blockers[i].propability = 100f;
                this.blockers[i].enabled = false;
            }
            else
            {
                this.blockers[i].propability = changeProp;
            }
        }
        if (!freeplay)
        {
            this.night_mode_value = this.time_of_day_missions_value;
        }
        this.dirLight = GameObject.Find("Directional Light").GetComponent<Light>();
        // For night_mode_value, 0 leaves lighting as is and 3 picks a random time of day. Other
        // values index timeOfDaySettingsArray directly, which holds entries 0..3.
        if (this.night_mode_value > 0)
        {
            // Depth-using materials must match the depth source. Quality 1 uses the main camera's
            // own depth texture without _CUSTOM_DEPTH. Otherwise a DepthCamera child placed at the
            // camera's origin supplies depth, and the keyword is enabled.
            if (this.z_depth_quality_value == 1)
            {
                this.maincamera.depthTextureMode = DepthTextureMode.Depth;
                for (int i = 0; i < this.MaterialChangedByTimeofDay.Length; i++)
                {
                    if (this.MaterialChangedByTimeofDay[i].usesDepth)
                    {
                        this.MaterialChangedByTimeofDay[i].material.DisableKeyword("_CUSTOM_DEPTH");
                    }
                }
            }
            else
            {
                GameObject depthCamera = (UnityEngine.Object.Instantiate(Resources.Load("DepthCamera") as GameObject));
                depthCamera.transform.parent = this.maincamera.transform;
                depthCamera.transform.localPosition = Vector3.zero;
                depthCamera.transform.localRotation = Quaternion.identity;
                for (int i = 0; i < this.MaterialChangedByTimeofDay.Length; i++)
                {
                    if (this.MaterialChangedByTimeofDay[i].usesDepth)
                    {
                        this.MaterialChangedByTimeofDay[i].material.EnableKeyword("_CUSTOM_DEPTH");
                    }
                }
            }
            // This is subtracted from the light angle of entries 1-3, e.g. 3.51 - 0.30 = 3.21.
            float moveLightToHorizonLevelValue = 0.30f; // move lights to horizon height for proper illumination
            Color lightColor;
            Color fogColor;
            ColorUtility.TryParseHtmlString("#FFECC9", out lightColor);
            ColorUtility.TryParseHtmlString("#CFD9E7", out fogColor);
            this.timeOfDaySettingsArray[0] = new TimeOfDaySettings(2.1f, 
                                                                   lightColor,
                                                                   new Color(0.9019608f, 0.94509804f, 1), 
                                                                   fogColor,
                                                                   0.25f);
            ColorUtility.TryParseHtmlString("#FF6500", out lightColor);
            ColorUtility.TryParseHtmlString("#3F4348", out fogColor);
            timeOfDaySettingsArray[1] = new TimeOfDaySettings(3.51f - moveLightToHorizonLevelValue,
                                                              lightColor, 
                                                              new Color(0.53333336f, 0.69411767f, 0.90588236f),
                                                              fogColor, 
                                                              0.6f);
            ColorUtility.TryParseHtmlString("#088BB4", out lightColor);
            ColorUtility.TryParseHtmlString("#272727", out fogColor);
            timeOfDaySettingsArray[2] = new TimeOfDaySettings(1.4f - moveLightToHorizonLevelValue,
                                                              lightColor,
                                                              new Color(0, 0.5647059f, 0.93333334f),
                                                              fogColor,
                                                              1f);
            ColorUtility.TryParseHtmlString("#EE9218", out lightColor);
            ColorUtility.TryParseHtmlString("#3F4348", out fogColor);
            timeOfDaySettingsArray[3] = new TimeOfDaySettings(3.07f - moveLightToHorizonLevelValue,
                                                              lightColor,
                                                              new Color(0.75686276f, 0.8156863f, 0.8980392f),
                                                              fogColor,
                                                              0.6f);
            // The shader property ids are cached once so later updates avoid string lookups.
            this._Opacity = Shader.PropertyToID("_Opacity");
            this._Emission = Shader.PropertyToID("_Emission");
            if (this.night_mode_value == 3)
            {
                if (!loadedFromSave)
                {
                    // The int overload of Random.Range excludes the maximum, so this yields 0..3,
                    // a valid array index. A resumed save skips both the pick and the coroutine.
                    this.timeOfDay = UnityEngine.Random.Range(0, 4);
                    StartCoroutine(TimeOfTheDayCoroutine());
                }
            }
            else
            {
                this.timeOfDay = this.night_mode_value;
                SetTimeOfTheDay(this.timeOfDay);
                SetMaterialsByTimeOfDay(this.timeOfDay, true);
            }

        }


        if (this.sediment_mode_value == 1 && !loadedFromSave)
        {
            // The light's starting color and intensity are captured before SedimentControl starts,
            // so the coroutine has a baseline. This must follow the dirLight lookup above.
            dirLightColorStart = dirLight.color;
            dirLightIntensityStart = dirLight.intensity;
            StartCoroutine(SedimentControl());
        }
        // With night mode off, timeOfDay is forced to 0 whatever was set earlier.
        if (this.night_mode_value == 0)
        {
            this.timeOfDay = 0f;
        }
        this.settings_parent.SetActive(false);
        // In freeplay, Full_level_name has already been extended, so only the mission scene
        // matches "mission_16". Freeplay instead needs mission_complete_value of 16 or more.
        if (this.Full_level_name == "mission_16" || (this.mission_complete_value >= 16f && this.freeplay))
        {
            this.allowAllPower = true;
        }
        this.brakersTextAsset = Resources.Load<TextAsset>("terrain/" + this.objgen.Level_name + "_brakers");
        // A level counts as having a sorting hill only when a "<Level_name>_brakers" text asset
        // exists in Resources/terrain.
        if (!!brakersTextAsset)
        {
            this.level_with_sorting_hill = true;
        }
    }
}
