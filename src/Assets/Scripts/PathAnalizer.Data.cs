/*
 * Reads the level's track from two text resources in Awake into parallel arrays indexed by point,
 * switch, block, semaphore and station, and answers questions about them. get_next_point is the
 * single step rule; walking the path through switches, finding the next block or facing switch,
 * and MainTrain's checks all rest on it. Blocks are reserved per train id, and -1 marks a free
 * block. Target display is queued: displaytarget_by_num_queue collapses calls into one
 * displaytarget a frame later. That call hides every marker and shows the ones for the target's
 * type, and show_route_on_map draws a line from there to the next station target.
 */
using System.Collections;
using System.Globalization;
using UnityEngine;

// The level's track: path, switch, block, semaphore and station data from terrain/<level>_path and _stations
// (written by PathAnalizeSave.MakeAll), speed limits, path reservation and the target display.
public partial class PathAnalizer
{
    public static PathAnalizer PA;
    public controls ctrl;
    /// <summary>
    /// The train whose station_number_cur, station_path_number_cur, pos, cur and increment the
    /// station and switch queries read.
    /// </summary>
    public MainTrain train;
    public bool sidePassengerStations;

    public class collision_types
    {
        public readonly byte wagon = 1;
    }
    public collision_types collision_type = new collision_types();

    /// <summary>
    /// Every per-point array has the point count from the first line of the path file.
    /// </summary>
    [HideInInspector] public Vector3[] points;
    /// <summary>
    /// get_next_point takes next_point when the increment is 1 and prev_point otherwise.
    /// </summary>
    [HideInInspector] public int[] prev_point;
    [HideInInspector] public int[] next_point;
    /// <summary>
    /// The index of the switch at a point, or -1 if there is none.
    /// </summary>
    [HideInInspector] public int[] is_switch;
    [HideInInspector] public int[] points_path;
    [HideInInspector] public int[] points_block;
    [HideInInspector] public int[] semaphore;
    [HideInInspector] public float[] electricity;
    /// <summary>
    /// 0 means no station border; any other value gives the four station arrays one element, and
    /// otherwise they are empty.
    /// </summary>
    [HideInInspector] public int[] station_border;
    [HideInInspector] public int[][] station_type;
    [HideInInspector] public int[][] station_side;
    [HideInInspector] public int[][] station_number;
    [HideInInspector] public int[][] station_path_number;

    [HideInInspector] public int[] switch_point_number;
    [HideInInspector] public int[] switch_increment;
    [HideInInspector] public bool[] switch_switcheable;
    [HideInInspector] public byte[] switch_state; //0 - normal, 1 - reversed
    [HideInInspector] public bool[] switch_in_same_direction;
    [HideInInspector] public int[] switch_side;
    /// <summary>
    /// Index 1 is the point taken through a turned switch; this array and switch_next are filled
    /// only by load_path.
    /// </summary>
    [System.NonSerialized] public int[,] switch_targets;
    /// <summary>
    /// The increment from which the switch is met facing; only then does a turned switch divert.
    /// </summary>
    [HideInInspector] public int[] switch_dir;
    [System.NonSerialized] public int[,] switch_next;
    [HideInInspector] public int[] switch_pre_semaphore_point;
    [HideInInspector] public int[] switch_pre_semaphore_point_increment;
    [HideInInspector] public int[] switch_next_path;
    [HideInInspector] public int[] switch_point_to_shock;
    [HideInInspector] public int[] switch_block;
    [HideInInspector] public byte[] switch_to_station_type_3;

    [HideInInspector] public int[] blocks;          // train id in the block, -1 free
    [HideInInspector] public int[] blocks_reserve;  // train id the block is reserved for, -1 none
    [HideInInspector] public int[] paths;
    [HideInInspector] public int[] paths_reserve;

