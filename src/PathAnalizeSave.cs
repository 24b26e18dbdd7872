/*
 * Converts a hand-made track description into output files under Resources/terrain. readFile loads
 * per-point positions and links from Track/, and pathAnalizer detects switches where an open track
 * end touches another track. blockAnalizer and findnextsemaphores then derive block and semaphore
 * connectivity, the Find_* passes tag switches with role codes, and writeFile, StationProcessing
 * and BrakersProcessing write the results. MakeAll fixes the call order, because each pass reads
 * arrays filled by earlier ones. State lives in fields indexed by point, switch, block or
 * semaphore number. Most track walks step with get_next_point, which follows next/prev links and
 * flips the travel direction at switches whose state is nonzero.
 */
using UnityEngine;
using System;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Work starts in MakeAll; Start and Update are empty, so the component does nothing until a caller
/// invokes MakeAll, which needs GameObjects named "objects" and "path" in the scene.
/// </summary>
public class PathAnalizeSave : MonoBehaviour
{
    /// <summary>
    /// Largest block and path numbers seen by readFile; they stay -1 when no point has a
    /// non-negative value. blockAnalizer and writeFile use max + 1 as the block and path counts, so
    /// a track with blocks 0 to 5 yields six block records.
    /// </summary>
    int max_block = -1;
    int max_path = -1;
    /// <summary>
    /// Groups the points of one block that touches a semaphore behind station switches.
    /// Analize_For_Station_Blockers creates one per block number, and writeFile writes its block,
    /// points, entrancePoints and stationPoints in that order.
    /// </summary>
    public class StationBlocker
    {
        public int block;
        public List<int> points;
        public List<int> stationPoints;
        public List<int> entrancePoints;
        /// <summary>
        /// The lists start empty rather than null, so callers can use Add and AddRange right after
        /// construction.
        /// </summary>
        public StationBlocker()
        {
            points = new List<int>();
            stationPoints = new List<int>();
            entrancePoints = new List<int>();
        }
    }
    /// <summary>
    /// Set by MakeAll from the ObjectsGenerator. It is used both as the output file prefix and,
    /// through track_folder, to pick the input folder, so it must be set before readFile.
    /// </summary>
    string Level_name = "";
    /// <summary>
    /// The point arrays are sized by readFile from the count on the first line of path.txt and are
    /// indexed by point number.
    /// </summary>
    [HideInInspector] public Vector3[] points;
    /// <summary>
    /// prev_point and next_point hold neighbour point indices, and -10 marks a link absent in the
    /// file. pathAnalizer treats any value below -1 as an open track end and then overwrites it
    /// with a neighbour on the touching track.
    /// </summary>
    [HideInInspector] public int[] prev_point;
    [HideInInspector] public int[] next_point;
    /// <summary>
    /// Switch index of each point, or -10. Both points of a coincident pair get their own index.
    /// Checks elsewhere use either &gt; -1 or != -10; these agree because no other negative value
    /// is stored.
    /// </summary>
    int[] is_switch;
    /// <summary>
    /// Index of the coincident point on the other track, set by the first proximity match;
    /// switch_point2 takes a second match. Both start at -10.
    /// </summary>
    int[] switch_point;
    int[] switch_point2;
    /// <summary>
    /// +1 or -1 per switch: the factor applied to the travel direction when a walk crosses onto the
    /// other track. It is -1 when the two tracks are numbered in opposite orders.
    /// </summary>
    int[] switch_increment;
    int[,] switch_increment_array;
    bool[] switch_switcheable;
    /// <summary>
    /// [s,0] is the neighbour reached by going straight through switch s, and [s,1] is the point
    /// reached on the branch. Only switchable switches get values, so dead-end switches keep 0 in
    /// both.
    /// </summary>
    int[,] switch_targets;
    byte[] switch_state;
    /// <summary>
    /// Travel increment (+1 or -1) with which a train faces the switch and can choose a route.
    /// Walks treat a switch as facing when their current increment equals this value.
    /// </summary>
    int[] switch_dir;
    /// <summary>
    /// Nearest semaphore point found by walking back from a switch against its facing direction,
    /// and the increment that leads from that point toward the switch.
    /// </summary>
    int[] switch_pre_semaphore_point;
    int[] switch_pre_semaphore_point_increment;
    /// <summary>
    /// Reverse map from switch index to its point number.
    /// </summary>
    int[] switch_point_number;
    /// <summary>
    /// Whether the first point with a nonzero direction value reached along the branch has the same
    /// value as the switch point. The special-point passes overwrite it.
    /// </summary>
    bool[] switch_in_same_direction;
    /// <summary>
    /// Next facing switch reached from switch s: [s,0] going straight, [s,1] after taking the
    /// branch.
    /// </summary>
    int[,] switch_next;
    /// <summary>
    /// 1 when the cross product of the straight and branch vectors points up (positive y),
    /// otherwise 0.
    /// </summary>
    int[] switch_side;
    /// <summary>
    /// Path number of the first point beyond the branch's own path; switch_point_to_shock is the
    /// last branch point still on that path.
    /// </summary>
    int[] switch_next_path;
    int[] switch_point_to_shock;
    int[] switch_block;
    /// <summary>
    /// Role code per switch. The passes write 1 for type 3 station routes, 2 for special point 1, 3
    /// and 4 for power changes, 0, 5 and 6 for special points 2 to 4, and 7 for type 1 and 2
    /// station routes. Later passes in MakeAll overwrite earlier codes.
    /// </summary>
    byte[] switch_to_station_type_3;
    int[] path;
    /// <summary>
    /// Block number per point; -1 marks a point that findnextsemaphores turns into a semaphore.
    /// </summary>
    int[] block;
    int[] direction;
    /// <summary>
    /// A nonzero value marks a station border point. pathAnalizer rewrites nonzero values to 1 or
    /// -1, and Find_Terminal_Points sets -10 on terminal points.
    /// </summary>
    int[] station_border;
    int[] no_electricity;
    int[] special_point;
    int[] station_type;
    int[] station_side;
    int[] station_number;
    int[] station_path_number;
    /// <summary>
    /// Per block, set by blockAnalizer from how many of its paths border semaphores. writeFile
    /// writes switch and path lists only for blocks marked false.
    /// </summary>
    bool[] block_simple;
    /// <summary>
    /// Jagged per-block arrays with a fixed outer size of 10000, so block numbers must stay below
    /// 10000. blockAnalizer fills one inner array per block.
    /// </summary>
    int[][] block_switches = new int[10000][];
    int[][] block_paths = new int[10000][];
    /// <summary>
    /// Semaphore index per point, or -1; semaphore_count holds how many were numbered.
    /// </summary>
    int[] semaphore;
    int semaphore_count;
    /// <summary>
    /// Per semaphore, the semaphores reachable forward (next) and backward (prev): one entry per
    /// route, with the straight route last.
    /// </summary>
    int[][] semaphore_next = new int[10000][];
    int[][] semaphore_prev = new int[10000][];
    /// <summary>
    /// For each entry, the point one step past the reached semaphore, that is, the first point of
    /// the block behind it.
    /// </summary>
    int[][] semaphore_next_block_point = new int[10000][];
    int[][] semaphore_prev_block_point = new int[10000][];
    /// <summary>
    /// True when the walk reached the entry's semaphore with its direction flipped relative to the
    /// starting direction.
    /// </summary>
    bool[][] semaphore_increment_change_next = new bool[10000][];
    bool[][] semaphore_increment_change_prev = new bool[10000][];
    /// <summary>
    /// Switch indices of the facing switches passed on the walk, in the order met.
    /// </summary>
    int[][] semaphore_switches_next = new int[10000][];
    int[][] semaphore_switches_prev = new int[10000][];

    /// <summary>
    /// Per switch index: the station points taken from a semaphore's block-point list by
    /// Find_Switches_To_Station_Type_1_2, and a one-element array holding the first index writeFile
    /// emits. The same array object can be stored for several switches.
    /// </summary>
    int[][] switch_station_points_1 = new int[10000][];
    int[][] switch_station_points_1_start_index = new int[10000][];
    int[][] switch_station_points_2 = new int[10000][];
    int[][] switch_station_points_2_start_index = new int[10000][];
    /// <summary>
    /// One-element arrays. The first tells whether the semaphore whose points were used had more
    /// than one facing switch on that side; the second holds the station type (1 or 2) of the
    /// station reached.
    /// </summary>
    bool[][] switch_on_block_with_several_switches = new bool[10000][];
    int[][] switch_to_station_type = new int[10000][];

    /// <summary>
    /// Set for type 1 stations whose start index is 0; writeFile then writes length - 1 as the
    /// count.
    /// </summary>
    bool[] switch_before_end_station_1 = new bool[10000];

    /// <summary>
    /// Built only when side passenger stations are enabled, and then written by writeFile.
    /// </summary>
    List<StationBlocker> Blockers;

