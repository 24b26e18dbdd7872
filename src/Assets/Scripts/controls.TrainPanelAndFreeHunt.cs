/*
 * The controls class handles the train panel and free-hunt tasks. It places a pooled sign over a
 * wagon, and it toggles the settings panel, lights, all-power mode, camera views and the shock
 * slider colours. It also generates free-hunt tasks, which coroutines write into the shared
 * targets array. For all-power, EnableAllPower must run first: it fills mainTrainsInCurrentTrain
 * and realMainTrainCount, which CalculateAllPower, CalculateAllBrakePower and DisableAllPower then
 * read. Running flags such as generate_random_task_running and calculateAllPower_running stop a
 * second copy of a coroutine from starting. The sorting generator uses freetrain_temp when a
 * caller has set it, and clears it when finished.
 */
using Newtonsoft.Json;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TMPro;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

using Random = UnityEngine.Random;



public partial class controls : MonoBehaviour, IDataPersistence
{
	
	/** realistic repair sign **/
	
	public void SetRepairSignToWagon(int signnum, TrainCollisionMain tc)
    {
        // The wagon is stored on the pooled sign first, because the positioning below reads the
        // wagon back through ukazatel_pool[signnum].tc.
        ukazatel_pool[signnum].tc = tc;
        ukazatel_pool[signnum].gameObject.SetActive(true);
        
        // A wagon whose collided flag is set gets ShowSignOnTrain(false); every other wagon gets
        // true.
        if (tc.collided)
        {
            ukazatel_pool[signnum].ShowSignOnTrain(false);
        }
        else
        {
            ukazatel_pool[signnum].ShowSignOnTrain(true);
        }
        
        // The spawn point is in the wagon's local space: 7 units up, and half of second_axis along
        // z. For example, second_axis 12 gives local (0, 7, 6), which TransformPoint turns into a
        // world position.
        Vector3 sign_spawn_pos = Vector3.zero;
        sign_spawn_pos.z = ukazatel_pool[signnum].tc.second_axis * 0.5f;
        sign_spawn_pos.y = 7.0f;
        ukazatel_pool[signnum].transform.position = ukazatel_pool[signnum].tc.transform.TransformPoint(sign_spawn_pos);
        // Parenting comes after positioning. Assigning transform.parent keeps the world position
        // just set, and the sign then moves with the wagon.
        ukazatel_pool[signnum].transform.parent = ukazatel_pool[signnum].tc.transform;
    }
	
	
	/** end for realistic repair sign **/
    
    
    /** Pause Game **/
    public void setPause()
	{
		// The guard makes repeated calls keep the game paused instead of calling Pause again.
		if (!pause)
		{	
			Pause();
		}
	}
	

	
	/// <summary>
	/// Each call advances one step of a cycle. If the signal is not at its end position, it is
	/// moved there. At the end with the interface visible, the first call makes cur_image
	/// transparent and the next restores it and hides the interface. At the end with the interface
	/// hidden, the interface is shown again and the signal returns to its start position.
	/// </summary>
	void move_interface_signal()
	{
		if (signalrect.anchoredPosition == signalendpos)
		{
			if (transparent_interface.alpha > 0.1f)
			{
                if (cur_image.color == opaque_color)
				{
					cur_image.color = transparent_color;
				}
				else
				{
					cur_image.color = opaque_color;
					transparent_interface.alpha = 0;
					top_interface.alpha = 0;
                    pathanalizer.set_interface_objects_opacity(0);
				}
            }
            else
			{
				transparent_interface.alpha = 0.6f;
				top_interface.alpha = 1.0f;
				signalrect.anchoredPosition = signalstartpos;
				pathanalizer.set_interface_objects_opacity(1.0f);
			}
		}
		else
		{
			signalrect.anchoredPosition = signalendpos;
		}
	}
	
	
	