    /// <summary>
    /// For each semaphore, its points behind (prev) and ahead (next); each switches array is one
    /// shorter than its points array.
    /// </summary>
    [HideInInspector] public int[][] semaphore_prev;
    [HideInInspector] public bool[][] semaphore_increment_change_prev;
    [HideInInspector] public int[][] semaphore_prev_block_point;
    [HideInInspector] public int[][] semaphore_switches_prev;
    [HideInInspector] public int[][] semaphore_next;
    [HideInInspector] public bool[][] semaphore_increment_change_next;
    [HideInInspector] public int[][] semaphore_next_block_point;
    [HideInInspector] public int[][] semaphore_switches_next;

    /// <summary>
    /// Indexed by station number - 1, with two end points per path: path p uses entries 2(p-1) and
    /// 2(p-1)+1.
    /// </summary>
    [HideInInspector] public int[][] stations;
    [HideInInspector] public int[][] speed_limit_in_block;       // at semaphore points: [0] limit of the block behind it, -1 none
    [HideInInspector] public int[][] speed_limit_in_block_init;

    /// <summary>
    /// The facing switch found ahead by find_switch; show_switch_route and set_shock_at_switch_turn
    /// act on it.
    /// </summary>
    public int switch_num;
    public byte[] switch_info = new byte[1];
    GameObject shock_at_switch_turn;

    public Signal_Arrow signalarrow;
    public sorting_hill_arrow sorting_hill_arrow;
    public Signal_Arrow signalline;
    public GameObject display_target_direction;
    public GameObject display_target_station;
    public Vector3 target_pos_for_signal_arrow;
    path_highlight path_highlight_helper, path_of_target_highlight_helper, path_of_repair_highlight_helper, path_route_complex_helper;
    Target_wagons_indicator_full target_wagons_indicator_full;
    Camera camera;
    int mask;

    /// <summary>
    /// The last highlighted station target, so the highlight is rebuilt only when it changes.
    /// </summary>
    int last_path = -1, last_station = -1;
    int target_number_cur = -1, target_number_last_added = -1, path_of_target_last_target = -1;
    int display_type_last_added = -1;
    float display_opacity_last_added = 1f;
    bool displaytarget_queued, displaytarget_by_num_running, set_route_on_map_running;
    /// <summary>
    /// The shown opacity of the signal line is target_objects_opacity times
    /// interface_objects_opacity.
    /// </summary>
    float interface_objects_opacity = 1f, target_objects_opacity, sorting_hill_arrow_opacity;

    void Awake()
    {
        PA = this;
        ctrl = GameObject.Find("Interface Camera").GetComponent<controls>();
        string level = GameObject.Find("objects").GetComponent<ObjectsGenerator>().Level_name;
        load_path(Resources.Load<TextAsset>("terrain/" + level + "_path").text);
        load_stations(Resources.Load<TextAsset>("terrain/" + level + "_stations").text);
    }

    void OnValidate()
    {
        // In the editor, outside play, the data is reloaded on every inspector change the same way
        // as at level start.
        if (!Application.isPlaying) Awake(); // in the editor the scene holds the path: read it as the level does
    }

    static string[] split_lines(string text)
    {
        // RemoveEmptyEntries treats \r\n as one break and drops blank lines, so the counts in the
        // files refer only to non-empty lines.
        return text.Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
    }

