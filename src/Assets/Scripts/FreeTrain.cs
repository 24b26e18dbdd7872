using System.Collections.Generic;
using UnityEngine;

// A train that stands or rolls on by itself; also the wagon holder of a MainTrain/DummyTrain on the same object.
// Head (first axle of wagon 0) at pos between points_passed[points_passed_cur] and cur; wagons follow back along the passed points.
public class FreeTrain : MonoBehaviour, IDataPersistence
{
    public static List<FreeTrain> all = new List<FreeTrain>();
    /// <summary>
    /// Ids only grow from here. set_wagons_ids puts a wagon's index under train_id * 1000, so train
    /// 20003 gives its wagon 2 the id 20003002.
    /// </summary>
    static int next_id = 20000;
    /// <summary>
    /// This is the size of the ring of passed points. Indices into points_passed wrap modulo N, and
    /// the oldest point is overwritten.
    /// </summary>
    public const int N = 1024;
    public const float gap = 1f;    // between the ends of two coupled wagons

    public bool base_train;
    public int train_id, start_cur, start_increment = 1, texture_version, bornWagonCount = -1;
    public string sourceName = "";
    public float speed, calc_speed, length;
    public Vector3 pos, pos_for_reverse, axis_P;
    public int cur, increment = 1, points_passed_cur, points_passed_wagon_cur, sec_point;
    public int[] points_passed = new int[N], points_passed_increment = new int[N];
    public int Real_wagon_count;
    public Rigidbody[] wagon = new Rigidbody[0];
    public TrainCollisionMain[] wagon_tc = new TrainCollisionMain[0];
    public Vector3[] wagon_pos = new Vector3[0], wagon_pos_2 = new Vector3[0], wagon_dir = new Vector3[0];
    public float[] first_axis_distance = new float[0];
    public int station_number_cur = -1, station_path_number_cur = -1, station_type_cur = -1;
    public TrainCollisionMain[] own = new TrainCollisionMain[0];  // the wagons of this object
    public TrainCollisionMain touch;    // the wagon of another train the head stands against
    public bool at_end;                 // the head came to the end of the track
    int[] wagon_seg = new int[0];       // the passed point behind the first axle of each wagon
    List<int> marked = new List<int>(); // the blocks this train holds in PathAnalizer.blocks, under mark_id
    int mark_id;
    MainTrain mt;
    DummyTrain dt;

    public static int new_id()
    {
        return next_id++;
    }

    public static float friction(float v)
    {
        // Friction is zero at standstill and then rises with the square of speed: v = 10 gives
        // 0.12, v = 50 gives 0.6.
        return v > 0f ? 0.1f + 0.0002f * v * v : 0f;
    }

    void Awake()
    {
        all.Add(this);
        mt = GetComponent<MainTrain>();
        dt = GetComponent<DummyTrain>();
        collect();
    }

    void OnDestroy()
    {
        all.Remove(this);
    }

    void OnDisable()
    {
        unmark_blocks();  // taken into another train or removed
    }

    public void Start()
    {
        if (mt != null || dt != null || own.Length == 0) return;  // those place their own trains; a cut made by a disconnect has no own wagons
        if (train_id == 0) train_id = new_id();
        enabled = true;
        set_wagons(own, own.Length);
        place(start_cur, start_increment);
        set_texture(sourceName);
    }

    void FixedUpdate()
    {
        // The train coasts only while it still holds its own head wagon, so a train whose wagons
        // were taken does nothing here. Max keeps friction from turning the speed negative.
        if (calc_speed > 0f && Real_wagon_count > 0 && wagon_tc[0].ftcur == this)
        {
            move(Mathf.Max(0f, calc_speed - friction(calc_speed) * Time.deltaTime), 5f);
        }
    }

    void collect()
    {
        // true takes in inactive wagons as well.
        own = GetComponentsInChildren<TrainCollisionMain>(true);
        foreach (TrainCollisionMain t in own)
        {
            t.ft = this;
            t.mt_this_train = mt;
            t.is_mt_train = mt != null;
            t.dt = dt;
        }
        set_wagons(own, own.Length);
    }

