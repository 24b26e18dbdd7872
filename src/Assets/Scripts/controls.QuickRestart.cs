/*
 * Resets a running level to its starting state in place, without reloading the scene. Audio is
 * paused first, then UI panels, lamps and indicators are hidden, and level subsystems reached
 * through static singletons are restarted. Added trains are destroyed, and every pooled or scene
 * train component is restarted by calling StopAllCoroutines and then Start. Score, timer, target
 * and coroutine-guard fields are then cleared, and the coroutines the current mode needs
 * (sediment, time of day, breakdown, mission help) are started again. EnableListener unpauses
 * audio 0.2 seconds later through Invoke.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;

public partial class controls : MonoBehaviour,IDataPersistence{

    private void quick_restart()
    {
        if (pause)
        {
            Pause();
        }
        // Sound stays muted while objects are restarted; EnableListener turns it back on after the
        // delay at the end of this method.
        AudioListener.pause = true;
        timeMult = 1f;
        touchtime = 0;
        loadedFromSave = false;

        speed_limit.gameObject.SetActive(false);
        dialog_panel.SetActive(false);
        dialog_interface.alpha = 0;
        dialog_interface_box_collider.enabled = false;
        dialog_interface.interactable = false;
        mission_failed = false;
        messages_status_lamp_color.a = 0;
        messages_lamp.color = messages_status_lamp_color;
        // Wagons may be destroyed or restarted below, so the flag marks the inverted wagon index
        // for rebuilding rather than reusing it.
        inverted_index_wagon_need_recalculate = true;
        connect_free_lamp.gameObject.SetActive(false);
        disconnect_status_lamp.gameObject.SetActive(false);
        allowFreeDisconnect = false;
        set_rotation_switch_controller_opacity(0f);

        if (level_with_rotation_switch)
            rotation_switch.RS.restart();
        if (level_with_sort_type_control)
            set_sort_type_controller_opacity(0f);

        pathanalizer.restart();
        // This stops only coroutines owned by this component; the *_running flags cleared further
        // down stay consistent with this, because the coroutines they guard have now ended.
        StopAllCoroutines();
        if (level_with_sorting_hill)
            braker.BR.restart();
        ScreenMessages.SM.Start();
        Messages.MES.restart();

        if (TrainChecker.TC != null)
            TrainChecker.TC.restart();
        if (Snowdrifts.SD != null)
            Snowdrifts.SD.Restart();
        if (TrackDamage.TD != null)
            TrackDamage.TD.Restart();
        if (TrackRoughness.TR != null)
            TrackRoughness.TR.Restart();
        if (RoadPaths.RP != null)
        {
            RoadPaths.RP.restart();
            // Cars are restarted only when a RoadPaths instance exists in the level.
            for (int i = 0; i < cars.Length; i++)
            {
                cars[i].StopAllCoroutines();
                cars[i].Start();
            }
        }
        last_clicked_wagon_for_repair = null;

        CrashCollidersManager.CCM.Restart();

        Crash_FX.FX.restart();
        for (int i = 0; i < ukazatel_pool.Length; i++)
        {
            // Pointers handed out from the pool are re-parented under the pool parent and
            // disabled, so they can be reused after the restart.
            ukazatel_pool[i].transform.parent = ukazatel_pool_parent;
            ukazatel_pool[i].gameObject.SetActive(false);
        }

        audiomanager.SourcesParentToWorld();

    if (free_hunt_mode) {
                // Slot 0 is kept and the loop stops before the last index; for example, with
                // freehunt_target_slots_last_index 4, only slots 1, 2 and 3 are overwritten with
                // empty targets.
                for (int i = 1; i < freehunt_target_slots_last_index; i++) {

                targets[i] = new Targets(-100, -1, -1, 0f, 100f, null, "none", -100f, -100f, -100f, 0, false);
                
            }
    }

        target_wagons_indicator.Hide();

        if (addedTrainsDictionary != null)
        {
            foreach(FreeTrain addedTrain in addedTrainsDictionary.Values)
            {
                // Wagons are removed from wagon_tc_dictionary before their train is destroyed, so
                // the dictionary keeps no entries for trains that no longer exist.
                addedTrain.RemoveWagonsFromDictionary(ref wagon_tc_dictionary);
                Destroy(addedTrain.gameObject);
            }
            // The dictionary is replaced after the loop rather than cleared inside it, because a
            // dictionary cannot be changed while foreach is enumerating it.
            addedTrainsDictionary = new Dictionary<string, FreeTrain>();
        }
        for (int i = 0; i < blockers.Length; i++)
        {
            blockers[i].Restart();
        }
        for (int i = 0; i < trains.Length; i++)
        {
            if (trains[i].name == "train" && trains[i].GetComponent<MainTrain>().base_train)
            {
                //if not main train, so freetrain
                if (trains[i].GetComponent<MainTrain>().enabled == false)
                {
                    // A base train whose MainTrain component is disabled becomes this.train again
                    // and is disconnected before Switch_main_train_everywhere is called.
                    this.train = trains[i].GetComponent<MainTrain>();
                    this.train.connect_status = false;
                    Switch_main_train_everywhere();
                }
                trains[i].GetComponent<MainTrain>().StopAllCoroutines();
                trains[i].GetComponent<MainTrain>().Start();
                trains[i].GetComponent<FreeTrain>().StopAllCoroutines();
                trains[i].GetComponent<FreeTrain>().Start();
                // Only the first object named "train" that has base_train set is handled here.
                break;
            }
        }
        for (int i = 0; i < trains.Length; i++)
            {
                if (trains[i].GetComponent<MainTrain>() != null)
                {
                        // Base trains are skipped here because the loop above already restarted
                        // them.
                        if (trains[i].GetComponent<MainTrain>().base_train == false )
                        {
                        //if freetrain from base pool
                            trains[i].GetComponent<FreeTrain>().StopAllCoroutines();
                            trains[i].GetComponent<FreeTrain>().Start();
                            trains[i].GetComponent<MainTrain>().StopAllCoroutines();
                            trains[i].GetComponent<MainTrain>().Start();
                        }
                }
                else
                if (trains[i].GetComponent<DummyTrain>() != null)
                {
                    trains[i].GetComponent<DummyTrain>().StopAllCoroutines();
                    trains[i].GetComponent<DummyTrain>().Start();
                }
                else
                if (trains[i].GetComponent<FreeTrain>() != null)
                {
                    trains[i].GetComponent<FreeTrain>().StopAllCoroutines();
                    trains[i].GetComponent<FreeTrain>().Start();
                }
            }
        for (int i = 0; i < freetrainpool.Length; i++)
        {
            freetrainpool[i].StopAllCoroutines();
            freetrainpool[i].Start();
        }
        for (int i=0;i< maintrainpool.Count; i++)
        {
            maintrainpool[i].StopAllCoroutines();
            maintrainpool[i].Start();
            // ftmaintrainpool is indexed with maintrainpool.Count, so it must hold at least as
            // many entries as maintrainpool.
            ftmaintrainpool[i].StopAllCoroutines();
            ftmaintrainpool[i].Start();
        }
        fuel_coroutine_running = false;
        if (!train.is_electric)
        {
            // The slider shows the remaining fuel fraction; for example, fuel 15 of fuel_start 100
            // gives 0.15, which is below 0.2 and selects the warning color.
            fuel_slider.value = train.fuel / train.fuel_start;
            fuel_slider_image.color = fuel_slider.value < 0.2f ? fuel_warning_color : fuel_normal_color;
        }
        recover_parent.SetActive(false);
        repair_parent.SetActive(false);
        cameracontrol.set_camera_point_from_mem();
        for (int i = 0; i < smoke_diesel_dummy.Length; i++)
            smoke_diesel_dummy[i].restart();
        for (int i = 0; i < smoke_diesel.Length; i++)
            smoke_diesel[i].restart();
        disconnect_indicator.gameObject.SetActive(false);
        cleaner.SetActive(false);
        cameracontrol.Start();

        
        // The generator is looked up by object name on each restart, so the scene must contain an
        // object named ElectricShockGenerator with that component, or this line throws.
        GameObject.Find("ElectricShockGenerator").GetComponent<ElectricShockGenerator>().restart();
        disablefarobjects.restart();

        if (freeplay)
            SavePointsPref();

        if (settings_parent.activeSelf)
            settings();

        // These counters and guards go back to their starting values; the *_running flags must be
        // false, or the matching coroutines would not be started again.
        timer = 0f;
        timerDouble = 0f;
        score = 0f;
        score_add = 0;
        scoreLoad = 0f;
        currentTarget = 0;
        last_switch = -1;
        last_block_point_to_check = -1;
        last_switch_state = -1;
        horned_before_target = false;
        horned_before_go = false;
        connect_status_last = false;
        check_target_pereodicaly_running = false;
        check_sorting_hill_target_pereodicaly_running = false;
        check_not_fully_complete_sorting_targets_running = false;
        set_target_to_freetrain_unsorted_running = false;
        generate_random_sorting_task_running = false;
        generate_random_passenger_task_running = false;
        generate_random_task_running = false;
        target_path_reserved = false;
        all_target_wagons_are_connected = false;
        calculateAllPower_running = false;
        breakdown_coroutine_running = false;
        check_snow_pereodicaly_for_clean_running = false;
        breakWheelsOnBrake_running = false;
        checkSpeedPereodicaly_running = false;
        add_train_running = false;
        penaltyForSpeeding_running = false;
        passenger_load_running = false;
        track_repair_in_progress = false;
        reversed_last_time = -1f;

        cruise_control_enabled = false;

        for (int i=0;i<targets.Length;i++)
        {
            // completeTime gets the same -100 used for fresh target slots above, and the freetrain
            // wagon reference is cleared, in each of the three target arrays.
            targets[i].completeTime = -100f;
            targets[i].wagonForFreetrainReference = -1;
        }
        currentTargetArray = -1;
        if (targets_1 != null)
        for (int i = 0; i < targets_1.Length; i++)
        {
            targets_1[i].completeTime = -100f;
            targets_1[i].wagonForFreetrainReference = -1;
        }
        if (targets_2 != null)
        for (int i = 0; i < targets_2.Length; i++)
        {
            targets_2[i].completeTime = -100f;
            targets_2[i].wagonForFreetrainReference = -1;
        }
        set_shock_info(0f);
        busy_indicator.enabled = false;
        open_door_progress.fillAmount = 0f;
        door_anim = -1f;
        verticalWasPressed = false;


        animate_camera_angle_by_key_coroutine = false;
        Animate_follow_train_running = false;
        // The minimap returns to the follow-train position or the free position, depending on the
        // saved follow setting.
        if (minimap_follow_train_status)
        {
            camMinimap.minimap_reset_pos();
            camMinimap.minimap_camera_position = camMinimap.minimap_camera_position_to_follow_main_train;
        }
        else
            camMinimap.minimap_camera_position = camMinimap.minimap_camera_position_to_free;

        freetrain_temp = null;
        targetNumSave = -1;
        // freetrain_temp and targetNumSave are cleared first so that target selection starts from
        // an empty state.
        Set_Target_Train_at_Start();

        set_controls_for_train_type();

        lastmessagetime = -100f;
        // The power check is started again here because StopAllCoroutines above ended it.
        StartCoroutine(train_power_check_coroutine());
        StopCoroutine("Check_Target_Pereodicaly_For_Accident");
        locomotive_indicator.gameObject.SetActive(false);
        
        if (missionProgress != null)
            missionProgress.Start();
        if (Full_level_name.Contains("mission"))
        {
            focus_image.enabled = false;
            // The help coroutine is started by name, so a coroutine method named after the level
            // plus "_help" must exist on this class; for example, the level name "mission2" starts
            // "mission2_help".
            StartCoroutine(Full_level_name + "_help");

            // All highlight images get fully transparent white, hiding any highlight left over
            // from the help sequence.
            hl_color = new Color(1f, 1f, 1f, 0f);
            opened_door_image_hl.color = hl_color;
            connect_image_hl.color = hl_color;
            disconnect_image_hl.color = hl_color;
            go_image_hl.color = hl_color;
            reverse_image_hl.color = hl_color;
            stop_image_hl.color = hl_color;
            switch_image_hl.color = hl_color;
            switch_rotation_image_hl.color = hl_color;
            target_image_hl.color = hl_color;
            camera_image_hl.color = hl_color;
            horn_image_hl.color = hl_color;
            map_image_hl.color = hl_color;
            crane_image_hl.color = hl_color;
            settings_image_hl.color = hl_color;
            all_power_hl.color = hl_color;
            snowplow_hl.color = hl_color;
            repair_track_hl.color = hl_color;
            cruise_image_hl.color = hl_color;
            measure_image_hl.color = hl_color;
        }


        if (sediment_mode_value == 1)
        {
            // When night_mode_value is 3, the light color and intensity are not reset here;
            // TimeOfTheDayCoroutine, started below for that value, sets the lighting instead.
            if (night_mode_value != 3)
            {
                dirLight.color = dirLightColorStart;
                dirLight.intensity = dirLightIntensityStart;
            }
            StartCoroutine(SedimentControl());
        }
        if (night_mode_value != 0)
            SetTimeOfTheDay(timeOfDay);
        if(night_mode_value == 3)
            StartCoroutine(TimeOfTheDayCoroutine());
        if(train_breakdown)
            StartCoroutine(Breakdown_Coroutine());

        insidelight_lamp.gameObject.SetActive(false);
        headlight_lamp.gameObject.SetActive(false);
        // This runs on this.train after it may have been replaced by the base train above.
        train.SetParamsAtStart();
        realMainTrainCount = 0;

        soundSecondaryEngineIndex = -1;
        audiomanager.Stop_Main_Train_Sound_Secondary();

        // Invoke uses the method name as a string, so renaming EnableListener would leave audio
        // paused.
        Invoke("EnableListener", 0.2f);
    }

    void EnableListener()
    {
        AudioListener.pause = false;
    }
}
