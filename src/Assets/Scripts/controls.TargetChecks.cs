/*
 * Polling coroutines on the controls class that watch the train, the timer and the `targets` array
 * to advance mission objectives, add to `score_add`, drive the speed-limit panel and open the
 * mission fail or complete windows. `Set_Target_Train_at_Start` picks which checks to start for
 * the current target type, and `Check_Target_Pereodicaly` or `Check_Target_Pereodicaly_Simple`
 * advance `currentTarget` and start the checks for the next target. All coroutines share
 * `currentTarget`, `timer` and `score_add`. Several set a `*_running` flag on entry and clear it
 * on exit, so callers can avoid starting a second copy. Most wait `delay` before their first check
 * and then poll on a fixed yield.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;

public partial class controls : MonoBehaviour,IDataPersistence
{
    //Methods on target event!
    private IEnumerator Check_Passenger_Task_Time_Pereodicaly()
    {
        var arrive = true;
        targetForCheck = 0;
        var arriveMessage = -1;
        var arriveMessage2 = -1;
        var departureMessage = -10;
        var departureMessage2 = -10;
        // Uses the first target of type 0. If there is none, `targetForCheck` stays 0 and target
        // 0's limits are used.
        for (var i = 0; i<targets.Length;i++)
        {
            if (targets[i].type == 0)
            {
                targetForCheck = i;
                break;
            }
        }
        float timeArrive = targets[targetForCheck].timeLimit2;
        float timeDeparture = targets[targetForCheck].timeLimit;
        float timeFluctuation = targets[targetForCheck].timeLimit_fluctuation;
        txt_timelimit_name.gameObject.SetActive(true);
        txt_timelimit.gameObject.SetActive(true);
        txt_timelimit_name.text = LocalDictionary.dictionary["arrive"];  
        // Shows minutes and seconds, for example timeArrive 125 gives "02:05".
        txt_timelimit.text = Mathf.Floor(timeArrive / 60).ToString("00") + ":" + Mathf.Floor(timeArrive % 60).ToString("00");
        // If the train already stands at the correct station with doors closed, the first-arrival
        // prompt is marked as shown. `arriveMessage2` stays -1, so the open-door prompt can still
        // appear.
        if (!train.doors_status && pathanalizer.check_train_is_on_station() && pathanalizer.check_train_is_near_right_station
                (targets[currentTarget].station,targets[currentTarget].path))
        {
            arriveMessage = targetForCheck;
        }
        yield return delay;
        while (true)
        {
            if(arrive)
            {
                // Indices only grow as the watched target changes, so comparing with `<` shows
                // this prompt once for each new watched target.
                if (arriveMessage < targetForCheck && currentTarget == targetForCheck)
                {
                    if(arriveMessage!=departureMessage && train.speed < 0.01f) ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetstation"]);
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_arrive"]
                        + " - " + Mathf.Floor(timeArrive / 60).ToString("00") + ":" + Mathf.Floor(timeArrive % 60).ToString("00"));
                    arriveMessage = targetForCheck;
                }
                // Prompts to open the doors once the train has nearly stopped, with doors closed,
                // at the current passenger target's station.
                if (arriveMessage2 < targetForCheck && currentTarget == targetForCheck && targets[currentTarget].type == 0 &&
                        train.speed < 0.1f && !train.doors_status && pathanalizer.check_train_is_on_station() && pathanalizer.check_train_is_near_right_station
                (targets[currentTarget].station, targets[currentTarget].path))
                {
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_opendoor"]);
                    arriveMessage2 = targetForCheck;
                }
                // The arrival deadline includes the fluctuation. With timeArrive 120 and
                // fluctuation 10, the mission fails on the first poll with timer at 130 or more if
                // the doors were not yet open at the station.
                if (timer < timeArrive + timeFluctuation)
                {
                    if (train.speed < 0.1f && pathanalizer.check_train_is_on_station() && pathanalizer.check_train_is_near_right_station
                        (targets[targetForCheck].station, targets[targetForCheck].path) && train.doors_status)
                        {
                        // On the last target a successful arrival ends the coroutine, because
                        // there is no departure to time.
                        if (targetForCheck < targets.Length - 1)
                        {
                            // Switches to the departure phase and changes the label to the
                            // departure time of the same target.
                            arrive = false;
                            txt_timelimit_name.text = LocalDictionary.dictionary["departure"];
                            txt_timelimit.text = Mathf.Floor(timeDeparture / 60).ToString("00") + ":" + Mathf.Floor(timeDeparture % 60).ToString("00");
                        } 
                        else yield break;
                    }
                }
                else
                {
                    mission_fail_window();
                    yield break;
                }
            }
            else
            {
                // Three seconds before the departure time it prompts to close the doors if they
                // are open, then to go on.
                if (departureMessage < targetForCheck && targets[currentTarget].type == 0 &&
                        timer >= (timeDeparture - 3f))
                {
                    if (train.doors_status) ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closedoor"]);
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetstation"]);
                    departureMessage = targetForCheck;
                }
                // `currentTarget` greater than `targetForCheck` means the objective list has moved
                // past the watched stop. Once the train is near standstill, the departure time is
                // shown once.
                if (departureMessage2 < targetForCheck && currentTarget > targetForCheck &&
                        targets[currentTarget].type == 0 && train.speed < 0.1f)
                {
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_departure"]
                        + " - " + Mathf.Floor(timeDeparture / 60).ToString("00") + ":" + Mathf.Floor(timeDeparture % 60).ToString("00"));
                    departureMessage2 = targetForCheck;
                }
                // Leaving (speed above 1) is accepted only between timeDeparture minus and plus
                // the fluctuation. With timeDeparture 300 and fluctuation 10, moving off at timer
                // 295 switches to the next arrival, at 285 it fails, and reaching 310 fails in any
                // case.
                if (timer < timeDeparture + timeFluctuation)
                {
                    if (targetForCheck < currentTarget && targets[currentTarget].type == 0)
                    {
                        if (train.speed > 1f && timer > timeDeparture - timeFluctuation)
                        {
                            arrive = true;
                            // The watched target jumps straight to `currentTarget` and reloads all
                            // three limits from it, so any targets in between are not timed.
                            targetForCheck = currentTarget;
                            timeArrive = targets[targetForCheck].timeLimit2;
                            timeDeparture = targets[targetForCheck].timeLimit;
                            timeFluctuation = targets[targetForCheck].timeLimit_fluctuation;
                            txt_timelimit_name.text = LocalDictionary.dictionary["arrive"];
                            txt_timelimit.text = Mathf.Floor(timeArrive / 60).ToString("00") + ":" + Mathf.Floor(timeArrive % 60).ToString("00");
                        }
                        else if (train.speed > 1f && timer < timeDeparture - timeFluctuation)
                        {
                            mission_fail_window();
                            yield break;
                        }
                    }
                }
                else
                {
                    mission_fail_window();
                    yield break;
                }
            }
            yield return time_check_delay;
        }
    }
    private IEnumerator PenaltyForSpeeding()
    {
        // Set before the first yield so `ShowSpeedLimit` does not start a second copy while this
        // one waits.
        penaltyForSpeeding_running = true;
        yield return speed_check_delay;
        var counter = 0;
        while (true)
        {
            // The limit starts unbounded. A broken-wheels wagon sets 61 when doors may open and 44
            // otherwise, and a lower block limit replaces it with the block value plus one. For
            // example, block limit 33 and no broken wheels means speeds above 34 count.
            var _speed_limit = int.MaxValue;
            if (train.contains_broken_wheels_wagon)
            {
                if(train.allow_door_open) _speed_limit = 61;
                else _speed_limit = 44;
            }
            if (train.speed_limit_in_block_cur != -1 && _speed_limit > train.speed_limit_in_block_cur)
                _speed_limit = train.speed_limit_in_block_cur + 1;
            if (train.speed > _speed_limit)
            {
                audiomanager.Play_UI_Sound(audiomanager.alert_opendoor);
                // `counter` is never reset while under the limit. The first poll over the limit
                // shows the message, the third adds `score_open_door_penalty`, and after the reset
                // to 1 every second further poll over the limit adds it again. The message is
                // shown only once per run.
                counter++;
                if(counter == 1) ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_speeding"],1,3f);
                if (counter >= 3)
                {
                    score_add += score_open_door_penalty;
                    counter = 1;
                }
            }
            // Ends once the speed-limit panel has fully faded out (alpha 0), which
            // `ShowSpeedLimit(false)` drives. The flag is cleared so a later show can restart this
            // coroutine.
            if (speed_limit.alpha <= 0)
            {
                penaltyForSpeeding_running = false;
                yield break;
            }
            yield return delay_5sec;
        }
    }
    private IEnumerator Check_Speed_Pereodicaly()
    {
        // Runs two phases in order. While the current target is type 7 it checks the target's time
        // limit and its speed goal. Afterwards, if a wagon has broken wheels, it enforces the
        // broken-wheels limit. The running flag is cleared on every exit path.
        checkSpeedPereodicaly_running = true;
        yield return delay;
        if (currentTarget >= 0)
        {
            while (targets[currentTarget].type == 7)
            {
                // A `timeLimit` of 0 or less disables the deadline. Otherwise the mission fails as
                // soon as `timer` passes it.
                if (targets[currentTarget].timeLimit > 0 && targets[currentTarget].timeLimit < timer)
                {
                    audiomanager.Play_UI_Sound(audiomanager.mission_fail);
                    mission_fail_window();
                    checkSpeedPereodicaly_running = false;
                    yield break;
                }
                // The target's `end` field is used here as the speed to reach. Reaching it adds
                // `score_crazy_train_stop` and completes the mission.
                if (train.speed >= targets[currentTarget].end)
                {
                    score_add += score_crazy_train_stop;
                    audiomanager.Play_UI_Sound(audiomanager.mission_complete);
                    mission_complete_window();
                    checkSpeedPereodicaly_running = false;
                    yield break;
                }
                yield return speed_check_delay;
            }
        }
        if (train.contains_broken_wheels_wagon)
        {
            // Allows 10 seconds before the broken-wheels limit is enforced.
            yield return new WaitForSeconds(10);
            while (train.contains_broken_wheels_wagon)
            {
                float _speed_limit;
                if (train.allow_door_open) _speed_limit = 61f;
                else _speed_limit = 44f;
                // Exceeding 61 or 44 gives a 5-second grace period. Only if the train is still too
                // fast and the broken wagon is still present does the failure happen.
                if (train.speed > _speed_limit)
                {
                    yield return delay_5sec;
                    if (train.speed > _speed_limit && train.contains_broken_wheels_wagon)
                    {
                        int broken_wagon = train.GetBrokenWheelsWagon();
                        // When the broken wagon belongs to this train, `Random.value > 0.2` gives
                        // roughly an 80% chance of `BrakedownTrain` and otherwise forces a
                        // collision on that wagon. A wagon of another train always gets the forced
                        // collision.
                        if (train == train.wagon_tc[broken_wagon].mt_this_train)
                        {
                            if (UnityEngine.Random.value > 0.2f) train.BrakedownTrain();
                            else train.wagon_tc[broken_wagon].ForceCollide();
                        }
                        else train.wagon_tc[broken_wagon].ForceCollide();
                        // Waits one frame after the breakdown or collision before the fail window,
                        // which is skipped in freeplay.
                        yield return null;
                        if(!freeplay) mission_fail_window();
                        checkSpeedPereodicaly_running = false;
                        yield break;
                    }
                }
                yield return speed_check_delay;
            }
        }
        checkSpeedPereodicaly_running = false;
    }
    public void StartStopShowSpeedLimit()
    {
        // Shows the panel when a block limit is set (not -1) or a broken-wheels wagon is present,
        // and hides it otherwise. Each call starts a new `ShowSpeedLimit` coroutine.
        if (train.speed_limit_in_block_cur != -1)
        {
            StartCoroutine(ShowSpeedLimit(true));
            return;
        }
        if (train.contains_broken_wheels_wagon)
        {
            StartCoroutine(ShowSpeedLimit(true));
            return;
        }
        StartCoroutine(ShowSpeedLimit(false));
    }
    private IEnumerator ShowSpeedLimit(bool show)
    {
        if (show)
        {
            // Speeding fines run only in freeplay with `speeding_fines_value` 1, and only if no
            // penalty coroutine is already running.
            if(freeplay && speeding_fines_value == 1 && !penaltyForSpeeding_running) StartCoroutine(PenaltyForSpeeding());
            // The previous state is kept so a change of displayed limit can trigger the sound
            // below.
            var _state = speed_limit_text_state;
            var _limit = int.MaxValue;
            // Without a block limit, the panel shows the broken-wheels limit: "100" (state 5) if
            // doors may open, else "70" (state 3).
            if (train.speed_limit_in_block_cur == -1)
            {
                if (train.allow_door_open)
                {
                    speed_limit_text.text = "100";
                    speed_limit_text_state = 5;
                    _limit = 56;
                }
                else
                {
                    speed_limit_text.text = "70";
                    speed_limit_text_state = 3;
                    _limit = 39;
                }
            }
            if (train.speed_limit_in_block_cur != -1)
            {
                // Maps the block limit to the displayed text and a state number. For example, 67
                // shows "120" with state 6. A value not listed leaves the text and state as they
                // were.
                switch (train.speed_limit_in_block_cur)
                {
                    case 28:
                        speed_limit_text.text = "50";
                        speed_limit_text_state = 1;
                        _limit = 28;
                        break;
                    case 33:
                        speed_limit_text.text = "60";
                        speed_limit_text_state = 2;
                        _limit = 33;
                        break;
                    case 50:
                        if (_limit > 50)
                        {
                            speed_limit_text.text = "90";
                            speed_limit_text_state = 4;
                        }
                        break;
                    case 56:
                        if (_limit > 56)
                        {
                            speed_limit_text.text = "100";
                            speed_limit_text_state = 5;
                            _limit = 56;
                        }
                        break;
                    case 67:
                        if (_limit > 67)
                        {
                            speed_limit_text.text = "120";
                            speed_limit_text_state = 6;
                            _limit = 67;
                        }
                        break;
                    case 83:
                        if (_limit > 83)
                        {
                            speed_limit_text.text = "150";
                            speed_limit_text_state = 7;
                            _limit = 83;
                        }
                        break;
                    case 100:
                        if (_limit > 100)
                        {
                            speed_limit_text.text = "180";
                            speed_limit_text_state = 8;
                            _limit = 100;
                        }
                        break;
                }
            }
            // The sound plays when the panel is not fully visible or the displayed limit changed.
            // A repeated show of the same limit on a visible panel stays silent.
            if(speed_limit.alpha < 1 || _state != speed_limit_text_state ) audiomanager.Play_UI_Sound(audiomanager.speed_limit);
            // Fades in only when the panel is inactive: alpha starts at 0, one frame passes, then
            // alpha rises by `Time.deltaTime` per frame, about one second in total. An already
            // visible panel only gets its text updated.
            if (!speed_limit.gameObject.activeInHierarchy)
            {
                speed_limit.gameObject.SetActive(true);
                speed_limit.alpha = 0;
                yield return null;
                while (speed_limit.alpha < 1)
                {
                    speed_limit.alpha += Time.deltaTime;
                    yield return null;
                }
            }
        }
        else
        {
            // Fades out at the same rate and then deactivates the panel. The alpha reaching 0 also
            // ends `PenaltyForSpeeding`.
            if(speed_limit.gameObject.activeInHierarchy)
            {
                while (speed_limit.alpha > 0)
                {
                    speed_limit.alpha -= Time.deltaTime;
                    yield return null;
                }
                speed_limit.gameObject.SetActive(false);
            }
        }
    }
    private IEnumerator Check_Mission_Time_Limit_Pereodicaly()
    {
        yield return delay;
        while (true)
        {
            // Fails once `missionTimelimit` is exceeded before the mission is complete. After
            // completion the condition stays false, and the loop keeps polling without acting.
            if (missionTimelimit < timer && !missionProgress.mission_complete)
            {
                audiomanager.Play_UI_Sound(audiomanager.mission_fail);
                mission_fail_window();
                yield break;
            }
            yield return speed_check_delay;
        }
    }
    private IEnumerator Check_Repair_Tagget_Pereodicaly()
    {
        yield return delay;
        var objective_complete = false;
        while (!objective_complete)
        {
            // Completes only when the current target is type 9, is the last target, and its first
            // wagon's `dt` component exists and is enabled. The loop keeps polling until then,
            // even if `currentTarget` changes.
            if (targets[currentTarget].type == 9 &&
                currentTarget >= targets.Length -1 &&
                targets[currentTarget].wagons_tc[0].dt!=null &&
                targets[currentTarget].wagons_tc[0].dt.enabled)
            {
                audiomanager.Play_UI_Sound(audiomanager.mission_complete);
                mission_complete_window();
                objective_complete = true;
            }
            yield return delay;
        }
    }
    private IEnumerator Check_Target_Pereodicaly_Simple()
    {
        yield return delay;
        // Acts only if the current target is type 5 after the first wait. It polls until the train
        // has stopped (speed 0.1 or less) on the target's station and path between `start` and
        // `end`.
        if (targets[currentTarget].type == 5)
        {
            while (train.speed > 0.1f || !pathanalizer.check_train_is_on_station(
                targets[currentTarget].station,targets[currentTarget].path,
                targets[currentTarget].start,targets[currentTarget].end))
            {
                yield return delay;
            }
            score_add += score_free_train_transportation;
            // If more targets follow, it records the completion time, advances, and sets up the
            // next target by type. Type 6 gets one extra `delay` before its setup runs. On the
            // last target the mission completes.
            if (currentTarget < targets.Length - 1)
            {
                audiomanager.Play_UI_Sound(audiomanager.objective_complete);
                targets[currentTarget].completeTime = timer;
                currentTarget++;
                if (targets[currentTarget].type == 15) FormTrainTarget();
                if (targets[currentTarget].type == 6)
                {
                    yield return delay;
                    PrepareTrainSwitchTarget();
                }
                if (targets[currentTarget].type == 2)
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type,
                        currentTarget, 1);
                }
            }
            else
            {
                audiomanager.Play_UI_Sound(audiomanager.mission_complete);
                mission_complete_window();
            }
        }
    }
    private IEnumerator Check_Target_Pereodicaly_Roughness_Found()
    {
        yield return delay;
        if (targets[currentTarget].type == 13)
        {
            while (train.speed > 0.1f || !pathanalizer.check_train_is_on_station(
                targets[currentTarget].station, targets[currentTarget].path,
                targets[currentTarget].start, targets[currentTarget].end))
            {
                yield return delay;
            }
            // The target may have changed while waiting. The scoring below runs only if the
            // current target is still type 13.
            if (targets[currentTarget].type != 13) yield break;
            // Success needs at least one found roughness spot. It adds
            // `score_free_train_transportation` but completes the mission only on the last target,
            // and `currentTarget` is not advanced here. With none found, a message shows and the
            // mission fails 5 seconds later.
            if(TrackRoughness.TR.CheckFoundTrackRoughnessCount()>0)
            {
                yield return delay;
                score_add += score_free_train_transportation;
                if (currentTarget >= targets.Length - 1)
                {
                    audiomanager.Play_UI_Sound(audiomanager.mission_complete);
                    mission_complete_window();
                }
            }
            else
            {
                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_grinding_notfound"]);
                yield return delay_5sec;
                audiomanager.Play_UI_Sound(audiomanager.mission_fail);
                mission_fail_window();
            }
        }
    }
    private void FormTrainTarget()
    {
        // Starts `Check_Target_Pereodicaly_Form_Train` for the current target. When the target's
        // `station` field is 1, the camera is pointed at the target's first wagon with camera
        // point 4.
        pathanalizer.displaytarget_by_num_queue(2, currentTarget, 1);    //Display target routes
        StartCoroutine(Check_Target_Pereodicaly_Form_Train());
        if (targets[currentTarget].station == 1)
        {
            cameracontrol.wagon_to_show = targets[currentTarget].wagons_tc[0].transform;
            cameracontrol.set_camera_point(4);
        }
    }
    private void PrepareTrainSwitchTarget()
    {
        // The first wagon's `collision_type` picks the arrow target: 1 points at the free train, 0
        // at the main train. Other values set neither.
        if (targets[currentTarget].wagons_tc[0].collision_type==1)
            set_target_to_freetrain();
        if (targets[currentTarget].wagons_tc[0].collision_type == 0)
            set_target_inside_main();
        
        pathanalizer.displaytarget_by_num_queue(2, currentTarget, 1);    //Display target routes
        StartCoroutine(Check_Target_Pereodicaly_Train_Switch());
        if (targets[currentTarget].station == 1)
        {
            cameracontrol.wagon_to_show = targets[currentTarget].wagons_tc[0].transform;
            cameracontrol.set_camera_point(4);
        }
        // With `station` 2, the first minimap marker is placed 10 units above the first wagon and
        // the others are moved to the origin. The marker is shown directly if the minimap is
        // enabled, otherwise the minimap is opened.
        if(targets[currentTarget].station == 2)
        {
            var _position = targets[currentTarget].wagons_tc[0].transform.position;
            _position.y += 10;
            minimapFreetrainDisplayTarget[0].transform.position = _position;
            for(var i = 1;i< minimapFreetrainDisplayTarget.Length;i++)
            {
                minimapFreetrainDisplayTarget[i].transform.position = Vector3.zero;
            }
            if (minimap_enabled) minimapFreetrainDisplayTarget[0].SetActive(true);
            else minimap(true, false);
            StartCoroutine(ShowTargetOnMap());
        }
    }
    public void Start_Check_Not_Fully_Complete_Sorting_Targets()
    {
        // Resetting the shared counter also restarts the 16-round budget of an instance already
        // running, so a second copy is never needed.
        check_not_fully_complete_sorting_targets_count = 0;
        if (!check_not_fully_complete_sorting_targets_running)
            StartCoroutine(Check_Not_Fully_Complete_Sorting_Targets());
    }
    private IEnumerator Check_Not_Fully_Complete_Sorting_Targets()
    {
        check_not_fully_complete_sorting_targets_running = true;
        check_not_fully_complete_sorting_targets_count = 0;
        // The counter rises after each full pass and the loop ends once it exceeds 16, so one run
        // makes 17 passes with a `delay` between them. Any call to
        // `Start_Check_Not_Fully_Complete_Sorting_Targets` during a run restarts that count.
        var checkCount = 16;
        while (true)
        {
            for (var i = 0; i < targets.Length;i++)
            {
                if (targets[i].type == 10)
                {
                    // A `completeTime` below -99 marks a sorting target (type 10) that is not yet
                    // complete. Completed targets are skipped.
                    if (targets[i].completeTime < -99f)
                    {
                        var all_wagons_are_sorted = true;
                        var all_wagons_are_checked = true;
                        var wrong_station_detected = false;
                        // Every wagon of the target must be detached (`collision_type` 1) and
                        // standing on the station path `braker.BR` gives for its type. The first
                        // attached wagon ends the scan and marks the target as not fully checked.
                        for(var j = 0; j < targets[i].wagons_tc_full.Length; j++)
                        {
                            if(targets[i].wagons_tc_full[j].collision_type == 1)
                            {
                                var _type = targets[i].wagons_tc_full[j].userType;
                                var _sortType = sortType;
                                // With `extIntArray` present, sorting mode 1 is forced and the
                                // per-wagon entry gives the type. An entry of -1 falls back to the
                                // wagon's own `type`.
                                if (targets[i].extIntArray != null)
                                {
                                    _sortType = 1;
                                    if (targets[i].extIntArray[j] != -1) _type = (byte)targets[i].extIntArray[j];
                                    else _type = targets[i].wagons_tc_full[j].type;
                                }
                                if
                                    (
                                    !pathanalizer.check_train_point_is_on_station(
                                        targets[i].wagons_tc_full[j].ftcur.
                                        points_passed[targets[i].wagons_tc_full[j].ftcur.points_passed_wagon_cur],
                                        braker.BR.station, braker.BR.get_station_path_by_type(targets[i].wagons_tc_full[j].type,
                                        _type, _sortType))
                                       )
                                {
                                    all_wagons_are_sorted = false;
                                    wrong_station_detected = true;
                                    // For targets other than the current one, the scan stops at
                                    // the first misplaced wagon. For the current target it
                                    // continues, so detached state is still checked for all
                                    // wagons.
                                    if (currentTarget != i) break;
                                }
                            }
                            else
                            {
                                all_wagons_are_sorted = false;
                                all_wagons_are_checked = false;
                                break;
                            }
                            // Checks one wagon per frame to spread the path lookups over frames.
                            yield return null;
                        }
                        // A fully sorted target is stamped with `timer` and scored. Free hunt only
                        // plays a sound; otherwise the next target is activated, or on the last
                        // target routes are cleared, the mission completes and the coroutine ends.
                        if(all_wagons_are_sorted)
                        {
                            targets[i].completeTime = timer;
                            score_add += score_free_train_transportation;
                            if (free_hunt_mode) audiomanager.Play_UI_Sound(audiomanager.objective_complete);
                            else if (currentTarget < targets.Length - 1)
                            {
                                currentTarget++;
                                pathanalizer.displaytarget_by_num_queue(
                                    targets[currentTarget].type,
                                    currentTarget, 1);
                                audiomanager.Play_UI_Sound(audiomanager.objective_complete);
                            }
                            else
                            {
                                pathanalizer.displaytarget_by_num_queue(-1,
                                    currentTarget, 1);
                                audiomanager.Play_UI_Sound(audiomanager.mission_complete);
                                mission_complete_window();
                                check_not_fully_complete_sorting_targets_running = false;
                                yield break;
                            }
                        }
                        // The "not fully sorted" handling runs only for the current target, only
                        // when every wagon is detached but some are on a wrong path, and only on
                        // the last pass (count 16).
                        if (currentTarget == i && all_wagons_are_checked & wrong_station_detected && check_not_fully_complete_sorting_targets_count == checkCount)
                        {
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["not_fully_sorted"],1);
                            StartCoroutine(set_target_to_freetrain_unsorted());
                        }
                    }
                    yield return null;
                }
            }
            check_not_fully_complete_sorting_targets_count++;
            if (check_not_fully_complete_sorting_targets_count > checkCount) break;
            yield return delay;
        }
        check_not_fully_complete_sorting_targets_running = false;
    }
    private IEnumerator Check_Reservation_For_Passenger_Tasks_Pereodicaly()
    {
        // Runs only for a passenger target (type 0) with a path. Each poll it checks that the
        // station path is still reserved for this train and reserves it again if not. It ends when
        // the current target stops being type 0 or has path -1.
        if (targets[currentTarget].type != 0 || targets[currentTarget].path == -1)
            yield break;
        target_path_reserved = pathanalizer.reserve_station_path(targets[currentTarget].station,
        targets[currentTarget].path, train.train_id);
        yield return delay;
        while (targets[currentTarget].type == 0)
        {
            if (targets[currentTarget].path == -1)
                yield break;
            target_path_reserved = pathanalizer.check_reserve_station_path(targets[currentTarget].station,
            targets[currentTarget].path, train.train_id);
            if (!target_path_reserved)
            {
                target_path_reserved = pathanalizer.reserve_station_path(targets[currentTarget].station,
                targets[currentTarget].path, train.train_id);
            }
            yield return delay;
        }
    }
    private IEnumerator Check_Target_Pereodicaly()
    {
        // The running flag lets `Set_Target_Train_at_Start` avoid starting a second copy. The
        // target's station path is reserved before the first wait.
        check_target_pereodicaly_running = true;
        target_path_reserved = pathanalizer.reserve_station_path(targets[currentTarget].station,
            targets[currentTarget].path, train.train_id);
        var target_station_fully_reserved = false;
        yield return delay;
        // Polls until `check_wagons_is_on_station` accepts the current target.
        while (!pathanalizer.check_wagons_is_on_station(currentTarget))
        {
            // When the target wagons are no longer all connected and
            // `check_all_target_wagons_speed` returns true, outside free hunt the connect score is
            // removed, the objective steps back one target, and a type-2 target regains its
            // free-train arrow and accident check. The coroutine then ends without completing.
            if (!check_all_target_wagons_are_connected(-1) && check_all_target_wagons_speed())
            {
                if (!free_hunt_mode)
                {
                    score_add -= score_free_train_connect;
                    currentTarget--;
                    if (targets[currentTarget].type == 2)
                    {
                        set_target_to_freetrain();
                        StartCoroutine("Check_Target_Pereodicaly_For_Accident");
                    }
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type,
                        currentTarget, 1);        //Display target routes
                }
                check_target_pereodicaly_running = false;
                yield break;
            }
            // Keeps the target path reserved for this train, re-reserving it each poll if it was
            // lost.
            target_path_reserved = pathanalizer.check_reserve_station_path(targets[currentTarget].station,
                targets[currentTarget].path, train.train_id);
            if (!target_path_reserved)
            {
                target_path_reserved = pathanalizer.reserve_station_path(targets[currentTarget].station,
                    targets[currentTarget].path, train.train_id);
            }
            // Also reserves the paths of later type-1 targets at the same station. The attempt
            // repeats every poll until all of them and the target path hold, stopping at the first
            // failure each time.
            if (!target_station_fully_reserved || !target_path_reserved)
            {
                // Waits one frame before the extra reservations.
                yield return null;
                target_station_fully_reserved = true;
                for (var i = currentTarget + 1; i < targets.Length; i++)
                {
                    if (targets[i].type == 1 && targets[currentTarget].station == targets[i].station)
                    {
                        target_station_fully_reserved = pathanalizer.reserve_station_path(targets[i].station,
                            targets[i].path, train.train_id);
                        if (!target_station_fully_reserved) break;
                    }
                }
            }
            yield return delay;
        }
        // Arrival clears both horn flags. In free hunt the transport score is added only the first
        // time a target is completed (`completeTime` still below -99).
        horned_before_target = false;
        horned_before_go = false;
        if (free_hunt_mode)
        {
            if (targets[currentTarget].completeTime < -99f) score_add += score_free_train_transportation;
        }
        else score_add += score_free_train_transportation;
        if(freeplay) SavePointsPrefNotAdditive();
        if (currentTarget < targets.Length - 1)
        {
            targets[currentTarget].completeTime = timer;
            currentTarget++;
            var hasTargetSwitched = false;
            if (targets[currentTarget].type == 0 &&
                targets[currentTarget].path != -1)
            {
                StartCoroutine(Check_Reservation_For_Passenger_Tasks_Pereodicaly());
            }
            // In free hunt this switch happens only while the train is coupled.
            if (targets[currentTarget].type == 1)         //Connect not all target wagons
            {
                if (!free_hunt_mode || train.connect_status)
                {
                    if (!check_all_target_wagons_are_connected(-1))
                    {
                        set_target_to_freetrain();
                        pathanalizer.displaytarget_by_num_queue(2, currentTarget, 1);
                        hasTargetSwitched = true;
                    }
                }
            }
            if (targets[currentTarget].type == 2)         //Form train
            {
                if(free_hunt_mode)
                {
                    signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
                }
                else
                {
                    set_target_to_freetrain();
                    StartCoroutine("Check_Target_Pereodicaly_For_Accident");
                }
            }
            if (targets[currentTarget].type == 6)         //Prepare train
            {
                if (targets[currentTarget].wagons_tc[0].collision_type == 1)
                    set_target_to_freetrain();
                if (targets[currentTarget].wagons_tc[0].collision_type == 0)
                    set_target_inside_main();

                pathanalizer.displaytarget_by_num_queue(2, currentTarget, 1);    //Display target routes
                StartCoroutine(Check_Target_Pereodicaly_Train_Switch());
                if (targets[currentTarget].station == 1)
                {
                    cameracontrol.wagon_to_show = targets[currentTarget].wagons_tc[0].transform;
                    cameracontrol.set_camera_point(4);
                }
                hasTargetSwitched = true;
            }
            if(targets[currentTarget].type == 5)
            {
                StartCoroutine(Check_Target_Pereodicaly_Simple());
                pathanalizer.displaytarget_by_num_queue(1, currentTarget, 1);
                hasTargetSwitched = true;
            }
            if (targets[currentTarget].type == 15)          //Form train for drag
            {
                FormTrainTarget();
                hasTargetSwitched = true;
            }
            audiomanager.Play_UI_Sound(audiomanager.objective_complete);
            if(!free_hunt_mode)
            {
                if(!hasTargetSwitched) pathanalizer.displaytarget_by_num_queue(
                    targets[currentTarget].type,
                    currentTarget, 1);
            } 
            else
            {
                // Free hunt does not keep a running objective: routes are hidden and
                // `currentTarget` returns to 0 after every delivery.
                pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
                currentTarget = 0;                
            }
        }
        else if (freeplay)
        {
            // On the last target in freeplay the list restarts from target 0 instead of ending the
            // mission.
            targets[currentTarget].completeTime = timer;
            currentTarget = 0;
            audiomanager.Play_UI_Sound(audiomanager.objective_complete);
            if (targets[currentTarget].type == 2 && !free_hunt_mode)          //Form train
            {
                set_target_to_freetrain();
                StartCoroutine("Check_Target_Pereodicaly_For_Accident");
            }
            if (!free_hunt_mode) pathanalizer.displaytarget_by_num_queue(
                targets[currentTarget].type,
                currentTarget, 1);
            else pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
        }
        else
        {

            audiomanager.Play_UI_Sound(audiomanager.mission_complete);
            mission_complete_window();     //Game over
        }
        check_target_pereodicaly_running = false;
    }
    public void Set_Target_Train_at_Start()
    {
        // Clears both arrows and hides the time-limit labels before choosing what the current
        // target needs.
        signal_arrow_on_screen.Set_Train_to_Display(null);
        sarrow.SetOpacity(0);
        txt_timelimit_name.gameObject.SetActive(false);
        txt_timelimit.gameObject.SetActive(false);
        if (free_hunt_mode)
        {
            signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
            // In free hunt, a `currentTarget` of -10 means nothing is set up beyond pointing at
            // the player's train.
            if (currentTarget == -10) return;
        }
        // A type-3 target points `sarrow` at that target's object, saves its index and a shift of
        // 1, then moves on. All checks below therefore act on the following target.
        if (targets[currentTarget].type == 3)
        {
            sarrow.opacity = 1;
            target_shift_for_mission_progress = 1;
            targetNumSave = currentTarget;
            sarrow.Set_Train_to_Display(targets[currentTarget].gameobject);
            currentTarget++;
        }
        if (targets[currentTarget].type == 4)
        {
            signal_arrow_on_screen.Set_Train_to_Display(targets[currentTarget].gameobject);
        }
        if (!free_hunt_mode)
        {
            // In freeplay a type-1 target goes through `set_target_after_connect`; every other
            // case just displays the target's routes.
            if (freeplay)
            {
                if (targets[currentTarget].type == 1) set_target_after_connect();
                else pathanalizer.displaytarget_by_num_queue(
                    targets[currentTarget].type,
                    currentTarget, 0); //Display target routes
            }
            else pathanalizer.displaytarget_by_num_queue(
                targets[currentTarget].type,
                currentTarget, 0); //Display target routes
        }
        else if(loadedFromSave && currentTarget > 0)
        {
            // Restoring free hunt from a save: a sorting target on a level without a sorting hill
            // resets to target 0.
            if(targets[currentTarget].type == 10 && !level_with_sorting_hill)
            {
                currentTarget = 0;
                return;
            }
            // An uncoupled type-1 target resumes its arrival check if the wagons are already on
            // the station, otherwise it resets to 0.
            if (targets[currentTarget].type == 1 && !train.connect_status)
            {
                if (pathanalizer.check_wagons_is_on_station(currentTarget)) StartCoroutine("Check_Target_Pereodicaly");
                else currentTarget = 0;
                return;
            }
            // A passenger target whose doors may not open returns here, before any of the
            // type-specific setup below.
            if (targets[currentTarget].type == 0 && !train.allow_door_open) return;
            // A coupled type-1 target restarts its arrival check only when no copy is running and
            // all target wagons are connected.
            if (targets[currentTarget].type == 1 && train.connect_status && !check_target_pereodicaly_running)
            {
                if (check_all_target_wagons_are_connected()) StartCoroutine("Check_Target_Pereodicaly");
            }
            signal_arrow_on_screen.Set_Train_to_Display(null);
            pathanalizer.displaytarget_by_num_queue(
                targets[currentTarget].type,
                currentTarget, 0); //Display target routes
            if (targets[currentTarget].type == 8)
                signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc[0].gameObject);
            if (targets[currentTarget].type == 11)
            {
                pathanalizer.displaytarget_by_num_queue(
                    targets[currentTarget].type,
                    currentTarget, 0); //Display target routes
            }
        }
        else
        {
            pathanalizer.displaytarget_by_num_queue(-1, 0, 0);
        }
        // These type-specific setups run in every mode once the branches above have not returned.
        if (targets[currentTarget].type == 2)
        {
            if (free_hunt_mode && !loadedFromSave)
            {
                signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
            }
            else
            {
                set_target_to_freetrain();
                StartCoroutine("Check_Target_Pereodicaly_For_Accident");
            }
        }
        if (targets[currentTarget].type == 4)
        {
            dummytrain = targets[currentTarget].gameobject.GetComponent<DummyTrain>();
            StartCoroutine(Check_Target_Pereodicaly_Stop_Crazy_Train());
        }
        if (targets[currentTarget].type == 7)
        {
            minimapTarget.GetComponent<SpriteRenderer>().enabled = false;
            signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
            StartCoroutine(Check_Speed_Pereodicaly());
            txt_timelimit_name.gameObject.SetActive(true);
            txt_timelimit.gameObject.SetActive(true);
            txt_timelimit_name.text = LocalDictionary.dictionary["limit"];
            txt_timelimit.text = Mathf.Floor(targets[currentTarget].timeLimit / 60).ToString("00") + ":" +
                Mathf.Floor(targets[currentTarget].timeLimit % 60).ToString("00");
        }
        // Any other target with a positive time limit starts the passenger timer, which times the
        // first type-0 target rather than `currentTarget`.
        if (targets[currentTarget].type != 7 && targets[currentTarget].timeLimit > 0)
        {
            StartCoroutine(Check_Passenger_Task_Time_Pereodicaly());
        }
    }
    private void set_target_to_freetrain()
    {
        // The index of the first detached wagon is kept in `find_freetrain_by_wagon_result`. With
        // none, nothing is highlighted and the arrow is left as it was.
        find_freetrain_by_wagon_result = find_freetrain_by_wagon();
        if (find_freetrain_by_wagon_result == -1) return;
        signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc_full
            [find_freetrain_by_wagon_result].gameObject);
        // Highlights every detached wagon from that index on that belongs to the same free train
        // (same `ftcur.train_id`). Wagons before the index are not checked.
        for (var i = find_freetrain_by_wagon_result; i < targets[currentTarget].wagons_tc_full.Length; i++)
        {
            if (targets[currentTarget].wagons_tc_full[i].collision_type == 1 &&
                targets[currentTarget].wagons_tc_full[find_freetrain_by_wagon_result].ftcur.train_id == targets[currentTarget].wagons_tc_full[i].ftcur.train_id)
                targets[currentTarget].wagons_tc_full[i].set_free_to_selectedcolor();
        }
    }
    private int find_freetrain_by_wagon()
    {
        // Returns the index of the first wagon of the current target with `collision_type` 1, or
        // -1 if there is no such wagon or the list is empty.
        for(var i = 0; i< targets[currentTarget].wagons_tc_full.Length;i++)
        {
            if (targets[currentTarget].wagons_tc_full[i].collision_type == 1)
                return i;
        }
        return -1;
    }
}