    public void set_wagons(TrainCollisionMain[] list, int count)
    {
        // The arrays only grow. Entries past Real_wagon_count are stale and must not be read.
        if (wagon.Length < count)
        {
            wagon = new Rigidbody[count];
            wagon_tc = new TrainCollisionMain[count];
            wagon_pos = new Vector3[count];
            wagon_pos_2 = new Vector3[count];
            wagon_dir = new Vector3[count];
            first_axis_distance = new float[count];
            wagon_seg = new int[count];
        }
        Real_wagon_count = count;
        for (int i = 0; i < count; i++)
        {
            wagon_tc[i] = list[i];
            wagon[i] = list[i].GetComponent<Rigidbody>();
            first_axis_distance[i] = list[i].first_axis;
        }
        length = calculate_train_length();
        set_roles(mt != null && mt.enabled);
    }

    public void set_roles(bool main)
    {
        for (int i = 0; i < Real_wagon_count; i++)
        {
            TrainCollisionMain t = wagon_tc[i];
            t.index = i;
            t.ftcur = this;
            t.mtcur = main ? mt : null;
            // The type is 2 for an AI train, 0 for the driven one and 1 for a free one. connect
            // only takes type 1.
            t.collision_type = (byte)(dt != null ? 2 : main ? 0 : 1);
        }
    }

