/*
 * Drives the free-play setup screen, where the player picks a level, one of its tasks, a train and
 * its colour, the difficulty and the weather options before starting. Start reads the saved
 * choices from the MenuPlayerPrefs component on "Canvas", parses one JSON resource into the level
 * and train tables, and builds the UI state. The next/prev handlers move the level, task and train
 * indices, and each one ends in check_lock, which decides whether the Start button can be used.
 * Trains are limited to the block whose type matches the current task's type. Locked colours are
 * unlocked with points or a rewarded ad; the ad path comes back through unlock_reward, dispatched
 * on reward_type.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

public class FreePlay_Menu : MonoBehaviour {

    /// <summary>
    /// Count of entries in levels.level, set in Start; the level arrows use it to know when the
    /// last level is reached.
    /// </summary>
    public int level_number; 
    public int level;
    public int task;
    public int tasktype;
    public int train_number;
    /// <summary>
    /// Index into trains.train of the train shown now; kept between train_type_start and
    /// train_type_end by the train arrows.
    /// </summary>
    public int train;
    public int mission_complete;
    /// <summary>
    /// Colour number passed to set_texture, taken from color_order, as opposed to
    /// train_color_number_real, the 1-based position of the colour button.
    /// </summary>
    public int train_color_number;
    /// <summary>
    /// 1-based colour button position; it is the number used in the "name_N" unlock keys and
    /// compared with paid_from.
    /// </summary>
    public int train_color_number_real;

    private Text level_name;
    private Text level_description;
    private Image level_image;
    private Image train_image;
    private Sprite train_sprite;

    /// <summary>
    /// Text colour of the selected difficulty button; difficulty_off_color is used for the other
    /// two.
    /// </summary>
    public Color difficulty_on_color = new Color(1, 0.93333334f, 0.18039216f);    
    public Color difficulty_off_color = new Color(121f / 255, 113f / 255, 22f / 255);

    public Color32 white = new Color(1, 1, 1, 1);

    public Levels levels;
    public Trains trains;

    [System.Serializable]
    public class Level
    {
        public string localizekey;
        public string levelname;
        public string map;
        /// <summary>
        /// Number of task slots in use; the task index is clamped to tasknum - 1.
        /// </summary>
        public int tasknum;
        public string task1;
        public int task1type;
        public string task2;
        public int task2type; 
        public string task3;
        public int task3type;
        public string task4;
        public int task4type;
        public string task5;
        public int task5type;
        /// <summary>
        /// Progress needed to play this level, compared in check_lock with the saved
        /// mission_complete_value.
        /// </summary>
        public int missioncomplete;
        /// <summary>
        /// Season index set_season falls back to when the level changes.
        /// </summary>
        public int default_season;
    }

    [System.Serializable]
    public class Levels
    {
        public Level[] level;
    }

    [System.Serializable]
    public class Train
    {
        public string name;
        public int powertype;
        public int speed;
        public int power;
        public int brake;
        /// <summary>
        /// Matched against the task type, so only trains of that type can be picked for a task.
        /// </summary>
        public int type;
        public int missioncomplete;
        /// <summary>
        /// Hex colour strings without the leading '#', which set_train_params adds before parsing.
        /// </summary>
        public string[] color;
        /// <summary>
        /// 1-based indices into color, one per button, in button order.
        /// </summary>
        public int[] color_order;
        /// <summary>
        /// First button position that must be bought; positions from here on cost points unless Pro
        /// or already unlocked.
        /// </summary>
        public int paid_from;
    }

    [System.Serializable]
    public class Trains
    {
        public Train[] train;
    }

    public string taskkey;
    public int tasktypekey;
    /// <summary>
    /// Lowest and highest train index of the current task type; set to 10000 and -10000 before each
    /// search, so they stay there when no train matches.
    /// </summary>
    private int train_type_start;
    private int train_type_end;
    [HideInInspector] public int difficulty;

    /// <summary>
    /// Set true on the first line of Start.
    /// </summary>
    public bool started;

    private GameObject train3d;

    private Camera TrainCamera;

    private Button[] color_buttons;

    private Image sediment_button;

    private Image[] season_buttons;
    private Image[] timeOfDay_buttons;
    private Sprite season_active_image;
    private Sprite season_not_active_image;

    private Button buy_train_button;
    private Button get_points_button;

    private GameObject color_select;
    private GameObject text_color;

    /// <summary>
    /// Scratch value for ColorUtility.TryParseHtmlString while the colour buttons are tinted.
    /// </summary>
    private Color train_color_button_temp;

    private Text text_unlock_by_points;
    private Text text_points;
    private Text text_available_points;

    /// <summary>
    /// Horizontal offset added to the centred points label layout in Start and OnEnable.
    /// </summary>
    public float shift = 80f;
    Vector3 points_pos;

    /// <summary>
    /// Set by check_lock when the train and level are open but the chosen colour still has to be
    /// bought.
    /// </summary>
    private bool locked_need_to_buy = false;

    /// <summary>
    /// Localised unlock text holding the literal "3000", which check_lock and OnEnable replace with
    /// the real price.
    /// </summary>
    private string locked_need_to_buy_text;

	/// <summary>
	/// Points cost of the locked colour, worked out by check_lock and taken off by
	/// unlock_train_by_buy.
	/// </summary>
	public int price = 0;

    //Dialog_Elements;
    private GameObject dialog_panel;
    private GameObject dialog_panel_single_button;
    private CanvasGroup dialog_interface;
    private Button dialog_btn1, dialog_btn2, dialog_close_btn, dialog_btn_single_button;
    private Text dialog_text, dialog_btn1_text, dialog_btn2_text, dialog_text_single_button, dialog_btn_text_single_button;

    //Options_Elements
    public int season = 0;
    public int timeOfDay = 0;
    public int sediment = 0;

    //Ads
    private int season_num_save = 0;
    private bool Is_Pro;
    /// <summary>
    /// Which reward the last ad request was for: 0 train colour, 1 season, 2 points; read by
    /// unlock_reward.
    /// </summary>
    private byte reward_type = 0;

    /// <summary>
    /// PlayerPrefs keys holding the day of the last points ad and how many points ads were watched
    /// that day.
    /// </summary>
    private string ads_date = "Ads_Date";
    private string ads_date_count = "Ads_Date_Count";
    private int ads_date_count_value = 0;

    //----------------------------------------------------Escape Button-------------------------------------------------
    private UnityAction escapeAction;

    /// <summary>
    /// Closes the topmost open layer: any dialog first through escapeAction, then the options panel
    /// (saving its values through get_options), then the load panel, and otherwise returns from
    /// free play to the main menu. GameObject.Find only returns active objects, so each check is
    /// really asking whether that panel is showing now.
    /// </summary>
    public void Escape()
    {

        if (dialog_panel.activeSelf || dialog_panel_single_button.activeSelf)
        {
            escapeAction();
        }
        else
        {
            if (GameObject.Find("Panel_Freeplay_Options"))
            {
                get_options();
                GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").gameObject.SetActive(false);
            }
            else
            {
                if (GameObject.Find("Panel_Load"))
                {
                    GameObject.Find("Canvas").transform.Find("Panel_Load").gameObject.SetActive(false);
                }
                else
                {
                    GameObject.Find("Canvas").transform.Find("Panel_FreePlay_Menu").gameObject.SetActive(false);
                    GameObject.Find("Canvas").transform.Find("Panel_Menu").gameObject.SetActive(true);
                }
            }
        }
    }
    //----------------------------------------------------Escape Button-------------------------------------------------

    private string GetTaskByNum()
    {
        // Maps task 0–4 onto the five task fields of the current level; any other value leaves
        // taskkey as it was and returns that earlier key.
        switch (task)
        {
            case 0: taskkey = levels.level[level].task1; break;
            case 1: taskkey = levels.level[level].task2; break;
            case 2: taskkey = levels.level[level].task3; break;
            case 3: taskkey = levels.level[level].task4; break;
            case 4: taskkey = levels.level[level].task5; break;
        }

        return taskkey;
    }

    private int GetTaskTypeByNum()
    {
        // Same mapping as GetTaskByNum but for the task type; the result decides which train block
        // set_train_type_to_task_type moves to.
        switch (task)
        {
            case 0: tasktypekey = levels.level[level].task1type; break;
            case 1: tasktypekey = levels.level[level].task2type; break;
            case 2: tasktypekey = levels.level[level].task3type; break;
            case 3: tasktypekey = levels.level[level].task4type; break;
            case 4: tasktypekey = levels.level[level].task5type; break;
        }

        return tasktypekey;
    }


    /// <summary>
    /// Shows the one-button dialog. Old listeners are cleared first so a reused button never fires
    /// handlers from an earlier dialog, and Escape is pointed at the same action as the button.
    /// </summary>
    public void dialog_window_Single_Button(string text, string button_text, UnityAction btn_event)
    {

        dialog_panel_single_button.SetActive(true);
        dialog_btn_single_button.onClick.RemoveAllListeners();
        dialog_btn_single_button.onClick.AddListener(btn_event);
        dialog_text_single_button.text = text;
        dialog_btn_text_single_button.text = button_text;
        escapeAction = btn_event;

    }

    public void ErrorWindow(string text) 
    {
        dialog_window_Single_Button(text, LocalDictionary.dictionary["okay"], dialog_okay_pressed);
    }

    /// <summary>
    /// Without ads (noadv or Is_Chinese) only an OK dialog is shown; otherwise the second button
    /// offers a points unlock by ad. That button stays greyed until an ad is loaded.
    /// </summary>
    public void not_enough_points_window()
    {
        if (Advertisment.AD.noadv || Advertisment.AD.Is_Chinese)
        {
            dialog_window_Single_Button(LocalDictionary.dictionary["not_enough_points"], LocalDictionary.dictionary["okay"], dialog_okay_pressed);
        }
        else
        {
            dialog_window(LocalDictionary.dictionary["not_enough_points"], LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["ad"], close_dialog_window, unlock_train_by_ad, false, 0);
        }
        
    }

    private void dialog_okay_pressed()
    {
        dialog_panel_single_button.SetActive(false);
    }

    /// <summary>
    /// Fills and shows the two-button dialog. With close_button the X is shown and Escape closes
    /// the dialog; otherwise escapeFunctionIndex 0 or 1 makes Escape act as button 1 or 2, and any
    /// other index keeps the previous escapeAction. A button whose label is the localised "ad" text
    /// is enabled only while a rewarded ad is loaded, and Update keeps checking this each frame.
    /// </summary>
    public void dialog_window(string text, string button1_text, string button2_text, UnityAction btn1_event, UnityAction btn2_event, bool close_button, int escapeFunctionIndex)
    {
        bool closeset = false;
        dialog_panel.SetActive(true);
        dialog_text.text = text;
        dialog_btn1_text.text = button1_text;
        dialog_btn2_text.text = button2_text;

        // Both buttons are re-enabled first, since an ad check in an earlier dialog may have left
        // one disabled.
        dialog_btn1.interactable = true;
        dialog_btn2.interactable = true;

        dialog_btn1.onClick.RemoveAllListeners();
        dialog_btn2.onClick.RemoveAllListeners();
        dialog_btn1.onClick.AddListener(btn1_event);
        dialog_btn2.onClick.AddListener(btn2_event);

        if (close_button)
        {
            dialog_close_btn.gameObject.SetActive(true);
            dialog_close_btn.onClick.RemoveAllListeners();
            dialog_close_btn.onClick.AddListener(close_dialog_window);

            escapeAction = close_dialog_window;
            closeset = true;
        }
        else
        {
            dialog_close_btn.gameObject.SetActive(false);
        }


        // Ad buttons are found by comparing the label text, so this only works while the "ad"
        // label is the one passed in.
        if (dialog_btn1_text.text == LocalDictionary.dictionary["ad"])
        {
            if (Advertisment.AD.RewardedAdIsLoaded())
            {
                dialog_btn1.interactable = true;
            }
            else
            {
                dialog_btn1.interactable = false;
            }
        }

        if (dialog_btn2_text.text == LocalDictionary.dictionary["ad"])
        {
            if (Advertisment.AD.RewardedAdIsLoaded())
            {
                dialog_btn2.interactable = true;
            }
            else
            {
                dialog_btn2.interactable = false;
            }
        }

        if (!closeset)
        {
            switch (escapeFunctionIndex)
            {
                case 0:
                    escapeAction = btn1_event;
                    break;
                case 1:
                    escapeAction = btn2_event;
                    break;
                default:
                    break;
            }
        }        


        // The CanvasGroup is shown and made interactive here; close_dialog_window reverses both.
        dialog_interface.alpha = 1;
        dialog_interface.interactable = true;
    }



    /// <summary>
    /// Offers a points purchase of the shown colour. Without ads, Escape acts as Cancel (index 1);
    /// with ads, the second button offers an ad instead and the X button handles Escape.
    /// </summary>
    public void unlock_train_by_buy_window()
    {
        if (Advertisment.AD.noadv || Advertisment.AD.Is_Chinese)
        {
            dialog_window(LocalDictionary.dictionary["unlock_the_train"], LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], unlock_train_by_buy, close_dialog_window, false, 1);
        }
        else
        {
            dialog_window(LocalDictionary.dictionary["unlock_the_train"], LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["ad"], unlock_train_by_buy, unlock_train_by_ad, true, -1);
        }
    }    

    /// <summary>
    /// Each ad request stores which reward it is for before showing the ad, so unlock_reward can
    /// send the reward to the right handler.
    /// </summary>
    private void unlock_train_by_ad()
    {
        if (Advertisment.AD.RewardedAdIsLoaded())
        {
            reward_type = 0;
            Advertisment.AD.ShowRewardedAd();
        }
    }

    private void unlock_season_by_ad()
    {
        if (Advertisment.AD.RewardedAdIsLoaded())
        {
            reward_type = 1;
            Advertisment.AD.ShowRewardedAd();
        }
    }

    public void get_points_by_ad()
    {
        if (Advertisment.AD.RewardedAdIsLoaded())
        {
            reward_type = 2;
            Advertisment.AD.ShowRewardedAd();
        }
    }

    /// <summary>
    /// Called when a rewarded ad pays out; runs the success handler for the last request by name
    /// with zero delay. Unknown reward_type values do nothing.
    /// </summary>
    public void unlock_reward()
    {
        switch (reward_type)
        {
            case 0: Invoke("unlock_train_by_ad_success", 0);
                break;
            case 1: Invoke("unlock_season_by_ad_success", 0);
                break;
            case 2: Invoke("add_points_by_ad_success", 0);
                break;
            default: break;
        }
    }

    private void unlock_train_by_ad_success()
    {
        // Marks this train's chosen colour position as unlocked, using the same "name_position"
        // key check_lock looks for.
        PlayerPrefs.SetInt(trains.train[train].name + "_" + train_color_number_real.ToString(), 1);

        // check_lock runs again so the Buy button hides and Start can become usable; the dialog is
        // then closed and progress is pushed to the server.
        check_lock();
        close_dialog_window();

        WebSyncManager.WSM.SaveToServerRun();

    }

    private void unlock_train_by_buy()
    {
        PlayerPrefs.SetInt(trains.train[train].name + "_" + train_color_number_real.ToString(), 1);

        // Takes price, as last set by check_lock, off the stored points, saves it, and redraws the
        // counter padded to five digits (e.g. 4500 becomes "04500").
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().available_points_value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().available_points_value - price;
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().SaveAvailablePoints();
        text_points.text = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().available_points_value.ToString("00000");

        check_lock();
        close_dialog_window();

        WebSyncManager.WSM.SaveToServerRun();
    }

    private void unlock_season_by_ad_success()
    {
        // Stores a "level_L_S" key so set_season no longer blocks this season on this level, then
        // applies the season kept in season_num_save.
        PlayerPrefs.SetInt("level_" + level.ToString() + "_" + season_num_save.ToString(), 1);

        set_season(season_num_save);
        check_lock();
        close_dialog_window();
    }

    private void add_points_by_ad_success()
    {
        // Grants 1000 points and counts the ad against the daily limit; after the fifth ad the Get
        // Points button is disabled until Start sees a new date.
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().available_points_value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().available_points_value + 1000;
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().SaveAvailablePoints();
        text_points.text = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().available_points_value.ToString("00000");

        ads_date_count_value++;

        PlayerPrefs.SetInt(ads_date_count, ads_date_count_value);

        if (ads_date_count_value >= 5)
        {
            get_points_button.interactable = false;
        }

        dialog_window_Single_Button(LocalDictionary.dictionary["recieved_points"], LocalDictionary.dictionary["okay"], dialog_okay_pressed);
    }

    /// <summary>
    /// Hides the two-button dialog only; the one-button dialog is closed by dialog_okay_pressed.
    /// </summary>
    public void close_dialog_window()
    {
        dialog_interface.alpha = 0;
        dialog_interface.interactable = false;
        dialog_panel.SetActive(false);
    }

    /// <summary>
    /// Stores the difficulty (0 easy, 1 medium, 2 hard) and highlights only that button's label.
    /// </summary>
    public void set_difficulty_color(int setDifficulty)
    {
        difficulty = setDifficulty;

        GameObject.Find("Button_Easy").GetComponentInChildren<Text>().color = difficulty == 0 ? difficulty_on_color : difficulty_off_color;
        GameObject.Find("Button_Medium").GetComponentInChildren<Text>().color = difficulty == 1 ? difficulty_on_color : difficulty_off_color;
        GameObject.Find("Button_Hard").GetComponentInChildren<Text>().color = difficulty == 2 ? difficulty_on_color : difficulty_off_color;
    }

    /// <summary>
    /// Shows the train's stats as slider fractions and sets up the colour buttons. Speed is divided
    /// by 180, power by 100000 and brake by 300000; for example speed 90 gives 0.5.
    /// </summary>
    public void set_train_params()
    {

        GameObject.Find("Slider_Speed").GetComponentInChildren<Slider>().value = (trains.train[train].speed / 180f);
        GameObject.Find("Slider_Power").GetComponentInChildren<Slider>().value = (trains.train[train].power / 100000f);
        GameObject.Find("Slider_Brake").GetComponentInChildren<Slider>().value = (trains.train[train].brake / 300000f);

        // A train with one colour gets no colour picker at all: all five buttons, the selector and
        // its label are hidden.
        if (trains.train[train].color.Length == 1)
        {
            for (int i = 0; i < 5; i++)
            {
                color_buttons[i].gameObject.SetActive(false);
            }

            color_select.SetActive(false);
            text_color.SetActive(false);
            return;
        }


        // Up to five buttons are used; button i shows color[color_order[i] - 1]. For example
        // color_order [2, 1] tints button 0 with the second hex string and button 1 with the
        // first.
        for (int i = 0; i < 5; i++)
        {
            if (i < trains.train[train].color.Length)
            {
                color_buttons[i].gameObject.SetActive(true);

                int color_index;
                color_index = trains.train[train].color_order[i]-1;

                ColorUtility.TryParseHtmlString("#" + trains.train[train].color[color_index], out train_color_button_temp);
                color_buttons[i].GetComponent<Image>().color = train_color_button_temp;
            }
            else
            {
                color_buttons[i].gameObject.SetActive(false);
            }
        }


        // The selector is placed on the first button before activation and then moved to the
        // current position, train_color_number_real - 1.
        color_select.GetComponent<RectTransform>().position = color_buttons[0].GetComponent<RectTransform>().position;
        color_select.SetActive(true);
        color_select.GetComponent<RectTransform>().position = color_buttons[train_color_number_real - 1].GetComponent<RectTransform>().position;
        text_color.SetActive(true);
    }

    /// <summary>
    /// Renders the preview camera into its target texture, copies the pixels into a new Texture2D
    /// while that texture is the active render target, and restores the previous active target. The
    /// new texture becomes a sprite on the train image, and the previous sprite and its texture are
    /// destroyed so repeated redraws do not pile up textures.
    /// </summary>
    private void CreateAndSetSprite()
    {
        var oldRT = RenderTexture.active;

        RenderTexture.active = TrainCamera.targetTexture;
        TrainCamera.Render();

        Texture2D image = new Texture2D(TrainCamera.targetTexture.width, TrainCamera.targetTexture.height);

        image.ReadPixels(new Rect(0, 0, TrainCamera.targetTexture.width, TrainCamera.targetTexture.height), 0, 0);
        image.Apply();

        RenderTexture.active = oldRT;

        train_image.color = white;
        if (train_sprite != null) { Destroy(train_sprite.texture); Destroy(train_sprite); }
        train_image.sprite = train_sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Replaces the preview model with a fresh copy of the prefab named after the train. Its
    /// MainTrain and FreeTrain components are removed and FreeTrainForMenu is added, and colouring
    /// is run 0.01 s later through set_train_color_1.
    /// </summary>
    private void set_train_model()
    {
        Destroy(train3d);
        train3d = Instantiate(Resources.Load(trains.train[train].name)) as GameObject;
        Destroy(train3d.GetComponent<MainTrain>());
        Destroy(train3d.GetComponent<FreeTrain>());
        train3d.AddComponent<FreeTrainForMenu>();

        Invoke("set_train_color_1", 0.01f);
    }

    public void set_train_color_1()
    {
        set_train_color(train_color_number_real);
    }

    /// <summary>
    /// color_num is the 1-based button position; it is turned into a texture number through
    /// color_order, applied to the model, captured into the preview sprite, and then the selector
    /// is moved and the lock state checked again. For example color_order [3, 1, 2] with color_num
    /// 1 gives texture 3.
    /// </summary>
    public void set_train_color(int color_num)
    {
        train_color_number = trains.train[train].color_order[color_num - 1];
        train_color_number_real = color_num;
        train3d.GetComponent<FreeTrainForMenu>().set_texture(train_color_number);
        CreateAndSetSprite();
        color_select.GetComponent<RectTransform>().position = color_buttons[color_num - 1].GetComponent<RectTransform>().position;
        check_lock();
    }

    /// <summary>
    /// Works out all lock state for the current level, train and colour from the saved mission
    /// progress. A level or train that needs more progress than the player has is a hard lock:
    /// Start is disabled and no purchase is offered. Only when neither applies does the colour
    /// check run. A colour position at or after paid_from, for a non-Pro player, with no saved
    /// unlock key, needs to be bought.
    /// </summary>
    public void check_lock()
    {
        mission_complete = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().mission_complete_value;

        bool lock_locked = false;

        locked_need_to_buy = false;

        if (levels.level[level].missioncomplete > mission_complete)
        {
            gameObject.transform.Find("Image_Map_FreePlay_Lock").GetComponent<Image>().enabled = true;
            // Text_Unlock is turned off only in the level branch, so a train lock leaves it
            // showing even on an open level.
            gameObject.transform.Find("Text_Unlock").GetComponent<Text>().enabled = true;
            lock_locked = true;
        }
        else
        {
            gameObject.transform.Find("Image_Map_FreePlay_Lock").GetComponent<Image>().enabled = false;
            gameObject.transform.Find("Text_Unlock").GetComponent<Text>().enabled = false;
        }

        if (trains.train[train].missioncomplete > mission_complete)
        {
            gameObject.transform.Find("Image_Train_FreePlay_Lock").GetComponent<Image>().enabled = true;
            gameObject.transform.Find("Text_Unlock").GetComponent<Text>().enabled = true;
            lock_locked = true;
        }
        else
        {
            gameObject.transform.Find("Image_Train_FreePlay_Lock").GetComponent<Image>().enabled = false;
        }




        // Pro players skip the purchase check, so every colour of an open train can be started.
        if (!lock_locked)
        {
            if (trains.train[train].paid_from <= train_color_number_real && !Is_Pro)
            {
                if (!PlayerPrefs.HasKey(trains.train[train].name + "_" + train_color_number_real.ToString()))
                {
                    locked_need_to_buy = true;
                }
            }
        }



        if (lock_locked)
        {
            buy_train_button.gameObject.SetActive(false);
            gameObject.transform.Find("Button_Start_FreePlay").GetComponent<Button>().interactable = false;
            text_unlock_by_points.gameObject.SetActive(false);
        }
        else
        {
            if (locked_need_to_buy)
            {
                buy_train_button.gameObject.SetActive(true);
                gameObject.transform.Find("Image_Train_FreePlay_Lock").GetComponent<Image>().enabled = true;
                gameObject.transform.Find("Button_Start_FreePlay").GetComponent<Button>().interactable = false;
                
				if(Advertisment.AD.Is_Chinese)
				{
					// Price grows by one step for each position past paid_from: paid_from 3 and
					// position 4 gives (4 - 3 + 1) × 3000 = 6000, or 2000 at the 1000 rate used
					// when Is_Chinese.
					price = (((train_color_number_real - (trains.train[train].paid_from))+1)*1000);
				}else{
					price = (((train_color_number_real - (trains.train[train].paid_from))+1)*3000);
				}

                text_unlock_by_points.gameObject.SetActive(true);

                text_unlock_by_points.text = locked_need_to_buy_text.Replace("3000", price.ToString());
            }
            else
            {
                buy_train_button.gameObject.SetActive(false);
                gameObject.transform.Find("Button_Start_FreePlay").GetComponent<Button>().interactable = true;
                text_unlock_by_points.gameObject.SetActive(false);
            }

        }



    }



    /// <summary>
    /// Scans all trains for the lowest and highest index whose type equals tasktype. With types [0,
    /// 0, 1, 1, 1] and tasktype 1 it gives start 2 and end 4; the train arrows use these as their
    /// limits.
    /// </summary>
    public void set_train_type_end_start()
    {
        train_type_start = 10000;
        train_type_end = -10000;
        for (int i = 0; (i < train_number); i++)
        {
            if (trains.train[i].type == tasktype)
            {
                if (i < train_type_start) train_type_start = i;
                if (i > train_type_end) train_type_end = i;
            }
        }

    }

    /// <summary>
    /// If the shown train's type differs from the task type, it jumps to a train of the right type
    /// and resets the colour to the first button. The scan goes up from the current index when the
    /// type is too low and down when too high, and the lowest matching index it finds is used. The
    /// model, stats and lock are then refreshed and the Prev arrow hidden. Nothing changes when the
    /// types already match.
    /// </summary>
    public void set_train_type_to_task_type()
    {
        if (trains.train[train].type < tasktype)
        {
            train_color_number_real = 1;
            train_type_start = 10000;
            train_type_end = -10000;
            for (int i = train + 1; (i < train_number); i++)
            {
                if (trains.train[i].type == tasktype)
                {
                    if (i < train_type_start) train_type_start = i;
                    if (i > train_type_end) train_type_end = i;
                }
            }

            train = train_type_start;
            set_train_model();
            set_train_params();
            check_lock();
            gameObject.transform.Find("Button_Prev_Train").gameObject.SetActive(false);
            gameObject.transform.Find("Button_Next_Train").gameObject.SetActive(true);

        }

        if (trains.train[train].type > tasktype)
        {
            train_color_number_real = 1;
            train_type_start = 10000;
            train_type_end = -10000;
            for (int i = train - 1; (i >= 0); i--)
            {
                if (trains.train[i].type == tasktype)
                {
                    if (i < train_type_start) train_type_start = i;
                    if (i > train_type_end) train_type_end = i;
                }
            }

            train = train_type_start;
            set_train_model();
            set_train_params();
            check_lock();
            gameObject.transform.Find("Button_Prev_Train").gameObject.SetActive(false);
            gameObject.transform.Find("Button_Next_Train").gameObject.SetActive(true);

        }
    }

    /// <summary>
    /// Returns the names of trains listed before the first one with type 2 or above, so it relies
    /// on the JSON listing trains by type.
    /// </summary>
    public string[] GetTainsList()
    {
        LoadTrainsJSON();
        var trainsList= new List<string>();

        for (int i = 0; i < trains.train.Length; i++)
        {
            if(trains.train[i].type >= 2)
                break;
            
            trainsList.Add(trains.train[i].name);
        }

        return trainsList.ToArray();
    }

    /// <summary>
    /// Loads only once: when levels.level already has entries it returns at once. The same JSON
    /// text is parsed twice, once into Levels and once into Trains, each taking just its own array
    /// field.
    /// </summary>
    private void LoadTrainsJSON()
    {
        if(levels.level.Length != 0)
                return;
            
        string text = (Resources.Load("FreePlay") as TextAsset).text;

        levels = JsonUtility.FromJson<Levels>(text);
        trains = JsonUtility.FromJson<Trains>(text);
    }

    /// <summary>
    /// Builds a list of unlocked colours per train, trains separated by spaces and colours by
    /// colons. For example saved keys A_1, A_3 and B_2, with color_order [1, 2, 3] for both, give
    /// "A:1:3 B:2". Trains without any key are left out, and the scan stops at the first train of
    /// type 2 or above.
    /// </summary>
    public string GetOpenTrainsString()
    {
        LoadTrainsJSON();
        string TrainOpenList="";

        for (int i = 0; i < trains.train.Length; i++)
        {
            if(trains.train[i].type >= 2)
                break;

            bool nextTrain = false; 

            for (int j = 0; j < trains.train[i].color_order.Length; j ++)
            {
                if(PlayerPrefs.HasKey(trains.train[i].name+"_"+trains.train[i].color_order[j]))
                {
                    if(nextTrain)
                        TrainOpenList+=":"+trains.train[i].color_order[j];
                    else
                    {
                        nextTrain=true;
                        if(TrainOpenList!="")
                            TrainOpenList += " ";
                        
                        TrainOpenList+=trains.train[i].name + ":" + trains.train[i].color_order[j];
                    }
                }    
            }
        }

        return TrainOpenList;
    }

    /// <summary>
    /// Caches the UI references, loads the saved choices and data, and then sets up the screen.
    /// LoadTrainsJSON has to run before the saved train and colour are checked against trains, and
    /// the train steps run after tasktype is known.
    /// </summary>
    void Start()
    {
        started = true;
        Is_Pro = GameObject.Find("Adv").GetComponent<Advertisment>().Is_Pro;

        // Exactly five colour buttons, Button_Color_1 to Button_Color_5, are expected;
        // set_train_params always loops over all five.
        color_buttons = new Button[5];
        for (int i = 0; i < 5; i++)
        {
            color_buttons[i] = GameObject.Find("Button_Color_" + (i + 1).ToString()).GetComponent<Button>();
        }

        color_select = GameObject.Find("Image_Button_Color_Select");
        text_color = GameObject.Find("Text_Color");

        buy_train_button = GameObject.Find("Button_Buy_Train").GetComponent<Button>();

        sediment_button = GameObject.Find("Button_Weather").GetComponent<Image>();
        sediment = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().sediment_value;

        timeOfDay_buttons = new Image[4];
        timeOfDay_buttons[0] = GameObject.Find("Button_TimeOfDay_Day").GetComponent<Image>();
        timeOfDay_buttons[1] = GameObject.Find("Button_TimeOfDay_Sunset").GetComponent<Image>();
        timeOfDay_buttons[2] = GameObject.Find("Button_TimeOfDay_Night").GetComponent<Image>();
        timeOfDay_buttons[3] = GameObject.Find("Button_TimeOfDay_Random").GetComponent<Image>();
        timeOfDay = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().time_of_day_value;

        season_buttons = new Image[4];
        season_buttons[0] = GameObject.Find("Button_Season_Summer").GetComponent<Image>();
        season_buttons[1] = GameObject.Find("Button_Season_Autumn").GetComponent<Image>();
        season_buttons[2] = GameObject.Find("Button_Season_Winter").GetComponent<Image>();
        season_buttons[3] = GameObject.Find("Button_Season_Spring").GetComponent<Image>();
        season_active_image = Resources.Load<Sprite>("textures/season_button");
        season_not_active_image = Resources.Load<Sprite>("textures/season_button_not_activated");
        season = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().season_value;

        text_unlock_by_points = gameObject.transform.Find("Text_Unlock_by_Points").GetComponent<Text>();
        locked_need_to_buy_text = LocalDictionary.dictionary["to_unlock_by_points"];

        


        text_available_points = gameObject.transform.Find("Text_Points").GetComponent<Text>();
        // The points label's localisation runs first so preferredWidth below measures the
        // translated text.
        gameObject.transform.Find("Text_Points").GetComponent<LocalizeText>().Start();

        text_points = gameObject.transform.Find("Text_Points_Value").GetComponent<Text>();
        text_points.text = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().available_points_value.ToString("00000");

        points_pos = text_available_points.gameObject.GetComponent<RectTransform>().localPosition;

        // The Get Points button only exists in Is_Chinese mode. The daily ad count is kept while
        // the saved short date equals today; on a new day it is reset to 0 and today's date saved.
        if (Advertisment.AD.Is_Chinese)
        {
            points_pos.x = -10f;
            text_available_points.gameObject.GetComponent<RectTransform>().localPosition = points_pos;
            get_points_button = GameObject.Find("Button_Get_Points").GetComponent<Button>();

            if(PlayerPrefs.GetString(ads_date)==System.DateTime.Today.ToString("d"))
            {
                ads_date_count_value = PlayerPrefs.GetInt(ads_date_count);
                if(ads_date_count_value>=5)
                    get_points_button.interactable = false;
            }
            else
            {
                ads_date_count_value = 0;
                PlayerPrefs.SetString(ads_date, System.DateTime.Today.ToString("d"));
                PlayerPrefs.SetInt(ads_date_count, ads_date_count_value);
            }


        }            
        else
            GameObject.Find("Button_Get_Points").gameObject.SetActive(false);

        // Centres label and value as one block with a 10-unit gap, then adds shift. For example
        // widths 120 and 60 give a width of 190, label x -95 + 80 = -15, and value x -15 + 130 =
        // 115.
        float wid_sum = text_available_points.preferredWidth + 10 + text_points.preferredWidth;
        points_pos.x = -(wid_sum) / 2 + shift;
        text_available_points.gameObject.GetComponent<RectTransform>().localPosition = points_pos;

        points_pos.x += text_available_points.preferredWidth + 10;
        text_points.gameObject.GetComponent<RectTransform>().localPosition = points_pos;

        if (Is_Pro)
        {
            text_available_points.gameObject.SetActive(false);
            text_points.gameObject.SetActive(false);
        }

        // Each dialog panel is switched on while its children are looked up and then off again.
        // GameObject.Find only sees active objects, so the same names "Button_1", "Text_Message"
        // and "Text_btn1" resolve to the two-button panel first and to the one-button panel in the
        // second block.
        dialog_panel = GameObject.Find("Canvas").transform.Find("Panel_Dialog").gameObject;
        dialog_panel.SetActive(true);
        dialog_interface = GameObject.Find("Panel_Dialog").GetComponent<CanvasGroup>();
        dialog_close_btn = dialog_panel.transform.Find("Image_DIALOG").transform.Find("Button_Close").GetComponent<Button>();
        dialog_btn1 = GameObject.Find("Button_1").GetComponent<Button>();
        dialog_btn2 = GameObject.Find("Button_2").GetComponent<Button>();
        dialog_text = GameObject.Find("Text_Message").GetComponent<Text>();
        dialog_btn1_text = GameObject.Find("Text_btn1").GetComponent<Text>();
        dialog_btn2_text = GameObject.Find("Text_btn2").GetComponent<Text>();
        dialog_panel.SetActive(false);

        dialog_panel_single_button = GameObject.Find("Canvas").transform.Find("Panel_Dialog_Single_Button").gameObject;
        dialog_panel_single_button.SetActive(true);
        dialog_btn_single_button = GameObject.Find("Button_1").GetComponent<Button>();
        dialog_text_single_button = GameObject.Find("Text_Message").GetComponent<Text>();
        dialog_btn_text_single_button = GameObject.Find("Text_btn1").GetComponent<Text>();
        dialog_panel_single_button.SetActive(false);

        LoadTrainsJSON();

        task = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().task_value;
        level = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().level_value;
        train = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().train_value;
        train_color_number_real = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().train_color_value;

        // A saved colour outside 1..color count, for example after switching to a train with fewer
        // colours, falls back to the first button.
        if(train_color_number_real < 1) train_color_number_real = 1;
        if(train_color_number_real > trains.train[train].color.Length) train_color_number_real = 1;

        train_color_number = trains.train[train].color_order[train_color_number_real- 1];
        difficulty = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().difficulty_value;




        mission_complete = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().mission_complete_value;


        TrainCamera = GameObject.Find("Train Camera Parent").transform.Find("Train Camera").GetComponent<Camera>();

        level_number = levels.level.Length;
        train_number = trains.train.Length;


        set_difficulty_color(difficulty);

        //---------------------------------Level----------------------------------------------------------
        if (level == level_number - 1) gameObject.transform.Find("Button_Next_FreePlay").gameObject.SetActive(false);
        if (level == 0) gameObject.transform.Find("Button_Prev_FreePlay").gameObject.SetActive(false);

        level_description = gameObject.transform.Find("Text_Description_FreePlay").GetComponent<Text>();
        level_name = gameObject.transform.Find("Text_Name_FreePlay").GetComponent<Text>();
        level_image = gameObject.transform.Find("Image_Map_FreePlay").GetComponent<Image>();
        train_image = gameObject.transform.Find("Image_Train_FreePlay").GetComponent<Image>();

        level_name.text = LocalDictionary.dictionary[levels.level[level].localizekey];

        // The saved task is clamped to the number of tasks in the saved level before it is used to
        // look up text and type.
        if (task > levels.level[level].tasknum - 1) task = levels.level[level].tasknum - 1;

		// Japanese and Korean description text gets 5% more line spacing.
		if(LocalDictionary.CurrentLanguage == "Japanese" || LocalDictionary.CurrentLanguage == "Korean")
		{
			level_description.lineSpacing *= 1.05f;
		}

        level_description.text = LocalDictionary.dictionary[GetTaskByNum()];

        tasktype = GetTaskTypeByNum();

        level_image.sprite = Resources.Load<Sprite>("Freeplay/"+ levels.level[level].map);

        if (task == levels.level[level].tasknum - 1) gameObject.transform.Find("Button_Next_Task").gameObject.SetActive(false);
        if (task == 0) gameObject.transform.Find("Button_Prev_Task").gameObject.SetActive(false);
        //---------------------------------Level----------------------------------------------------------

        //---------------------------------Train----------------------------------------------------------
        set_train_type_end_start();
        set_train_type_to_task_type();

        if (train == train_type_end) gameObject.transform.Find("Button_Next_Train").gameObject.SetActive(false);
        if (train == train_type_start) gameObject.transform.Find("Button_Prev_Train").gameObject.SetActive(false);
        

        //---------------------------------Train----------------------------------------------------------

        set_season(season);
        set_time_of_day(timeOfDay);
        set_sediment(sediment);

        // The model is built before the stats and lock are set; the colour and preview sprite
        // follow 0.01 s later from set_train_model.
        set_train_model();
        set_train_params();

        check_lock();
    }


    /// <summary>
    /// Moves to the next task of this level and updates its arrows; a new task type can switch the
    /// shown train to another type block.
    /// </summary>
    public void next_task()
    {

        if (task < levels.level[level].tasknum - 1) task++;

        if (task == levels.level[level].tasknum - 1) gameObject.transform.Find("Button_Next_Task").gameObject.SetActive(false);
        if (task == 1) gameObject.transform.Find("Button_Prev_Task").gameObject.SetActive(true);


        level_description.text = LocalDictionary.dictionary[GetTaskByNum()];

        tasktype = GetTaskTypeByNum();
        set_train_type_to_task_type();

        check_lock();
    }

    /// <summary>
    /// Moves to the previous task. The Next arrow shows again once the task is below the last one.
    /// </summary>
    public void prev_task()
    {

        if (task > 0) task--;

        if (task == 0)
        {
            gameObject.transform.Find("Button_Prev_Task").gameObject.SetActive(false);
            gameObject.transform.Find("Button_Next_Task").gameObject.SetActive(true);
        }

        if (task > levels.level[level].tasknum - 1) task = levels.level[level].tasknum - 1;

        if (task == levels.level[level].tasknum - 2) gameObject.transform.Find("Button_Next_Task").gameObject.SetActive(true);

        level_description.text = LocalDictionary.dictionary[GetTaskByNum()];

        tasktype = GetTaskTypeByNum();
        set_train_type_to_task_type();

        check_lock();
    }

    /// <summary>
    /// Moves to the next level and clamps the task to that level's task count, e.g. task 4 becomes
    /// 2 on a level with three tasks. It then sets both task arrows, text, map, train type and
    /// lock, and finally the level's default season.
    /// </summary>
    public void next_level()
    {

        if (level < level_number) level++;
        if (task > levels.level[level].tasknum - 1) task = levels.level[level].tasknum - 1;

        if (level == level_number - 1) gameObject.transform.Find("Button_Next_FreePlay").gameObject.SetActive(false);
        if (level == 1) gameObject.transform.Find("Button_Prev_FreePlay").gameObject.SetActive(true);

        level_name.text = LocalDictionary.dictionary[levels.level[level].localizekey];


        if (task > levels.level[level].tasknum - 1) task = levels.level[level].tasknum - 1;

        if (task < levels.level[level].tasknum - 1) gameObject.transform.Find("Button_Next_Task").gameObject.SetActive(true);

        if(task == levels.level[level].tasknum - 1) 
        {
            gameObject.transform.Find("Button_Next_Task").gameObject.SetActive(false);
            gameObject.transform.Find("Button_Prev_Task").gameObject.SetActive(true);
        }
        if(task==0)
        {
            gameObject.transform.Find("Button_Prev_Task").gameObject.SetActive(false);
            gameObject.transform.Find("Button_Next_Task").gameObject.SetActive(true);
        }
        

        level_description.text = LocalDictionary.dictionary[GetTaskByNum()];

        level_image.sprite = Resources.Load<Sprite>("Freeplay/" + levels.level[level].map);

        tasktype = GetTaskTypeByNum();
        set_train_type_to_task_type();
        check_lock();

        // A new level goes back to its default_season, which set_season always allows, even in
        // Is_Chinese mode.
        set_season(levels.level[level].default_season);
    }

    /// <summary>
    /// Mirror of next_level for the previous level, with the same clamping of the task and reset to
    /// the default season.
    /// </summary>
    public void prev_level()
    {
        if (level > 0) level--;
        if (task > levels.level[level].tasknum - 1) task = levels.level[level].tasknum - 1;

        if (level == 0)
        {
            gameObject.transform.Find("Button_Prev_FreePlay").gameObject.SetActive(false);
            gameObject.transform.Find("Button_Next_FreePlay").gameObject.SetActive(true);
        }

        if (level == level_number - 2) gameObject.transform.Find("Button_Next_FreePlay").gameObject.SetActive(true);
        if (task < levels.level[level].tasknum - 1) gameObject.transform.Find("Button_Next_Task").gameObject.SetActive(true);


        if (task == levels.level[level].tasknum - 1)
        {
            gameObject.transform.Find("Button_Next_Task").gameObject.SetActive(false);
            gameObject.transform.Find("Button_Prev_Task").gameObject.SetActive(true);
        }
        if (task == 0)
        {
            gameObject.transform.Find("Button_Prev_Task").gameObject.SetActive(false);
            gameObject.transform.Find("Button_Next_Task").gameObject.SetActive(true);
        }


        level_name.text = LocalDictionary.dictionary[levels.level[level].localizekey];

        level_description.text = LocalDictionary.dictionary[GetTaskByNum()];

        tasktype = GetTaskTypeByNum();
        level_image.sprite = Resources.Load<Sprite>("Freeplay/" + levels.level[level].map);

        set_train_type_to_task_type();
        check_lock();

        set_season(levels.level[level].default_season);
    }


    /// <summary>
    /// Steps to the next train inside the current type block, starting again on its first colour
    /// button, and then rebuilds the model, stats and lock state.
    /// </summary>
    public void next_train()
    {
        if (train < train_type_end) train++;
        if (train == train_type_end) gameObject.transform.Find("Button_Next_Train").gameObject.SetActive(false);
        if (train == train_type_start + 1) gameObject.transform.Find("Button_Prev_Train").gameObject.SetActive(true);

        train_color_number_real = 1;
        set_train_model();
        set_train_params();

        check_lock();
    }

    /// <summary>
    /// Steps back inside the type block and shows the Next arrow again when leaving the last train.
    /// </summary>
    public void prev_train()
    {
        if (train > train_type_start) train--;
        if (train == train_type_start)
        {
            gameObject.transform.Find("Button_Prev_Train").gameObject.SetActive(false);
            gameObject.transform.Find("Button_Next_Train").gameObject.SetActive(true);
        }

        if (train == train_type_end - 1) gameObject.transform.Find("Button_Next_Train").gameObject.SetActive(true);

        train_color_number_real = 1;
        set_train_model();
        set_train_params();

        check_lock();
    }

    /// <summary>
    /// Selects a season and marks its button. In Is_Chinese mode a season that is not the level
    /// default and has no "level_L_S" key is not applied: an ad dialog is opened, and the season is
    /// only set after the reward calls this method again.
    /// </summary>
    public void set_season(int season_num)
    {
        //ad
        if(Advertisment.AD.Is_Chinese && season_num!=levels.level[level].default_season && !PlayerPrefs.HasKey("level_"+level.ToString()+"_"+season_num.ToString()))
        {
            dialog_window(LocalDictionary.dictionary["ad_open"], LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], unlock_season_by_ad, close_dialog_window, false, 1);
            season_num_save = season_num;
            return;
        }
        season = season_num;

        for (int i = 0; i < season_buttons.Length; i++)
        {
            if (i == season) season_buttons[i].sprite = season_active_image;
            else season_buttons[i].sprite = season_not_active_image;
        }
    }

    /// <summary>
    /// Marks the chosen time-of-day button (0 day, 1 sunset, 2 night, 3 random, in array order)
    /// with the same active and inactive sprites the season buttons use.
    /// </summary>
    public void set_time_of_day(int time_of_day_num)
    {
        timeOfDay = time_of_day_num;


        for (int i = 0; i < timeOfDay_buttons.Length; i++)
        {
            if (i == timeOfDay) timeOfDay_buttons[i].sprite = season_active_image;
            else timeOfDay_buttons[i].sprite = season_not_active_image;
        }
    }


    /// <summary>
    /// Shows weather as on for any non-zero value and off for 0, without changing the stored
    /// sediment value.
    /// </summary>
    public void set_sediment(int sediment_num)
    {
        if (sediment_num == 0)
        {
            sediment_button.sprite = season_not_active_image;
        }
        else
        {
            sediment_button.sprite = season_active_image;
        }

    }

    /// <summary>
    /// Overload with no argument flips sediment between 0 and 1 and updates the button; any
    /// non-zero value becomes 0.
    /// </summary>
    public void set_sediment()
    {
        this.sediment = this.sediment == 0 ? 1 : 0;

        if (sediment == 0)
        {
            sediment_button.sprite = season_not_active_image;
        }
        else
        {
            sediment_button.sprite = season_active_image;
        }

    }

    /// <summary>
    /// Turns the saved wagon limit choice into a count: 0 gives 60, 1 gives 100, 2 gives 140, and
    /// anything else 60.
    /// </summary>
    public int GetMaxWagonCountSetting()
    {
        int wagon_count = 60;
        int wagon_limit = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().wagon_limit_value;

        switch (wagon_limit)
        {
            case 0: wagon_count = 60; break;
            case 1: wagon_count = 100; break;
            case 2: wagon_count = 140; break;
            default: wagon_count = 60; break;
        }

        return wagon_count;
    }

    /// <summary>
    /// Copies the saved options into the controls of the options panel; get_options reads them
    /// back.
    /// </summary>
    public void set_options()
    {
        GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Passenger_Len_Exeed").GetComponent<Dropdown>().value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().exeed_length_value;
        GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Day_Len").GetComponent<Dropdown>().value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().day_length_value;
        GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Wagon_Max").GetComponent<Dropdown>().value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().wagon_limit_value;
        GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Toggle_Random_Car_Place").GetComponent<Toggle>().isOn = (GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().random_placement_value == 1);
        GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Toggle_Speeding_Penalty").GetComponent<Toggle>().isOn = (GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().speeding_fines_value == 1);
        GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Passenger_Speedlimit").GetComponent<Dropdown>().value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().station_passenger_speed_value;
        GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Cargo_Speedlimit").GetComponent<Dropdown>().value = GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().station_cargo_speed_value;
    }

    /// <summary>
    /// Reads each control on the options panel back into MenuPlayerPrefs and saves the free-play
    /// preferences; Escape calls it before hiding the panel.
    /// </summary>
    public void get_options()
    {
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().exeed_length_value = GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Passenger_Len_Exeed").GetComponent<Dropdown>().value;
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().day_length_value = GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Day_Len").GetComponent<Dropdown>().value;
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().wagon_limit_value = GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Wagon_Max").GetComponent<Dropdown>().value;
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().random_placement_value = GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Toggle_Random_Car_Place").GetComponent<Toggle>().isOn ? 1 : 0;
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().speeding_fines_value = GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Toggle_Speeding_Penalty").GetComponent<Toggle>().isOn ? 1 : 0;
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().station_passenger_speed_value = GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Passenger_Speedlimit").GetComponent<Dropdown>().value;
        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().station_cargo_speed_value = GameObject.Find("Canvas").transform.Find("Panel_Freeplay_Options").transform.Find("Dropdown_Cargo_Speedlimit").GetComponent<Dropdown>().value;

        GameObject.Find("Canvas").GetComponent<MenuPlayerPrefs>().SaveFreeplayPrefs();
    }

    /// <summary>
    /// level_name is only set in Start, so on the first enable, before Start, the text refresh is
    /// skipped. Later enables reload the level name, task text and unlock text in the current
    /// language, and then lay out the points label again for the new text widths.
    /// </summary>
    private void OnEnable()
    {
        if (level_name != null)
        {
            GameObject.Find("Canvas").GetComponent<LocalizeMain>().SetCurrentLanguage(LocalDictionary.CurrentLanguage);
            level_name.text = LocalDictionary.dictionary[levels.level[level].localizekey];
            level_description.text = LocalDictionary.dictionary[GetTaskByNum()];

            locked_need_to_buy_text = LocalDictionary.dictionary["to_unlock_by_points"];
            text_unlock_by_points.text = locked_need_to_buy_text.Replace("3000", price.ToString());
        }

        if (text_available_points)
        {
            float wid_sum = text_available_points.preferredWidth + 10 + text_points.preferredWidth;
            points_pos.x = -(wid_sum) / 2 + shift;
            text_available_points.gameObject.GetComponent<RectTransform>().localPosition = points_pos;

            // The label position is read back after being set, so the value is placed from the
            // label's actual x plus its width and the 10-unit gap.
            points_pos = text_available_points.gameObject.GetComponent<RectTransform>().localPosition;
            points_pos.x += text_available_points.preferredWidth + 10;
            text_points.gameObject.GetComponent<RectTransform>().localPosition = points_pos;
        }
    }

    /// <summary>
    /// While the two-button dialog is open, any ad button is enabled only while a rewarded ad is
    /// loaded, so it becomes usable as soon as loading finishes. In Is_Chinese mode Get Points is
    /// enabled only under the daily limit of 5 with an ad ready.
    /// </summary>
    void Update()
    {
        if(dialog_panel.activeSelf)
        {
            if (dialog_btn1_text.text == LocalDictionary.dictionary["ad"])
            {
                if (Advertisment.AD.RewardedAdIsLoaded())
                {
                    dialog_btn1.interactable = true;
                }
                else
                {
                    dialog_btn1.interactable = false;
                }
            }

            if (dialog_btn2_text.text == LocalDictionary.dictionary["ad"])
            {
                if (Advertisment.AD.RewardedAdIsLoaded())
                {
                    dialog_btn2.interactable = true;
                }
                else
                {
                    dialog_btn2.interactable = false;
                }
            }
        }

        if (Advertisment.AD.Is_Chinese)
        {
            if(ads_date_count_value<5 && Advertisment.AD.RewardedAdIsLoaded())
            {
                get_points_button.interactable = true;
            }
            else
            {
                get_points_button.interactable = false;
            }
        }

    }
}