    void load_path(string text)
    {
        string[] lines = split_lines(text);
        char[] spliter = new char[] { ':' };
        int l = 0;
        // The file holds a count line followed by that many ':'-separated lines; fields start at
        // index 1, and field 0 is never read.
        int n = int.Parse(lines[l++]);
        points = new Vector3[n];
        prev_point = new int[n];
        next_point = new int[n];
        is_switch = new int[n];
        points_path = new int[n];
        points_block = new int[n];
        semaphore = new int[n];
        electricity = new float[n];
        station_border = new int[n];
        station_type = new int[n][];
        station_side = new int[n][];
        station_number = new int[n][];
        station_path_number = new int[n][];
        speed_limit_in_block = new int[n][];
        speed_limit_in_block_init = new int[n][];
        for (int i = 0; i < n; i++)
        {
            string[] d = lines[l++].Split(spliter);
            // InvariantCulture reads '.' as the decimal point whatever the system locale is.
            points[i] = new Vector3(float.Parse(d[1], CultureInfo.InvariantCulture), float.Parse(d[2], CultureInfo.InvariantCulture), float.Parse(d[3], CultureInfo.InvariantCulture));
            prev_point[i] = int.Parse(d[4]);
            next_point[i] = int.Parse(d[5]);
            is_switch[i] = int.Parse(d[6]);
            points_path[i] = int.Parse(d[7]);
            points_block[i] = int.Parse(d[8]);
            semaphore[i] = int.Parse(d[9]);
            electricity[i] = float.Parse(d[10], CultureInfo.InvariantCulture);
            station_border[i] = int.Parse(d[11]);
            if (station_border[i] != 0)
            {
                station_type[i] = new int[] { int.Parse(d[12]) };
                station_side[i] = new int[] { int.Parse(d[13]) };
                station_number[i] = new int[] { int.Parse(d[14]) };
                station_path_number[i] = new int[] { int.Parse(d[15]) };
            }
            else
            {
                station_type[i] = station_side[i] = station_number[i] = station_path_number[i] = new int[0];
            }
            // Points with a semaphore get a one-element limit starting at -1 (no limit); passed
            // reads [0] only at such points.
            speed_limit_in_block[i] = semaphore[i] != -1 ? new int[] { -1 } : new int[0];
            speed_limit_in_block_init[i] = semaphore[i] != -1 ? new int[] { -1 } : new int[0];
        }

        n = int.Parse(lines[l++]);
        switch_point_number = new int[n];
        switch_increment = new int[n];
        switch_switcheable = new bool[n];
        switch_state = new byte[n];
        switch_in_same_direction = new bool[n];
        switch_side = new int[n];
        switch_targets = new int[n, 2];
        switch_dir = new int[n];
        switch_next = new int[n, 2];
        switch_pre_semaphore_point = new int[n];
        switch_pre_semaphore_point_increment = new int[n];
        switch_next_path = new int[n];
        switch_point_to_shock = new int[n];
        switch_block = new int[n];
        switch_to_station_type_3 = new byte[n];
        for (int i = 0; i < n; i++)
        {
            string[] d = lines[l++].Split(spliter);
            switch_point_number[i] = int.Parse(d[1]);
            switch_increment[i] = int.Parse(d[2]);
            switch_switcheable[i] = bool.Parse(d[3]);
            switch_state[i] = byte.Parse(d[4]);
            switch_in_same_direction[i] = bool.Parse(d[5]);
            switch_side[i] = int.Parse(d[6]);
            switch_targets[i, 0] = int.Parse(d[7]);
            switch_targets[i, 1] = int.Parse(d[8]);
            switch_dir[i] = int.Parse(d[9]);
            switch_next[i, 0] = int.Parse(d[10]);
            switch_next[i, 1] = int.Parse(d[11]);
            switch_pre_semaphore_point[i] = int.Parse(d[12]);
            switch_pre_semaphore_point_increment[i] = int.Parse(d[13]);
            switch_next_path[i] = int.Parse(d[14]);
            switch_point_to_shock[i] = int.Parse(d[15]);
            switch_block[i] = int.Parse(d[16]);
            switch_to_station_type_3[i] = byte.Parse(d[17]);
        }

        // Blocks and paths start free and unreserved (-1); the n lines after the path count are
        // skipped, not read.
        n = int.Parse(lines[l++]);
        blocks = new int[n];
        blocks_reserve = new int[n];
        int path_count = int.Parse(lines[l++]);
        paths = new int[path_count];
        paths_reserve = new int[path_count];
        for (int i = 0; i < n; i++)
        {
            blocks[i] = -1;
            blocks_reserve[i] = -1;
        }
        for (int i = 0; i < path_count; i++)
        {
            paths[i] = -1;
            paths_reserve[i] = -1;
        }
        l += n;

        // Fields 1 and 2 give the point counts behind and ahead, and the fields from 3 onward are
        // read in order by read_semaphore_side.
        n = int.Parse(lines[l++]);
        semaphore_prev = new int[n][];
        semaphore_increment_change_prev = new bool[n][];
        semaphore_prev_block_point = new int[n][];
        semaphore_switches_prev = new int[n][];
        semaphore_next = new int[n][];
        semaphore_increment_change_next = new bool[n][];
        semaphore_next_block_point = new int[n][];
        semaphore_switches_next = new int[n][];
        for (int i = 0; i < n; i++)
        {
            string[] d = lines[l++].Split(spliter);
            int k = 3;
            read_semaphore_side(d, int.Parse(d[1]), ref k, out semaphore_prev[i], out semaphore_increment_change_prev[i], out semaphore_prev_block_point[i], out semaphore_switches_prev[i]);
            read_semaphore_side(d, int.Parse(d[2]), ref k, out semaphore_next[i], out semaphore_increment_change_next[i], out semaphore_next_block_point[i], out semaphore_switches_next[i]);
        }
    }