    public float calculate_train_length()
    {
        // Starting at -gap means n wagons count n - 1 gaps: two wagons of 2 + 10 + 2 give -1 + 15
        // + 15 = 29. No wagons gives 0.
        float l = -gap;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            l += wagon_tc[i].first_axis + wagon_tc[i].second_axis + wagon_tc[i].third_axis + gap;
        }
        return Mathf.Max(l, 0f);
    }

    // the head at point start looking along inc, the passed points behind it kept as if the train had come along them
    public void place(int start, int inc)
    {
        PathAnalizer pa = PathAnalizer.PA;
        int[] back_p = new int[N], back_inc = new int[N];
        // This walks backwards from start (direction -inc) until the kept points cover the train
        // plus 50, the buffer is full, or the track ends.
        int n = 0, p = start, b = -inc, q, qb;
        float l = 0f;
        back_p[0] = start;
        back_inc[0] = inc;
        while (n < N - 1 && l < length + 50f)
        {
            pa.get_next_point(p, b, out q, out qb);
            if (q < 0) break;
            l += Vector3.Distance(pa.points[p], pa.points[q]);
            n++;
            back_p[n] = p = q;
            // The increment is stored negated so that each one looks the way the train travels.
            back_inc[n] = -(b = qb);
        }
        // The points are reversed so the oldest sits at index 0 and start at points_passed_cur.
        // Unused slots hold -1, which back() treats as the end of the history.
        for (int i = 0; i < N; i++)
        {
            points_passed[i] = i <= n ? back_p[n - i] : -1;
            points_passed_increment[i] = i <= n ? back_inc[n - i] : 0;
        }
        points_passed_cur = n;
        pos = axis_P = pa.points[start];
        pa.get_next_point(start, inc, out cur, out increment);
        // At a dead end the head looks at its own point, so advance stops at once.
        if (cur < 0)
        {
            cur = start;
            increment = inc;
        }
        speed = calc_speed = 0f;
        touch = null;
        at_end = false;
        if (l < length) advance(length - l);  // near the end of the track the train stands wholly on it
        for (int i = 0; i < Real_wagon_count; i++)
        {
            wagon_tc[i].restart();
        }
        setpos();
        update_station();
    }

    // moves the head forward along the path; true when the end of the track stops it
    public bool advance(float d)
    {
        PathAnalizer pa = PathAnalizer.PA;
        while (d > 0f)
        {
            Vector3 target = pa.points[cur];
            float l = Vector3.Distance(pos, target);
            // The step ends inside this segment.
            if (l > d)
            {
                pos += (target - pos) * (d / l);
                break;
            }
            d -= l;
            pos = target;
            int next, inc, p = cur;
            pa.get_next_point(cur, increment, out next, out inc);
            // At the end of the track the rest of d is dropped and pos stays on the last point.
            if (next < 0)
            {
                axis_P = pos;
                return true;
            }
            // Once N points are passed, the oldest one is overwritten.
            points_passed_cur = (points_passed_cur + 1) % N;
            points_passed[points_passed_cur] = cur;
            points_passed_increment[points_passed_cur] = increment;
            cur = next;
            increment = inc;
            // This is called after cur moves on, so update_station sees the head between p and the
            // new cur.
            passed(p);
        }
        axis_P = pos;
        return false;
    }

    void passed(int p)
    {
        if (PathAnalizer.PA.station_border[p] != 0) update_station();
        if (mt != null && mt.enabled) mt.passed(p);
        if (dt != null) dt.passed(p);
    }

    // the station path the head is on: the last passed point and the next one are both on it
    public void update_station()
    {
        PathAnalizer pa = PathAnalizer.PA;
        int last = points_passed[points_passed_cur];
        station_number_cur = station_path_number_cur = station_type_cur = -1;
        for (int s = 0; s < pa.stations.Length; s++)
        {
            // Station entries come in pairs of end points. A path counts by index range, so its
            // points have to be numbered consecutively between the two ends. A later match
            // overrides an earlier one; the numbers are 1-based and -1 means none.
            for (int j = 0; j + 1 < pa.stations[s].Length; j += 2)
            {
                int p1 = Mathf.Min(pa.stations[s][j], pa.stations[s][j + 1]), p2 = Mathf.Max(pa.stations[s][j], pa.stations[s][j + 1]);
                if (cur >= p1 && cur <= p2 && last >= p1 && last <= p2)
                {
                    station_number_cur = s + 1;
                    station_path_number_cur = j / 2 + 1;
                    station_type_cur = pa.station_type[p1][0];
                }
            }
        }
    }

    // the point d back from p along the passed points; k is the passed point behind p
    Vector3 back(Vector3 p, ref int k, float d)
    {
        Vector3[] pts = PathAnalizer.PA.points;
        // left bounds the walk to one trip around the ring.
        for (int left = N - 1; ; left--)
        {
            Vector3 q = pts[points_passed[k]];
            float l = Vector3.Distance(p, q);
            int older = (k + N - 1) % N;
            // A zero-length segment with d = 0 returns p itself instead of dividing by zero.
            if (l >= d) return l > 0f ? p + (q - p) * (d / l) : p;
            if (left == 0 || points_passed[older] < 0)
            {
                Vector3 newer = k == points_passed_cur ? pts[cur] : pts[points_passed[(k + 1) % N]];
                return q + (q - newer).normalized * (d - l);  // behind the oldest kept point the track goes on straight
            }
            d -= l;
            p = q;
            // k moves by ref, so the next call goes on from here. Wagons must therefore be laid
            // front to back.
            k = older;
        }
    }

    // lays the wagons back from the first axle axis_P
    public void setpos()
    {
        Vector3 p = axis_P;
        int k = points_passed_cur;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            // The distance runs from the rear axle of the wagon ahead to this wagon's first axle:
            // its rear overhang, the gap and this wagon's front overhang, e.g. 2 + 1 + 2 = 5.
            if (i > 0) p = back(p, ref k, wagon_tc[i - 1].third_axis + gap + wagon_tc[i].first_axis);
            wagon_pos[i] = p;
            // take_path starts a cut train from this point.
            wagon_seg[i] = k;
            p = wagon_pos_2[i] = back(p, ref k, wagon_tc[i].second_axis);
            wagon_dir[i] = wagon_pos[i] - p;
            wagon[i].transform.position = p;  // a wagon's origin is its rear axle, z looks forward
            if (wagon_dir[i] != Vector3.zero) wagon[i].transform.rotation = Quaternion.LookRotation(wagon_dir[i]);
        }
        // The rear axle of the last wagon and the passed point behind it become the head after
        // reverse_consist and the start of mark_blocks.
        pos_for_reverse = p;
        sec_point = k;
        points_passed_wagon_cur = points_passed_cur;
    }

    // one step at speed v: the train stops against a train ahead and crashes into it when it comes faster than crash
    public float move(float v, float crash)
    {
        TrainCollisionMain o;
        float g = gap_ahead(out o), d = v * Time.deltaTime;
        touch = g < 0.5f ? o : null;
        // If the step would reach the train ahead, a closing speed above crash wrecks both. Either
        // way the head stops at the gap.
        if (o != null && d >= g)
        {
            if (closing(o, v) > crash)
            {
                wagon_tc[0].ForceCollide();
                o.ForceCollide();
            }
            // gap_ahead accepts up to 0.5 of overlap, so a negative gap must not move the head
            // back.
            d = Mathf.Max(g, 0f);
            v = 0f;
            touch = o;
        }
        if (d > 0f)
        {
            at_end = advance(d);
            if (at_end) v = 0f;
            setpos();
        }
        // This runs every step, also at standstill, so the held blocks follow the train.
        mark_blocks();
        return speed = calc_speed = v;
    }

    // a train that moves holds the blocks it stands in, from its last wagon to the head, unless another train holds one
    void mark_blocks()
    {
        // Blocks are freed under the old mark_id before it may change below.
        unmark_blocks();
        mark_id = mt != null && mt.enabled ? mt.train_id : train_id;  // the driven train asks with its MainTrain's id
        // The loop walks the ring from the last wagon to the head. With no wagons only the block
        // at cur is tried.
        for (int k = sec_point; Real_wagon_count > 0; k = (k + 1) % N)
        {
            mark_block(points_passed[k]);
            if (k == points_passed_cur) break;
        }
        mark_block(cur);
    }

    void mark_block(int p)
    {
        int b = p < 0 ? -1 : PathAnalizer.PA.points_block[p];
        // Points without a block are skipped, and so is a block already held. A block is therefore
        // listed once even when several points share it.
        if (b < 0 || PathAnalizer.PA.blocks[b] != -1) return;
        PathAnalizer.PA.blocks[b] = mark_id;
        marked.Add(b);
    }

    void unmark_blocks()
    {
        foreach (int b in marked)
        {
            // Only blocks still holding this id are freed. The PA check covers teardown when
            // PathAnalizer is destroyed first.
            if (PathAnalizer.PA && PathAnalizer.PA.blocks[b] == mark_id) PathAnalizer.PA.blocks[b] = -1;
        }
        marked.Clear();
    }

    // how fast the head at speed v comes to the wagon o of another train
    public float closing(TrainCollisionMain o, float v)
    {
        // The other train's speed is projected on this head's direction. At v = 4 against one
        // coming at 3, the dot is -1 and the result is 7; one going away at 3 gives 1.
        return v - o.ftcur.speed * Vector3.Dot(o.ftcur.wagon_dir[0].normalized, wagon_dir[0].normalized);
    }

    // the distance from the front of the head to the nearest end of another train ahead on the same track
    public float gap_ahead(out TrainCollisionMain other)
    {
        other = null;
        // 1000 stands for nothing ahead.
        float best = 1000f;
        if (Real_wagon_count == 0) return best;
        Vector3 dir = wagon_dir[0].normalized, front = wagon_pos[0] + dir * wagon_tc[0].first_axis;
        foreach (FreeTrain t in all)
        {
            // Trains whose head wagon was taken into another train are skipped.
            if (t == null || t == this || t.Real_wagon_count == 0 || t.wagon_tc[0].ftcur != t) continue;
            for (int e = 0; e < 2; e++)
            {
                int i = e == 0 ? 0 : t.Real_wagon_count - 1;
                Vector3 d = t.wagon_dir[i].normalized;
                // e = 0 checks the front end of the other's first wagon; e = 1 checks the rear end
                // of its last wagon.
                Vector3 v = (e == 0 ? t.wagon_pos[i] + d * t.wagon_tc[i].first_axis : t.wagon_pos_2[i] - d * t.wagon_tc[i].third_axis) - front;
                float ahead = Vector3.Dot(v, dir);
                // Within 0.5 behind the front and 1.5 sideways counts as the same track. The
                // distance is straight, not along the curve.
                if (ahead > -0.5f && ahead < best && (v - dir * ahead).magnitude < 1.5f)
                {
                    best = ahead;
                    other = t.wagon_tc[i];
                }
            }
        }
        return best;
    }

    // the last wagon leads: the passed points under the train are kept in the other order
    public void reverse_consist()
    {
        // This counts the passed points under the train, across the wrap: points_passed_cur 3 and
        // sec_point 1020 give m = 7.
        int m = (points_passed_cur - sec_point + N) % N;
        int[] p = new int[m + 1], inc = new int[m + 1];
        // The old point ahead becomes the oldest one behind the new head, followed by the passed
        // points from newest down to the one after sec_point.
        p[0] = cur;
        inc[0] = increment;
        for (int j = 1; j <= m; j++)
        {
            p[j] = points_passed[(points_passed_cur - j + 1 + N) % N];
            inc[j] = points_passed_increment[(points_passed_cur - j + 1 + N) % N];
        }
        // The point behind the old last wagon is now ahead, approached the other way.
        cur = points_passed[sec_point];
        increment = -points_passed_increment[sec_point];
        for (int i = 0; i < N; i++)
        {
            // Only the points under the train are kept; back() extends straight beyond them.
            points_passed[i] = i <= m ? p[i] : -1;
            points_passed_increment[i] = i <= m ? -inc[i] : 0;
        }
        points_passed_cur = m;
        pos = axis_P = pos_for_reverse;
        TrainCollisionMain[] list = new TrainCollisionMain[Real_wagon_count];
        for (int i = 0; i < list.Length; i++)
        {
            list[i] = wagon_tc[list.Length - 1 - i];
        }
        set_wagons(list, list.Length);
        setpos();
        update_station();
    }

    // the path of src with the head at the first axle of its wagon i
    public void take_path(FreeTrain src, int i)
    {
        // Precondition: src.setpos ran since its last move, so src.wagon_seg matches its wagons.
        System.Array.Copy(src.points_passed, points_passed, N);
        System.Array.Copy(src.points_passed_increment, points_passed_increment, N);
        int s = src.wagon_seg[i];
        pos = axis_P = src.wagon_pos[i];
        cur = s == src.points_passed_cur ? src.cur : points_passed[(s + 1) % N];
        increment = s == src.points_passed_cur ? src.increment : points_passed_increment[(s + 1) % N];
        // This is set last because, with src == this, the lines above must still read the old
        // points_passed_cur, cur and increment.
        points_passed_cur = s;
    }

    // placed ahead of the train whose path it took, its last wagon just clear of that train
    public Vector3 first_axis_pos_for_repair()
    {
        // A length of 29 with gap 1 moves the head 31 ahead.
        advance(length + 2f * gap);
        return pos;
    }

    public void Add_Wagons()
    {
        if (bornWagonCount < 1 || own.Length == 0) return;
        for (int i = own.Length; i < bornWagonCount; i++)
        {
            // Copies of the last own wagon fill up to bornWagonCount.
            Instantiate(own[own.Length - 1].gameObject, own[0].transform.parent);
        }
        for (int i = bornWagonCount; i < own.Length; i++)
        {
            // The wagon is unparented first because Destroy waits for the end of the frame, and
            // collect would still find it.
            own[i].transform.SetParent(null);
            Destroy(own[i].gameObject);
        }
        collect();
    }

    public void set_wagons_ids()
    {
        for (int i = 0; i < own.Length; i++)
        {
            // Ids stay distinct only up to 1000 wagons per train.
            own[i].wagon_id = train_id * 1000 + i;
        }
    }

    public void AddWagonsToDictionary(ref Dictionary<int, TrainCollisionMain> dictionary)
    {
        // A wagon with the same id replaces the one already in the map.
        foreach (TrainCollisionMain t in own) dictionary[t.wagon_id] = t;
    }

    public void RemoveWagonsFromDictionary(ref Dictionary<int, TrainCollisionMain> dictionary)
    {
        foreach (TrainCollisionMain t in own) dictionary.Remove(t.wagon_id);
    }

    // wagons in a save: "owner object|place among its own wagons"
    public static string[] wagon_keys(TrainCollisionMain[] list, int count = -1)
    {
        if (list == null) return null;
        // count < 0 takes the whole list.
        string[] keys = new string[count < 0 ? list.Length : count];
        for (int i = 0; i < keys.Length; i++)
        {
            // For example, "X|2" is the third own wagon of object X. wagons_by_keys finds the
            // first train by name, so names must be unique and contain no '|'; an unknown owner
            // throws.
            keys[i] = list[i].ft.name + "|" + System.Array.IndexOf(list[i].ft.own, list[i]);
        }
        return keys;
    }

    public static TrainCollisionMain[] wagons_by_keys(string[] keys)
    {
        if (keys == null) return null;
        return System.Array.ConvertAll(keys, k => all.Find(t => t.name == k.Split('|')[0]).own[int.Parse(k.Split('|')[1])]);
    }

    public void SaveData(ref GameData data)
    {
        if (dt != null) return;  // an AI train keeps its own (DummyTrain)
        // The position is saved as the last passed point, its increment and how far pos is past
        // it. LoadData replays this through place and advance.
        int p = points_passed[points_passed_cur];
        bool[] collided = new bool[Real_wagon_count];
        for (int i = 0; i < Real_wagon_count; i++) collided[i] = wagon_tc[i].collided;
        data.FreeTrains[name] = new FreeTrainData { start_cur = p, start_increment = points_passed_increment[points_passed_cur],
                                                    advance = Vector3.Distance(PathAnalizer.PA.points[p], pos), reversed = mt != null && mt.reversed,
                                                    wagons = wagon_keys(wagon_tc, Real_wagon_count), collided = collided };
    }

    public void LoadData(ref GameData data)
    {
        FreeTrainData d;
        if (dt != null || !data.FreeTrains.TryGetValue(name, out d)) return;
        TrainCollisionMain[] list = wagons_by_keys(d.wagons);
        set_wagons(list, list.Length);
        if (mt == null || !mt.enabled) enabled = list.Length > 0;  // as a free train whose wagons were taken
        // place puts the head on the saved point and may push it on. A negative remainder below
        // moves nothing, since advance loops only while d > 0.
        place(d.start_cur, d.start_increment);
        advance(d.advance - Vector3.Distance(PathAnalizer.PA.points[d.start_cur], pos));  // less what place pushed it forward by to stand wholly on the track
        setpos();
        update_station();
        for (int i = 0; i < list.Length; i++)
        {
            // collided has one entry per saved wagon, in list order.
            if (d.collided[i]) list[i].ForceCollide();
        }
        if (mt != null) mt.set_after_load(d.reversed);
    }

    public void set_selected_color()
    {
        for (int i = 0; i < Real_wagon_count; i++)
        {
            wagon_tc[i].set_free_to_selectedcolor();
        }
    }

    // the colour version of the train: textures/<train>_<version>, as the menu shows it
    public void set_texture(string train_name)
    {
        // A version of 0 or less keeps the prefab's texture.
        if (texture_version <= 0) return;
        // For example textures/X_2. Without a name the object name is used, less the "(Clone)"
        // that Instantiate adds.
        Texture tex = Resources.Load<Texture>("textures/" + (train_name != "" ? train_name : name.Replace("(Clone)", "")) + "_" + texture_version);
        foreach (TrainCollisionMain t in own)
        {
            // material gives each renderer its own copy, so other trains sharing the prefab keep
            // theirs.
            foreach (Renderer rend in t.GetComponentsInChildren<Renderer>()) rend.material.SetTexture("_MainTex", tex);
        }
    }

    // the lights named part ("headlight" only on the leading wagon, "inside")
    public void set_lights(string part, bool on)
    {
        for (int i = 0; i < Real_wagon_count; i++)
        {
            foreach (Light l in wagon_tc[i].GetComponentsInChildren<Light>(true))
            {
                // Lights are matched by part of the name. Headlights other than the first wagon's
                // are always off, so this must be called again after reversing or coupling.
                if (l.name.Contains(part)) l.enabled = on && (i == 0 || part != "headlight");
            }
        }
    }
}