	/** Settings Panel and its buttons **/
	void settings()
	{
		// The lamp images are synced with the train's light and power flags on every call, whether
		// the panel is opening or closing.
		insidelight_lamp.gameObject.SetActive(train.insidelight_status);
        headlight_lamp.gameObject.SetActive(train.headlight_status);
        all_power_lamp.gameObject.SetActive(train.all_power_status);
        
	    if (settings_parent.activeSelf)
	    {
            settings_parent.SetActive(false);
            settings_lamp.gameObject.SetActive(false);
        }
        else
		{
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
			settings_parent.SetActive(true);
            settings_lamp.gameObject.SetActive(true);
            
            // The inside-light button appears only when doors may open and night_mode_value is not
            // zero.
            if (train.allow_door_open && night_mode_value != 0)
            {
                insideLight_image.gameObject.SetActive(true);
            }
            else
            {
                insideLight_image.gameObject.SetActive(false);
            }
            
            // Track measuring unlocks at mission_complete_value 22 in free hunt, or in missions 23
            // and 26. The button also needs a measure wagon, since GetTrackMeasureWagon returning
            // -1 hides it.
            if (((mission_complete_value >= 22) && free_hunt_mode) || currentMission == 23 || currentMission == 26)
            {
                if (train.GetTrackMeasureWagon() != -1)
                {
                    measure_track_image.gameObject.SetActive(true);
                    measure_track_image_lamp.gameObject.SetActive(train.GetTrackMeasureWagonStatus());
                }
                else
                {
                    measure_track_image.gameObject.SetActive(false);
                }
            }
            else
            {
                measure_track_image.gameObject.SetActive(false);
            }
            
            // Cruise control checks freeplay, not free_hunt_mode, and shows in any mission
            // numbered above 22.
            if ((mission_complete_value >= 22 && freeplay) || currentMission > 22)
            {
                cruise_control_image.gameObject.SetActive(true);
                cruise_control_image_lamp.gameObject.SetActive(cruise_control_enabled);
            }
            else
            {
                cruise_control_image.gameObject.SetActive(false);
            }
            
            // The grinder button needs a grinding train and either mission_complete_value of at
            // least 23 in free hunt or mission 24.
            if (train.grinding_train)
            {
                if ((mission_complete_value >= 23 && free_hunt_mode) || currentMission == 24)
                {
                    grinding_image.gameObject.SetActive(true);
                    grinding_image_lamp.gameObject.SetActive(train.GetGrinderStatus());
                }
                else
                {
                    grinding_image.gameObject.SetActive(false);
                }
            }
            else
            {
                grinding_image.gameObject.SetActive(false);
            }
        }
	}
	
    
	void Headlight()
	{
		// A collided train ignores the toggle completely, with no click sound.
		if (train.train_collided) return;
		
		audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        
        // The lamp image is set explicitly to the new state rather than read back from the train.
        if (train.headlight_status)
        {
            train.TurnOffLights();
            headlight_lamp.gameObject.SetActive(false);
        }
        else
        {
            train.TurnOnLights();
            headlight_lamp.gameObject.SetActive(true);
        }
	}
	