    /// <summary>
    /// Reads three fields per point, then count - 1 switch fields, and leaves k after them for the
    /// next side. Example: count 2 with k 3 reads fields 3..8 and 9, ending at k 10. A count of 0
    /// throws, because the switches array would have length -1.
    /// </summary>
    static void read_semaphore_side(string[] d, int count, ref int k, out int[] sem_points, out bool[] increment_change, out int[] block_points, out int[] switches)
    {
        sem_points = new int[count];
        increment_change = new bool[count];
        block_points = new int[count];
        switches = new int[count - 1];
        for (int j = 0; j < count; j++)
        {
            sem_points[j] = int.Parse(d[k++]);
            increment_change[j] = bool.Parse(d[k++]);
            block_points[j] = int.Parse(d[k++]);
        }
        for (int j = 0; j < count - 1; j++)
        {
            switches[j] = int.Parse(d[k++]);
        }
    }

    /// <summary>
    /// The first line is the station count; on line i + 1, field 1 is the number of entries, which
    /// start at field 2.
    /// </summary>
    void load_stations(string text)
    {
        string[] lines = split_lines(text);
        stations = new int[int.Parse(lines[0])][];
        for (int i = 0; i < stations.Length; i++)
        {
            string[] d = lines[i + 1].Split(':');
            stations[i] = new int[int.Parse(d[1])];
            for (int j = 0; j < stations[i].Length; j++)
            {
                stations[i][j] = int.Parse(d[j + 2]);
            }
        }
    }

    public void get_next_point(int cur, int increment, out int outcur, out int outincrement)
    {
        int s = is_switch[cur];
        // A switchable switch in state 1, met from its switch_dir, sends the train to
        // switch_targets[s,1] and multiplies the increment by switch_increment; for example 1 × -1
        // turns the direction round.
        if (s > -1 && switch_switcheable[s] && switch_state[s] == 1 && increment == switch_dir[s])
        {
            outcur = switch_targets[s, 1];
            outincrement = increment * switch_increment[s];
            return;
        }
        outcur = increment == 1 ? next_point[cur] : prev_point[cur];
        // A non-switchable switch always applies switch_increment; a switchable one in normal
        // state keeps the increment.
        outincrement = (s > -1 && !switch_switcheable[s]) ? increment * switch_increment[s] : increment;
    }

    public int get_next_point(int cur, int increment)
    {
        int outcur, outincrement;
        get_next_point(cur, increment, out outcur, out outincrement);
        return outcur;
    }

    // first point of the next block in the direction
    public int get_next_block_point(int point, int increment)
    {
        // Steps until it reaches a semaphore point, for at most 1001 steps, then takes one more
        // step, so the result is the point just past that semaphore.
        int p = point, inc = increment, num = 0;
        do
        {
            get_next_point(p, inc, out p, out inc);
            num++;
        }
        while (semaphore[p] == -1 && num <= 1000);
        get_next_point(p, inc, out p, out inc);
        return p;
    }

    public float get_current_point_electricity(int point)
    {
        return electricity[point];
    }

    void get_station_path_points(int station, int path, out int p1, out int p2)
    {
        p1 = stations[station - 1][(path - 1) * 2];
        p2 = stations[station - 1][(path - 1) * 2 + 1];
    }

