/*
 * Runs mission targets, player settings, time-of-day lighting and weather for the controls
 * component. Target selectors release any reserved station path, stop the periodic target check,
 * point currentTarget at a slot in the shared targets array, and update the on-screen arrow and
 * minimap. Coroutines such as Passenger_Load_Progress and set_target_to_freetrain_unsorted then
 * poll train state frame by frame and move currentTarget forward or end the mission. Settings are
 * read from and written to PlayerPrefs, and integer option indexes are mapped to speed ranges,
 * station length allowances and day-cycle rates. Lighting helpers interpolate between
 * timeOfDaySettingsArray entries 0 to 3, wrapping from 3 back to 0, and SedimentControl loops
 * forever, driving fog, precipitation and lightning from Perlin noise and
 * TimeOfDayLightnessMultiplier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using YG;

public partial class controls : MonoBehaviour, IDataPersistence
{
    /// <summary>
    /// Guides the player wagon by wagon through a sorting task. It needs a current target of type
    /// 10. It steps back one slot so the previous target's wagons are searched, then highlights the
    /// next misplaced wagon on each tick until every wagon is on its station path or the train has
    /// no room left. Both exits move currentTarget forward again. While the routine runs,
    /// set_target_to_freetrain_unsorted_running stays true.
    /// </summary>
    private IEnumerator set_target_to_freetrain_unsorted()
    {
        // if last target not found
        if (currentTarget < 0)
        {
            yield break;
        }

        if (targets[currentTarget].type != 10)
        {
            yield break;
        }

        set_target_to_freetrain_unsorted_running = true;
        // From here on, targets[currentTarget] holds the wagons to sort and targets[currentTarget
        // + 1] is the type-10 target, which find_freetrain_by_unsorted_wagon reads for destination
        // overrides.
        currentTarget--;
        int wagonNum = 100000000;
        // Both trackers start at -1, so the first wagon found always counts as a change and gets
        // highlighted.
        int last_wagon_num = -1;
        int last_Real_Wagon_Count = -1;
        int targetForProcess = currentTarget;
        // Other code may change currentTarget while this routine is waiting; the loop then stops
        // and the check after the loop leaves the display alone.
        while (targetForProcess == currentTarget)
        {
            wagonNum = find_freetrain_by_unsorted_wagon();
            if (wagonNum != -1)
            {
                // The wagon is shown again only when it is a different wagon or its coupled group
                // size has changed, so an unchanged wagon is not re-highlighted on every tick.
                if (last_Real_Wagon_Count != targets[currentTarget].wagons_tc_full[wagonNum].ftcur.Real_wagon_count || last_wagon_num != wagonNum)
                {
                    // Capacity check. For example, a train of 3 wagons with max 6 cannot take a
                    // group of 4, because 3 + 4 = 7 > 6, so the routine gives up and restores the
                    // type-10 target.
                    if (train.Real_wagon_count + targets[currentTarget].wagons_tc_full[wagonNum].ftcur.Real_wagon_count > train.GetMaxWagonCount())
                    {
                        currentTarget++;
                        break;
                    }
                    targets[currentTarget].wagonForFreetrainReference = wagonNum;
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget);
                    
                    targets[currentTarget].wagons_tc_full[wagonNum].ftcur.set_selected_color();
                    signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc_full[wagonNum].gameObject);

                    last_Real_Wagon_Count = targets[currentTarget].wagons_tc_full[wagonNum].ftcur.Real_wagon_count;
                    // The connect message appears only when the player moves to a new wagon, not
                    // when the same wagon's group count changes.
                    if (last_wagon_num != wagonNum)
                    {
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagons"], 0, 5f);
                    }

                }
                last_wagon_num = wagonNum;
            }
            else
            {
                currentTarget++;
                break;
            }
            yield return delay;
        }
        // if the target for which we need to show this routine has changed to another
        if (currentTarget != targetForProcess + 1)
        {
            set_target_to_freetrain_unsorted_running = false;
            yield break;
        }

        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget);
        signal_arrow_on_screen.Set_Train_to_Display(null);
        set_target_to_freetrain_unsorted_running = false;
    }

    /// <summary>
    /// Returns the index of the first wagon-type entry in the current target's wagons_tc_full whose
    /// current track point is not on the station path for its type and destination, or -1 when all
    /// are in place. It reads targets[currentTarget + 1], so it relies on the slot set up by
    /// set_target_to_freetrain_unsorted.
    /// </summary>
    private int find_freetrain_by_unsorted_wagon()
    {
        for (int i = 0; i < targets[currentTarget].wagons_tc_full.Length; i++)
        {
            if (targets[currentTarget].wagons_tc_full[i].collision_type ==
                pathanalizer.collision_type.wagon)
            {
                // By default the destination is the wagon's userType and the sort mode is the
                // global controls.sortType.
                byte destination_num = targets[currentTarget].wagons_tc_full[i].userType;

                int sortType = controls.sortType;

                // A following type-10 target with extIntArray overrides each wagon's destination
                // and forces sort mode 1. An entry of -1 means the destination is taken from the
                // next target's own wagon type.
                if (targets[currentTarget + 1].type == 10)
                {
                    if (targets[currentTarget + 1].extIntArray != null)
                    {
                        sortType = 1;
                        if (targets[currentTarget + 1].extIntArray[i] == -1)
                        {
                            destination_num = targets[currentTarget + 1].wagons_tc_full[i].type;
                        }
                        else
                        {
                            destination_num = (byte) targets[currentTarget + 1].extIntArray[i];
                        }
                    }
                }

                // points_passed indexed by points_passed_wagon_cur gives the track point where the
                // wagon currently stands.
                if (!pathanalizer.check_train_point_is_on_station(
                    targets[currentTarget].wagons_tc_full[i].ftcur.points_passed[
                        targets[currentTarget].wagons_tc_full[i].ftcur.points_passed_wagon_cur], braker.BR.station,
                    braker.BR.get_station_path_by_type(targets[currentTarget].wagons_tc_full[i].type, destination_num, sortType)))
                {
                    return i;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns -1 when there is no target (any negative currentTarget, such as the -10 from
    /// set_target_to_none) or when the target is not of type 1. Otherwise it returns pathanalizer's
    /// block for the target's station and path.
    /// </summary>
    public int get_target_station_path_block()
    {
        int dandling_target = -1;
        if (currentTarget >= 0)
        {
            if (targets[currentTarget].type != 1)
            {
                return dandling_target;
            }

            dandling_target = pathanalizer.get_station_path_block(targets[currentTarget].station,
                targets[currentTarget].path);
        }

        return dandling_target;
    }

    /// <summary>
    /// Takes the blocker at index off the map, then refreshes the minimap and closes the dialog, as
    /// the other menu-driven target setters do.
    /// </summary>
    private void RemoveTupikFromMap(int index)
    {
        blockers[index].RemoveFromMap();
        minimap(false, false);
        close_dialog_window();
    }

    /// <summary>
    /// objNum indexes ukazatel_pool; the pooled entry's tc is the train that becomes the target.
    /// </summary>
    public void set_target_to_collided_train(int objNum)
    {
        set_target_to_collided_train_and_show(ukazatel_pool[objNum].tc);
        minimap(false, false);
        close_dialog_window();
    }

    /// <summary>
    /// Makes the given train the target, using the last slot of targets. The reserved path must be
    /// released before currentTarget changes, because the release uses the old target's station and
    /// path.
    /// </summary>
    public void set_target_to_collided_train_and_show(TrainCollisionMain tc)
    {
        if (target_path_reserved)
        {
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path,
                last_train_id);
            target_path_reserved = false;
        }

        pathanalizer.displaytarget_by_num_queue(-1, 0);
        // StopCoroutine with a string stops only coroutines that were started by name, so
        // Check_Target_Pereodicaly must be started that way for this to take effect.
        StopCoroutine("Check_Target_Pereodicaly");
        check_target_pereodicaly_running = false;
        currentTarget = targets.Length - 1;
        // The slot's wagon list is replaced with a single entry; set_target_inside_main reads
        // index 0 of it.
        targets[currentTarget].wagons_tc = new TrainCollisionMain[1];
        targets[currentTarget].wagons_tc[0] = tc;

        signal_arrow_on_screen.Set_Wagon_to_Display(tc.gameObject);

        // The camera is centred on the train before minimap(false, false) is called, and only when
        // minimap_enabled is false.
        if (minimap_enabled == false)
        {
            if (minimap_follow_train_status)
            {
                minimap_follow_train();
            }

            camMinimap.minimap_set_camera_to_pos(tc.transform.position);
            minimap(false, false);
        }
    }

    /// <summary>
    /// Uses the third-from-last slot of targets as type 12, with the station field holding the
    /// damage object number instead of a station.
    /// </summary>
    public void set_target_to_track_damage(int objNum)
    {
        if (target_path_reserved)
        {
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path,
                last_train_id);
            target_path_reserved = false;
        }

        pathanalizer.displaytarget_by_num_queue(-1, 0);
        StopCoroutine("Check_Target_Pereodicaly");
        check_target_pereodicaly_running = false;
        currentTarget = targets.Length - 3;
        targets[currentTarget].station = objNum;
        targets[currentTarget].type = 12;
        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget);
        signal_arrow_on_screen.Set_Train_to_Display(null);
        // TrackDamage is told which object is now the target, with 0 as the second argument.
        TrackDamage.TD.SetAsTarget(objNum, 0);

        minimap(false, false);
        close_dialog_window();
    }

    /// <summary>
    /// Same slot and steps as set_target_to_track_damage, but with type 14 and no TrackDamage call.
    /// </summary>
    public void set_target_to_track_roughness(int objNum)
    {
        if (target_path_reserved)
        {
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path,
                last_train_id);
            target_path_reserved = false;
        }

        pathanalizer.displaytarget_by_num_queue(-1, 0);
        StopCoroutine("Check_Target_Pereodicaly");
        check_target_pereodicaly_running = false;
        currentTarget = targets.Length - 3;
        targets[currentTarget].station = objNum;
        targets[currentTarget].type = 14;
        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget);
        signal_arrow_on_screen.Set_Train_to_Display(null);
        minimap(false, false);
        close_dialog_window();
    }

    /// <summary>
    /// Menu entry point: it does the same work as set_target_to_snow_and_show, then also closes the
    /// minimap and dialog.
    /// </summary>
    public void set_target_to_snow()
    {
        set_target_to_snow_and_show();

        minimap(false, false);
        close_dialog_window();
    }

    public void set_target_to_snow_and_show()
    {
        if (target_path_reserved)
        {
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path,
                last_train_id);
            target_path_reserved = false;
        }

        pathanalizer.displaytarget_by_num_queue(-1, 0);
        StopCoroutine("Check_Target_Pereodicaly");
        check_target_pereodicaly_running = false;
        // Snow clearing uses the second-from-last slot of targets. Its type is already stored in
        // the slot and is not overwritten here.
        currentTarget = targets.Length - 2;
        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget);
        signal_arrow_on_screen.Set_Train_to_Display(null);

        // Called as a plain method, not through StartCoroutine.
        Check_Snow_Pereodicaly_For_Clean_Run();

        if (minimap_enabled == false)
        {
            if (minimap_follow_train_status)
            {
                minimap_follow_train();
            }

            minimap(false, false);
        }
    }

    /// <summary>
    /// Expects targets[currentTarget].wagons_tc to have at least one entry.
    /// </summary>
    private void set_target_inside_main()
    {
        signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc[0].gameObject);
    }

    /// <summary>
    /// -10 is negative, so every currentTarget &lt; 0 or &gt;= 0 check treats it as no target, and
    /// the arrow goes back to the player's train.
    /// </summary>
    public void set_target_to_none()
    {
        signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
        currentTarget = -10;
    }

    /// <summary>
    /// Waits one interval first, then charges a penalty every interval while the doors are open or
    /// moving and the train is faster than 0.1. It ends once the doors are shut and still.
    /// </summary>
    private IEnumerator Check_Open_Door_Pereodicaly()
    {
        yield return check_open_door_delay;

        while (train.doors_status || train.doors_moving)
        {
            if (train.speed > 0.1f)
            {
                score_add += score_open_door_penalty;
                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_open_door"], 1, 3.0f);
                audiomanager.Play_UI_Sound(audiomanager.alert_opendoor);
            }

            yield return check_open_door_delay;
        }
    }

    /// <summary>
    /// Handles a passenger stop. It checks that the stop counts, waits until the train stands with
    /// open doors at the right place, and fills the progress image at 0.33 per second (about 3 s).
    /// It then awards points, moves to the next target or ends the mission, and finally fades the
    /// image out.
    /// </summary>
    private IEnumerator Passenger_Load_Progress()
    {
        bool free_hunt_is_active = false;
        float lengthExceeding = -1;
        // In freeplay, stopping again at the station just served earns nothing. The length
        // allowance is the larger of the train's own value and the option's metres; with option 0
        // the option value is -1.
        if (freeplay)
        {
            if (train.station_number_cur == train.station_number_last)
            {
                yield break;
            }

            lengthExceeding = Mathf.Max(train.lengthExceeding, (float)exeed_length_value_meters);
        }

        // In free hunt mode, a station of type 3 is ignored. Unless slot 1 or 2 holds an active
        // type-0 task, slot 0 is reused as an ad-hoc target at the current station.
        if (free_hunt_mode)
        {
            free_hunt_is_active = true;

            if (train.station_type_cur == 3)
            {
                yield break;
            }

            if (currentTarget > 0)
            {
                if (currentTarget == 1 || currentTarget == 2)
                {
                    if (targets[currentTarget].type == 0)
                    {
                        free_hunt_is_active = false;
                    }
                }
            }

            if (free_hunt_is_active)
            {
                currentTarget = 0;
                targets[currentTarget].station = train.station_number_cur;
            }
        }

        if (targets[currentTarget].type != 0)
        {
            yield break;
        }

        if (!pathanalizer.check_train_is_near_right_station(targets[currentTarget].station,
                targets[currentTarget].path))
        {
            yield break;
        }

        // When the target names a specific train object, only that train's stop counts.
        if (!(targets[currentTarget].gameobject is null))
        {
            if (train.freetrain.name != targets[currentTarget].gameobject.name)
            {
                yield break;
            }
        }

        float load_progress = 0;
        open_door_progress_color.a = 1;
        open_door_progress.enabled = true;
        open_door_progress.color = open_door_progress_color;
        open_door_progress.fillAmount = load_progress;
        yield return null;
        // Later checks use this saved index because other routines may change currentTarget while
        // this one waits.
        int currentTargetSave = currentTarget;

        // If the player switches trains during loading, the train_id changes and loading is
        // abandoned.
        int train_id = train.freetrainMirror.train_id;
        // A start below 1 and an end above 99 selects the looser on-station check with
        // lengthExceeding, polled every frame. Otherwise the stop must fall between start and end
        // on the station path, polled every speed_check_delay.
        if (targets[currentTargetSave].start < 1 && targets[currentTargetSave].end > 99)
        {
            while (train.speed > 0.0f || train.doors_status == false ||
                   pathanalizer.check_train_is_on_station(lengthExceeding) == false ||
                   pathanalizer.check_train_is_near_right_station(targets[currentTargetSave].station,
                       targets[currentTargetSave].path) == false)
            {
                yield return null;
            }
        }
        else
        {
            while (train.speed > 0.0f || train.doors_status == false ||
                   pathanalizer.check_train_is_on_station(targets[currentTargetSave].station,
                       targets[currentTargetSave].path, targets[currentTargetSave].start,
                       targets[currentTargetSave].end) == false)
            {
                yield return speed_check_delay;
            }
        }


        // Any movement or closed door resets progress to 0, and leaving the right station aborts.
        // For example, 2 s of standing gives 0.66; a brief roll then starts over from 0.
        while (load_progress < 1.0f)
        {
            if (train.freetrainMirror.train_id != train_id)
            {
                yield break;
            }

            if (train.speed == 0.0f && train.doors_status == true)
            {
                load_progress += Time.deltaTime * 0.33f;
                open_door_progress.fillAmount = load_progress;
            }
            else
            {
                load_progress = 0;
                open_door_progress.fillAmount = load_progress;
                if (pathanalizer.check_train_is_on_station(lengthExceeding) == false ||
                    pathanalizer.check_train_is_near_right_station(targets[currentTargetSave].station,
                        targets[currentTargetSave].path) == false)
                {
                    yield break;
                }
            }

            yield return null;
        }

        horned_before_target = false;
        horned_before_go = false;
        // Recording the station here makes the freeplay repeat-stop check above reject the next
        // stop at this station.
        train.station_number_last = train.station_number_cur;
        score_add += score_passenger_transportation;
        if (freeplay)
        {
            SavePointsPrefNotAdditive();
        }

        // Ad-hoc free hunt stops and failed missions only award points; they do not move the
        // target chain forward.
        if (!free_hunt_is_active && !mission_failed)
        {
            targets[currentTarget].completeTime = timer;
            if (free_hunt_mode)
            {
                // In free hunt, slot 2 wraps to 0 so the increment below lands on 1 (2 → 0 → 1),
                // and a new random task is generated from the current station.
                if (currentTarget == 2)
                {
                    currentTarget = 0;
                }

                StartCoroutine(generate_random_passenger_task(1, train.station_number_cur));
            }

            // Freeplay loops: on the last target, -1 plus the increment below gives slot 0.
            if (currentTarget == targets.Length - 1 && freeplay)
            {
                currentTarget = -1;
            }

            if (currentTarget < targets.Length - 1)
            {
                currentTarget++;
                if (targets[currentTarget].type == 0)
                {
                    lastActivePassenderTarget = currentTarget;
                }

                // A type-6 next target switches to freetrain targeting, shown as type 2, and
                // starts the train-switch check. When the target's station field is 1, the camera
                // is also moved to its first wagon.
                if (targets[currentTarget].type == 6)
                {
                    set_target_to_freetrain();
                    pathanalizer.displaytarget_by_num_queue(2, currentTarget);
                    StartCoroutine(Check_Target_Pereodicaly_Train_Switch());

                    if (targets[currentTarget].station == 1)
                    {
                        cameracontrol.wagon_to_show = targets[currentTarget].wagons_tc[0].transform;
                        cameracontrol.set_camera_point(4);
                    }
                }
                else
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget);
                    audiomanager.Play_UI_Sound(audiomanager.objective_complete);
                }
            }
            else
            {
                // No targets are left, so the mission ends. When targetNumSave is set, the result
                // depends on whether that DummyTrain still has station stops left: any left means
                // failure.
                pathanalizer.displaytarget_by_num_queue(-1, currentTarget);
                if (targetNumSave != -1)
                {
                    if (targets[targetNumSave].gameobject
                            .GetComponent<DummyTrain>().station_stops_count > 0)
                    {
                        audiomanager.Play_UI_Sound(audiomanager.mission_fail);
                        mission_fail_window();
                    }
                    else
                    {
                        audiomanager.Play_UI_Sound(audiomanager.mission_complete);
                        mission_complete_window();
                    }
                }
                else
                {
                    audiomanager.Play_UI_Sound(audiomanager.mission_complete);
                    mission_complete_window();
                }
            }
        }

        if (free_hunt_is_active)
        {
            audiomanager.Play_UI_Sound(audiomanager.objective_complete);
        }

        // Alpha starts at 1 and drops by deltaTime each frame, so the fade takes about one second.
        while (open_door_progress_color.a > 0)
        {
            open_door_progress_color.a -= Time.deltaTime;
            open_door_progress.color = open_door_progress_color;
            yield return null;
        }

        open_door_progress.enabled = false;
    }

    /// <summary>
    /// The three camera slider handlers each store their own value and reapply all three last
    /// values together, so a change to one keeps the others.
    /// </summary>
    private void onDistanceChanged(float value)
    {
        cameradistance_value_last = value;
        cameracontrol.setcamparams(cameraangle_value_last, cameraheight_value_last, cameradistance_value_last, false,
            false);
    }

    private void onHeightChanged(float value)
    {
        cameraheight_value_last = value;
        cameracontrol.setcamparams(cameraangle_value_last, cameraheight_value_last, cameradistance_value_last, false,
            false);
    }

    private void onAngleChanged(float value)
    {
        cameraangle_value_last = value;
        cameracontrol.setcamparams(cameraangle_value_last, cameraheight_value_last, cameradistance_value_last, false,
            false);
    }
    
    /// <summary>
    /// Invoke with a method name runs SaveUserPrefs after 0.5 s.
    /// </summary>
    public void InvokeSaveUserPrefs()
    {
        Invoke("SaveUserPrefs", 0.5f);
    }

    /// <summary>
    /// best_score is the rounded score plus score_add. It is stored under the level's full name and
    /// shown as five digits (for example, 420 is shown as 00420).
    /// </summary>
    public void SaveUserPrefs()
    {
        if (score + score_add > best_score)
        {
            best_score = Mathf.RoundToInt(score) + score_add;
            PlayerPrefs.SetInt(Full_level_name, best_score);
            txt_best.text = best_score.ToString("00000");
        }

        PlayerPrefs.SetFloat(fxvolume, fxvolume_value);
        PlayerPrefs.SetFloat(musicvolume, musicvolume_value);
    }

    /// <summary>
    /// Invoke with a method name runs SavePointsPref after 0.6 s.
    /// </summary>
    public void InvokeSavePointsPref()
    {
        Invoke("SavePointsPref", 0.6f);
    }
    
    public void SaveCustomIntPref(string prefName, int prefValue)
    {
        PlayerPrefs.SetInt(prefName, prefValue);
        PlayerPrefs.Save();
    }
    
    public int LoadCustomIntPref(string prefName) // for values by default
    {
        return PlayerPrefs.GetInt(prefName, 0);
    }

    /// <summary>
    /// Runs of under 60 s on the timer bank nothing. The gain since scoreLoad is clamped to at
    /// least 0 and added both in memory and in prefs. For example, score 1200 + score_add 50 −
    /// scoreLoad 1000 adds 250.
    /// </summary>
    public void SavePointsPref()
    { 
        if (timer < 60f)
        {
            return;
        }

        available_points_value += (int) Mathf.Clamp(score + score_add - scoreLoad, 0,
            int.MaxValue);
        PlayerPrefs.SetInt(available_points, available_points_value);
    }

    /// <summary>
    /// Writes the same total as SavePointsPref but leaves available_points_value unchanged.
    /// Repeated calls, one per freeplay passenger stop, therefore overwrite the stored total
    /// instead of adding to it again.
    /// </summary>
    public void SavePointsPrefNotAdditive()
    {
        if (timer < 60f)
        {
            return;
        }

        PlayerPrefs.SetInt(available_points, (available_points_value + (int) Mathf.Clamp(
            score + score_add - scoreLoad, 0,
            int.MaxValue)));
    }

    public void SavePointsPrefCurrent()
    {
        PlayerPrefs.SetInt(available_points, available_points_value);
    }

    /// <summary>
    /// Applies stored graphics settings and loads gameplay options. The antialiasing index is
    /// doubled (0, 1, 2 become 0, 2, 4). Shadow indexes outside 0 to 2 leave the current shadow
    /// settings as they are.
    /// </summary>
    private void LoadUserPrefs()
    {
        QualitySettings.antiAliasing = PlayerPrefs.GetInt(antialiasing) * 2;
        switch (PlayerPrefs.GetInt(shadowquality))
        {
            case 0:
                QualitySettings.shadows = ShadowQuality.Disable;
                break;
            case 1:
                QualitySettings.shadows = ShadowQuality.HardOnly;
                QualitySettings.shadowResolution = ShadowResolution.Medium;
                break;
            case 2:
                QualitySettings.shadows = ShadowQuality.HardOnly;
                QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                break;
        }

        mission_complete_value = PlayerPrefs.GetInt(mission_complete);
        time_of_day_missions_value = PlayerPrefs.GetInt(time_of_day_missions);
        // Sediment mode and difficulty are loaded only outside freeplay.
        if (!freeplay)
        {
            sediment_mode_value = PlayerPrefs.GetInt(sediment_missions);
            difficulty = PlayerPrefs.GetInt(mission_difficulty);
        }

        fxvolume_value = PlayerPrefs.GetFloat(fxvolume);
        musicvolume_value = PlayerPrefs.GetFloat(musicvolume);
        cameraangle_value = PlayerPrefs.GetFloat(cameraangle);
        realistic_mode_value = Convert.ToBoolean(PlayerPrefs.GetInt(realistic_mode));

        // When the game is loaded from a save, the saved realistic mode replaces the pref value.
        if (loadedFromSave)
        {
            realistic_mode_value = DataPersistenceManager.DPM.GetRealisticModeValue();
        }

        simple_terrain_shader_value = Convert.ToBoolean(PlayerPrefs.GetInt(simple_terrain_shader));
        use_different_wagon_color_multiplier_value =
            Convert.ToBoolean(PlayerPrefs.GetInt(use_different_wagon_color_multiplier));
        use_postprocess_value = Convert.ToBoolean(PlayerPrefs.GetInt(use_postprocess));

        z_depth_quality_value = PlayerPrefs.GetInt(z_depth_quality);
        best_score = PlayerPrefs.GetInt(Full_level_name);
        available_points_value = PlayerPrefs.GetInt(available_points);
        exeed_length_value = PlayerPrefs.GetInt(exeed_length);
        day_length_value = PlayerPrefs.GetInt(day_length);
        random_placement_value = PlayerPrefs.GetInt(random_placement);
        speeding_fines_value = PlayerPrefs.GetInt(speeding_fines);
        station_passenger_speed_value = PlayerPrefs.GetInt(station_passenger_speed);
        station_cargo_speed_value = PlayerPrefs.GetInt(station_cargo_speed);

        // These must run after day_length_value and exeed_length_value are read above.
        SetDayLength();
        SetExeedStationLength();

        if (use_postprocess_value == false)
        {
            maincamera.GetComponent<CameraPostProcess>().enabled = false;
        }
        else
        {
            GameObject.Find("Image_VINETKA").GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.8627451f);
        }
    }

    /// <summary>
    /// Applies speed settings taken from a save and rebuilds the limits without long
    /// initialisation.
    /// </summary>
    public void SetSpeedLimitsAfterLoad(int station_passenger_speed_value_loaded,
        int station_cargo_speed_value_loaded)
    {
        station_passenger_speed_value = station_passenger_speed_value_loaded;
        station_cargo_speed_value = station_cargo_speed_value_loaded;
        SetSpeedLimits(false);
    }

    /// <summary>
    /// Maps each option index 1 to 4 to a range in percent: 33–50, 50–67, 67–83, 83–100. Any other
    /// index leaves -1 for both ends. For example, passenger 2 with cargo 0 passes 50–67 for
    /// passenger and -1/-1 for cargo. The coroutine starts unless both options are -1.
    /// </summary>
    private void SetSpeedLimits(bool long_init)
    {
        //these are params above the whole speed

        int passenger_speed_min = -1;
        int passenger_speed_max = -1;

        switch (station_passenger_speed_value)
        {
            case 1:
                passenger_speed_min = 33;
                passenger_speed_max = 50;
                break;
            case 2:
                passenger_speed_min = 50;
                passenger_speed_max = 67;
                break;
            case 3:
                passenger_speed_min = 67;
                passenger_speed_max = 83;
                break;
            case 4:
                passenger_speed_min = 83;
                passenger_speed_max = 100;
                break;
        }

        int cargo_speed_min =-1;
        int cargo_speed_max = -1;

        switch (station_cargo_speed_value)
        {
            case 1:
                cargo_speed_min = 33;
                cargo_speed_max = 50;
                break;
            case 2:
                cargo_speed_min = 50;
                cargo_speed_max = 67;
                break;
            case 3:
                cargo_speed_min = 67;
                cargo_speed_max = 83;
                break;
            case 4:
                cargo_speed_min = 83;
                cargo_speed_max = 100;
                break;
        }

        if (station_cargo_speed_value != -1 || station_passenger_speed_value != -1)
        {
            StartCoroutine(pathanalizer.SetSpeedLimits(passenger_speed_min, cargo_speed_min, passenger_speed_max,
                cargo_speed_max, long_init));
        }
    }

    /// <summary>
    /// Option 0 gives -1 metres and options 1 to 4 give 50 m steps up to 200. Any other value keeps
    /// the previous metres. Passenger_Load_Progress uses the result as its length allowance.
    /// </summary>
    private void SetExeedStationLength()
    {
        switch (exeed_length_value)
        {
            case 0:
                exeed_length_value_meters = -1;
                break;
            case 1:
                exeed_length_value_meters = 50;
                break;
            case 2:
                exeed_length_value_meters = 100;
                break;
            case 3:
                exeed_length_value_meters = 150;
                break;
            case 4:
                exeed_length_value_meters = 200;
                break;
        }
    }

    /// <summary>
    /// Values other than 0 to 2 leave the current durations unchanged.
    /// </summary>
    private void SetDayLength()
    {
        switch (day_length_value)
        {
            case 0:
                dayNightDuration = 0.0027777778f; // 10 min
                sunriseSunsetDuration = 0.0055555557f; // 5 min
                break;
            case 1:
                dayNightDuration = 0.0013888889f; // 20 min
                sunriseSunsetDuration = 0.0027777778f; // 10 min
                break;
            case 2:
                dayNightDuration = 0.00069444446f; // 40 min
                sunriseSunsetDuration = 0.0013888889f; // 20 min
                break;
        }
    }

    /// <summary>
    /// The four light windows are nested by width: inside lights 1–3, general lights 1.1–2.9,
    /// station inside lights 1.15–2.85, station lights 1.25–2.75. As timeOfDay moves, they switch
    /// on one after another and off in the reverse order. All bounds are exclusive.
    /// </summary>
    public bool IsTimeToLight()
    {
        if (timeOfDay > 1.1f && timeOfDay < 2.9f)
        {
            return true;
        }

        return false;
    }

    public bool IsTimeToInsideLight()
    {
        if (timeOfDay > 1 && timeOfDay < 3)
        {
            return true;
        }

        return false;
    }

    public bool IsTimeToStationLight()
    {
        if (timeOfDay > 1.25f && timeOfDay < 2.75f)
        {
            return true;
        }

        return false;
    }

    public bool IsTimeToStationInsideLight()
    {
        if (timeOfDay > 1.15f && timeOfDay < 2.85f)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Blends between timeOfDaySettingsArray entries by the fraction of the time. For example, 2.25
    /// is 25% of the way from entry 2 to entry 3, and 3.5 is halfway from entry 3 to entry 0. It
    /// returns true while any material still differs from its target by more than 0.05.
    /// </summary>
    private bool SetMaterialsByTimeOfDay(float timeOfTheDay, bool once)
    {
        float p = timeOfTheDay % 1;
        int floor = (int) Mathf.Floor(timeOfTheDay);
        int floorPlusOne = floor == 3 ? 0 : floor + 1;
        bool endOfDayCheck = false;
        Color colorA;
        float opacitySave;
        float opacityB;
        
        float val = Mathf.Lerp(timeOfDaySettingsArray[floor].materialOpacityMultiplier,
            timeOfDaySettingsArray[floorPlusOne].materialOpacityMultiplier, p);

        // SedimentControl reads this multiplier to lower precipitation opacity.
        TimeOfDayLightnessMultiplier = val;
        
        float anim; 
        
        // With once set, materials jump straight to their targets; otherwise each frame moves them
        // a share of 4 × deltaTime toward them.
        if (once)
        {
            anim = 1f;
        }
        else
        {
            anim = Time.deltaTime * 4f;
        }

        for (int i = 0; i < MaterialChangedByTimeofDay.Length; i++)
        {
            opacityB = 0f;
            // Switchable materials get a target of zero outside their light window. timeCheckType
            // 0 uses the station window and any other value uses the station inside window.
            if (MaterialChangedByTimeofDay[i].needToSwitchOnOff)
            {
                if (MaterialChangedByTimeofDay[i].timeCheckType == 0)
                {
                    if (IsTimeToStationLight())
                    {
                        opacityB = val;
                    }
                }
                else
                {
                    if (IsTimeToStationInsideLight())
                    {
                        opacityB = val;
                    }
                }
            }
            else
            {
                opacityB = val;
            }

            if (MaterialChangedByTimeofDay[i].paramToChangeType == 0)
            {
                //_Opacity
                float opacityA = MaterialChangedByTimeofDay[i].Opacity * opacityB;
                opacitySave = MaterialChangedByTimeofDay[i].material.GetFloat(_Opacity);
                
                float opacity = Mathf.Lerp(opacitySave, opacityA, anim);

                MaterialChangedByTimeofDay[i].material.SetFloat(_Opacity, opacity);

                // Only this comparison between the stored value and the target decides the return
                // value.
                if (Mathf.Abs(opacityA - opacitySave) > 0.05f)
                {
                    endOfDayCheck = true;
                }
                
                if (opacity < 0.01f) // dirty fix for changing opacity in shader
                {
                    if (MaterialChangedByTimeofDay[i].material.GetShaderPassEnabled("Always"))
                    {
                        MaterialChangedByTimeofDay[i].material.SetShaderPassEnabled("Always", false);
                    }
                }
                else
                {
                    if (!MaterialChangedByTimeofDay[i].material.GetShaderPassEnabled("Always"))
                    {
                        MaterialChangedByTimeofDay[i].material.SetShaderPassEnabled("Always", true);
                    }
                }
            }
            else
            {
                //_Emission                                               

                colorA = MaterialChangedByTimeofDay[i].Emission * opacityB;
                
                Color colorBlight = MaterialChangedByTimeofDay[i].material.GetColor(_Emission);
                
                Color colorB = Color.Lerp(colorBlight, colorA, anim);

                MaterialChangedByTimeofDay[i].material.SetColor(_Emission, colorB);

                // For emission, only the red channel is compared to decide whether the material is
                // still changing.
                if (Mathf.Abs(colorA.r - colorBlight.r) > 0.05f)
                {
                    endOfDayCheck = true;
                }
            }
        }

        return endOfDayCheck;
    }

    /// <summary>
    /// Uses the same blending by the fraction of the time as SetMaterialsByTimeOfDay, applied to
    /// the directional light, ambient light and fog colour.
    /// </summary>
    private void SetTimeOfTheDay(float timeOfTheDay)
    {
        float p = timeOfTheDay % 1;
        int floor = (int) Mathf.Floor(timeOfTheDay);
        int floorPlusOne = floor == 3 ? 0 : floor + 1;

        dirLight.intensity = Mathf.Lerp(timeOfDaySettingsArray[floor].lightIntensity,
            timeOfDaySettingsArray[floorPlusOne].lightIntensity, p);
        dirLight.color = Color.Lerp(timeOfDaySettingsArray[floor].lightColor,
            timeOfDaySettingsArray[floorPlusOne].lightColor, p);

        RenderSettings.ambientLight = Color.Lerp(timeOfDaySettingsArray[floor].environmentColor,
            timeOfDaySettingsArray[floorPlusOne].environmentColor, p);
        RenderSettings.fogColor = Color.Lerp(timeOfDaySettingsArray[floor].fogColor,
            timeOfDaySettingsArray[floorPlusOne].fogColor, p);
        
    }

    /// <summary>
    /// Runs for the whole session. It creates the Sediment component if missing, then once a second
    /// sets fog distances and precipitation opacity from two Perlin noise streams, and sometimes
    /// triggers lightning with thunder.
    /// </summary>
    IEnumerator SedimentControl()
    {
        WaitForSeconds waitTime = new WaitForSeconds(1f);
        float atm;
        float cld;
        float multTemp;
        float val;

        // The component is added between frame yields, and isWinter is set straight after creation
        // from the current season.
        if (sediment is null)
        {
            yield return null;
            bool isWinter;

            if (season == (int) weather.winter)
            {
                isWinter = true;
            }
            else
            {
                isWinter = false;
            }

            sediment = gameObject.AddComponent<Sediment>();
            sediment.isWinter = isWinter;

            yield return null;
        }

        // New offsets are drawn only for a fresh start, so a loaded game keeps its saved offsets
        // and continues the same weather pattern.
        if (!loadedFromSave)
        {
            offsetX = UnityEngine.Random.Range(0, 1000); // for breezes
            offsetY = UnityEngine.Random.Range(0, 1000);

            offsetXRain = UnityEngine.Random.Range(0, 1000); // for rain
            offsetYRain = UnityEngine.Random.Range(0, 1000);
        }

        // Cloud noise is stretched around this centre, so cld = 7 × noise − 6 × centre. At noise
        // 0.4, rain (0.3) gives 1.0 while sun (0.45) gives 0.1, so a higher centre means less
        // precipitation.
        float contrastCenter = 0.3f; // default
        switch (season)
        {
            case (int) weather.sun:
                contrastCenter = 0.45f;
                break;
            case (int) weather.rain:
                contrastCenter = 0.3f;
                break;
            case (int) weather.winter:
                contrastCenter = 0.33f;
                break;
            case (int) weather.autumn:
                contrastCenter = 0.4f;
                break;
        }
        
        Color dirLightLightningColor = new Color(0.54f, 0.87f, 1f);
        Vector3 soundPos = Vector3.zero;
        
        while (true)
        {
            atm = Mathf.PerlinNoise(Time.time * 0.0035f + offsetX, offsetY);
            // Atmosphere noise is stretched five times around 0.5 and clamped, so the fog mostly
            // sits near its near or far limits.
            atm = Mathf.Clamp01(0.5f + (atm - 0.5f) * 5f);
            RenderSettings.fogStartDistance = Mathf.Lerp(50f, 100f, atm);
            RenderSettings.fogEndDistance = Mathf.Lerp(320f, 600f, atm);
            cld = Mathf.PerlinNoise(Time.time * 0.002f + offsetXRain, offsetYRain);
            cld = Mathf.Clamp01(contrastCenter + (cld - contrastCenter) * 7f);
            // Atmosphere above 0.5 suppresses precipitation: atm 0.75 caps it at 0.5 and atm 1
            // removes it.
            float min = 1f - (Mathf.Clamp01(atm - 0.5f) * 2f);
            // At full lightness multiplier 1, opacity is halved; at 0 it is unchanged.
            multTemp = 1f - TimeOfDayLightnessMultiplier * 0.5f;
            val = Mathf.Min(min, cld) * multTemp;
            sediment.opacityMult = val;
            if (val < 0.01f)
            {
                if (sediment.sedimentEnabled)
                {
                    sediment.disableSediment();
                }
            }
            else
            {
                if (sediment.sedimentEnabled == false)
                {
                    sediment.enableSediment();
                }

                if (!sediment.isWinter)
                {
                    // Outside winter, with enough precipitation, each one-second tick has about a
                    // 2% chance of a storm of 1 to 3 flashes; the integer Range excludes 4.
                    if (UnityEngine.Random.value > 0.98f && val > 0.1f)
                    {
                        Color dirLightColor = dirLight.color;
                        float dirLightIntensity = dirLight.intensity;
                        int numOfLighning = UnityEngine.Random.Range(1, 4);
                        for (int i = 0; i < numOfLighning; i++)
                        {
                            // Each flash moves the light toward a blue-white colour at 1.2 to 1.9
                            // times the intensity captured before the storm. It rises at 12 ×
                            // deltaTime, holds for one frame, falls back at 9 × deltaTime, and is
                            // then set exactly to the captured values.
                            float dirLightLightningIntensity = dirLightIntensity * (UnityEngine.Random.Range(1.2f, 1.9f));
                            
                            float anim = 0;

                            while (anim < 1f)
                            {
                                anim += Time.deltaTime * 12f;
                                dirLight.color = Color.Lerp(dirLight.color, dirLightLightningColor, anim);
                                dirLight.intensity = Mathf.Lerp(dirLight.intensity, dirLightLightningIntensity, anim);
                                yield return null;
                            }

                            dirLight.color = dirLightLightningColor;
                            dirLight.intensity = dirLightLightningIntensity;
                            yield return null;
                            
                            anim = 0f;

                            while (anim < 1f)
                            {
                                anim += Time.deltaTime * 9f;
                                dirLight.color = Color.Lerp(dirLight.color, dirLightColor, anim);
                                dirLight.intensity = Mathf.Lerp(dirLight.intensity, dirLightIntensity, anim);
                                yield return null;
                            }

                            yield return null;

                            dirLight.color = dirLightColor;
                            dirLight.intensity = dirLightIntensity;
                        }

                        yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.8f));

                        // Thunder is placed at a random offset of up to 300 units on x and z from
                        // the camera. Three flashes use the long thunder clip.
                        soundPos.x = UnityEngine.Random.Range(-300, 300);
                        soundPos.z = UnityEngine.Random.Range(-300, 300);
                        if (numOfLighning < 3)
                        {
                            audiomanager.Play_Positional_Sound(audiomanager.thunder,
                                cameracontrol.curpos + soundPos, 1000f, 0.85f);
                        }
                        else
                        {
                            audiomanager.Play_Positional_Sound(audiomanager.thunder_long,
                                cameracontrol.curpos + soundPos, 1000f, 0.9f);
                        }
                    }
                }
            }

            yield return waitTime;
        }
    }

}