	void InsideLight()
	{
		if (train.train_collided) return;
		
		// Without allow_door_open the call does nothing and plays no sound.
		if (train.allow_door_open)
		{
			audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
		
		    train.TurnOnOffInsideLights();
            insidelight_lamp.gameObject.SetActive(train.insidelight_status);
		}
	}
	
    
    void AllPower()
	{
		if (train.train_collided) return;
		
		// Switching on needs connect_status, but switching off is allowed whenever all-power is
		// on.
		if (!train.connect_status && !train.all_power_status) return;
        
		audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
		
        // The flag is flipped before the coroutine starts. EnableAllPower may set it back to false
        // if it finds no powered train.
        train.all_power_status = !train.all_power_status;
        if (train.all_power_status)
        {
        	StartCoroutine(EnableAllPower());
        }
        else
        {
            StartCoroutine(DisableAllPower());
        }
	}
    
    
    private IEnumerator EnableAllPower()
    {
        // The coroutine waits one frame before it scans the wagons.
        yield return null;
        realMainTrainCount = 0;
        soundSecondaryEngineIndex = -1;
        int mainTrainId = -1;
        // The maximum speed starts at the player train's own value and is lowered to the slowest
        // contributing train.
        maxSpeedAllPower = train.max_speed;
        bool containsDieselTrain = false;
        
        for (int _i = 0; _i < train.Real_wagon_count; _i++)
        {
            // Only wagons whose mt_this_train is a different object from the player's train are
            // considered.
            if (train.wagon_tc[_i].is_mt_train && (train.GetInstanceID() != train.wagon_tc[_i].mt_this_train.GetInstanceID()))
            {
                // Consecutive wagons of one locomotive share mt_this_train. Comparing with the
                // most recently added train skips the rest of a locomotive after its first wagon.
                if (mainTrainId == -1 || train.wagon_tc[mainTrainId].mt_this_train.GetInstanceID() != train.wagon_tc[_i].mt_this_train.GetInstanceID())
                {
                    // A train with engine_force_cur below 0.01 is skipped and not counted.
                    if (train.wagon_tc[_i].mt_this_train.engine_force_cur < 0.01f) continue;
                    mainTrainsInCurrentTrain[realMainTrainCount] = train.wagon_tc[_i].mt_this_train;
                    maxSpeedAllPower = Mathf.Min(maxSpeedAllPower, train.wagon_tc[_i].mt_this_train.max_speed);
                    // A non-electric contributor starts its smoke and marks the train as
                    // containing diesel, so the fuel coroutine is started below.
                    if (!mainTrainsInCurrentTrain[realMainTrainCount].is_electric)
                    {
                        mainTrainsInCurrentTrain[realMainTrainCount].SmokeEnableDisable(true);
                        containsDieselTrain = true;
                    }
                    mainTrainsInCurrentTrain[realMainTrainCount].SetParamsForExternalPower();
                    mainTrainId = _i;
                    realMainTrainCount++;
                }
            }
		}
        
        yield return null;
        
        if (containsDieselTrain && !fuel_coroutine_running)
        {
            // The fuel coroutine is started by name, so it can later be stopped with StopCoroutine
            // by the same name.
            StartCoroutine("train_fuel_coroutine");
        }
        
        // The secondary engine sound comes from the first contributor whose electric kind differs
        // from the player train, and that match ends the loop. Otherwise the last contributor with
        // a different engine is used. For example, contributors [same, engine A, engine B] give
        // index 2; if contributor 1 differs in kind, the index is 1 at once.
        for (int i = 0; i < realMainTrainCount; i++)
        {
            if (train.is_electric != mainTrainsInCurrentTrain[i].is_electric)
            {
                soundSecondaryEngineIndex = i;
                break;
            }
            else if (train.engine != mainTrainsInCurrentTrain[i].engine)
            {
                soundSecondaryEngineIndex = i;    
            }
        }
        
        if (soundSecondaryEngineIndex != -1)
        {
            audiomanager.Switch_Main_Train_Sound_Secondary(mainTrainsInCurrentTrain[soundSecondaryEngineIndex].engine);
        }
        else
        {
            audiomanager.Stop_Main_Train_Sound_Secondary();    
        }
        yield return null;
        
        // With no contributor, the flag is reset, and the lamp below is then switched off.
        if (realMainTrainCount == 0)
        {// If there is no other powered train do not enable it
            train.all_power_status = false;
        }
        else
        {
            if (train.headlight_status)
            {
                train.TurnOnLights();
                yield return null;
            }
            // calculateAllPower_running keeps a second force loop from starting while one is still
            // active.
            if (!calculateAllPower_running) StartCoroutine(CalculateAllPower());
        }
        all_power_lamp.gameObject.SetActive(train.all_power_status);
    }
    