    /// <summary>
    /// Converts 0-based indices to the 1-based numbers used by get_station_path_points, then sums
    /// the distances between consecutive point numbers between the two ends. Example: ends 12 and
    /// 10 add 10→11 and 11→12.
    /// </summary>
    public float calculate_station_legth(int station_index, int path_index)
    {
        int p1, p2;
        get_station_path_points(station_index + 1, path_index + 1, out p1, out p2);
        float len = 0;
        for (int i = Mathf.Min(p1, p2); i < Mathf.Max(p1, p2); i++)
        {
            len += Vector3.Distance(points[i], points[i + 1]);
        }
        return len;
    }

    public bool check_train_is_on_station()
    {
        return check_train_is_on_station(-1f);
    }

    public bool check_train_is_near_right_station(int station, int path)
    {
        // A path of -1 matches any path; the station number must be positive.
        return train.station_number_cur > 0 && train.station_number_cur == station && (path == -1 || train.station_path_number_cur == path);
    }

    public int get_maintrain_station_type()
    {
        if (train.station_number_cur <= 0 || train.station_path_number_cur <= 0)
        {
            return -1;
        }
        int p1, p2;
        get_station_path_points(train.station_number_cur, train.station_path_number_cur, out p1, out p2);
        // Reads station_type at p1, which is non-empty only when p1 has a station border.
        return station_type[p1][0];
    }

    public bool isHumpYard(int station_index, int path_index)
    {
        // Only the station number matters: path_index is not used.
        return braker.BR != null && braker.BR.station == station_index + 1;
    }

    // the end of the main train's station path farther from the train
    public int find_far_station_point()
    {
        int p1, p2;
        get_station_path_points(train.station_number_cur, train.station_path_number_cur, out p1, out p2);
        return Vector3.Distance(train.pos, points[p1]) > Vector3.Distance(train.pos, points[p2]) ? p1 : p2;
    }

    public int get_station_path_block(int station, int path)
    {
        if (station <= 0 || path <= 0)
        {
            return -1;
        }
        int p1, p2;
        get_station_path_points(station, path, out p1, out p2);
        // The block is that of the point just after the lower end point.
        return points_block[Mathf.Min(p1, p2) + 1];
    }

    public bool reserve_station_path(int station, int path, int train_id)
    {
        int b = get_station_path_block(station, path);
        // Refused when there is no block, or when the block is reserved for or occupied by another
        // train; the same id may reserve again.
        if (b == -1 || (blocks_reserve[b] != -1 && blocks_reserve[b] != train_id) || (blocks[b] != -1 && blocks[b] != train_id))
        {
            return false;
        }
        blocks_reserve[b] = train_id;
        return true;
    }

    public bool check_reserve_station_path(int station, int path, int train_id)
    {
        int b = get_station_path_block(station, path);
        return b != -1 && blocks_reserve[b] == train_id;
    }

    public void dereserve_station_path(int station, int path, int train_id)
    {
        int b = get_station_path_block(station, path);
        // Removes only this train's own reservation.
        if (b != -1 && blocks_reserve[b] == train_id)
        {
            blocks_reserve[b] = -1;
        }
    }

    // the next switch ahead of the train that it meets from the facing side
    public void find_switch(int train_id)
    {
        int p = train.cur, inc = train.increment;
        for (int num = 0; num <= 1000; num++)
        {
            get_next_point(p, inc, out p, out inc);
            int s = is_switch[p];
            // The switch must be switchable and met facing (switch_dir equal to the increment). If
            // none is found within 1001 steps, switch_num keeps its old value.
            if (s > -1 && switch_switcheable[s] && switch_dir[s] == inc)
            {
                switch_num = s;
                show_switch_route();
                return;
            }
        }
    }

    void show_switch_route()
    {
        // Highlights from the switch point to the next point along switch_dir, which depends on
        // the switch state through get_next_point.
        int p = switch_point_number[switch_num], q, inc;
        get_next_point(p, switch_dir[switch_num], out q, out inc);
        set_highlight(path_highlight_helper, points[p], points[q]);
    }