    /// <summary>
    /// Builds switch data from geometry and links in a fixed sequence. It normalises link order,
    /// finds coincident point pairs and links open ends onto the touching track. It then sets
    /// targets and direction, and finally side, branch path and station border flags. Each loop
    /// reads arrays the previous loop filled, so they must run in this order.
    /// </summary>
    private void pathAnalizer()
    {
        // Two points closer than this distance count as coincident when one of them has an open
        // end.
        float min_dist = 0.015f;
        int switch_count = 0;
        // Orients links so that neighbouring indices read forward. If prev_point[5] is 6 and
        // next_point[5] is 4, the first swap leaves prev 4 and next 6.
        for (int i = 0; i < points.Length; i++)
        {
            if (prev_point[i] == i + 1)
            {
                prev_point[i] = next_point[i];
                next_point[i] = i + 1;
            }
            if (next_point[i] == i - 1)
            {
                next_point[i] = prev_point[i];
                prev_point[i] = i - 1;
            }
        }
        // All-pairs search, quadratic in the point count.
        for (int i = 0; i < points.Length; i++)
        {
            bool i_has_error = false;
            // A link below -1 marks an open end. A pair counts only when exactly one of the two
            // points has one, so two continuous tracks passing close to each other do not form a
            // switch.
            if (prev_point[i] < -1 || next_point[i] < -1)
            {
                i_has_error = true;
            }
            for (int j = 0; j < points.Length; j++)
            {
                bool j_has_error = false;
                if (prev_point[j] < -1 || next_point[j] < -1)
                {
                    j_has_error = true;
                }
                if (j != i)
                {
                    if ((Vector3.Magnitude(points[i] - points[j]) < min_dist) && (i_has_error != j_has_error))
                    {
                        // is_switch[i] takes the counter's current value, and the counter moves on
                        // when the match fills switch_point or switch_point2. Example: open end 7
                        // within range of track point 30 gives point 7 one index, and later, at i
                        // = 30, point 30 gets the next.
                        is_switch[i] = switch_count;
                        if (switch_point[i] == -10)
                        {
                            switch_point[i] = j;
                            switch_count++;
                        }
                        else if (switch_point2[i] == -10)
                        {
                            switch_point2[i] = j;
                            switch_count++;
                        }
                    }
                }
            }
        }
        // Switch arrays get one slot more than the number of indices handed out; writeFile writes
        // every slot.
        switch_increment = new int[switch_count + 1];
        switch_switcheable = new bool[switch_count + 1];
        switch_targets = new int[switch_count + 1, 2];
        switch_state = new byte[switch_count + 1]; //0 - normal, 1 - reversed
        switch_dir = new int[switch_count + 1];
        switch_in_same_direction = new bool[switch_count + 1];
        switch_next = new int[switch_count + 1, 2];
        switch_point_number = new int[switch_count + 1];
        switch_pre_semaphore_point = new int[switch_count + 1];
        switch_pre_semaphore_point_increment = new int[switch_count + 1];
        switch_side = new int[switch_count + 1];
        switch_next_path = new int[switch_count + 1];
        switch_point_to_shock = new int[switch_count + 1];
        switch_block = new int[switch_count + 1];
        switch_to_station_type_3 = new byte[switch_count + 1]; //стрелка прокладывает путь к станции 3 типа 
        for (int i = 0; i < points.Length; i++)
        {
            if (is_switch[i] > -1) // если это стрелка
            {
                // Dead-end switch: the open-end point of a pair. It is marked not switchable, and
                // its missing link is replaced with a neighbour of the partner so walks continue
                // onto the other track.
                if ((prev_point[i] < -1) || (next_point[i] < -1)) //если это тупиковая стрелка
                {
                    switch_switcheable[is_switch[i]] = false;
                    // pp1 and pp2 lie one unit from point i toward the partner's previous and next
                    // neighbours.
                    Vector3 pp1 = Vector3.Normalize(points[prev_point[switch_point[i]]] - points[i]) + points[i];
                    Vector3 pp2 = Vector3.Normalize(points[next_point[switch_point[i]]] - points[i]) + points[i];
                    if (next_point[i] < -1)
                    {
                        // When i's existing prev neighbour lies closer to pp1, i's prev side
                        // matches the partner's prev side, so the two numberings agree: next
                        // becomes the partner's next and the increment is +1. Otherwise they run
                        // opposite, next becomes the partner's prev and the increment is -1.
                        if (Vector3.Magnitude(points[prev_point[i]] - pp1) < Vector3.Magnitude(points[prev_point[i]] - pp2))
                        {
                            switch_increment[is_switch[i]] = 1;
                            next_point[i] = next_point[switch_point[i]];
                        }
                        else
                        {
                            switch_increment[is_switch[i]] = -1;
                            next_point[i] = prev_point[switch_point[i]];
                        }
                    }
                    else
                    {
                        // Mirror case for a missing prev link, comparing i's next neighbour with
                        // the partner's next direction.
                        if (Vector3.Magnitude(points[next_point[i]] - pp2) < Vector3.Magnitude(points[next_point[i]] - pp1))
                        {
                            switch_increment[is_switch[i]] = 1;
                            prev_point[i] = prev_point[switch_point[i]];
                        }
                        else
                        {
                            switch_increment[is_switch[i]] = -1;
                            prev_point[i] = next_point[switch_point[i]];
                        }
                    }
                }
                else
                {
                    switch_switcheable[is_switch[i]] = true;
                }
            }
        }
        for (int i = 0; i < points.Length; i++)
        {
            if (is_switch[i] > -1)
            {
                switch_point_number[is_switch[i]] = i;
                // Dead-end switches get state 1 so that get_next_point applies their
                // switch_increment; switchable ones start in state 0, the straight route.
                if (switch_switcheable[is_switch[i]] == false)
                {
                    switch_state[is_switch[i]] = 1;
                }
                if (switch_switcheable[is_switch[i]] == true)
                {
                    switch_state[is_switch[i]] = 0;
                    // For a switchable point, the partner is the dead end whose filled link equals
                    // one of i's neighbours, and the partner's other neighbour becomes the branch
                    // target. Example: if the partner's prev equals i's next, the branch target is
                    // the partner's next.
                    if (prev_point[switch_point[i]] == prev_point[i])
                    {
                        switch_targets[is_switch[i], 1] = next_point[switch_point[i]];
                    }
                    if (prev_point[switch_point[i]] == next_point[i])
                    {
                        switch_targets[is_switch[i], 1] = next_point[switch_point[i]];
                    }
                    if (next_point[switch_point[i]] == prev_point[i])
                    {
                        switch_targets[is_switch[i], 1] = prev_point[switch_point[i]];
                    }
                    if (next_point[switch_point[i]] == next_point[i])
                    {
                        switch_targets[is_switch[i], 1] = prev_point[switch_point[i]];
                    }
                    // If the shared neighbour lies on i's next side, trains coming from there
                    // travel with increment -1 and go straight on to prev_point[i]. Otherwise they
                    // travel with +1 and go straight on to next_point[i].
                    if ((next_point[switch_point[i]] == next_point[i]) || (prev_point[switch_point[i]] == next_point[i]))
                    {
                        switch_dir[is_switch[i]] = -1;
                        switch_targets[is_switch[i], 0] = prev_point[i];
                    }
                    else
                    {
                        switch_targets[is_switch[i], 0] = next_point[i];
                        switch_dir[is_switch[i]] = 1;
                    }
                    // +1 when the partner shares a neighbour on the same side as i (next with
                    // next, or prev with prev), meaning both tracks are numbered the same way; -1
                    // otherwise.
                    if ((next_point[switch_point[i]] == next_point[i]) || (prev_point[switch_point[i]] == prev_point[i]))
                    {
                        switch_increment[is_switch[i]] = 1;
                    }
                    else
                    {
                        switch_increment[is_switch[i]] = -1;
                    }
                }
            }
        }
        for (int i = 0; i < points.Length; i++)
        {
            if ((is_switch[i] > -1) && (switch_switcheable[is_switch[i]] == true))
            {
                // Walks onto the branch until the first point with a nonzero direction value and
                // compares that value with the switch point's own.
                int dir = switch_dir[is_switch[i]];
                int cur = i;
                int direction_at_switch = direction[i];
                get_next_point_on_switch(cur, dir, out cur, out dir);
                while (true)
                {
                    if (direction[cur] != 0)
                    {
                        if (direction[cur] == direction_at_switch)
                        {
                            switch_in_same_direction[is_switch[i]] = true;
                        }
                        else
                        {
                            switch_in_same_direction[is_switch[i]] = false;
                        }
                        break;
                    }
                    get_next_point(cur, dir, out cur, out dir);
                }
            }
        }
        for (int i = 0; i < points.Length; i++)
        {
            if ((is_switch[i] > -1) && (switch_switcheable[is_switch[i]] == true))
            {
                // Side from the sign of the y component of the cross product of the vectors to the
                // straight and branch targets.
                Vector3 res = Vector3.Cross(points[switch_targets[is_switch[i], 0]] - points[i], points[switch_targets[is_switch[i], 1]] - points[i]);
                if (res.y > 0)
                {
                    switch_side[is_switch[i]] = 1;
                }
                else
                {
                    switch_side[is_switch[i]] = 0;
                }
                // Recomputes the side from points two steps along each route: two straight steps,
                // and the branch target plus one further step. Wherever the two results differ the
                // second is stored, so switch_side ends equal to pr_side.
                int i_next, i_next2, i_next_c;
                i_next_c = switch_dir[is_switch[i]];
                get_next_point(i, i_next_c, out i_next, out i_next_c);
                get_next_point(i_next, i_next_c, out i_next, out i_next_c);
                i_next_c = switch_dir[is_switch[i]];
                get_next_point_on_switch(i, i_next_c, out i_next2, out i_next_c);
                get_next_point(i_next2, i_next_c, out i_next2, out i_next_c);
                res = Vector3.Cross(points[i_next] - points[i], points[i_next2] - points[i]);
                int pr_side;
                if (res.y > 0)
                {
                    pr_side = 1;
                }
                else
                {
                    pr_side = 0;
                }
                if (pr_side != switch_side[is_switch[i]])
                {
                    switch_side[is_switch[i]] = pr_side;
                }
            }
        }
        for (int i = 0; i < points.Length; i++)
        {
            if (is_switch[i] > -1)
            {
                switch_block[is_switch[i]] = block[i];
                if (switch_switcheable[is_switch[i]] == true)
                {
                    int t_increment = switch_dir[is_switch[i]];
                    int t = i;
                    get_next_point_on_switch(t, t_increment, out t, out t_increment);
                    int slast = t;
                    // t starts at the branch target and slast stays fixed there. The loop advances
                    // while each next point has the target's path number, so switch_point_to_shock
                    // ends at the last branch point on that path and switch_next_path at the path
                    // of the first point after it.
                    switch_next_path[is_switch[i]] = path[t];
                    while (switch_next_path[is_switch[i]] == path[slast])
                    {
                        switch_point_to_shock[is_switch[i]] = t;
                        get_next_point(t, t_increment, out t, out t_increment);
                        switch_next_path[is_switch[i]] = path[t];
                    }
                }
            }
        }
        for (int i = 0; i < points.Length; i++)
        {
            // For each border point, checks the points two to eleven raw next_point links ahead,
            // ignoring switches. Finding another border gives 1; checking all ten without one
            // gives -1. A missing link ends the search with the value from the previous check, or
            // leaves the original value if it comes before the first check.
            if (station_border[i] != 0)
            {
                int cur = next_point[i];
                for (int j = 0; j < 10; j++)
                {
                    cur = cur < 0 ? cur : next_point[cur];
                    if (cur < 0)
                    { break; }
                    if (station_border[cur] != 0)
                    {
                        station_border[i] = 1;
                        break;
                    }
                    else
                    {
                        station_border[i] = -1;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Sets switch_dir for dead-end switches: +1 when the partner shares i's next neighbour, the
    /// opposite of the rule for switchable switches. MakeAll calls it after findnextsemaphores, so
    /// those walks see 0 for dead-end switches and never match them as facing. The station and
    /// blocker passes that run later do see these values.
    /// </summary>
    private void calc_dir_for_unswitheable_switch()
    {
        for (int i = 0; i < points.Length; i++)
        {
            if ((is_switch[i] > -1) && (switch_switcheable[is_switch[i]] == false))
            {
                if ((next_point[switch_point[i]] == next_point[i]) || (prev_point[switch_point[i]] == next_point[i]))
                {
                    switch_dir[is_switch[i]] = 1;
                }
                else
                {
                    switch_dir[is_switch[i]] = -1;
                }
            }
        }
    }
    /// <summary>
    /// For each block number, gathers the block's points into a 1000-entry buffer, so a block may
    /// hold at most 1000 points. It then decides whether the block is simple and lists its
    /// switchable switches and their path numbers.
    /// </summary>
    private void blockAnalizer()
    {
        block_simple = new bool[max_block + 2];
        // Counter per path number, allocated once before the block loop, so counts from blocks
        // processed earlier are included.
        int[] path_didnt_found_next = new int[max_path + 1];
        int[] block_points = new int[1000];

        for (int b = 0; b < max_block + 1; b++)
        {
            int block_point_count = 0;
            for (int i = 0; i < points.Length; i++)
            {
                if (block[i] == b)
                {
                    block_points[block_point_count] = i;
                    block_point_count++;
                }
            }
            List<int> paths_in_block = new List<int>();
            for (int i = 0; i < block_point_count; i++)
            {
                if (paths_in_block.Contains(path[block_points[i]]) == false)
                {
                    paths_in_block.Add(path[block_points[i]]);
                }
                // A point counts toward its path when its next or prev neighbour is a block -1
                // (semaphore) point.
                if ((next_point[block_points[i]] >= 0 && block[next_point[block_points[i]]] == -1) || (prev_point[block_points[i]] >= 0 && block[prev_point[block_points[i]]] == -1))
                {
                    path_didnt_found_next[path[block_points[i]]]++;
                }
            }
            int path_num = 0;
            foreach (int path_index in paths_in_block)
            {
                // A path counts once its counter exceeds 1. Example: paths 3 and 4 in block 0,
                // each with two such points, give path_num 2, so block 0 is not simple.
                if (path_didnt_found_next[path_index] > 1)
                {
                    path_num++;
                }
            }
            if ((path_num > 1) && (paths_in_block.Count > 1))
            {
                block_simple[b] = false;
            }
            else
            {
                block_simple[b] = true;
            }
            // Two passes over the block: the first counts switchable switches to size
            // block_switches, the second fills it. block_paths gets the distinct path numbers of
            // those switch points.
            int switch_num = 0;
            List<int> switch_paths = new List<int>();
            for (int i = 0; i < block_point_count; i++)
            {
                if ((is_switch[block_points[i]] > -1) && (switch_switcheable[is_switch[block_points[i]]] == true))
                {
                    switch_num++;
                    if (switch_paths.Contains(path[block_points[i]]) == false)
                    {
                        switch_paths.Add(path[block_points[i]]);
                    }
                }
            }
            block_switches[b] = new int[switch_num];
            switch_num = 0;
            for (int i = 0; i < block_point_count; i++)
            {
                if ((is_switch[block_points[i]] > -1) && (switch_switcheable[is_switch[block_points[i]]] == true))
                {
                    block_switches[b][switch_num] = is_switch[block_points[i]];
                    switch_num++;
                }
            }
            block_paths[b] = new int[switch_paths.Count];
            for (int i = 0; i < block_paths[b].Length; i++)
            {
                block_paths[b][i] = switch_paths[i];
            }
        }
    }
    /// <summary>
    /// Takes one step in direction increment (+1 along next_point, -1 along prev_point). The
    /// direction changes only when the point being left is a switch in nonzero state, by
    /// multiplying with its switch_increment. Switchable switches in state 0 pass straight with the
    /// direction unchanged, so branches need get_next_point_on_switch. Example: leaving a dead-end
    /// point with switch_increment -1 while travelling +1 lands on the partner track with increment
    /// -1.
    /// </summary>
    public void get_next_point(int cur, int increment, out int outcur, out int outincrement)
    {
        if (increment == 1)
        {
            outcur = next_point[cur];
        }
        else
        {
            outcur = prev_point[cur];
        }
        if (is_switch[cur] != -10)
        {
            if (switch_state[is_switch[cur]] == 0)
            {
                outincrement = increment;
            }
            else
            {
                outincrement = increment * switch_increment[is_switch[cur]];
            }
        }
        else
        {
            outincrement = increment;
        }
    }
    /// <summary>
    /// Jumps from switch point cur directly to its branch target and applies its switch_increment,
    /// whatever its state. cur must be a switch point, and only switchable ones have a branch
    /// target set.
    /// </summary>
    public void get_next_point_on_switch(int cur, int increment, out int outcur, out int outincrement)
    {
        outcur = switch_targets[is_switch[cur], 1];
        outincrement = (increment * switch_increment[is_switch[cur]]);
    }
    /// <summary>
    /// Returns the neighbour behind the travel direction; switches are not taken into account.
    /// </summary>
    public int get_prev_point(int cur, int increment)
    {
        if (increment == 1)
        {
            return (prev_point[cur]);
        }
        else
        {
            return (next_point[cur]);
        }
    }
    /// <summary>
    /// Numbers the semaphores, then for each one walks forward and backward to the next semaphores
    /// on every route. Finally it records, for each switchable switch, its next facing switches and
    /// the semaphore behind it. Any walk longer than 1000 steps returns from the whole method,
    /// leaving the remaining entries unset.
    /// </summary>
    private void findnextsemaphores()
    {
        semaphore = new int[points.Length];
        semaphore_count = 0;
        int num = 0;
        // Every block -1 point becomes a semaphore, numbered in point order.
        for (int i = 0; i < points.Length; i++)
        {
            if (block[i] == -1)
            {
                semaphore[i] = semaphore_count;
                semaphore_count++;
            }
            else
            {
                semaphore[i] = -1;
            }
        }
        for (int i = 0; i < points.Length; i++)
        {
            int increment = 1;
            int cur = i;
            int switches_count = 0;
            int switch_last_find = -1;
            int point_count = 0;
            num = 0;
            // Each direction is walked twice: a counting pass that sizes the arrays and a
            // recording pass with the same rules.
            if (semaphore[i] != -1)
            {
                num = 0;
                do
                {
                    // Walk rule shared by all four passes. A facing switch (switch_dir equal to
                    // the current increment) is counted and remembered. Reaching a semaphore while
                    // a switch is remembered ends the straight route there; the walk then jumps to
                    // that switch's branch target and continues, checking the target itself at
                    // once. Reaching a semaphore with nothing remembered ends the walk.
                    get_next_point(cur, increment, out cur, out increment);
                    if ((is_switch[cur] > -1) && (switch_dir[is_switch[cur]] == increment))
                    {
                        switches_count++;
                        switch_last_find = cur;
                    }
                    if ((semaphore[cur] != -1) && (switch_last_find != -1))
                    {
                        get_next_point_on_switch(switch_last_find, increment, out cur, out increment);
                        switch_last_find = -1;
                    }
                    if ((semaphore[cur] != -1) && (switch_last_find == -1))
                    {
                        break;
                    }
                    num++;
                }
                while (num <= 1000);
                if (num > 1000)
                {
                    return;
                }
                // One entry per facing switch passed plus one for the final semaphore; the switch
                // list has one entry per facing switch.
                semaphore_next[semaphore[i]] = new int[switches_count + 1];
                semaphore_next_block_point[semaphore[i]] = new int[switches_count + 1];
                semaphore_increment_change_next[semaphore[i]] = new bool[switches_count + 1];
                semaphore_switches_next[semaphore[i]] = new int[switches_count];

                // switch_last_find is -1 here, because the counting pass breaks only when nothing
                // is remembered.
                increment = 1;
                cur = i;
                switches_count = 0;
                num = 0;
                int block_point, block_point_increment;
                do
                {
                    get_next_point(cur, increment, out cur, out increment);
                    if ((is_switch[cur] > -1) && (switch_dir[is_switch[cur]] == increment))
                    {
                        semaphore_switches_next[semaphore[i]][switches_count] = is_switch[cur];
                        switches_count++;
                        switch_last_find = cur;
                    }
                    if ((semaphore[cur] != -1) && (switch_last_find != -1))
                    {
                        // Straight-route entry: the semaphore point, whether the direction now
                        // differs from the starting +1, and the point one step past it.
                        semaphore_next[semaphore[i]][point_count] = cur;
                        semaphore_increment_change_next[semaphore[i]][point_count] = (increment == 1) ? false : true;
                        get_next_point(cur, increment, out block_point, out block_point_increment);
                        semaphore_next_block_point[semaphore[i]][point_count] = block_point;
                        get_next_point_on_switch(switch_last_find, increment, out cur, out increment);
                        switch_last_find = -1;
                        point_count++;
                    }
                    if ((semaphore[cur] != -1) && (switch_last_find == -1))
                    {
                        semaphore_next[semaphore[i]][point_count] = cur;
                        semaphore_increment_change_next[semaphore[i]][point_count] = (increment == 1) ? false : true;
                        get_next_point(cur, increment, out block_point, out block_point_increment);
                        semaphore_next_block_point[semaphore[i]][point_count] = block_point;
                        break;
                    }
                    num++;
                }
                while (num <= 1000);
                if (num > 1000)
                {
                    return;
                }
                // The backward walks mirror the forward ones starting with increment -1; the flag
                // now records arrival with +1.
                increment = -1;
                cur = i;
                switches_count = 0;
                num = 0;
                do
                {
                    get_next_point(cur, increment, out cur, out increment);
                    if ((is_switch[cur] > -1) && (switch_dir[is_switch[cur]] == increment))
                    {
                        switches_count++;
                        switch_last_find = cur;
                    }
                    if ((semaphore[cur] != -1) && (switch_last_find != -1))
                    {
                        get_next_point_on_switch(switch_last_find, increment, out cur, out increment);
                        switch_last_find = -1;
                    }
                    if ((semaphore[cur] != -1) && (switch_last_find == -1))
                    {
                        break;
                    }
                    num++;
                }
                while (num <= 1000);
                if (num > 1000)
                {
                    return;
                }
                semaphore_prev[semaphore[i]] = new int[switches_count + 1];
                semaphore_prev_block_point[semaphore[i]] = new int[switches_count + 1];
                semaphore_increment_change_prev[semaphore[i]] = new bool[switches_count + 1];
                semaphore_switches_prev[semaphore[i]] = new int[switches_count];

                increment = -1;
                cur = i;
                switches_count = 0;
                point_count = 0;
                num = 0;
                do
                {
                    get_next_point(cur, increment, out cur, out increment);
                    if ((is_switch[cur] > -1) && (switch_dir[is_switch[cur]] == increment))
                    {
                        semaphore_switches_prev[semaphore[i]][switches_count] = is_switch[cur];
                        switches_count++;
                        switch_last_find = cur;
                    }
                    if ((semaphore[cur] != -1) && (switch_last_find != -1))
                    {
                        semaphore_prev[semaphore[i]][point_count] = cur;
                        semaphore_increment_change_prev[semaphore[i]][point_count] = (increment == -1) ? false : true;
                        get_next_point(cur, increment, out block_point, out block_point_increment);
                        semaphore_prev_block_point[semaphore[i]][point_count] = block_point;
                        get_next_point_on_switch(switch_last_find, increment, out cur, out increment);
                        switch_last_find = -1;
                        point_count++;
                    }
                    if ((semaphore[cur] != -1) && (switch_last_find == -1))
                    {
                        semaphore_prev[semaphore[i]][point_count] = cur;
                        semaphore_increment_change_prev[semaphore[i]][point_count] = (increment == -1) ? false : true;
                        get_next_point(cur, increment, out block_point, out block_point_increment);
                        semaphore_prev_block_point[semaphore[i]][point_count] = block_point;
                        break;
                    }
                    num++;
                }
                while (num <= 1000);
                if (num > 1000)
                {
                    return;
                }
            }
        }
        // For each switchable switch, finds the next facing switch straight ahead, the first
        // semaphore behind it, and the next facing switch down the branch.
        for (int i = 0; i < points.Length; i++)
        {
            if ((is_switch[i] > -1) && (switch_switcheable[is_switch[i]] == true))
            {
                int increment = switch_dir[is_switch[i]];
                int cur = i;
                //шаг туда
                num = 0;
                do
                {
                    get_next_point(cur, increment, out cur, out increment);
                    if ((is_switch[cur] > -1) && (switch_dir[is_switch[cur]] == increment))
                    {
                        switch_next[is_switch[i], 0] = cur;
                        break;
                    }
                    num++;
                }
                while (num <= 1000);
                if (num > 1000)
                {
                    return;
                }
                //шаг назад
                increment = -switch_dir[is_switch[i]];
                cur = i;
                num = 0;
                // The increment is stored negated so that, from the semaphore point, it leads back
                // toward the switch.
                do
                {
                    get_next_point(cur, increment, out cur, out increment);
                    if (semaphore[cur] != -1)
                    {
                        switch_pre_semaphore_point[is_switch[i]] = cur;
                        switch_pre_semaphore_point_increment[is_switch[i]] = -increment;
                        break;
                    }
                    num++;
                }
                while (num <= 1000);
                if (num > 1000)
                {
                    return;
                }

                increment = switch_dir[is_switch[i]];
                cur = i;
                // Branch route: jumps to the branch target first, then walks as on the straight
                // route.
                get_next_point_on_switch(cur, increment, out cur, out increment);
                num = 0;
                do
                {
                    get_next_point(cur, increment, out cur, out increment);
                    if ((is_switch[cur] > -1) && (switch_dir[is_switch[cur]] == increment))
                    {
                        switch_next[is_switch[i], 1] = cur;
                        break;
                    }
                    num++;
                }
                while (num <= 1000);
                if (num > 1000)
                {
                    return;
                }
            }
        }
    }
    // the hand-made track of a level: Track/<level>/ when the level has its own folder, else Track/ (level_1)
    private string track_folder()
    {
        // Path.GetFileName keeps only the last segment of Level_name, so a name with directories
        // still maps to a single folder under Track/.
        string folder = Path.GetFileName(Level_name) + "/";
        return Directory.Exists(Application.dataPath + "/../Track/" + folder) ? folder : "";
    }
    /// <summary>
    /// Reads path.txt. The first line gives the point count, and each following line describes one
    /// point in colon-separated fields: 1 to 3 coordinates, 4 path, 5 block, 6 direction, 7
    /// no_electricity, 8 special_point, 9 station_border, 10 to 13 station type, side, number and
    /// path number, 14 prev and an optional 15 next. Field 0 is not read, and points are taken in
    /// line order.
    /// </summary>
    private void readFile()
    {

        StreamReader stream = new StreamReader(Application.dataPath + "/../Track/" + track_folder() + "path.txt");
        string line = stream.ReadLine();
        // Every per-point array gets the count from the first line, so the number of point lines
        // must not exceed it.
        points = new Vector3[int.Parse(line)];
        prev_point = new int[int.Parse(line)];
        next_point = new int[int.Parse(line)];
        is_switch = new int[int.Parse(line)];
        switch_point = new int[int.Parse(line)];
        switch_point2 = new int[int.Parse(line)];
        path = new int[int.Parse(line)];
        block = new int[int.Parse(line)];
        direction = new int[int.Parse(line)];
        no_electricity = new int[int.Parse(line)];
        special_point = new int[int.Parse(line)];
        station_border = new int[int.Parse(line)];
        station_type = new int[int.Parse(line)];
        station_side = new int[int.Parse(line)];
        station_number = new int[int.Parse(line)];
        station_path_number = new int[int.Parse(line)];

        int i = 0;
        line = stream.ReadLine(); char[] spliter = new char[] { ':' };
        while (line != null)
        {
            string[] fields = line.Split(spliter);
            // x is negated on reading. Coordinates parse with the invariant culture, integers with
            // the current one.
            points[i].Set(-float.Parse(fields[1], CultureInfo.InvariantCulture), float.Parse(fields[2], CultureInfo.InvariantCulture), float.Parse(fields[3], CultureInfo.InvariantCulture));
            path[i] = int.Parse(fields[4]);
            block[i] = int.Parse(fields[5]);
            direction[i] = int.Parse(fields[6]);
            no_electricity[i] = int.Parse(fields[7]);
            special_point[i] = int.Parse(fields[8]);
            station_border[i] = int.Parse(fields[9]);
            station_type[i] = int.Parse(fields[10]);
            station_side[i] = int.Parse(fields[11]);
            station_number[i] = int.Parse(fields[12]);
            station_path_number[i] = int.Parse(fields[13]);
            if (block[i] > max_block)
            {
                max_block = block[i];
            }
            if (path[i] > max_path)
            {
                max_path = path[i];
            }
            prev_point[i] = int.Parse(fields[14]);
            // A missing field 15 leaves next_point at -10, which pathAnalizer treats as an open
            // end.
            if (fields.Length > 15)
            {
                next_point[i] = int.Parse(fields[15]);
            }
            else
            {
                next_point[i] = -10;
            }
            // Switch fields start at -10 here; pathAnalizer relies on this both for proximity
            // matches and for is_switch tests.
            is_switch[i] = -10;
            switch_point[i] = -10;
            switch_point2[i] = -10;
            line = stream.ReadLine();
            i++;
        }
        stream.Close();
    }
    /// <summary>
    /// Writes &lt;Level_name&gt;_path.txt in five sections: points, switches, blocks, semaphores
    /// and, with side passenger stations, station blockers. Each section begins with its count
    /// line. Floats are written with the current culture and commas replaced by dots, booleans as
    /// True or False.
    /// </summary>
    private void writeFile()
    {

        bool sidePassengerStations = GameObject.Find("path").GetComponent<PathAnalizer>().sidePassengerStations;

        string line = points.Length.ToString();
        StreamWriter stream2 = new StreamWriter(Application.dataPath + "/Resources/terrain/" + Level_name + "_path.txt");
        stream2.WriteLine(line);
        for (int i = 0; i < points.Length; i++)
        {
            line = i.ToString() + ":" + points[i].x.ToString().Replace(',', '.') + ":" + points[i].y.ToString().Replace(',', '.') + ":" + points[i].z.ToString().Replace(',', '.') + ":";
            // The point line carries the already negated x, the switch index, the semaphore index
            // and 1 - no_electricity, so a point with no_electricity 0 is written as 1. Station
            // fields follow only for border points.
            line += prev_point[i].ToString() + ":" + next_point[i].ToString() + ":" + is_switch[i].ToString() + ":" + path[i].ToString() + ":" + block[i].ToString() + ":" + semaphore[i].ToString() + ":" + (1 - no_electricity[i]).ToString() + ":" + station_border[i].ToString();
            if (station_border[i] != 0)
            {
                line += ":" + station_type[i].ToString() + ":" + station_side[i].ToString() + ":" + station_number[i].ToString() + ":" + station_path_number[i].ToString();
            }
            stream2.WriteLine(line);
        }
        // switch_increment.Length is switch_count + 1, the size of every switch array.
        line = switch_increment.Length.ToString();
        stream2.WriteLine(line);
        for (int i = 0; i < switch_increment.Length; i++)
        {
            line = i.ToString() + ":" + switch_point_number[i].ToString() + ":" + switch_increment[i].ToString() + ":" + switch_switcheable[i].ToString() + ":" + switch_state[i].ToString() + ":" + switch_in_same_direction[i].ToString() + ":" + switch_side[i].ToString() + ":";
            line += switch_targets[i, 0].ToString() + ":" + switch_targets[i, 1].ToString() + ":";
            line += switch_dir[i].ToString() + ":" + switch_next[i, 0].ToString() + ":" + switch_next[i, 1].ToString() + ":" + switch_pre_semaphore_point[i].ToString() + ":" + switch_pre_semaphore_point_increment[i].ToString() + ":" + switch_next_path[i].ToString() + ":";
            line += switch_point_to_shock[i].ToString() + ":" + switch_block[i].ToString() + ":" + switch_to_station_type_3[i].ToString();
            // Code-7 switches get extra fields: the station points from the stored start index,
            // then a count, then the station type.
            if ((sidePassengerStations == true) && (switch_to_station_type_3[i] == 7))
            {
                line += ":";
                if (switch_station_points_1[i] != null)
                {
                    for (int j = switch_station_points_1_start_index[i][0]; j < switch_station_points_1[i].Length; j++)
                    {
                        line += switch_station_points_1[i][j].ToString() + ":";
                    }
                }
                if (switch_station_points_2[i] != null)
                {
                    for (int j = switch_station_points_2_start_index[i][0]; j < switch_station_points_2[i].Length; j++)
                    {
                        line += switch_station_points_2[i][j].ToString() + ":";
                    }
                }
                if (switch_station_points_1[i] != null)
                {
                    // Count choice, for a station point list of length 4. With start index 1 it
                    // writes 1 when the semaphore had several facing switches, else 3. With start
                    // index 0 it writes 0 in that case, 3 for a type 1 switch before the station
                    // end, else 4.
                    if (switch_on_block_with_several_switches[i][0] == true)
                    {
                        line += switch_station_points_1_start_index[i][0].ToString();
                    }
                    else if (switch_before_end_station_1[i] == true)
                    {
                        line += (switch_station_points_1[i].Length - 1).ToString();
                    }
                    else
                    {
                        line += (switch_station_points_1[i].Length - switch_station_points_1_start_index[i][0]).ToString();
                    }
                }
                else
                {
                    // Switches with only a second station list write 0 as the count.
                    line += "0";
                }
                line += ":" + switch_to_station_type[i][0].ToString();
            }
            stream2.WriteLine(line);
        }
        line = (max_block + 1).ToString();
        stream2.WriteLine(line);
        line = (max_path + 1).ToString();
        stream2.WriteLine(line);
        // Block lines: simple blocks write only their switch count; the others add the switch
        // indices and the path numbers of those switches.
        for (int i = 0; i < max_block + 1; i++)
        {
            line = i.ToString() + ":" + block_simple[i].ToString();
            if (block_simple[i] == false)
            {
                line += ":" + block_switches[i].Length.ToString();
                for (int j = 0; j < block_switches[i].Length; j++)
                {
                    line += ":" + block_switches[i][j].ToString();
                }
                line += ":" + block_paths[i].Length.ToString();
                for (int j = 0; j < block_paths[i].Length; j++)
                {
                    line += ":" + block_paths[i][j].ToString();
                }
            }
            else
            {
                line += ":" + block_switches[i].Length.ToString();
            }
            stream2.WriteLine(line);
        }
        line = semaphore_count.ToString();
        stream2.WriteLine(line);
        // Semaphore line: prev count, next count, then each prev entry as point, flag and block
        // point, then the prev switch list, and the same for next. Each semaphore needs all four
        // lists, which findnextsemaphores creates for every semaphore it finishes.
        for (int i = 0; i < semaphore_count; i++)
        {
            line = i.ToString() + ":" + semaphore_prev[i].Length.ToString() + ":" + semaphore_next[i].Length.ToString();
            for (int j = 0; j < semaphore_prev[i].Length; j++)
            {
                line += ":" + semaphore_prev[i][j].ToString() + ":" + semaphore_increment_change_prev[i][j].ToString() + ":" + semaphore_prev_block_point[i][j].ToString();
            }
            for (int j = 0; j < semaphore_switches_prev[i].Length; j++)
            {
                line += ":" + semaphore_switches_prev[i][j].ToString();
            }
            for (int j = 0; j < semaphore_next[i].Length; j++)
            {
                line += ":" + semaphore_next[i][j].ToString() + ":" + semaphore_increment_change_next[i][j].ToString() + ":" + semaphore_next_block_point[i][j].ToString();
            }
            for (int j = 0; j < semaphore_switches_next[i].Length; j++)
            {
                line += ":" + semaphore_switches_next[i][j].ToString();
            }
            stream2.WriteLine(line);
        }
        // Blocker lines: block, point count and points, entrance count and entrance points, then
        // station points without a count, so they run to the end of the line.
        if (sidePassengerStations == true)
        {
            line = Blockers.Count.ToString();
            stream2.WriteLine(line);
            for (int i = 0; i < Blockers.Count; i++)
            {
                line = Blockers[i].block.ToString() + ":" + Blockers[i].points.Count.ToString();
                for (int j = 0; j < Blockers[i].points.Count; j++)
                {
                    line += ":" + Blockers[i].points[j].ToString();
                }
                line += ":" + Blockers[i].entrancePoints.Count.ToString();
                for (int j = 0; j < Blockers[i].entrancePoints.Count; j++)
                {
                    line += ":" + Blockers[i].entrancePoints[j].ToString();
                }
                for (int j = 0; j < Blockers[i].stationPoints.Count; j++)
                {
                    line += ":" + Blockers[i].stationPoints[j].ToString();
                }
                stream2.WriteLine(line);
            }
        }
        stream2.Close();
    }
    /// <summary>
    /// Reads &lt;Level_name&gt;_brakers.txt directly under Track, if present. Leading integer lines
    /// are brake point indices; the first non-integer line and the one after it are carried over.
    /// Brakes are ranked by how many others lie downhill, strong brakes are tied to the station
    /// below them, and each weaker brake gets the switch separating it from each strong brake. The
    /// result goes to Resources/terrain.
    /// </summary>
    public void BrakersProcessing()
    {
        string filename = Application.dataPath + "/../Track/" + Level_name + "_brakers.txt";
        if (!File.Exists(filename))
        {
            return;
        }
        StreamReader stream = new StreamReader(filename);
        string line = stream.ReadLine();
        string second_line = "";
        string third_line = "";
        List<int> brakes = new List<int>();
        while (line != null)
        {
            int brake_point;
            if (!(int.TryParse(line, out brake_point)))
            {
                break;
            }
            brakes.Add(brake_point);
            line = stream.ReadLine();
        }
        // If the file holds only integers, both carried lines are null; the first is written as an
        // empty line and the last likewise.
        second_line = line;
        third_line = stream.ReadLine();
        stream.Close();

        int[] distance_from_end = new int[brakes.Count];
        int might_distance = 0;
        for (int i = 0; i < brakes.Count; i++)
        {
            distance_from_end[i] = 0;
            int cur = brakes[i];
            int increment = 1;
            int next, next_increment;
            // If the next point is higher, the walk is reversed so that it starts downhill from
            // the brake.
            get_next_point(cur, increment, out next, out next_increment);
            if (points[cur].y < points[next].y)
            {
                increment = -increment;
            }
            // Counts brakes met within 100 downhill steps. Example: brakes A, B and C in a row
            // going down give 2, 1 and 0, so might_distance is 2. After the inversion below, A
            // gets 0, B 1 and C 2.
            for (int j = 0; j < 100; j++)
            {
                get_next_point(cur, increment, out cur, out increment);
                if (brakes.Contains(cur))
                {
                    distance_from_end[i]++;
                }
            }
            if (distance_from_end[i] > might_distance)
            {
                might_distance = distance_from_end[i];
            }
        }
        // Brakes with nothing downhill are the strong ones. After the inversion they are exactly
        // those with distance equal to might_distance, so station_paths has one slot per strong
        // brake.
        int num_of_strong = 0;
        for (int i = 0; i < brakes.Count; i++)
        {
            if (distance_from_end[i] == 0)
            {
                num_of_strong++;
            }
            distance_from_end[i] = might_distance - distance_from_end[i];
        }

        int[][] mightborder = new int[brakes.Count][];
        int[] brake_switch = new int[brakes.Count];
        int weak_count = 0;
        int station_num = -1;
        int[] station_paths = new int[num_of_strong];
        int strong_index = 0;
        for (int i = 0; i < brakes.Count; i++)
        {
            if (distance_from_end[i] == might_distance)
            {
                int cur = brakes[i];
                int increment = 1;
                int next, next_increment;
                get_next_point(cur, increment, out next, out next_increment);
                if (points[cur].y < points[next].y)
                {
                    increment = -increment;
                }
                // Walking 100 steps down from a strong brake, the last border point passed sets
                // that brake's station path and the station number. station_num keeps the value
                // from the last strong brake that passed one, and stays -1 if none did.
                for (int j = 0; j < 100; j++)
                {
                    if (station_border[cur] != 0)
                    {
                        station_num = station_number[cur];
                        station_paths[strong_index] = station_path_number[cur];
                    }
                    get_next_point(cur, increment, out cur, out increment);
                }
                strong_index++;
            }
            else
            {
                weak_count++;
                // A weak brake gets one mightborder value per strong brake, in the order the
                // strong brakes appear in the file.
                mightborder[i] = new int[num_of_strong];
                int strong_num = -1;
                for (int k = 0; k < brakes.Count; k++)
                {
                    if (distance_from_end[k] == might_distance)
                    {
                        strong_num++;
                        int last_switch = -1;
                        int last_switch_prev = -1;
                        int cur = brakes[k];
                        int increment = -1;
                        bool found = false;
                        int next, next_increment;
                        get_next_point(cur, increment, out next, out next_increment);
                        // This walk starts uphill from the strong brake, looking for the weak
                        // brake.
                        if (points[cur].y > points[next].y)
                        {
                            increment = -increment;
                        }
                        for (int j = 0; j < 100; j++)
                        {
                            if (cur == brakes[i] && last_switch != -1)  // with no switch between them the strong brake's path is not set from here
                            {
                                brake_switch[i] = is_switch[last_switch];
                                found = true;
                                break;
                            }
                            int prev = cur;
                            get_next_point(cur, increment, out cur, out increment);
                            // After each step, one step is taken back in the reverse direction. If
                            // that point is a switch, it becomes last_switch, and last_switch_prev
                            // becomes the point the step started from.
                            int back = cur;
                            int back_increment = -increment;
                            get_next_point(back, back_increment, out back, out back_increment);
                            if (is_switch[back] != -10)
                            {
                                last_switch = back;
                                last_switch_prev = prev;
                            }
                        }
                        // 2 when the weak brake is not reached past a switch within 100 steps; 0
                        // when the last switch was the point the step left; 1 otherwise.
                        // brake_switch keeps the switch from the last strong brake whose walk
                        // reached the weak brake.
                        mightborder[i][strong_num] = 2;
                        if (found)
                        {
                            if (last_switch == last_switch_prev)
                            {
                                mightborder[i][strong_num] = 0;
                            }
                            else
                            {
                                mightborder[i][strong_num] = 1;
                            }
                        }
                    }
                }
            }
        }
        filename = Application.dataPath + "/Resources/terrain/" + Level_name + "_brakers.txt";
        StreamWriter stream2 = new StreamWriter(filename);
        // Output: the weak brake count, then one line per weak brake (point, switch, rank,
        // mightborder values). After that come the carried non-integer line, a line with the
        // station number and the strong brakes' station paths, and the carried following line.
        line = weak_count.ToString();
        stream2.WriteLine(line);
        for (int i = 0; i < brakes.Count; i++)
        {
            if (distance_from_end[i] != might_distance)
            {
                line = brakes[i].ToString() + ":" + brake_switch[i].ToString() + ":" + distance_from_end[i].ToString();
                for (int j = 0; j < mightborder[i].Length; j++)
                {
                    line += ":" + mightborder[i][j].ToString();
                }
                stream2.WriteLine(line);
            }
        }
        stream2.WriteLine(second_line);
        second_line = station_num.ToString();
        for (int i = 0; i < station_paths.Length; i++)
        {
            second_line += ":" + station_paths[i].ToString();
        }
        stream2.WriteLine(second_line);
        stream2.WriteLine(third_line);
        stream2.Close();
    }
    /// <summary>
    /// Reads stations.txt from the track folder as lines of name:number:point. A 1-based number n
    /// maps to slots 2(n-1) and 2(n-1)+1, and the second is used when the previous line gave the
    /// same slot. Example: A:1:10, A:1:12 and A:2:20 give slots 10, 12, 20, 0 and length 4. Writes
    /// the station count, then per station its 1-based number, length and slots.
    /// </summary>
    public void StationProcessing()
    {
        StreamReader stream = new StreamReader(Application.dataPath + "/../Track/" + track_folder() + "stations.txt");
        string line = stream.ReadLine();
        // Fixed capacity of 60 stations of 50 slots each, so n must not exceed 25.
        int[][] stations = new int[60][];
        int[] station_length = new int[60];
        int station_count = 0;
        string last_name = "";
        int index;
        int last_index = -1;
        char[] spliter = new char[] { ':' };
        while (line != null)
        {
            string[] fields = line.Split(spliter);
            // A name change starts a new station, so lines of one station must be consecutive; a
            // name that reappears later starts a further station.
            if (last_name != fields[0])
            {
                station_count++;
                stations[station_count - 1] = new int[50];
            }
            index = (int.Parse(fields[1]) - 1) * 2;
            if (last_index == index)
            {
                index++;
            }
            if (int.Parse(fields[1]) * 2 > station_length[station_count - 1])
            {
                station_length[station_count - 1] = int.Parse(fields[1]) * 2;
            }
            last_index = index;
            stations[station_count - 1][index] = int.Parse(fields[2]);
            last_name = fields[0];
            line = stream.ReadLine();
        }
        stream.Close();
        StreamWriter stream2 = new StreamWriter(Application.dataPath + "/Resources/terrain/" + Level_name + "_stations.txt");
        line = station_count.ToString();
        stream2.WriteLine(line);
        for (int i = 0; i < station_count; i++)
        {
            line = (i + 1).ToString() + ":" + station_length[i].ToString();
            for (int j = 0; j < station_length[i]; j++)
            {
                line += ":" + stations[i][j].ToString();
            }
            stream2.WriteLine(line);
        }
        stream2.Close();
    }
    /// <summary>
    /// For each type 3 border point, walks backward until another border. At the first semaphore,
    /// the nearest switch behind it gets code 1 and the walk steps on; at the next switch point of
    /// any kind it takes the branch. At the following semaphore the nearest switch behind is again
    /// coded 1 and the walk stops. More than 100000 steps returns from the whole method.
    /// </summary>
    public void Find_Switches_To_Station_Type_3()
    {
        for (int i = 0; i < points.Length; i++)
        {
            if ((station_border[i] != 0) && (station_type[i] == 3))
            {
                int increment = -1;
                int cur = i;
                int stage = 0;
                int steps = 0;
                while (true)
                {
                    steps++;
                    get_next_point(cur, increment, out cur, out increment);
                    if (station_border[cur] != 0)
                    {
                        break;
                    }
                    if ((semaphore[cur] != -1) && (stage == 0))
                    {
                        int back_increment = -increment;
                        int back = cur;
                        // Searches back from the semaphore, against the travel direction, to the
                        // first switch point.
                        while (stage == 0)
                        {
                            get_next_point(back, back_increment, out back, out back_increment);
                            if (is_switch[back] != -10)
                            {
                                switch_to_station_type_3[is_switch[back]] = 1;
                                stage = 1;
                            }
                        }
                        get_next_point(cur, increment, out cur, out increment);
                    }
                    if ((stage == 1) && (is_switch[cur] != -10))
                    {
                        increment *= switch_increment[is_switch[cur]];
                        cur = switch_targets[is_switch[cur], 1];
                        stage = 2;
                    }
                    if ((semaphore[cur] != -1) && (stage == 2))
                    {
                        int back_increment = -increment;
                        int back = cur;
                        while (stage == 2)
                        {
                            get_next_point(back, back_increment, out back, out back_increment);
                            if (is_switch[back] != -10)
                            {
                                switch_to_station_type_3[is_switch[back]] = 1;
                                stage = 3;
                            }
                        }
                    }
                    if (stage == 3)
                    {
                        break;
                    }
                    if (steps > 100000)
                    {
                        return;
                    }
                }
            }
        }
    }
    /// <summary>
    /// For each border point of type 1 or 2, except terminal points (-10), walks backward (side 0)
    /// and forward (side 1) through stages 0 to 5. Switches on the route into the station get code
    /// 7 and the station point list, and type 1 stations stop after the first such switch. A walk
    /// that reaches another border stops that side. More than 100000 steps returns from the whole
    /// method.
    /// </summary>
    public void Find_Switches_To_Station_Type_1_2()
    {
        for (int i = 0; i < points.Length; i++)
        {
            for (int side = 0; side < 2; side++)
            {
                if ((station_border[i] != 0) && (station_border[i] != -10))
                {
                    if ((station_type[i] == 1) || (station_type[i] == 2))
                    {
                        int increment = -1;
                        if (side == 1)
                        {
                            increment = 1;
                        }
                        int cur = i;
                        int stage = 0;
                        int type = station_type[i];
                        int saved_cur = cur;
                        int saved_increment = increment;
                        int start_index = 0;
                        int[] station_points = new int[1];
                        int steps = 0;
                        while (true)
                        {
                            steps++;
                            get_next_point(cur, increment, out cur, out increment);
                            if (station_border[cur] != 0)
                            {
                                break;
                            }
                            // Stage 0: at the first semaphore, the nearest switch behind it gets
                            // code 7. The semaphore's block-point list in the walk direction (next
                            // for side 0, prev for side 1) becomes the station points.
                            if ((semaphore[cur] != -1) && (stage == 0))
                            {
                                int back_increment = -increment;
                                int back = cur;
                                while (stage == 0)
                                {
                                    get_next_point(back, back_increment, out back, out back_increment);
                                    if (is_switch[back] != -10)
                                    {
                                        switch_to_station_type_3[is_switch[back]] = 7;
                                        stage = 1;
                                        if (side == 0)
                                        {
                                            station_points = semaphore_next_block_point[semaphore[cur]];
                                        }
                                        else
                                        {
                                            station_points = semaphore_prev_block_point[semaphore[cur]];
                                        }
                                        switch_station_points_1[is_switch[back]] = station_points;
                                        switch_to_station_type[is_switch[back]] = new int[1];
                                        switch_to_station_type[is_switch[back]][0] = type;
                                        switch_on_block_with_several_switches[is_switch[back]] = new bool[1];
                                        switch_on_block_with_several_switches[is_switch[back]][0] = false;
                                        // Several-switches flag: set when the semaphore's switch
                                        // list on that side has more than one entry.
                                        if (side == 0)
                                        {
                                            if (semaphore_switches_next[semaphore[cur]].Length > 1)
                                            {
                                                switch_on_block_with_several_switches[is_switch[back]][0] = true;
                                            }
                                        }
                                        else if (semaphore_switches_prev[semaphore[cur]].Length > 1)
                                        {
                                            switch_on_block_with_several_switches[is_switch[back]][0] = true;
                                        }
                                        switch_station_points_1_start_index[is_switch[back]] = new int[1];
                                        int switch_found = back;
                                        back_increment = increment;
                                        // Start index: one step from the first station point in
                                        // the walk direction. Landing on a border gives 0, else 1;
                                        // writeFile skips the first station point when it is 1.
                                        back = switch_station_points_1[is_switch[back]][0];
                                        get_next_point(back, back_increment, out back, out back_increment);
                                        if (station_border[back] != 0)
                                        {
                                            switch_station_points_1_start_index[is_switch[switch_found]][0] = 0;
                                        }
                                        else
                                        {
                                            switch_station_points_1_start_index[is_switch[switch_found]][0] = 1;
                                        }
                                        start_index = switch_station_points_1_start_index[is_switch[switch_found]][0];
                                        if ((type == 1) && (switch_station_points_1_start_index[is_switch[switch_found]][0] == 0))
                                        {
                                            switch_before_end_station_1[is_switch[switch_found]] = true;
                                            stage = 5;
                                        }
                                        // Type 1 stations stop after this first switch; the extra
                                        // flag marks only those with start index 0.
                                        if (type == 1)
                                        {
                                            stage = 5;
                                        }
                                    }
                                }
                                get_next_point(cur, increment, out cur, out increment);
                            }
                            // Stage 1 (type 2): at the next facing switch, remembers the position
                            // and takes the branch.
                            if ((stage == 1) && (is_switch[cur] != -10) && (switch_dir[is_switch[cur]] == increment))
                            {
                                saved_cur = cur;
                                saved_increment = increment;
                                increment *= switch_increment[is_switch[cur]];
                                cur = switch_targets[is_switch[cur], 1];
                                stage = 2;
                            }
                            // Stage 2: at the next semaphore, searches back for a switch. A border
                            // or a switch already coded 1 ends this side; otherwise that switch
                            // gets code 7, with the same station points as its second list.
                            if ((semaphore[cur] != -1) && (stage == 2))
                            {
                                int back_increment = -increment;
                                int back = cur;
                                bool stop = false;
                                while (stage == 2)
                                {
                                    get_next_point(back, back_increment, out back, out back_increment);
                                    if (station_border[back] != 0)
                                    {
                                        stop = true;
                                        break;
                                    }
                                    if (is_switch[back] != -10)
                                    {
                                        if (switch_to_station_type_3[is_switch[back]] == 1)
                                        {
                                            stop = true;
                                            break;
                                        }
                                        switch_to_station_type_3[is_switch[back]] = 7;
                                        stage = 3;
                                        switch_to_station_type[is_switch[back]] = new int[1];
                                        switch_to_station_type[is_switch[back]][0] = type;
                                        switch_on_block_with_several_switches[is_switch[back]] = new bool[1];
                                        switch_on_block_with_several_switches[is_switch[back]][0] = false;
                                        switch_station_points_2[is_switch[back]] = station_points;
                                        switch_station_points_2_start_index[is_switch[back]] = new int[1];
                                        switch_station_points_2_start_index[is_switch[back]][0] = start_index;
                                    }
                                }
                                if (stop)
                                {
                                    break;
                                }
                            }
                            // Stages 3 and 4: returns to the remembered switch and continues
                            // straight. The next switch met trailing (switch_dir opposite to the
                            // walk) gets code 7 with first station points, unless it already has
                            // code 1.
                            if (stage == 3)
                            {
                                cur = saved_cur;
                                increment = saved_increment;
                                get_next_point(cur, increment, out cur, out increment);
                                stage = 4;
                            }
                            if ((stage == 4) && (is_switch[cur] != -10) && (switch_dir[is_switch[cur]] == -increment))
                            {
                                if (switch_to_station_type_3[is_switch[cur]] == 1)
                                {
                                    break;
                                }
                                switch_to_station_type_3[is_switch[cur]] = 7;
                                switch_station_points_1[is_switch[cur]] = station_points;
                                switch_to_station_type[is_switch[cur]] = new int[1];
                                switch_to_station_type[is_switch[cur]][0] = type;
                                switch_on_block_with_several_switches[is_switch[cur]] = new bool[1];
                                switch_on_block_with_several_switches[is_switch[cur]][0] = false;
                                switch_station_points_1_start_index[is_switch[cur]] = new int[1];
                                switch_station_points_1_start_index[is_switch[cur]][0] = start_index;
                                stage = 5;
                            }
                            if (stage == 5)
                            {
                                break;
                            }
                            if (steps > 100000)
                            {
                                return;
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Gives each switch at a point with special_point 1 code 2 and marks it same-direction. Points
    /// marked 1 must be switch points, since their is_switch value is used as an index.
    /// </summary>
    public void Find_Switches_To_Razvyazki_And_Rasshireniya()
    {
        for (int i = 0; i < points.Length; i++)
        {
            if (special_point[i] == 1)
            {
                switch_to_station_type_3[is_switch[i]] = 2;
                switch_in_same_direction[is_switch[i]] = true;
            }
        }
    }
    /// <summary>
    /// Codes switches where power changes between routes: 3 when the straight target has power
    /// (no_electricity 0) and the branch target does not, 4 for the reverse. Dead-end switches keep
    /// both targets at 0, so they compare point 0 with itself and get neither code.
    /// </summary>
    public void Find_Switches_With_Power_Change()
    {
        for (int i = 0; i < points.Length; i++)
        {
            if (is_switch[i] != -10)
            {
                if ((no_electricity[switch_targets[is_switch[i], 0]] == 0) && (no_electricity[switch_targets[is_switch[i], 1]] == 1))
                {
                    switch_to_station_type_3[is_switch[i]] = 3;
                }
                if ((no_electricity[switch_targets[is_switch[i], 0]] == 1) && (no_electricity[switch_targets[is_switch[i], 1]] == 0))
                {
                    switch_to_station_type_3[is_switch[i]] = 4;
                }
            }
        }
    }
    /// <summary>
    /// Sets codes 0, 5 and 6 and the same-direction flag for switches at special points 2, 3 and 4.
    /// It runs after the power-change pass, so these codes replace theirs; the marked points must
    /// be switch points.
    /// </summary>
    public void Find_Switches_Bots_Not_To_Turn()
    {
        for (int i = 0; i < points.Length; i++)
        {
            if (special_point[i] == 2)
            {
                switch_to_station_type_3[is_switch[i]] = 0;
                switch_in_same_direction[is_switch[i]] = false;
            }
            if (special_point[i] == 3)
            {
                switch_to_station_type_3[is_switch[i]] = 5;
                switch_in_same_direction[is_switch[i]] = true;
            }
            if (special_point[i] == 4)
            {
                switch_to_station_type_3[is_switch[i]] = 6;
                switch_in_same_direction[is_switch[i]] = true;
            }
        }
    }
    /// <summary>
    /// Marks special_point 10 points with station_border -10. Find_Switches_To_Station_Type_1_2
    /// skips them, and writeFile writes -10 followed by their station fields.
    /// </summary>
    public void Find_Terminal_Points()
    {
        for (int i = 0; i < points.Length; i++)
        {
            if (special_point[i] == 10)
            {
                station_border[i] = -10;
            }
        }
    }
    /// <summary>
    /// For each point with special_point 9, scans its block for points whose next or prev neighbour
    /// is a semaphore. From such a point it walks away from that semaphore until a border, passing
    /// facing switches with code 7; it stops at the first other facing switch or after three. A
    /// find adds the point to its block's StationBlocker.
    /// </summary>
    public void Analize_For_Station_Blockers()
    {
        Blockers = new List<StationBlocker>();
        for (int i = 0; i < points.Length; i++)
        {
            if (special_point[i] == 9)
            {
                int blocker_block = block[i];
                for (int j = 0; j < points.Length; j++)
                {
                    if (block[j] == blocker_block)
                    {
                        if (semaphore[next_point[j]] != -1)
                        {
                            int switches_found = 0;
                            int first_switch = -1;
                            bool found = false;
                            int cur = j;
                            int increment = -1;
                            // Walks backward from j, away from the semaphore ahead; the loop ends
                            // at the first border point or on a break.
                            while (station_border[cur] == 0)
                            {
                                get_next_point(cur, increment, out cur, out increment);
                                if ((is_switch[cur] > -1) && (switch_dir[is_switch[cur]] == increment))
                                {
                                    if (switch_to_station_type_3[is_switch[cur]] != 7)
                                    {
                                        break;
                                    }
                                    found = true;
                                    switches_found++;
                                    if (first_switch == -1)
                                    {
                                        first_switch = cur;
                                    }
                                    if (switches_found > 2)
                                    {
                                        break;
                                    }
                                }
                            }
                            if (found)
                            {
                                // Blockers are keyed by block number: the first find in a block
                                // creates its StationBlocker, and later finds only append their
                                // point.
                                if (Blockers.Exists(x => block[j] == x.block))
                                {
                                    int index = Blockers.FindIndex(x => block[j] == x.block);
                                    Blockers[index].points.Add(j);
                                }
                                else
                                {
                                    StationBlocker blocker = new StationBlocker();
                                    blocker.block = block[j];
                                    blocker.points.Add(j);
                                    if (switch_station_points_1[is_switch[first_switch]] != null)
                                    {
                                        blocker.stationPoints.AddRange(switch_station_points_1[is_switch[first_switch]]);
                                    }
                                    if (switch_station_points_2[is_switch[first_switch]] != null)
                                    {
                                        blocker.stationPoints.AddRange(switch_station_points_2[is_switch[first_switch]]);
                                    }
                                    // Entrance points are the prev block-point list of the
                                    // semaphore just ahead of j; the mirror case below uses the
                                    // next list of the semaphore behind.
                                    blocker.entrancePoints.AddRange(semaphore_prev_block_point[semaphore[next_point[j]]]);
                                    Blockers.Add(blocker);
                                }
                            }
                        }
                        if (semaphore[prev_point[j]] != -1)
                        {
                            int switches_found = 0;
                            int first_switch = -1;
                            bool found = false;
                            int cur = j;
                            int increment = 1;
                            while (station_border[cur] == 0)
                            {
                                get_next_point(cur, increment, out cur, out increment);
                                if ((is_switch[cur] > -1) && (switch_dir[is_switch[cur]] == increment))
                                {
                                    if (switch_to_station_type_3[is_switch[cur]] != 7)
                                    {
                                        break;
                                    }
                                    found = true;
                                    switches_found++;
                                    if (first_switch == -1)
                                    {
                                        first_switch = cur;
                                    }
                                    if (switches_found > 2)
                                    {
                                        break;
                                    }
                                }
                            }
                            if (found)
                            {
                                if (Blockers.Exists(x => block[j] == x.block))
                                {
                                    int index = Blockers.FindIndex(x => block[j] == x.block);
                                    Blockers[index].points.Add(j);
                                }
                                else
                                {
                                    StationBlocker blocker = new StationBlocker();
                                    blocker.block = block[j];
                                    blocker.points.Add(j);
                                    if (switch_station_points_1[is_switch[first_switch]] != null)
                                    {
                                        blocker.stationPoints.AddRange(switch_station_points_1[is_switch[first_switch]]);
                                    }
                                    if (switch_station_points_2[is_switch[first_switch]] != null)
                                    {
                                        blocker.stationPoints.AddRange(switch_station_points_2[is_switch[first_switch]]);
                                    }
                                    blocker.entrancePoints.AddRange(semaphore_next_block_point[semaphore[prev_point[j]]]);
                                    Blockers.Add(blocker);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Walks max_steps steps each way from every point, summing the travelled length. A step onto a
    /// missing link (-10) makes the next array access throw, so the call returns only when every
    /// such walk stays on valid points.
    /// </summary>
    public void check_for_infinite_loops(float max_dist, int max_steps)
    {
        for (int i = 0; i < points.Length; i++)
        {
            float dist = 0f;
            int cur = i;
            int increment = 1;
            for (int j = 0; j < max_steps; j++)
            {
                int prev = cur;
                get_next_point(cur, increment, out cur, out increment);
                dist += Vector3.Magnitude(points[cur] - points[prev]);
            }
            dist = 0f;
            cur = i;
            increment = -1;
            for (int j = 0; j < max_steps; j++)
            {
                int prev = cur;
                get_next_point(cur, increment, out cur, out increment);
                dist += Vector3.Magnitude(points[cur] - points[prev]);
            }
        }
    }
    /// <summary>
    /// Walks each way from every point until a semaphore, giving up after max_steps steps. Nothing
    /// is recorded, and a point that is itself a semaphore needs no steps.
    /// </summary>
    public void check_for_infinite_next_block_search(int max_steps)
    {
        for (int i = 0; i < points.Length; i++)
        {
            int cur = i;
            int increment = 1;
            int steps = 0;
            while (semaphore[cur] == -1)
            {
                get_next_point(cur, increment, out cur, out increment);
                steps++;
                if (steps > max_steps)
                {
                    break;
                }
            }
            cur = i;
            increment = -1;
            steps = 0;
            while (semaphore[cur] == -1)
            {
                get_next_point(cur, increment, out cur, out increment);
                steps++;
                if (steps > max_steps)
                {
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Runs the passes in dependency order. readFile comes first, and pathAnalizer precedes
    /// everything that reads switch data. Type 3 marking runs before the type 1 and 2 pass, which
    /// stops at code 1. The power and special-point codes also run before it, and it can overwrite
    /// them with 7. Terminal points are marked before it so they are skipped, and writeFile runs
    /// after every pass it reads.
    /// </summary>
    public void MakeAll()
    {
        Level_name = GameObject.Find("objects").GetComponent<ObjectsGenerator>().Level_name;
        readFile();
        pathAnalizer();
        blockAnalizer();
        findnextsemaphores();
        calc_dir_for_unswitheable_switch();
        Find_Switches_To_Station_Type_3();
        Find_Switches_To_Razvyazki_And_Rasshireniya();
        Find_Switches_With_Power_Change();
        Find_Switches_Bots_Not_To_Turn();
        Find_Terminal_Points();
        // The type 1 and 2 and blocker passes run only with side passenger stations, the same flag
        // writeFile reads to decide on the extra fields.
        if (GameObject.Find("path").GetComponent<PathAnalizer>().sidePassengerStations == true)
        {
            Find_Switches_To_Station_Type_1_2();
            Analize_For_Station_Blockers();
        }
        writeFile();
        StationProcessing();
        BrakersProcessing();
        check_for_infinite_loops(30f, 100);
        check_for_infinite_next_block_search(1000);
    }
    private void Start()
    {
    }
    private void Update()
    {
    }
}