    private IEnumerator DisableAllPower()
    {
        soundSecondaryEngineIndex = -1;
        
        // Smoke is switched off for one diesel contributor per frame. realMainTrainCount is not
        // reset here.
        for (int _i = 0; _i < realMainTrainCount; _i++)
        {
            if (!mainTrainsInCurrentTrain[_i].is_electric) mainTrainsInCurrentTrain[_i].SmokeEnableDisable(false);
            yield return null;
        }
        
        // The fuel coroutine is stopped only for an electric player train; a non-electric one
        // keeps it running.
        if (train.is_electric && fuel_coroutine_running)
        {
            StopCoroutine("train_fuel_coroutine");
            fuel_coroutine_running = false;
        }
        
        // The external force is cleared at once. CalculateAllPower also clears it when it next
        // sees the flag off.
        train.engine_force_ext = 0;
        audiomanager.Stop_Main_Train_Sound_Secondary();
        
        if (train.headlight_status)
        {
            yield return null;
            train.TurnOnLights();
        }
        all_power_lamp.gameObject.SetActive(train.all_power_status);
    }
    
    /// <summary>
    /// The result is the sum of brake_force over the trains EnableAllPower last collected, and 0
    /// when it collected none.
    /// </summary>
    public float CalculateAllBrakePower()
    {
        float calculated_force = 0.0f;
        for (int i = 0; i < realMainTrainCount; i++)
        {
            calculated_force += mainTrainsInCurrentTrain[i].brake_force;
        }
        return calculated_force;
    }

    /// <summary>
    /// Once per physics step while all-power is on, this loop adds up each contributor's
    /// Force_Calculate_Ext result. Every contributor receives the player train's speed, force
    /// multiplier and electric power multiplier. For example, contributors returning 100 and 150
    /// set engine_force_ext to 250. The WaitForFixedUpdate is created once and reused.
    /// </summary>
    IEnumerator CalculateAllPower()
    {
        calculateAllPower_running = true;
        var waitFixed = new WaitForFixedUpdate();
        while (train.all_power_status)
        {
            float currentStreamVoltage = train.GetElectricPowerMult();
            float calculated_force = 0.0f;
            for (int i = 0; i < realMainTrainCount; i++)
            {
                calculated_force += mainTrainsInCurrentTrain[i].Force_Calculate_Ext(train.speed, train.engine_force_mult, currentStreamVoltage);
            }
            train.engine_force_ext = calculated_force;
            yield return waitFixed;
        }
        train.engine_force_ext = 0;
        calculateAllPower_running = false;
    }
    
    //points and cameras
    void switchcamera()
    {
        // The index wraps to 0 after the last camera; with cameranumber 3 the order is 0, 1, 2, 0.
        cameracur = (cameracur < (cameranumber-1))?cameracur + 1:0;
        cameracontrol.set_camera(cameracur);
    }
    /// <summary>
    /// This does the same as switchcamerapoint but skips the sediment opacity step.
    /// </summary>
    void switchcamerapointAfterLoad()
    {
        camerapointcur = (camerapointcur < (camerapointnumber-1))?(camerapointcur + 1):0;
        cameracontrol.set_camera_point(camerapointcur);
        disablefarobjects.set_update_during_camera_change();
    }
    void switchcamerapoint()
    {
        // When sediment_mode_value is 1 and the train has more than 30 wagons, the sediment
        // coroutine starts before the camera point changes.
        if (sediment_mode_value == 1 && train.Real_wagon_count > 30)
        {
            StartCoroutine(sediment.SetMaximumSubstractOpacityDuringFastMove());
        }
        camerapointcur = (camerapointcur < (camerapointnumber-1))?(camerapointcur + 1):0;
        cameracontrol.set_camera_point(camerapointcur);
        disablefarobjects.set_update_during_camera_change();
    }
    
    
    /** Shock Slider **/
    public void set_shock_info(float shockslider_value)
    {
        speed_shock_slider.value = shockslider_value;
        
        // Colours change only when shock_type differs from the cached shock_type_last. Type 0
        // resets only the text colour, so the progress image keeps its last shock colour. Values
        // other than 0, 1 and -1 leave both colours as they are.
        if (shock_type_last != train.shock_type)
        {
            shock_type_last = train.shock_type;
            switch (shock_type_last)
            {
                case 0:
                    txt_speed.color = default_text_color;
                    break;
                case 1:
                    txt_speed.color = positive_shock_color;
                    speed_shock_slider_progress_image.color = positive_shock_color;
                    break;
                case -1:
                    txt_speed.color = negative_shock_color;
                    speed_shock_slider_progress_image.color = negative_shock_color;
                    break;
            }
        }
    }
    
    
    /** Freehunt Task Logic **/
    public string get_current_time()
    {
    	return txt_time.text;
    }
    