    public bool switch_switch_to_state(int switch_index, int state, int train_id)
    {
        // A train_id of -1 skips the occupancy check; otherwise the switch cannot be turned while
        // its block holds another train.
        if (train_id != -1 && blocks[switch_block[switch_index]] != -1 && blocks[switch_block[switch_index]] != train_id)
        {
            return false;
        }
        switch_state[switch_index] = (byte)state;
        // Only the switch currently shown refreshes its highlight and shock zone.
        if (switch_index == switch_num)
        {
            show_switch_route();
            set_shock_at_switch_turn();
        }
        return true;
    }

    // a shock zone at the end of the turn of the next switch while it is turned
    public void set_shock_at_switch_turn()
    {
        if (ElectricShockGenerator.instance == null)
        {
            return;
        }
        if (shock_at_switch_turn == null)
        {
            shock_at_switch_turn = Instantiate(ElectricShockGenerator.instance.obj);
        }
        int p = switch_point_to_shock[switch_num];
        shock_at_switch_turn.transform.position = points[p];
        // The shock zone is shown only while the switch is turned and the point's electricity is
        // above 0.5.
        shock_at_switch_turn.SetActive(switch_state[switch_num] == 1 && electricity[p] > 0.5f);
    }

    void set_highlight(path_highlight helper, Vector3 from, Vector3 to)
    {
        helper.gameObject.SetActive(true);
        helper.transform.position = (from + to) * 0.5f;
        // Rotating is skipped for equal points, since LookRotation of a zero vector gives no
        // direction.
        if (from != to)
        {
            helper.transform.rotation = Quaternion.LookRotation(to - from);
        }
        helper.transform.localScale = new Vector3(1f, 1f, Vector3.Distance(from, to));
    }

    public void set_interface_objects_opacity(float opacity)
    {
        interface_objects_opacity = opacity;
        signalline.opacity = target_objects_opacity * opacity;
        sorting_hill_arrow.Set_Opacity(sorting_hill_arrow_opacity * opacity);
    }

    // several calls in one frame show only the last target
    public void displaytarget_by_num_queue(int type, int target_number, float opacity = 1f)
    {
        display_type_last_added = type;
        target_number_last_added = target_number;
        display_opacity_last_added = opacity;
        displaytarget_queued = true;
        if (!displaytarget_by_num_running)
        {
            StartCoroutine(displaytarget_by_num());
        }
    }

    IEnumerator displaytarget_by_num()
    {
        displaytarget_by_num_running = true;
        while (displaytarget_queued)
        {
            // If another call arrives during the frame wait, the loop runs again. Three calls in
            // one frame lead to a single displaytarget with the last arguments.
            displaytarget_queued = false;
            yield return null;
            displaytarget(display_type_last_added, target_number_last_added, display_opacity_last_added);
        }
        displaytarget_by_num_running = false;
    }

    void displaytarget(int type, int target_number, float opacity)
    {
        target_number_cur = target_number;
        // Every marker is hidden first; the branch for the type then shows only its own markers
        // and sets the opacities.
        path_of_target_highlight_helper.gameObject.SetActive(false);
        path_of_repair_highlight_helper.gameObject.SetActive(false);
        display_target_direction.SetActive(false);
        display_target_station.SetActive(false);
        target_objects_opacity = 0f;
        sorting_hill_arrow_opacity = 0f;
        target_wagons_indicator_full.Hide_wagons_indicator_full();
        if (type >= 0 && target_number >= 0)
        {
            Targets target = ctrl.targets[target_number];
            if ((type == 0 || type == 1 || type == 5 || type == 13) && target.station > 0)
            {
                show_station_target(target_number, target.station, target.path);
                target_objects_opacity = opacity;
            }
            else if (type == 10 && braker.BR != null)
            {
                show_station_target(target_number, braker.BR.station, -1);
                sorting_hill_arrow_opacity = opacity;
                target_objects_opacity = opacity;
            }
            else if ((type == 2 || type == 6 || type == 8 || type == 15) && target.wagons_tc != null && target.wagons_tc.Length > 0)
            {
                // The full wagon list is used when there is one; the station marker follows the
                // first target wagon as its child.
                show_wagons_indicator(target.wagons_tc_full != null ? target.wagons_tc_full : target.wagons_tc);
                display_target_station.transform.SetParent(target.wagons_tc[0].transform);
                display_target_station.transform.localPosition = Vector3.zero;
                display_target_station.SetActive(true);
                target_pos_for_signal_arrow = target.wagons_tc[0].transform.position;
                target_objects_opacity = opacity;
            }
            else if (type == 11 && Snowdrifts.SD != null)
            {
                int snowdrift = Snowdrifts.SD.GetFirstSnowdriftNotClear(-1, -1);
                if (snowdrift != -1)
                {
                    target_pos_for_signal_arrow = Snowdrifts.SD.GetSnowdriftPosition(snowdrift);
                    target_objects_opacity = opacity;
                }
            }
        }
        signalline.opacity = target_objects_opacity * interface_objects_opacity;
        sorting_hill_arrow.Set_Opacity(sorting_hill_arrow_opacity * interface_objects_opacity);
        // When no branch sets target_pos_for_signal_arrow, the marker keeps its previous position.
        ctrl.minimapTarget.transform.position = target_pos_for_signal_arrow;  // the minimap's target marker
    }

