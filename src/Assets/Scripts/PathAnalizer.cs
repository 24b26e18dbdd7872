/*
 * Decides whether trains, free trains and target wagons stand inside a station path, finds station
 * borders along the track, seeds block speed limits near stations, and resets and initialises the
 * routing state. A station path is read from the stations table as a pair of point indices,
 * ordered so the lower index comes first. The main train is either range-tested against that pair
 * or checked geometrically against a trimmed part of the segment. Track walks go through
 * get_next_point, which returns both the next point and the direction to keep walking.
 * SetSpeedLimits fills speed_limit_in_block_init, and restart later copies those values back into
 * speed_limit_in_block.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;


public partial class PathAnalizer : MonoBehaviour
{
    /// <summary>
    /// Returns true only if every wagon of the target has collision_type 0 and both of its outer
    /// ends lie in the target's trimmed station segment. An empty wagons_tc array returns true.
    /// </summary>
    public bool check_wagons_of_maintrain_is_on_station(int target_number)
    {        
        if (target_number < 0)
            return false;
        // station and path are 1-based here, and the code subtracts 1 before indexing stations.
        int station = ctrl.targets[target_number].station, path = ctrl.targets[target_number].path;
        float start = ctrl.targets[target_number].start, end = ctrl.targets[target_number].end;
        if (station == -1 || path == -1)
            return false;
        int p1, p2, wagon_index;
        float len = 0, dist;
        Vector3 v1, v2, ends1, ends2, v_dir;
        // The segment does not change inside the loop, so each pass recomputes the same p1, p2 and
        // len before testing that wagon.
        for (int i1 = 0; i1 < ctrl.targets[target_number].wagons_tc.Length; i1++)
        {
            if (ctrl.targets[target_number].wagons_tc[i1].collision_type != 0)
            {
                return false;
            }
            // Each station row holds two point indices per path. For path 2 these are entries 2
            // and 3.
            p1 = stations[station - 1][(path - 1) * 2];
            p2 = stations[station - 1][(path - 1) * 2 + 1];
            // The swap puts p1 at the lower index, so start is measured from that end and end is
            // measured back from the higher one.
            if (p1 > p2)
            {
                int j = p1;
                p1 = p2;
                p2 = j;
            }
            len = Vector3.Magnitude(points[p2] - points[p1]);
            wagon_index = ctrl.targets[target_number].wagons_tc[i1].index;
            v_dir = (ctrl.targets[target_number].wagons_tc[i1].mtcur.wagon_dir[wagon_index]).normalized;
            // v1 and v2 are the wagon's outer ends: the front position pushed forward by
            // first_axis and the rear position pushed back by third_axis, both along the wagon's
            // direction.
            v1 = ctrl.targets[target_number].wagons_tc[i1].mtcur.wagon_pos[wagon_index] + v_dir * ctrl.targets[target_number].wagons_tc[i1].first_axis;
            v2 = ctrl.targets[target_number].wagons_tc[i1].mtcur.wagon_pos_2[wagon_index] - v_dir * ctrl.targets[target_number].wagons_tc[i1].third_axis;
            v_dir = (points[p2] - points[p1]).normalized;
            // start and end are percentages of the segment length. On a 100-unit segment with
            // start 10 and end 90, ends1 is 10 units from p1 and ends2 is 10 units short of p2,
            // leaving 80 units.
            ends1 = points[p1] + v_dir * len * start * 0.01f;
            ends2 = points[p2] - v_dir * len * (100 - end) * 0.01f;
            // A point lies on the segment between ends1 and ends2 exactly when its distances to
            // the two ends add up to the segment length. Adding 1 to the length gives some
            // tolerance.
            dist = Vector3.Magnitude(v1 - ends1) + Vector3.Magnitude(v1 - ends2);
            float dist2 = Vector3.Magnitude(v2 - ends1) + Vector3.Magnitude(v2 - ends2);
            len = Vector3.Magnitude(ends1 - ends2);
            // Example with the 80-unit span: an end 5 units before ends1 on the line gives 5 + 85
            // = 90, which is more than 81, so the method returns false.
            if (dist > len + 1 || dist2 > len + 1)
            {                
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Works like the main-train check but for wagons carried by a free train. Every wagon must
    /// have collision_type 1, an enabled ftcur whose speed is below 0.5, and both ends inside the
    /// trimmed segment with a tighter 0.4 tolerance.
    /// </summary>
    public bool check_wagons_is_on_station(int target_number)
    {
        if (target_number < 0)
            return false;
        //ищем номер станции  по цели
        int station = ctrl.targets[target_number].station;        
        // Uses start_checked and end_checked instead of the target's start and end.
        float start = ctrl.targets[target_number].start_checked, end = ctrl.targets[target_number].end_checked;
        int path;
        // When the target has no path, the path is taken from the first wagon's free train. This
        // reads wagons_tc[0], so that case needs at least one wagon.
        if (ctrl.targets[target_number].path == -1)
        {
            if (ctrl.targets[target_number].wagons_tc[0].collision_type == 1)
            {
                path = ctrl.targets[target_number].wagons_tc[0].ftcur.station_path_number_cur;
            }
            else
            {
                return false;
            }
        }
        else
        {
            path = ctrl.targets[target_number].path;
        }
        int p1, p2,wagon_index;
        float len = 0, dist;
        Vector3 v1, v2, ends1, ends2, v_dir;
        if (station == -1 || path == -1)
            return false;
        // Here p1 and p2 are read once before the loop. The swap inside the loop only changes them
        // on the first pass.
        p1 = stations[station - 1][(path - 1) * 2];
        p2 = stations[station - 1][(path - 1) * 2 + 1];        
        for (int i1 = 0; i1 < ctrl.targets[target_number].wagons_tc.Length; i1++)
        {
            if (ctrl.targets[target_number].wagons_tc[i1].collision_type != 1)
            {
                return false;
            }
            if (!ctrl.targets[target_number].wagons_tc[i1].ftcur.enabled)
            {
                return false;
            }
            if (ctrl.targets[target_number].wagons_tc[i1].ftcur.speed >= 0.5f)
            {
                return false;
            }
            if (p1 > p2)
            {
                int j = p1;
                p1 = p2;
                p2 = j;
            }
            len = Vector3.Magnitude(points[p2] - points[p1]);
            wagon_index = ctrl.targets[target_number].wagons_tc[i1].index;            
            v_dir = ctrl.targets[target_number].wagons_tc[i1].ftcur.wagon_dir[wagon_index].normalized;
            v1 = ctrl.targets[target_number].wagons_tc[i1].ftcur.wagon_pos[wagon_index] + v_dir * ctrl.targets[target_number].wagons_tc[i1].first_axis;
            v2 = ctrl.targets[target_number].wagons_tc[i1].ftcur.wagon_pos_2[wagon_index] - v_dir * ctrl.targets[target_number].wagons_tc[i1].third_axis;            
            v_dir = (points[p2] - points[p1]).normalized;
            ends1 = points[p1] + v_dir * len * start * 0.01f;
            ends2 = points[p2] - v_dir * len * (100 - end) * 0.01f;
            dist = Vector3.Magnitude(v1 - ends1) + Vector3.Magnitude(v1 - ends2);
            float dist2 = Vector3.Magnitude(v2 - ends1) + Vector3.Magnitude(v2 - ends2);
            len = Vector3.Magnitude(ends1 - ends2);                        
            // The 0.4 allowance is stricter than the 1 used for the main train's wagons and the
            // whole-train checks.
            if (dist > len + (0.4f) || dist2 > len + (0.4f))
            {
                return false;
            }            
        }
        return true;
    }

    /// <summary>
    /// A free train counts as standing on the given path only when it is enabled and almost stopped
    /// (speed at most 0.01). Its cur point and its sec_point entry in points_passed must both fall
    /// in the path's index range. Its first wagon's front and last wagon's rear must also lie
    /// inside the trimmed segment.
    /// </summary>
    public bool check_freetrain_is_on_station(FreeTrain freetrain, int station, int path, float start, float end)
    {
        if (station == -1 || path == -1)
        {
            return false;
        }
        if (freetrain.enabled)
        {
            if (freetrain.speed > 0.01f)
            {
                return false;
            }
            int p1, p2;
            float len, dist;
            Vector3 ends1, ends2;
            p1 = stations[station - 1][(path - 1) * 2];
            p2 = stations[station - 1][(path - 1) * 2 + 1];
            if (p1 > p2)
            {
                int j = p1;
                p1 = p2;
                p2 = j;
            }
            int cur = freetrain.cur;
            int cur_2 = freetrain.points_passed[freetrain.sec_point];
            // The index range test comes first. The cheaper distance test runs only when both
            // tracked points are already inside the path.
            if (cur >= p1 && cur <= p2 && cur_2 >= p1 && cur_2 <= p2)
            {
                // When start is below 1 and end is above 99 the trimmed segment is almost the
                // whole path, so the index test alone is enough.
                if (start < 1 && end > 99)
                {
                    return true;
                }
                len = Vector3.Magnitude(points[p2] - points[p1]);
                // v1 is the front of wagon 0 and v2 is the rear of the last real wagon, so the
                // whole consist must fit.
                Vector3 v1 = freetrain.wagon_pos[0], v2 = freetrain.wagon_pos_2[freetrain.Real_wagon_count - 1];
                ends1 = points[p1] + (points[p2] - points[p1]).normalized * len * start * 0.01f;
                ends2 = points[p2] - (points[p2] - points[p1]).normalized * len * (100 - end) * 0.01f;
                dist = Vector3.Magnitude(v1 - ends1) + Vector3.Magnitude(v1 - ends2);
                float dist2 = Vector3.Magnitude(v2 - ends1) + Vector3.Magnitude(v2 - ends2);
                len = Vector3.Magnitude(ends1 - ends2);
                if (dist < len + 1 && dist2 < len + 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else return false;
        }
        return false;
    }
    /// <summary>
    /// Same test as the free-train version but for the main train, and without any speed or enabled
    /// check.
    /// </summary>
    public bool check_train_is_on_station(int station, int path, float start, float end)
    {
        if (station == -1 || path == -1)
        {
            return false;
        }
        int p1, p2;
        float len, dist;
        Vector3 ends1, ends2;
        p1 = stations[station - 1][(path - 1) * 2];
        p2 = stations[station - 1][(path - 1) * 2 + 1];
        if (p1 > p2)
        {
            int j = p1;
            p1 = p2;
            p2 = j;
        }
        int cur = train.cur;
        int cur_2 = train.points_passed[train.sec_point];
        if (cur >= p1 && cur <= p2 && cur_2 >= p1 && cur_2 <= p2)
        {
            if (start < 1 && end > 99)
            {
                return true;
            }
            len = Vector3.Magnitude(points[p2] - points[p1]);
            Vector3 v1 = train.wagon_pos[0], v2 = train.wagon_pos_2[train.Real_wagon_count-1];
            ends1 = points[p1] + (points[p2] - points[p1]).normalized * len * start * 0.01f;
            ends2 = points[p2] - (points[p2] - points[p1]).normalized * len * (100 - end) * 0.01f;
            dist = Vector3.Magnitude(v1 - ends1) + Vector3.Magnitude(v1 - ends2);
            float dist2 = Vector3.Magnitude(v2 - ends1) + Vector3.Magnitude(v2 - ends2);
            len = Vector3.Magnitude(ends1 - ends2);
            if (dist < len + 1 && dist2 < len + 1)
            {
                return true;
            }
            else return false;
        }
        else return false;
    }

    /// <summary>
    /// Checks the main train against its current station path. It returns true if both tracked
    /// points are in the path's index range. Otherwise it returns true if both path borders are
    /// within lengthExceeding of the train, measured from pos or pos_for_reverse.
    /// </summary>
    public bool check_train_is_on_station(float lengthExceeding)
    {
        int p1, p2;
        Vector3 ends1, ends2;
        if (train.station_number_cur == -1 || train.station_path_number_cur == -1)
        {
            return false;
        }
        p1 = stations[train.station_number_cur - 1][(train.station_path_number_cur - 1) * 2];
        p2 = stations[train.station_number_cur - 1][(train.station_path_number_cur - 1) * 2 + 1];
        if (p1 > p2)
        {
            int j = p1;
            p1 = p2;
            p2 = j;
        }
        int cur = train.cur;
        int cur_2 = train.points_passed[train.sec_point];
        if (cur >= p1 && cur <= p2 && cur_2 >= p1 && cur_2 <= p2)
        {
            return true;
        }
        // A negative lengthExceeding turns off the fallback proximity check.
        if (lengthExceeding < 0)
        {
            return false;
        }

        // Squared distances are compared, which avoids square roots. With lengthExceeding 50 the
        // limit is 2500, so border distances of 40 (1600) and 45 (2025) both pass.
        var sqrMaxLengthExceeding = lengthExceeding * lengthExceeding;

        // Проверяем на то, что в зоне взаимодействия, чтобы зона взаимодействия была выше габаритов локомотива и вагонов
        var currP1Dist = UnityEngine.Mathf.Min(Vector3.SqrMagnitude(train.pos - points[p1]), Vector3.SqrMagnitude(train.pos_for_reverse - points[p1]));
        var currP2Dist = UnityEngine.Mathf.Min(Vector3.SqrMagnitude(train.pos - points[p2]), Vector3.SqrMagnitude(train.pos_for_reverse - points[p2]));
        if (currP1Dist < sqrMaxLengthExceeding && currP2Dist < sqrMaxLengthExceeding)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Treats the train's current path as the whole index range between its two border points, with
    /// both ends included. A station number of 0 or below returns false.
    /// </summary>
    public bool check_train_point_is_on_station(int train_point)
    {
        int p1, p2;
        if (train.station_number_cur <= 0)
        {
            return false;
        }
        p1 = stations[train.station_number_cur - 1][(train.station_path_number_cur - 1) * 2];
        p2 = stations[train.station_number_cur - 1][(train.station_path_number_cur - 1) * 2 + 1];
        if (p1 > p2)
        {
            int j = p1;
            p1 = p2;
            p2 = j;
        }
        if (train_point >= p1 && train_point <= p2)
        {
            return true;
        }
        else return false;
    }


    /// <summary>
    /// Same range test as the overload above, but the station and path numbers are passed in.
    /// </summary>
    public bool check_train_point_is_on_station(int train_point, int station_number_cur, int station_path_number_cur)
    {
        int p1, p2;
        if (station_number_cur <= 0)
        {
            return false;
        }
        p1 = stations[station_number_cur - 1][(station_path_number_cur - 1) * 2];
        p2 = stations[station_number_cur - 1][(station_path_number_cur - 1) * 2 + 1];
        if (p1 > p2)
        {
            int j = p1;
            p1 = p2;
            p2 = j;
        }
        if (train_point >= p1 && train_point <= p2)
        {
            return true;
        }
        else return false;
    }

    /// <summary>
    /// Walks up to searchCount points in each direction from point and returns true only if a
    /// station border is found both ways. The starting point is checked in both walks, so a border
    /// point returns true for any searchCount of 1 or more. A searchCount of 0 returns false.
    /// </summary>
    public bool check_point_is_on_station(int point, int searchCount)
    {
        bool station_prev = false, station_next = false;
        int p = point, dir = 1;
        for (int i = 0; i < searchCount; i++)
        {
            if (station_border[p] != 0)
            {
                station_prev = true;
                break;
            }
            // get_next_point can change dir, for example when the track turns back on itself, so
            // the new dir is carried into the next step.
            get_next_point(p, dir, out p, out dir);
        }
        p = point;
        dir = -1;
        for (int i = 0; i < searchCount; i++)
        {
            if (station_border[p] != 0)
            {
                station_next = true;
                break;
            }
            get_next_point(p, dir, out p, out dir);
        }
        if (station_prev && station_next)
        {
            return true;
        }
        else return false;
    }

    /// <summary>
    /// Searches up to searchCount points each way, as check_point_is_on_station does. A border with
    /// absolute value 1 supplies the station and path. Any other nonzero border only sets
    /// available_direction.
    /// </summary>
    public void get_point_station_and_path(int point, int searchCount, out int station, out int path, out int available_direction)
    {
        station = -1;
        path = -1;
        available_direction = 0;
        bool station_found_1 = false, station_found_2 = false;
        int p = point, dir = 1;
        for (int i = 0; i < searchCount; i++)
        {
            if (station_border[p] != 0)
            {
                if (Mathf.Abs(station_border[p]) == 1)
                {
                    // These outputs are zero-based, while the check methods above take 1-based
                    // station and path numbers.
                    station = station_number[p][0] - 1;
                    path = station_path_number[p][0] - 1;
                }
                else
                {
                    // A non-station border found while walking forward gives -1, and one found
                    // walking backward gives 1. If both walks find one, the backward value wins.
                    available_direction = -1;
                }
                station_found_1 = true;
                break;
            }
            get_next_point(p, dir, out p, out dir);
        }


        p = point;
        dir = -1;
        for (int i = 0; i < searchCount; i++)
        {
            if (station_border[p] != 0)
            {
                if (Mathf.Abs(station_border[p]) == 1)
                {
                    station = station_number[p][0] - 1;
                    path = station_path_number[p][0] - 1;
                }
                else
                {
                    available_direction = 1;
                }
                station_found_2 = true;
                break;
            }
            get_next_point(p, dir, out p, out dir);
        }
        // Unless both walks found a border, station and path are reset to -1. available_direction
        // keeps whatever value was set.
        if (!station_found_1 || !station_found_2)
        {
            station = -1;
            path = -1;
        }
    }

    public void set_pos_to_next_switch()
    {
        find_switch(train.train_id);
    }


    /// <summary>
    /// Spreads speed_limit to the semaphore points after and before point's semaphore. It skips
    /// points whose border value has absolute value 1 or equals -10, and points at least max_dist
    /// from start_point.
    /// </summary>
    void SetSpeedLimitsNextSemaphores(int point, int speed_limit, int iterations, int start_point, float max_dist)
    {
        int p;
        if (Mathf.Abs(station_border[semaphore_next[semaphore[point]][0]]) != 1 && station_border[semaphore_next[semaphore[point]][0]] != -10)
        {
            p = semaphore_next[semaphore[point]][0];
            if (Vector3.Distance(points[start_point], points[p]) < max_dist)
            {
                // A limit is written only where none is set (-1) or where it is lower than the
                // current one, so the strictest limit is kept. Visiting the same point twice
                // therefore changes nothing.
                if (speed_limit_in_block_init[p][0] == -1 || speed_limit_in_block_init[p][0] > speed_limit)
                {
                    speed_limit_in_block_init[p][0] = speed_limit;
                }
                // With iterations 2 the recursion goes at most three semaphores away in each
                // branch. Each level tries both neighbours, so a walk can also step back toward
                // its origin.
                if (iterations > 0)
                {
                    SetSpeedLimitsNextSemaphores(p, speed_limit, iterations - 1, start_point, max_dist);
                }
            }
        }
        if (Mathf.Abs(station_border[semaphore_prev[semaphore[point]][0]]) != 1 && station_border[semaphore_prev[semaphore[point]][0]] != -10)
        {
            p = semaphore_prev[semaphore[point]][0];
            if (Vector3.Distance(points[start_point], points[p]) < max_dist)
            {
                if (speed_limit_in_block_init[p][0] == -1 || speed_limit_in_block_init[p][0] > speed_limit)
                {
                    speed_limit_in_block_init[p][0] = speed_limit;
                }
                if (iterations > 0)
                {
                    SetSpeedLimitsNextSemaphores(p, speed_limit, iterations - 1, start_point, max_dist);
                }
            }
        }
    }

    /// <summary>
    /// A coroutine that puts the station limit on every station border point, lowers nearby
    /// semaphores to the approach limit, and then copies all initial limits into the live table.
    /// </summary>
    public System.Collections.IEnumerator SetSpeedLimits(int passenger_speed_limit, int cargo_speed_limit, int pre_passenger_speed_limit, int pre_cargo_speed_limit, bool long_init)
    {
        int p, type;        
        for (int i = 0; i < this.stations.Length; i++)
        {
            for (int j = 0; j < this.stations[i].Length; j++)
            {
                p = stations[i][j];
                if (Mathf.Abs(station_border[p]) == 1)
                {
                    type = station_type[p][0];
                    // Station type 3 selects the cargo limits. Every other type uses the passenger
                    // limits.
                    int speed_limit = type == 3 ? cargo_speed_limit : passenger_speed_limit;
                    // A limit of -1 leaves that border without any limit.
                    if (speed_limit != -1)
                    {
                        // The border itself is overwritten, unlike its neighbours, which only ever
                        // get lowered. With passenger 40 and approach 60, the border gets 40, an
                        // unset neighbour gets 60, and a neighbour already at 50 stays at 50.
                        speed_limit_in_block_init[p][0] = speed_limit;
                        // Neighbours are searched two recursion levels deep and only within 500
                        // units of the border.
                        SetSpeedLimitsNextSemaphores(p, type == 3 ? pre_cargo_speed_limit : pre_passenger_speed_limit, 2, p, 500);
                    }
                }
                // With long_init the work is spread over frames, one yield for each station point.
                if (long_init)
                {
                    yield return null;
                }
            }
        }
        // The copy runs only after every station has been processed, so speed_limit_in_block never
        // sees a half-filled state. Empty entries are skipped.
        for (int k = 0; k < speed_limit_in_block_init.Length; k++)
        {            
            if (speed_limit_in_block_init[k].Length != 0)
            {
                speed_limit_in_block[k][0] = speed_limit_in_block_init[k][0];
            }
        }
    }
    /// <summary>
    /// Returns routing and the on-screen helpers to their initial state. It clears block and path
    /// reservations, sets switchable switches to state 0, and restores speed limits from
    /// speed_limit_in_block_init.
    /// </summary>
    public void restart()
    {      
        signalarrow.ParentToWorld();
        target_wagons_indicator_full.ReParent();
        path_of_target_highlight_helper.gameObject.SetActive(false);
        target_wagons_indicator_full.Hide_wagons_indicator_full();
        sorting_hill_arrow.Set_Opacity(0.0f);
        display_target_direction.SetActive(false);
        display_target_station.transform.parent = null;        
        signalline.opacity = 0;
        last_path = -1;
        last_station = -1;
        // -1 marks a block or path entry as free, for both the active and the reserve tables.
        for (int i = 0; i < blocks.Length; i++)
        {
            blocks[i] = -1;
            blocks_reserve[i] = -1;
        }
        for (int i = 0; i < paths.Length; i++)
        {
            paths[i] = -1;
            paths_reserve[i] = -1;
        }
        for (int i = 0; i < switch_increment.Length; i++)
        {
            if (switch_switcheable[i])
            {
                switch_switch_to_state(i, 0, -1);
            }
        }
        // Only semaphore points get their limit restored, so this depends on SetSpeedLimits having
        // filled speed_limit_in_block_init.
        for (int i = 0; i < semaphore.Length; i++)
        {
            if (semaphore[i] != -1)
            {                
                speed_limit_in_block[i][0] = speed_limit_in_block_init[i][0];                
            }
        }
        target_number_cur = -1;
        target_number_last_added = -1;
        displaytarget_by_num_running = false;
        set_route_on_map_running = false;
        path_of_target_last_target = -1;
    }
    /// <summary>
    /// Gets its scene references by object name, so each named object has to exist. GameObject.Find
    /// returns null for a missing name, and the GetComponent call that follows would then throw.
    /// </summary>
    void Start()
    {
        train = GameObject.Find("train").GetComponent<MainTrain>();
        mask = LayerMask.GetMask("UI", "Ignore Raycast");
        Color color;
        // Each highlight helper gets its own tint through its material's _TintColor property. The
        // bool result of TryParseHtmlString is not checked.
        ColorUtility.TryParseHtmlString("#003AFF", out color);
        path_highlight_helper = GameObject.Find("path_highlight_helper").GetComponent<path_highlight>();
        path_highlight_helper.GetComponentInChildren<Renderer>().material.SetColor("_TintColor", color);
        path_of_target_highlight_helper = GameObject.Find("path_of_target_helper").GetComponent<path_highlight>();
        ColorUtility.TryParseHtmlString("#5C3B00", out color);
        path_of_target_highlight_helper.GetComponentInChildren<Renderer>().material.SetColor("_TintColor", color);
        path_of_repair_highlight_helper = GameObject.Find("path_of_repair_highlight_helper").GetComponent<path_highlight>();
        ColorUtility.TryParseHtmlString("#ff0000", out color);
        path_of_repair_highlight_helper.GetComponentInChildren<Renderer>().material.SetColor("_TintColor", color);
        path_route_complex_helper = GameObject.Find("path_route_helper").GetComponent<path_highlight>();
        ColorUtility.TryParseHtmlString("#059eff", out color);
        path_route_complex_helper.GetComponentInChildren<Renderer>().material.SetColor("_TintColor", color);
        camera = Camera.main;
        target_wagons_indicator_full = (GameObject.Find("target_wagons_indicator_full")).GetComponent<Target_wagons_indicator_full>();
        // Uses the start-time hide on the full wagons indicator, while restart calls
        // Hide_wagons_indicator_full.
        target_wagons_indicator_full.Hide_wagons_indicator_full_at_Start();        
    }
    /// <summary>
    /// Moves to the next switch before set_shock_at_switch_turn runs, so the shock is applied after
    /// that move.
    /// </summary>
    public void switch_detect_shift()
    {
        set_pos_to_next_switch();
        set_shock_at_switch_turn();
    }
    void FixedUpdate()
    {
        // Each physics step mirrors the state of the switch numbered switch_num into
        // switch_info[0].
        switch_info[0] = switch_state[switch_num];
    }
    /// <summary>
    /// Follows branches forward from point's semaphore to a station border. It returns the
    /// zero-based station number, the border point, and the first next point of that border's
    /// semaphore. It returns -1, with both points left at 0, when no such border is reached within
    /// two branch steps.
    /// </summary>
    public int find_station_by_route_point(int point, out int station_point_1, out int station_point_2)
    {
        station_point_1 = 0;
        station_point_2 = 0;
        // A length above 1 means the semaphore has more than one following block point, so it is
        // at a branch. Only that case is followed.
        if (semaphore_next_block_point[semaphore[point]].Length > 1)
        {
            if (switch_to_station_type_3[semaphore_switches_next[semaphore[point]][0]] == 1)
            {
                // The second branch, entry 1, is taken when the first next switch has
                // switch_to_station_type_3 set to 1.
                int p = semaphore_next[semaphore[point]][1];
                if (Mathf.Abs(station_border[p]) == 1)
                {
                    station_point_1 = p;
                    station_point_2 = semaphore_next[semaphore[p]][0];
                    return station_number[p][0] - 1;
                }                
                else
                {
                    if (semaphore_next_block_point[semaphore[p]].Length > 1)
                    {
                        // If the first branch does not land on a border but branches again, the
                        // walk takes that semaphore's second branch. From there it steps once more
                        // only if it also branches with the same switch flag.
                        p = semaphore_next[semaphore[p]][1];
                        if (semaphore_next_block_point[semaphore[p]].Length > 1 && switch_to_station_type_3[semaphore_switches_next[semaphore[p]][0]] == 1)
                        {
                            p = semaphore_next[semaphore[p]][1];
                            if (Mathf.Abs(station_border[p]) == 1)
                            {
                                station_point_1 = p;
                                station_point_2 = semaphore_next[semaphore[p]][0];
                                return station_number[p][0] - 1;
                            }
                        }
                    }
                }

            }
        }
        return -1;
    }

    /// <summary>
    /// Finds the nearest semaphore points around point. The previous one is point itself when point
    /// has a semaphore. The next one is always at least one step ahead.
    /// </summary>
    void GetSemaphorePointsAheadAndBehindPoint(int point, out int prevSemaphorePoint, out int nextSemaphorePoint)
    {
        var dir = -1;
        var p = point;
        if (semaphore[p] != -1)
        {
            // Текущая точка и есть point
            prevSemaphorePoint = p;
        }
        else
        {
            // Идём назад до первого семафора
            do
            {
                // Unlike the searchCount walks above, these loops have no step limit. They stop
                // only when they reach a point whose semaphore entry is not -1.
                get_next_point(p, dir, out p, out dir);

            } while (semaphore[p] == -1);
            prevSemaphorePoint = p;
        }
        // Идём вперёд до первого семафора
        dir = 1;
        p = point;
        // A do-while is used so the forward walk moves at least one step before testing, which
        // keeps it from returning point itself.
        do
        {
            get_next_point(p, dir, out p, out dir);
        } while (semaphore[p] == -1);
        nextSemaphorePoint = p;
    }
}