    public bool checked_random_task_exist()
    {
        bool result = false;
        // A completeTime below -99 is treated as not completed. Slot 2 counts for any non-negative
        // type, and slot 1 only for type 0, the type the passenger generator creates.
        if (targets[2].type >= 0 && targets[2].completeTime < -99.0f)
        {
            result = true;
        }
        if (targets[1].type == 0 && targets[1].completeTime < -99.0f)
        {
            result = true;
        }
        return result;
    }
    
    
    void generate_random_passenger_task_run()
    {
        // Two tasks are generated. A last_station of -1 excludes no station other than the train's
        // current one.
        StartCoroutine(generate_random_passenger_task(2, -1));
        close_dialog_window_v2();
    }
    
    public IEnumerator generate_random_passenger_task(int number_of_tasks, int last_station)
    {
        // The task is refused if a generation is already running or the train cannot open doors.
        if (generate_random_passenger_task_running) yield break;
        
        if (!train.allow_door_open)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_use_passenger"], 1, 5, true);
            yield break;
        }
        
        generate_random_passenger_task_running = true;
        
        yield return null;
        
        for (int _i = 0; _i < number_of_tasks; _i ++)
        {
            bool task_not_generated = true;
            // With two tasks, target_num is 1 and then 2. With one task, the slot the train is not
            // heading to is replaced: slot 1 normally, slot 2 when currentTarget is 1. That slot's
            // new station must differ from the other slot's station.
            int target_num = (_i+1);
            if (number_of_tasks == 1) {
                last_station = targets[2].station;
                
                if (currentTarget == 1)
                {
                    target_num = 2;
                    last_station = targets[1].station;
                }
            }
            
            int count = 0;
            
            while (task_not_generated)
            {
                // Each rejected draw yields one frame. After 199 rejections the coroutine gives
                // up, closing the messages panel if it is open; slots already written in this run
                // keep their new tasks.
                if (++count > 199)
                {
                    if (messagesPanel.activeSelf)
                    {
                        messages();
                    }
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1, 5, true);
                    generate_random_passenger_task_running = false;
                    yield break;
                }
                
                int random_station, random_point, point_number;
                
                random_station = Random.Range(0, pathanalizer.stations.Length);
                // Unity's integer Random.Range excludes its maximum, and odd picks are made even.
                // For example, a stations row of length 12 gives Range(0, 5), a pick of 3 becomes
                // 2, and point_number comes from index 4.
                random_point = Random.Range(0, (pathanalizer.stations[random_station].Length/2) - 1);
                
                if (random_point % 2 == 1) random_point--;
                
                point_number = pathanalizer.stations[random_station][random_point*2];
                
                // An electric train rejects points with electricity below 0.5.
                if (train.is_electric)
                {
                    if (pathanalizer.get_current_point_electricity(point_number) < 0.5f)
                    {
                        yield return null;
                        continue;
                    }
                }
                
                // Stations are numbered from 1 here. The last chosen station and the train's
                // current station are rejected, so the second task never repeats the first.
                if ( random_station+1 == last_station || random_station+1 == train.station_number_cur)
                {
                	yield return null;
                    continue;
                }
                
                // A station qualifies only if the absolute value of station_border is 1 and the
                // first station_type entry is 1 or 2.
                if (Mathf.Abs(pathanalizer.station_border[point_number]) == 1)
                {
                    if (pathanalizer.station_type[point_number][0] == 1 || pathanalizer.station_type[point_number][0] == 2)
                    {
                        // The allowed length is the train length minus the larger of
                        // lengthExceeding and exeed_length_value_meters, when that is positive,
                        // and the station must be more than 2 longer. For example, length 120 with
                        // a 10-metre setting needs a station longer than 112.
                        float train_allowed_length = train.length;
                        
                        if (Mathf.Max(train.lengthExceeding, (float)exeed_length_value_meters) > 0.0f)
                        {
                            train_allowed_length -= Mathf.Max(train.lengthExceeding, (float)exeed_length_value_meters);
                        }
                        
                        if (pathanalizer.calculate_station_legth(random_station, random_point) > train_allowed_length + 2)
                        {
                            targets[target_num] = new Targets(0, random_station+1, -1, 0, 100, null, "none", -100, -100, -100, 0.0f);
                            
                            if (targets[target_num].wagons_tc != null)
                            {
                                targets[target_num].wagons_tc = null;
                                targets[target_num].wagons_tc_full = null;
                            }
                            last_station = random_station+1;
                            task_not_generated = false;
                            yield return null;
                        }
                        else
                        {
                            yield return null;
                        }
                    }
                    else
                    {
                        yield return null;
                    }
                }
                else
                {
                    yield return null;
                }
            }
        }
        
        // Only the two-task run switches the active target. It releases a reserved path, stops the
        // periodic check started by name, points currentTarget at slot 1, and empties slots 3 up
        // to freehunt_target_slots_last_index. A one-task run leaves currentTarget unchanged.
        if (number_of_tasks == 2)
        {
            if (target_path_reserved)
            {
                pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, last_train_id);
                target_path_reserved = false;
            }
            
            StopCoroutine("Check_Target_Pereodicaly");
            check_target_pereodicaly_running = false;
            
            yield return null;
            
            currentTarget = 1;
            
            pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
            signal_arrow_on_screen.Set_Train_to_Display(null);
            
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_generated"], 0, 5, true);
            
            for (int j = 3; j < freehunt_target_slots_last_index; j++)
            {
                targets[j] = new Targets(-100, -1, -1, 0, 100, null, "none", -100, -100, -100);
            }
            yield return null;
            messages();
        }
        
        generate_random_passenger_task_running = false;
    }
    
    public void generate_snow_clean_task()
    {
        // The snow-cleaning task always goes into the second-to-last slot of targets, with type
        // 11.
        targets[targets.Length - 2] = new Targets(11, -1, -1, 0, 100, null, "none", -100, -100, -100);
    }
    
    //FreeTrain type changes counter
    private int calculate_num_of_type_changes()
    {
        // The count is the number of boundaries between neighbouring wagons of different type; for
        // example, types [1,1,2,2,1] give 2. freetrain_temp must be set and must have at least one
        // wagon.
        int num_of_type_changes = 0;
        byte wagon_type = freetrain_temp.wagon_tc[0].type;
        for (int _i = 1; _i < freetrain_temp.Real_wagon_count; _i++)
        {
            if (wagon_type != freetrain_temp.wagon_tc[_i].type)
            {
                wagon_type = freetrain_temp.wagon_tc[_i].type;
                num_of_type_changes++;
            }
        }
        return num_of_type_changes;
    }
    
    /** Sorting FreeHunt Task Generate **/
    private void generate_random_sorting_task_for_current_freetrain()
    {
        StartCoroutine("generate_random_sorting_task");
        close_dialog_window_v2();
    }
    
    public IEnumerator generate_random_sorting_task()
    {
        if (generate_random_sorting_task_running) yield break;
        
        generate_random_sorting_task_running = true;
        
        // The wagons of the previous slot 1 task are recoloured. wagons_tc_full is assigned the
        // same array as wagons_tc, so both have the same length.
        if (targets[1].wagons_tc_full != null)
        {
            for (int _i = 0; _i < targets[1].wagons_tc_full.Length; _i++)
            {
                targets[1].wagons_tc[_i].set_free_to_defaultcolor();
            }
        }
        
        bool preselected_freetrain = false;
        
        // A freetrain_temp set by the caller is used directly. It is refused when all its wagons
        // share one type, unless level_with_sort_type_control is set.
        if (freetrain_temp != null)
        {
            int num_of_type_changes = calculate_num_of_type_changes();
            preselected_freetrain = true;
            if (num_of_type_changes == 0 && !level_with_sort_type_control)
            {
                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_no_need_sort"], 1, 5, true);
                generate_random_sorting_task_running = false;
                yield break;
            }
        }
        else
        {
            // Otherwise free trains are drawn at random, one per frame. A train needs more than
            // porog type changes: at first 3, and 1 after 50 draws. After 100 draws the coroutine
            // gives up and clears freetrain_temp, which is assigned to every candidate even when
            // it is rejected.
            int selected_train_number = -1, count = 0, porog = 3;
            bool freetrain_not_selected = true;
            while (freetrain_not_selected)
            {
                selected_train_number = Random.Range(0, trains.Length);
                
                if (trains[selected_train_number].name.Contains("FreeTrain"))
                {
                    freetrain_temp = trains[selected_train_number].GetComponent<FreeTrain>();
                    if (freetrain_temp.isActiveAndEnabled && calculate_num_of_type_changes() > porog)
                    {
                        freetrain_not_selected = false;
                        break;
                    }
                }
                yield return null;
                if (++count > 50)
                {
                    porog = 1;
                    if (count > 100)
                    {
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1, 5, true);
                        freetrain_temp = null;
                        generate_random_sorting_task_running = false;
                        yield break;
                    }
                }
            }
        }
        
        yield return null;
        
        string target_string = "";
        bool check_if_wagons_from_the_same_freetrain = true;
        // If any wagon's ft differs from its ftcur, target_string collects the distinct ft names,
        // each preceded by a space.
        for (int _i = 0; _i < freetrain_temp.Real_wagon_count; _i++)
        {
            if (freetrain_temp.wagon_tc[_i].ft != freetrain_temp.wagon_tc[_i].ftcur)
            {
                check_if_wagons_from_the_same_freetrain = false;
                break;
            }
        }
        
        if (!check_if_wagons_from_the_same_freetrain)
        {
            for (int _i = 0; _i < freetrain_temp.Real_wagon_count; _i++)
            {
                if (!target_string.Contains(freetrain_temp.wagon_tc[_i].ft.name))
                {
                    target_string += " " + freetrain_temp.wagon_tc[_i].ft.name;
                }
            }
        }
        
        yield return null;
        
        if (check_if_wagons_from_the_same_freetrain)
        {
            // Slot 1 gets type 2. It is linked to the free train's object when every wagon
            // matched, and otherwise it carries only the name list. Only the first
            // Real_wagon_count wagons are copied.
            targets[1] = new Targets(2, -1, -1, 0, 100, freetrain_temp.gameObject, freetrain_temp.gameObject.name, -100, -100, -100);
        }
        else
        {
            targets[1] = new Targets(2, -1, -1, 0, 100, null, target_string, -100, -100, -100);
        }
        targets[1].wagons_tc = new TrainCollisionMain[freetrain_temp.Real_wagon_count];
        Array.Copy(freetrain_temp.wagon_tc, targets[1].wagons_tc, freetrain_temp.Real_wagon_count);
        targets[1].wagons_tc_full = targets[1].wagons_tc;
        
        yield return null;
        
        // Slot 2 gets type 10 with its own copy of the same wagons.
        targets[2] = new Targets(10, -1, -1, 0, 100, null, freetrain_temp.name, -100, -100, -100);
        targets[2].wagons_tc = new TrainCollisionMain[freetrain_temp.Real_wagon_count];
        Array.Copy(freetrain_temp.wagon_tc, targets[2].wagons_tc, freetrain_temp.Real_wagon_count);
        targets[2].wagons_tc_full = targets[2].wagons_tc;
        
        yield return null;
        
        // The current target is switched in the same way as for passenger tasks: a reserved path
        // is released, the periodic check stopped, and slot 1 made current.
        if (target_path_reserved)
        {
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, last_train_id);
            target_path_reserved = false;
        }

        StopCoroutine("Check_Target_Pereodicaly");
        check_target_pereodicaly_running = false;
        
        currentTarget = 1;
        
        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
        
        set_target_to_freetrain();
        
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_generated"], 0, 5, true);
        
        yield return null;
        
        for (int _i = 3; _i < freehunt_target_slots_last_index; _i++)
        {
            targets[_i] = new Targets(-100, -1, -1, 0, 100, null, "none", -100, -100, -100);
        }
        
        yield return null;
        target_wagons_indicator.Hide();
        
        // With a caller-chosen train the minimap is called; with a randomly chosen one, messages
        // is called.
        if (preselected_freetrain)
        {
            minimap(false, false);
        }
        else
        {
            messages();
        }
        
        // Clearing freetrain_temp makes the next call pick randomly unless a caller sets it again.
        freetrain_temp = null;
        generate_random_sorting_task_running = false;
    }
    
    
    /** Task Type Selector **/
    private void ChooseCargoTaskType()
    {
        // The multistage question is asked only when free-hunt slots beyond index 3 exist. Yes
        // leads to the complex generator and no to the normal one.
        if (freehunt_target_slots_last_index > 3)
        {
            dialog_window(LocalDictionary.dictionary["multistage"], LocalDictionary.dictionary["yes"], LocalDictionary.dictionary["no"], generate_random_complex_task_for_current_freetrain, generate_random_task_for_current_freetrain, true, false);
        }
        else
        {
            generate_random_task_for_current_freetrain();
        }
        close_dialog_window_v2();
        target_wagons_indicator.Hide();
    }
    
    /** Generate Normal Cargo Task **/
    private void generate_random_task_for_current_freetrain()
    {
        // The coroutine starts only when no generation is running, but the indicator is hidden and
        // the dialog closed either way.
        if (!generate_random_task_running)
        {
            StartCoroutine(generate_random_task());
        }
        target_wagons_indicator.Hide();
        close_dialog_window();
    }
    
    private IEnumerator ShowBusyIndicator()
    {
        yield return null;
        
        // After one frame the indicator is shown only if generation is still running.
        if (!busy_indicator.enabled && generate_random_task_running)
        {
            busy_indicator_color.a = 0.5f;
            busy_indicator.enabled = true;
            busy_indicator.color = busy_indicator_color;
        }
        
        while (generate_random_task_running)
        {
            // Fill swings between 0.15 and 0.85 as 0.5 plus 0.35 times sin(timer*3), and rotation
            // is -500 degrees per unit of timer. The indicator is hidden once the flag clears.
            busy_indicator.fillAmount = 0.5f + Mathf.Sin(timer*3)*0.35f;
            busy_indicator_rect.rotation = Quaternion.Euler(0, 0, -timer*500);
            yield return null;
        }
        
        if (busy_indicator.enabled)
        {
            busy_indicator.enabled = false;
        }
    }
    
    /** Generate New Complex Task **/
    private void generate_random_complex_task_for_current_freetrain()
    {
        // The complex generator is guarded by the same flag as the normal one, so only one of the
        // two can be running at a time.
        if (!generate_random_task_running)
        {
            StartCoroutine(generate_random_complex_task());
        }
        target_wagons_indicator.Hide();
        close_dialog_window();
    }
}