    // the indicator's markers put on the target wagons
    void show_wagons_indicator(TrainCollisionMain[] wagons)
    {
        target_wagons_indicator_full.ReParent();
        Transform indicator = target_wagons_indicator_full.transform;
        // Wagons beyond the indicator's number of children get no marker.
        Transform[] markers = new Transform[Mathf.Min(indicator.childCount, wagons.Length)];
        for (int i = 0; i < markers.Length; i++)
        {
            // The children are collected first, because moving one with SetParent shifts the
            // GetChild indices of the rest.
            markers[i] = indicator.GetChild(i);
        }
        for (int i = 0; i < markers.Length; i++)
        {
            markers[i].SetParent(wagons[i].transform);
            markers[i].localPosition = Vector3.zero;
            markers[i].gameObject.SetActive(true);
        }
    }

    void show_station_target(int target_number, int station, int path)
    {
        int p1, p2;
        // A path of -1, as used for the hump station, falls back to path 1.
        get_station_path_points(station, path > 0 ? path : 1, out p1, out p2);
        Vector3 pos = (points[p1] + points[p2]) * 0.5f;
        display_target_station.transform.SetParent(null);
        display_target_station.transform.position = pos;
        display_target_station.SetActive(true);
        display_target_direction.transform.position = pos;
        display_target_direction.transform.rotation = Quaternion.LookRotation(points[p2] - points[p1]);
        display_target_direction.SetActive(true);
        // The highlight is rebuilt only when the target, station or path has changed; it is shown
        // again every time.
        if (path_of_target_last_target != target_number || last_station != station || last_path != path)
        {
            set_highlight(path_of_target_highlight_helper, points[p1], points[p2]);
            path_of_target_last_target = target_number;
            last_station = station;
            last_path = path;
        }
        path_of_target_highlight_helper.gameObject.SetActive(true);
        target_pos_for_signal_arrow = pos;
    }

    public void show_route_on_map(bool show)
    {
        if (!show)
        {
            path_route_complex_helper.gameObject.SetActive(false);
            return;
        }
        if (!set_route_on_map_running)
        {
            StartCoroutine(set_route_on_map());
        }
    }

    // the route from the shown target to the next target with a station (free hunt: pick up, then deliver)
    IEnumerator set_route_on_map()
    {
        set_route_on_map_running = true;
        // Waits one frame before reading target_number_cur and target_pos_for_signal_arrow.
        yield return null;
        // Runs only while a target is shown, and draws to the first later target of type 0 or 1
        // that has a station.
        for (int i = target_number_cur + 1; target_number_cur >= 0 && i < ctrl.targets.Length; i++)
        {
            Targets target = ctrl.targets[i];
            if ((target.type == 0 || target.type == 1) && target.station > 0)
            {
                int p1, p2;
                get_station_path_points(target.station, target.path > 0 ? target.path : 1, out p1, out p2);
                set_highlight(path_route_complex_helper, target_pos_for_signal_arrow, (points[p1] + points[p2]) * 0.5f);
                break;
            }
        }
        set_route_on_map_running = false;
    }
}
