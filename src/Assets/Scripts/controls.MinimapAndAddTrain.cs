/*
 * Drives the minimap view and the add-train panel, plus the forward raycasts used by the horn and
 * by the free-space check. Opening the minimap, the messages panel or the add-train panel pauses
 * game time and audio and first closes the other two, and closing one resumes them. The add-train
 * flow runs as follows. AddTrainPanel checks that the main train is stopped at a suitable station
 * and measures the free track ahead. Add_Train builds a preview train on the main train's spot,
 * and every train, colour or wagon change rebuilds it. AddTrainButtonClick prices the preview and
 * leads through AddTrainByPoints or AddTrainByAds to AddTrainSuccess, which registers the train.
 * Add_Train_Before_Load rebuilds registered trains from saved names using the same naming rule.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public partial class controls : MonoBehaviour, IDataPersistence
{
    /// <summary>
    /// Fades follow_train_lamp and, when turning on, moves the minimap camera into follow mode. It
    /// counts unscaled time at double speed, so it lasts about half a second and still runs while
    /// the minimap has timeScale at 0. Turning off switches the camera to free mode at once.
    /// Turning on only switches the mode after the loop ends. Animate_follow_train_running lets
    /// minimap_follow_train ignore clicks until this finishes.
    /// </summary>
    private IEnumerator Animate_follow_train(bool turn_on)
    {
        Animate_follow_train_running = true;
        Vector3 from_pos = camMinimap.transform.position;
        float to_alpha = 0f;
        if (turn_on)
        {
            to_alpha = 1f;
        }
        else
        {
            camMinimap.minimap_camera_position = camMinimap.minimap_camera_position_to_free;
        }
        follow_train_status_color = follow_train_lamp.color;
        float animtime = 0f;
        while (animtime < 1f)
        {
            animtime += Time.unscaledDeltaTime * 2f;
            // Lerp starts from the alpha already reached and uses a growing t, so the fade eases
            // out. On the last pass animtime is at least 1, so the alpha lands exactly on
            // to_alpha.
            follow_train_status_color.a = Mathf.Lerp(follow_train_status_color.a, to_alpha, animtime);
            follow_train_lamp.color = follow_train_status_color;
            if (turn_on)
            {
                camMinimap.anim_minimap_camera_position_to_follow_main_train(from_pos, animtime);
            }
            yield return null;
        }
        if (turn_on)
        {
            camMinimap.minimap_reset_pos();
            camMinimap.minimap_camera_position = camMinimap.minimap_camera_position_to_follow_main_train;
        }
        Animate_follow_train_running = false;
    }

    /// <summary>
    /// Flies the minimap camera from its current position to the first wagon of the current target
    /// at the minimum zoom. t rises by 0.5 per unscaled second, so the flight takes about two
    /// seconds, eased by SmoothStep. currentTarget must index a target that has at least one wagon.
    /// </summary>
    private IEnumerator ShowTargetOnMap()
    {
        float zoom = camMinimap.GetMinZoom();
        Vector3 from_pos = camMinimap.transform.position;
        Vector3 to_pos = targets[currentTarget].wagons_tc[0].transform.position;
        // Applies the start pose (t = 0) and waits a frame, then sets the minimal scale and waits
        // another frame before the animated loop begins.
        camMinimap.anim_minimap_camera_pos_and_zoom(from_pos, to_pos, zoom, 0f);
        yield return null;
        camMinimap.SetFreetrainTargetMimimalScale(15f);
        yield return null;
        float t = 0f;
        while (t < 1f)
        {
            t += Time.unscaledDeltaTime * 0.5f;
            camMinimap.anim_minimap_camera_pos_and_zoom(from_pos, to_pos, zoom, Mathf.SmoothStep(0f, 1f, t));
            yield return null;
        }
    }

    /// <summary>
    /// Switches the active task to save_target, with clicked_wagon choosing the wagon index. Both
    /// must be set before calling. If the old target was type 1, its reserved station path is
    /// released under this train's id first.
    /// </summary>
    private void activate_task()
    {
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        if (currentTarget >= 0 && targets[currentTarget].type == 1)
        {
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, this.train.train_id);
            target_path_reserved = false;
        }
        this.train.index_for_target = clicked_wagon.index;
        currentTarget = save_target;
        // A type-1 target whose wagons are all connected is displayed and checked periodically.
        // Otherwise a type-1 target goes to set_target_to_freetrain, and a type-10 target is
        // displayed and stops the periodic check.
        if (check_all_target_wagons_are_connected(-1) && targets[currentTarget].type == 1)
        {
            pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1f);
            if (!check_target_pereodicaly_running)
            {
                // Started by name because Unity's StopCoroutine(string) below can only stop a
                // coroutine that was started with the same string. The running flag keeps a second
                // copy from starting.
                StartCoroutine("Check_Target_Pereodicaly");
            }
            signal_arrow_on_screen.Set_Train_to_Display(null);
        }
        else
        {
            if (targets[currentTarget].type == 1)
            {
                set_target_to_freetrain();
            }
            if (targets[currentTarget].type == 10)
            {
                signal_arrow_on_screen.Set_Train_to_Display(null);
                pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1f);
                if (check_target_pereodicaly_running)
                {
                    StopCoroutine("Check_Target_Pereodicaly");
                    check_target_pereodicaly_running = false;
                }
            }
        }
        // minimap toggles, so this closes the minimap when it is open.
        minimap(false, false);
    }

    /// <summary>
    /// Toggles the save panel. Unlike the other panels, it does not pause time.
    /// </summary>
    private void Save()
    {
        if (savePanel.activeSelf)
        {
            savePanel.SetActive(false);
            return;
        }
        savePanel.SetActive(true);
    }


    /// <summary>
    /// Toggles the add-train panel. Closing it resumes time and audio and destroys any preview
    /// train that was not confirmed. AddTrainSuccess clears the reference first, so a confirmed
    /// train survives the close. Opening is refused while the main train is collided or a recovery
    /// is running.
    /// </summary>
    private void AddTrainPanel()
    {
        if (addTrainPanel.activeSelf)
        {
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
            Time.timeScale = 1f;
            AudioListener.pause = false;
            addTrainPanel.SetActive(false);
            if (dialog_panel.activeSelf)
            {
                dialog_panel.SetActive(false);
            }
            if (addedTrainFromJSONGameobject != null)
            {
                UnityEngine.Object.Destroy(addedTrainFromJSONGameobject);
                addedTrainFromJSONGameobject = null;
                return;
            }
        }
        else
        {
            if (this.train.train_collided)
            {
                return;
            }
            if (recovery_in_progress())
            {
                return;
            }
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
            // Each of these panel calls toggles, so each is only made when that panel is open.
            // This closes the panel.
            if (minimap_enabled)
            {
                minimap(false, false);
            }
            if (messagesPanel.activeSelf)
            {
                messages();
            }
            if (dialog_panel.activeSelf)
            {
                dialog_panel.SetActive(false);
            } 
            if (dialog_panel_v2.activeSelf)
            {
                dialog_panel_v2.SetActive(false);
            }
            // Opening needs all of these: the main train on a station point, the station of type
            // 3, a speed of at most 0.01, and no hump yard at the current station and path. If any
            // fails, only a message is shown and time is never paused.
            if (!pathanalizer.check_train_point_is_on_station(this.train.cur) || pathanalizer.get_maintrain_station_type() != 3 || this.train.speed > 0.01f || pathanalizer.isHumpYard(this.train.station_number_cur - 1, this.train.station_path_number_cur - 1))
            {
                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_cargostationfunc"], 0, 5f, true);
                return;
            }
            // Pausing does not stop Add_Train, because coroutines that yield null keep running at
            // timeScale 0.
            Time.timeScale = 0f;
            AudioListener.pause = true;
            addTrainPanel.SetActive(true);
            txt_score_add_train.text = txt_score.text;
            // Pads the value to five digits, so 42 shows as "00042".
            txt_score_add_train_full.text = available_points_value.ToString("00000");
            // The free space is the smallest of three values: the distance to the current path
            // point and forward rays at heights 3 and 0.5. An 8-unit margin is then subtracted.
            // For example, 60, 45 and 1000 give 45 - 8 = 37. It is measured only once per opening,
            // and every preview is checked against it.
            freeDistance = Mathf.Min(Vector3.Distance(this.train.pos, pathanalizer.points[this.train.cur]), CheckPathFreeDistanceByRay(3f), CheckPathFreeDistanceByRay(0.5f)) - 8f;
            addedTrainFromJSONGameobject = null;
            StartCoroutine(Add_Train());
            Set_Train_Buttons();
        }
    }

    /// <summary>
    /// Ignored while a preview is being rebuilt. It needs the preview to fit in freeDistance, then
    /// prices it and opens a dialog. Trains other than type 3 cost (added trains + 1) * 250, so 2
    /// added trains cost 750.
    /// </summary>
    private void AddTrainButtonClick()
    {
        if (add_train_running)
        {
            return;
        }
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        if (freeDistance > addedTrainFromJSONGameobject.GetComponent<FreeTrain>().calculate_train_length())
        {
            if (trainsFromJSON.train[currentTrainFromJSON].type != 3)
            {
                scores_needed = (addedTrainsDictionary.Count + 1) * 250;
                if (Advertisment.AD.noadv)
                {
                    scores_needed = (addedTrainsDictionary.Count + 1) * 250;
                }
                if (Advertisment.AD.Is_Pro)
                {
                    // Pro users pay a flat 250 for trains other than type 3. Everyone else pays a
                    // colour surcharge unless PlayerPrefs has the key trainName_colourOrder. The
                    // surcharge is (colour index - paid_from + 2) * 250, clamped at 0. With
                    // paid_from 3, colour index 1 adds 0 and colour index 4 adds 750.
                    scores_needed = 250;
                }
                else
                {
                    if (!PlayerPrefs.HasKey(trainsFromJSON.train[currentTrainFromJSON].name + "_" + trainsFromJSON.train[currentTrainFromJSON].color_order[currentTrainColorFromJSON].ToString()))
                    {
                        scores_needed += Mathf.Clamp((currentTrainColorFromJSON - trainsFromJSON.train[currentTrainFromJSON].paid_from + 2) * 250, 0, int.MaxValue);
                    }
                }
            }
            else
            {
                // Type 3 costs 100 per wagon plus 100 per added train. For example, 4 wagons and 2
                // added trains cost 600. Pro users pay only the wagon part.
                scores_needed = add_wagon_count * 100 + addedTrainsDictionary.Count * 100;
                if (Advertisment.AD.Is_Pro)
                {
                    scores_needed = add_wagon_count * 100;
                }
            }
            // The short dialog is used only when both the stored points and the session score are
            // at or below the cost. With noadv only an OK button is offered, otherwise a rewarded
            // ad or cancel.
            if (available_points_value <= scores_needed && score <= scores_needed)
            {
                if (Advertisment.AD.noadv)
                {
                    dialog_window(LocalDictionary.dictionary["add_train_points_not_enough"], LocalDictionary.dictionary["okay"], "", new UnityEngine.Events.UnityAction(close_dialog_window), null, false, true, -1, false);
                    return;
                }
                dialog_window(LocalDictionary.dictionary["add_train_points_not_enough"], LocalDictionary.dictionary["ad"], LocalDictionary.dictionary["cancel"], new UnityEngine.Events.UnityAction(AddTrainByAds), new UnityEngine.Events.UnityAction(close_dialog_window), false, false, -1, false);
                return;
            }
            else
            {
                if (Advertisment.AD.noadv)
                {
                    // The localized text holds the literal "3000", which is replaced by the real
                    // cost.
                    dialog_window(LocalDictionary.dictionary["add_train_points_needed"].Replace("3000", scores_needed.ToString()), LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], new UnityEngine.Events.UnityAction(AddTrainByPoints), new UnityEngine.Events.UnityAction(close_dialog_window), false, false, -1, false);
                    return;
                }
                dialog_window(LocalDictionary.dictionary["add_train_points_needed"].Replace("3000", scores_needed.ToString()), LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["ad"], new UnityEngine.Events.UnityAction(AddTrainByPoints), new UnityEngine.Events.UnityAction(AddTrainByAds), true, false, -1, false);
                return;
            }
        }
        // Reached only when the preview is not shorter than freeDistance.
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_notenoughspace"], 1, 5f, true);
    }
    /// <summary>
    /// Closes the dialog and shows a rewarded ad only if one is loaded. Otherwise nothing further
    /// happens and the preview stays unconfirmed.
    /// </summary>
    private void AddTrainByAds()
    {
        close_dialog_window();
        if (Advertisment.AD.RewardedAdIsLoaded())
        {
            Advertisment.AD.ShowRewardedAd();
        }
    }

    public void AddTrainByAdsSuccess()
    {
        // Runs AddTrainSuccess through Unity's Invoke with no delay instead of calling it
        // directly.
        Invoke("AddTrainSuccess", 0f);
    }

    /// <summary>
    /// Pays from the session score when it exceeds the cost, otherwise from the stored points,
    /// which are then saved. A score payment over 400 splits into cost - 200 from score and 200
    /// from score_add. For example, 750 takes 550 and 200. A cost of 250 comes only from score_add.
    /// </summary>
    private void AddTrainByPoints()
    {
        if (score > scores_needed)
        {
            if (scores_needed > 400)
            {
                score -= scores_needed - 200;
                score_add -= 200;
            }
            else
            {
                score_add -= scores_needed;
            }
        }
        else
        {
            available_points_value -= scores_needed;
            SavePointsPrefCurrent();
        }
        close_dialog_window();
        AddTrainSuccess();
    }

    /// <summary>
    /// Commits the preview as a registered train. The name and id both use the dictionary count
    /// before adding. For example, with 2 trains already added the name ends "_custom_002" and the
    /// id is 12002. Add_Train_Before_Load rebuilds the same name so that saved data can be found by
    /// it.
    /// </summary>
    private void AddTrainSuccess()
    {
        if (addedTrainFromJSONGameobject.GetComponent<MainTrain>())
        {
            audiomanager.SetAddedMaintrainSounds(addedTrainFromJSONGameobject.GetComponent<MainTrain>());
        }
        addedTrainFromJSONGameobject.name = trainsFromJSON.train[currentTrainFromJSON].name + "_custom_" + addedTrainsDictionary.Count.ToString("000");
        addedTrainFromJSONGameobject.GetComponent<FreeTrain>().train_id = 12000 + addedTrainsDictionary.Count;
        addedTrainFromJSONGameobject.GetComponent<FreeTrain>().set_wagons_ids();
        addedTrainFromJSONGameobject.GetComponent<FreeTrain>().AddWagonsToDictionary(ref wagon_tc_dictionary);
        addedTrainFromJSONGameobject.GetComponent<FreeTrain>().sourceName = trainsFromJSON.train[currentTrainFromJSON].name;
        // Dictionary.Add throws on a duplicate key. Names stay unique only while each new train
        // raises the count.
        addedTrainsDictionary.Add(addedTrainFromJSONGameobject.name, addedTrainFromJSONGameobject.GetComponent<FreeTrain>());
        // Cleared before AddTrainPanel closes the panel, so the close path does not destroy the
        // new train.
        addedTrainFromJSONGameobject = null;
        AddTrainPanel();
    }

    /// <summary>
    /// Rebuilds the preview in the chosen colour and moves the selection marker onto that colour's
    /// button.
    /// </summary>
    private void Set_Train_Color(int colornum)
    {
        if (add_train_running)
        {
            return;
        }
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        currentTrainColorFromJSON = colornum;
        StartCoroutine(Add_Train());
        colorSelectOfTrainToAdd.GetComponent<RectTransform>().position = colorAddTrainButtons[currentTrainColorFromJSON].GetComponent<RectTransform>().position;
    }

    /// <summary>
    /// Keeps the wagon count between 1 and 10. Add_Train then rebuilds the preview with the new
    /// count, because the existing preview is destroyed and made again.
    /// </summary>
    private void Add_Wagon()
    {
        if (add_train_running)
        {
            return;
        }
        if (add_wagon_count < 10)
        {
            add_wagon_count++;
            addedTrainFromJSONGameobject.GetComponent<FreeTrain>().bornWagonCount = add_wagon_count;
            StartCoroutine(Add_Train());
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        }
    }

    private void Remove_Wagon()
    {
        if (add_train_running)
        {
            return;
        }
        if (add_wagon_count > 1)
        {
            add_wagon_count--;
            addedTrainFromJSONGameobject.GetComponent<FreeTrain>().bornWagonCount = add_wagon_count;
            StartCoroutine(Add_Train());
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        }
    }

    /// <summary>
    /// Resets the wagon count and colour, because the old colour index may not exist on the next
    /// train. Set_Train_Buttons then redraws the colour row for the new train.
    /// </summary>
    private void Next_Train()
    {
        if (currentTrainFromJSON < trainsFromJSON.train.Length - 1 && !add_train_running)
        {
            add_wagon_count = 1;
            currentTrainFromJSON++;
            currentTrainColorFromJSON = 0;
            StartCoroutine(Add_Train());
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
            Set_Train_Buttons();
        }
    }

    private void Prev_Train()
    {
        if (currentTrainFromJSON > 0 && !add_train_running)
        {
            add_wagon_count = 1;
            currentTrainFromJSON--;
            currentTrainColorFromJSON = 0;
            StartCoroutine(Add_Train());
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
            Set_Train_Buttons();
        }
    }

    /// <summary>
    /// Shows up to 10 colour buttons for the current train, and hides all of them plus the marker
    /// when the train has one colour. Button i shows color[color_order[i] - 1], so color_order is
    /// 1-based.
    /// </summary>
    public void Set_Train_Buttons()
    {
        if (trainsFromJSON.train[currentTrainFromJSON].color.Length == 1)
        {
            for (int i = 0; i < 10; i++)
            {
                colorAddTrainButtons[i].gameObject.SetActive(false);
            }
            colorSelectOfTrainToAdd.SetActive(false);
            return;
        }
        for (int i = 0; i < 10; i++)
        {
            if (i < trainsFromJSON.train[currentTrainFromJSON].color.Length)
            {
                colorAddTrainButtons[i].gameObject.SetActive(true);
                int colorIndex = trainsFromJSON.train[currentTrainFromJSON].color_order[i] - 1;
                Color color;
                // The stored hex strings have no leading '#', so it is added here for parsing.
                ColorUtility.TryParseHtmlString("#" + trainsFromJSON.train[currentTrainFromJSON].color[colorIndex], out color);
                colorAddTrainButtons[i].GetComponent<Image>().color = color;
                // Trains with fewer than 6 colours have their buttons dropped 0.22 units.
                // Positions come from the stored start positions, so repeated calls never stack
                // the offset.
                if (trainsFromJSON.train[currentTrainFromJSON].color.Length < 6)
                {
                    colorAddTrainButtons[i].transform.position = colorAddTrainButtonsStartPos[i] - Vector3.up * 0.22f;
                }
                else
                {
                    colorAddTrainButtons[i].transform.position = colorAddTrainButtonsStartPos[i];
                }
            }
            else
            {
                colorAddTrainButtons[i].gameObject.SetActive(false);
            }
        }
        colorSelectOfTrainToAdd.GetComponent<RectTransform>().position = colorAddTrainButtons[0].GetComponent<RectTransform>().position;
        colorSelectOfTrainToAdd.SetActive(true);
        // currentTrainColorFromJSON must be below 10 and point at an active button.
        colorSelectOfTrainToAdd.GetComponent<RectTransform>().position = colorAddTrainButtons[currentTrainColorFromJSON].GetComponent<RectTransform>().position;
    }

    /// <summary>
    /// Rebuilds saved added trains from their source names, in saved order, so each gets the same
    /// name and id that AddTrainSuccess gave it. Names containing "FreeTrain" load from the
    /// "prefab/" folder, the same rule Add_Train uses.
    /// </summary>
    public void Add_Train_Before_Load(string[] addedTrainsGameobjectNames)
    {
        for (int i = 0; i < addedTrainsGameobjectNames.Length; i++)
        {
            if (addedTrainsGameobjectNames[i].Contains("FreeTrain"))
            {
                addedTrainFromJSONGameobject = (UnityEngine.Object.Instantiate(Resources.Load("prefab/" + addedTrainsGameobjectNames[i])) as GameObject);
            }
            else
            {
                addedTrainFromJSONGameobject = (UnityEngine.Object.Instantiate(Resources.Load(addedTrainsGameobjectNames[i])) as GameObject);
            }
            freetrain_temp = addedTrainFromJSONGameobject.GetComponent<FreeTrain>();
            freetrain_temp.start_cur = 0;
            freetrain_temp.start_increment = 1;
            if (addedTrainFromJSONGameobject.GetComponent<MainTrain>())
            {
                addedTrainFromJSONGameobject.GetComponent<MainTrain>().start_cur = 0;
                addedTrainFromJSONGameobject.GetComponent<MainTrain>().start_increment = 1;
                audiomanager.SetAddedMaintrainSounds(addedTrainFromJSONGameobject.GetComponent<MainTrain>());
            }
            addedTrainFromJSONGameobject.name = addedTrainsGameobjectNames[i] + "_custom_" + addedTrainsDictionary.Count.ToString("000");
            freetrain_temp.train_id = 12000 + addedTrainsDictionary.Count;
            // The wagon count is looked up by the rebuilt name. When the lookup returns -1,
            // Add_Wagons is skipped.
            freetrain_temp.bornWagonCount = DataPersistenceManager.DPM.GetFreetrainBornCountByName(addedTrainFromJSONGameobject.name);
            if (freetrain_temp.bornWagonCount != -1)
            {
                freetrain_temp.Add_Wagons();
            }
            freetrain_temp.sourceName = addedTrainsGameobjectNames[i];
            freetrain_temp.set_wagons_ids();
            freetrain_temp.AddWagonsToDictionary(ref wagon_tc_dictionary);
            addedTrainsDictionary.Add(addedTrainFromJSONGameobject.name, freetrain_temp);
        }
        freetrain_temp = null;
        addedTrainFromJSONGameobject = null;
    }

    /// <summary>
    /// Rebuilds the preview train. add_train_running blocks the selection handlers until this
    /// coroutine ends. Object.Destroy takes effect at the end of the frame, so the old preview
    /// lingers for that frame.
    /// </summary>
    private IEnumerator Add_Train()
    {
        add_train_running = true;
        if (addedTrainFromJSONGameobject != null)
        {
            UnityEngine.Object.Destroy(addedTrainFromJSONGameobject);
        }
        if (trainsFromJSON.train[currentTrainFromJSON].name.Contains("FreeTrain"))
        {
            addedTrainFromJSONGameobject = (UnityEngine.Object.Instantiate(Resources.Load("prefab/" + trainsFromJSON.train[currentTrainFromJSON].name)) as GameObject);
        }
        else
        {
            addedTrainFromJSONGameobject = (UnityEngine.Object.Instantiate(Resources.Load(trainsFromJSON.train[currentTrainFromJSON].name)) as GameObject);
        }
        freetrain_temp = addedTrainFromJSONGameobject.GetComponent<FreeTrain>();
        // The preview is first placed at the point find_far_station_point returns. It only moves
        // onto the main train's spot below if it fits.
        int startPoint = pathanalizer.find_far_station_point();
        freetrain_temp.start_cur = startPoint;
        freetrain_temp.start_increment = 1;
        freetrain_temp.train_id = -1;
        if (addedTrainFromJSONGameobject.GetComponent<MainTrain>())
        {
            addedTrainFromJSONGameobject.GetComponent<MainTrain>().start_cur = startPoint;
            addedTrainFromJSONGameobject.GetComponent<MainTrain>().start_increment = 1;
        }
        freetrain_temp.texture_version = trainsFromJSON.train[currentTrainFromJSON].color_order[currentTrainColorFromJSON];
        // The confirm button is disabled when the train needs a higher missioncomplete value than
        // mission_complete_value.
        if (trainsFromJSON.train[currentTrainFromJSON].missioncomplete > mission_complete_value)
        {
            add_train_btn.interactable = false;
        }
        else
        {
            add_train_btn.interactable = true;
        }
        if (trainsFromJSON.train[currentTrainFromJSON].type != 3)
        {
            add_wagon_btn.gameObject.SetActive(false);
            remove_wagon_btn.gameObject.SetActive(false);
        }
        else
        {
            freetrain_temp.bornWagonCount = add_wagon_count;
            add_wagon_btn.gameObject.SetActive(true);
            remove_wagon_btn.gameObject.SetActive(true);
            freetrain_temp.Add_Wagons();
        }
        // Waits one frame before reading the wagon count and length of the newly made preview.
        yield return null;
        // If the panel was closed during that frame, the preview is left where it is.
        if (addTrainPanel.activeSelf)
        {
            if (trainsFromJSON.train[currentTrainFromJSON].type != 3)
            {
                add_wagon_counter.text = freetrain_temp.Real_wagon_count.ToString();
            }
            else
            {
                add_wagon_counter.text = freetrain_temp.bornWagonCount.ToString();
            }
            if (freeDistance > freetrain_temp.calculate_train_length())
            {
                freetrain_temp.speed = 0f;
                freetrain_temp.calc_speed = 0f;
                freetrain_temp.pos = this.train.pos;
                freetrain_temp.pos_for_reverse = this.train.pos_for_reverse;
                freetrain_temp.cur = this.train.cur;
                freetrain_temp.increment = this.train.increment;
                freetrain_temp.points_passed_cur = this.train.points_passed_cur;
                // Array.Copy throws if the preview's arrays are shorter than the main train's
                // arrays.
                Array.Copy(this.train.points_passed, freetrain_temp.points_passed, this.train.points_passed.Length);
                Array.Copy(this.train.points_passed_increment, freetrain_temp.points_passed_increment, this.train.points_passed_increment.Length);
                // The preview first takes the main train's position, direction and passed-point
                // history. first_axis_pos_for_repair then gives the position its first axis starts
                // from before setpos.
                freetrain_temp.pos = freetrain_temp.first_axis_pos_for_repair();
                freetrain_temp.points_passed_wagon_cur = freetrain_temp.points_passed_cur;
                freetrain_temp.axis_P = freetrain_temp.pos;
                freetrain_temp.setpos();
            }
            else
            {
                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_notenoughspace"], 1, 5f, true);
            }
        }
        freetrain_temp = null;
        add_train_running = false;
    }

    /// <summary>
    /// Toggles the messages panel. Opening closes the minimap and the add-train panel through their
    /// toggles, then pauses.
    /// </summary>
    private void messages()
    {
        if (messagesPanel.activeSelf)
        {
            Time.timeScale = 1f;
            AudioListener.pause = false;
            messagesPanel.SetActive(false);
            return;
        }
        if (minimap_enabled)
        {
            minimap(false, false);
        }
        if (addTrainPanel.activeSelf)
        {
            AddTrainPanel();
        }
        Time.timeScale = 0f;
        AudioListener.pause = true;
        // Screens wider than 2.15:1 size the list to 0.7222222 of the canvas height, and others
        // use a fixed 780. For example, a 2340x1080 canvas has a ratio of 2.17 and gets 0.7222222
        // * 1080 = 780.
        if (canvasRect.rect.width / canvasRect.rect.height > 2.15f)
        {
            messagesScrollRect.sizeDelta = new Vector2(messagesScrollRect.sizeDelta.x, 0.7222222f * canvasRect.rect.height);
        }
        else
        {
            messagesScrollRect.sizeDelta = new Vector2(messagesScrollRect.sizeDelta.x, 780f);
        }
        messagesPanel.SetActive(true);
        Messages.MES.generate_messages();
        Messages.MES.move_down_invoke();
    }

    /// <summary>
    /// Closes the minimap when it is open, unless force_show is set. Otherwise it opens it, or
    /// refreshes it when it is already open, and pauses. display_freetrain_target shows the
    /// freetrain markers instead of the task target.
    /// </summary>
    private void minimap(bool display_freetrain_target, bool force_show)
    {
        if (messagesPanel.activeSelf)
        {
            messages();
        }
        if (addTrainPanel.activeSelf)
        {
            AddTrainPanel();
        }
        if (minimap_enabled && !force_show)
        {
            Time.timeScale = 1f;
            AudioListener.pause = false;
            minimap_enabled = false;
            minimap_button_btn_2.gameObject.SetActive(false);
            minimap_button_btn_3.gameObject.SetActive(false);
            minimap_button.SetActive(false);
            minimapCamera.SetActive(false);
            minimapTarget.SetActive(false);
            minimapBackground.SetActive(false);
            minimapMainTrain.SetActive(false);
            minimapMap.SetActive(false);
            for (int i = 0; i < minimapFreetrainDisplayTarget.Length; i++)
            {
                minimapFreetrainDisplayTarget[i].gameObject.SetActive(false);
            }
            if (show_icons_lamp.gameObject.activeSelf)
            {
                minimap_show_icons(false);
            }
            pathanalizer.show_route_on_map(false);
            return;
        }
        Time.timeScale = 0f;
        AudioListener.pause = true;
        minimap_enabled = true;
        minimapCamera.SetActive(true);
        if (show_icons_lamp.gameObject.activeSelf)
        {
            minimap_show_icons(true);
        }
        if (display_freetrain_target)
        {
            for (int j = 0; j < minimapFreetrainDisplayTarget.Length; j++)
            {
                // A marker sitting exactly at Vector3.zero is treated as unset and stays hidden.
                if (minimapFreetrainDisplayTarget[j].transform.position != Vector3.zero)
                {
                    minimapFreetrainDisplayTarget[j].gameObject.SetActive(true);
                }
                else
                {
                    minimapFreetrainDisplayTarget[j].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // In free hunt mode the target marker needs a connected train and currentTarget above
            // 0. Outside it, the marker always shows.
            if ((free_hunt_mode && this.train.connect_status && currentTarget > 0) || !free_hunt_mode)
            {
                minimapTarget.SetActive(true);
            }
            if (currentTarget >= 0)
            {
                if (free_hunt_mode)
                {
                    // && binds tighter than ||, so this reads as (type 8 with an active first
                    // wagon) or currentTarget 1 or 2.
                    if (targets[currentTarget].type == 8 && targets[currentTarget].wagons_tc[0].gameObject.activeSelf || currentTarget == 1 || currentTarget == 2)
                    {
                        minimapTarget.SetActive(true);
                    }
                    if (targets[currentTarget].type == 11)
                    {
                        // -1 means no uncleared snowdrift. In that case the camera stays put and
                        // no marker is shown from this branch.
                        int firstSnowdriftNotClear = Snowdrifts.SD.GetFirstSnowdriftNotClear(-1, -1);
                        if (firstSnowdriftNotClear != -1)
                        {
                            Snowdrifts.SD.SetDriftsToSelected(-1, -1);
                            camMinimap.minimap_set_camera_to_pos(Snowdrifts.SD.GetSnowdriftPosition(firstSnowdriftNotClear));
                            pathanalizer.target_pos_for_signal_arrow = Snowdrifts.SD.GetSnowdriftPosition(firstSnowdriftNotClear);
                            minimapTarget.SetActive(true);
                        }
                    }
                }
                if (targets[currentTarget].type == 12)
                {
                    minimapTarget.SetActive(true);
                }
                if (targets[currentTarget].type == 14)
                {
                    minimapTarget.SetActive(true);
                }
            }
        }
        // The zoom hint shows until the zoom has been used, and never in freeplay.
        if (!map_zoom_was_used && !freeplay)
        {
            txt_use_zoom.gameObject.SetActive(true);
        }
        else
        {
            txt_use_zoom.gameObject.SetActive(false);
        }
        minimapBackground.SetActive(true);
        minimapMainTrain.SetActive(true);
        minimapMap.SetActive(true);
        if (minimap_follow_train_status)
        {
            camMinimap.minimap_reset_pos();
        }
        bool showRoute = false;
        // The route appears only in free hunt mode with currentTarget strictly between 0 and
        // freehunt_target_slots_last_index. Targets 1 and 2 must both be type 2, or targets 2 and
        // 3 both type 1. The targets array therefore needs at least 4 entries.
        if (free_hunt_mode && currentTarget > 0 && currentTarget < freehunt_target_slots_last_index && ((targets[1].type == 2 && targets[2].type == 2) || (targets[2].type == 1 && targets[3].type == 1)))
        {
            showRoute = true;
        }
        pathanalizer.show_route_on_map(showRoute);
    }

    /// <summary>
    /// The lamp's active state doubles as the stored icon setting, which minimap reads each time it
    /// opens.
    /// </summary>
    private void switch_icons()
    {
        if (show_icons_lamp.gameObject.activeSelf)
        {
            show_icons_lamp.gameObject.SetActive(false);
            minimap_show_icons(false);
            return;
        }
        show_icons_lamp.gameObject.SetActive(true);
        minimap_show_icons(true);
    }

    /// <summary>
    /// Shows or hides every map icon layer. When showing, roughness and damage icons are first
    /// drawn with -1. A type-12 or type-14 target then redraws the damage or roughness icons for
    /// its own station.
    /// </summary>
    private void minimap_show_icons(bool show)
    {
        if (show)
        {
            if (TrackRoughness.TR != null)
            {
                TrackRoughness.TR.ShowIcons(-1);
            }
            if (TrackDamage.TD != null)
            {
                TrackDamage.TD.ShowIcons(-1);
            }
            for (int i = 0; i < this.blockers.Length; i++)
            {
                this.blockers[i].ShowIconOnMap(true);
            }
            if (free_hunt_mode)
            {
                ShowRepairSignsOnMap(true);
                if (Snowdrifts.SD != null)
                {
                    bool showSnowdriftIcon = true;
                    // For a type-11 target, minimap already points the camera at the first
                    // uncleared snowdrift, so its icon is left untouched here.
                    if (currentTarget >= 0 && targets[currentTarget].type == 11)
                    {
                        showSnowdriftIcon = false;
                    }
                    if (showSnowdriftIcon)
                    {
                        int firstSnowdriftNotClear = Snowdrifts.SD.GetFirstSnowdriftNotClear(-1, -1);
                        if (firstSnowdriftNotClear != -1)
                        {
                            Snowdrifts.SD.ShowMinimapIcon(true, firstSnowdriftNotClear);
                        }
                        else
                        {
                            Snowdrifts.SD.ShowMinimapIcon(false, 0);
                        }
                    }
                }
            }
            else
            {
                ShowRepairSignsOnMap(false);
            }
            if (currentTarget >= 0)
            {
                if (targets[currentTarget].type == 12)
                {
                    TrackDamage.TD.ShowIcons(targets[currentTarget].station);
                }
                if (targets[currentTarget].type == 14)
                {
                    TrackRoughness.TR.ShowIcons(targets[currentTarget].station);
                    return;
                }
            }
        }
        else
        {
            if (TrackRoughness.TR != null)
            {
                TrackRoughness.TR.HideIcons();
            }
            if (TrackDamage.TD != null)
            {
                TrackDamage.TD.HideIcons();
            }
            if (Snowdrifts.SD != null)
            {
                Snowdrifts.SD.ShowMinimapIcon(false, 0);
            }
            ShowRepairSignsOnMap(false);
            for (int j = 0; j < this.blockers.Length; j++)
            {
                this.blockers[j].ShowIconOnMap(false);
            }
            for (int k = 0; k < this.blockers.Length; k++)
            {
                this.blockers[k].ShowIconOnMap(false);
            }
        }
    }

    /// <summary>
    /// Flips follow mode at once and animates it. Clicks are ignored while an animation runs, so
    /// the state and the lamp stay in step.
    /// </summary>
    private void minimap_follow_train()
    {
        if (Animate_follow_train_running)
        {
            return;
        }
        if (minimap_follow_train_status)
        {
            minimap_follow_train_status = false;
            StartCoroutine(Animate_follow_train(false));
            return;
        }
        minimap_follow_train_status = true;
        StartCoroutine(Animate_follow_train(true));
    }

    /// <summary>
    /// Casts a ray 20 units ahead from the first wagon, raised by horn_height. The direction runs
    /// from wagon_pos_2[0] to wagon_pos[0], and layers in mask are excluded. It returns true and
    /// shows a prompt only for the first wagon of another train that has not collided.
    /// </summary>
    private bool horn_helper()
    {
        ray = new Ray(this.train.wagon_pos[0] + horn_height, this.train.wagon_pos[0] - this.train.wagon_pos_2[0]);
        if (Physics.Raycast(ray, out this.horn_hit, 20f, ~(int)mask) && this.horn_hit.collider.CompareTag("wagon"))
        {
            horn_dummy = this.horn_hit.collider.GetComponent<TrainCollisionMain>().dt;
            if (horn_dummy != null && this.horn_hit.collider.gameObject == horn_dummy.wagon[0].gameObject && !horn_dummy.train_collided)
            {
                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_horn_to_ask"], 0, 5f, true);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the same forward ray as horn_helper but reaches 200 units. The hit train is signalled
    /// only when the hit rigidbody is its first wagon.
    /// </summary>
    private void horn_action()
    {
        ray = new Ray(this.train.wagon_pos[0] + horn_height, this.train.wagon_pos[0] - this.train.wagon_pos_2[0]);
        if (Physics.Raycast(ray, out this.horn_hit, 200f, ~(int)mask) && this.horn_hit.collider.CompareTag("wagon"))
        {
            horn_dummy = this.horn_hit.collider.GetComponent<TrainCollisionMain>().dt;
            if (horn_dummy != null)
            {
                // This is the squared distance, so a hit 30 units away passes 900.
                float dist = Vector3.SqrMagnitude(this.train.wagon_pos[0] + horn_height - this.horn_hit.point);
                if (horn_dummy.wagon[0] == this.horn_hit.collider.attachedRigidbody)
                {
                    horn_dummy.horn_action(this.train.cur, this.train.train_id, dist);
                }
            }
        }
    }

    /// <summary>
    /// Measures free track ahead at the given height, returning 1000 when nothing is hit within
    /// 1000. The hit is measured from the unraised wagon_pos[0] minus first_axis_distance[0]. For
    /// example, a hit 50 away with an axis distance of 5 gives 45. It shares the ray and horn_hit
    /// fields with the horn methods.
    /// </summary>
    private float CheckPathFreeDistanceByRay(float height)
    {
        float result = 1000f;
        Vector3 heightOffset = new Vector3(0f, height, 0f);
        ray = new Ray(this.train.wagon_pos[0] + heightOffset, this.train.wagon_pos[0] - this.train.wagon_pos_2[0]);
        if (Physics.Raycast(ray, out this.horn_hit, result, ~(int)mask))
        {
            result = Vector3.Distance(this.horn_hit.point, this.train.wagon_pos[0]) - this.train.first_axis_distance[0];
        }
        return result;
    }
}
