/*
 * Drives a locomotive by handing a speed to the FreeTrain on the same object, which holds the
 * wagons, the position and the path. Each physics step, FixedUpdate works out an acceleration from
 * power, brakes and friction and passes the new speed to ft.move. While this component is on, the
 * FreeTrain's own component is off; turning this off hands the consist back to it as a free train.
 * Start needs controls.CTRL: it places the own wagons, resets the driving state and adds the light
 * listeners once. connect and disconnect rebuild ft's wagon list, and connect_status and
 * disconnect_index record which wagons were taken from other FreeTrains.
 */
using System.Collections;
using UnityEngine;

// The train the player drives; its wagons and path are held by the FreeTrain of the same object (freetrainMirror), free while this is off.
public class MainTrain : MonoBehaviour
{
    /// <summary>
    /// In Start a base_train stays on even when controls.CTRL.train is another train, may take a
    /// random start point, and gives ft its texture_version and the level's main train name for the
    /// texture.
    /// </summary>
    public bool base_train;
    /// <summary>
    /// A train_id of 0 means unset: Start copies ft's id, first giving ft a new one if it has none.
    /// </summary>
    public int texture_version, start_cur, start_increment = 1, train_id;
    public int[] start_points = new int[0];
    public AudioClip engine;
    public bool is_electric, allow_door_open, grinding_train;  // allow_door_open: a passenger train
    /// <summary>
    /// crash_speed goes to ft.move and is also the largest closing speed at which a runaway is
    /// caught without a crash; fuel_rate is the fuel burnt per unit of power per second.
    /// </summary>
    public float max_speed = 50f, engine_force = 10f, brake_force = 1.5f, fuel_start = 100f, fuel_rate = 0.01f, crash_speed = 5f;
    public float lengthExceeding, door_time = 2f, shock_time = 5f;
    /// <summary>
    /// engine_force_cur is engine_force until BrakedownTrain sets it to 0; engine_force_ext is
    /// added after the speed fade-out in FixedUpdate, so it is not reduced near max_speed.
    /// </summary>
    public float engine_force_cur, engine_force_mult, engine_force_ext, brake_mult, fuel;  // engine_force_mult, brake_mult: the power and brake handles 0..1
    public bool reversed, train_collided, connect_status, doors_status, doors_moving;
    public bool headlight_status, insidelight_status, all_power_status, track_measure_status, grinder_status;
    /// <summary>
    /// disconnect_index is the index in ft.wagon_tc of the wagon behind which disconnect uncouples.
    /// shock_type is -1, 0 or 1 and scales power by 1 + 0.5 * type, giving 0.5, 1 or 1.5.
    /// </summary>
    public int station_number_last = -1, speed_limit_in_block_cur = -1, disconnect_index, index_for_target, shock_type;
    public Vector3 averagePos;
    public Quaternion averageQuat = Quaternion.identity;
    /// <summary>
    /// Awake sets both to the own FreeTrain; after a connect, freetrain is the holder of the new
    /// first wagon.
    /// </summary>
    public FreeTrain freetrainMirror, freetrain;  // the holder of the wagons; the free train taken last (its own one at the start)

    /// <summary>
    /// listening stops a second call of Start, as on a restart, from adding the light listeners
    /// twice.
    /// </summary>
    FreeTrain ft;
    controls ctrl;
    bool listening;

    /// <summary>
    /// The properties below read ft each time they are used, so they follow the consist after a
    /// connect or disconnect.
    /// </summary>
    public Rigidbody[] wagon => ft.wagon;
    public TrainCollisionMain[] wagon_tc => ft.wagon_tc;
    public Vector3[] wagon_pos => ft.wagon_pos;
    public Vector3[] wagon_pos_2 => ft.wagon_pos_2;
    public Vector3[] wagon_dir => ft.wagon_dir;
    public float[] first_axis_distance => ft.first_axis_distance;
    public int Real_wagon_count => ft.Real_wagon_count;
    public float speed => ft.speed;
    public float length => ft.length;
    public Vector3 pos => ft.pos;
    public Vector3 pos_for_reverse => ft.pos_for_reverse;
    public int cur => ft.cur;
    public int increment => ft.increment;
    public int[] points_passed => ft.points_passed;
    public int[] points_passed_increment => ft.points_passed_increment;
    public int points_passed_cur => ft.points_passed_cur;
    public int sec_point => ft.sec_point;
    public int station_number_cur => ft.station_number_cur;
    public int station_path_number_cur => ft.station_path_number_cur;
    public int station_type_cur => ft.station_type_cur;
    public bool contains_broken_wheels_wagon => GetBrokenWheelsWagon() != -1;

    void Awake()
    {
        // Awake runs before OnEnable, so the first OnEnable already finds ft.
        ft = freetrainMirror = freetrain = GetComponent<FreeTrain>();
    }

    void OnEnable()
    {
        // While this drives, the FreeTrain component is off, so only this FixedUpdate moves the
        // consist.
        if (ft) { ft.enabled = false; ft.set_roles(true); }
    }

    void OnDisable()
    {
        if (ft) { ft.enabled = true; ft.set_roles(false); }
    }

    public void Start()
    {
        ctrl = controls.CTRL;
        // Turning this off runs OnDisable, which turns ft back on as a free train.
        if (!base_train && ctrl.train != this) enabled = false;  // a locomotive nobody drives stands as a free train
        int start = start_cur;
        // Random.Range with ints excludes the upper bound, so it picks any index from 0 to
        // start_points.Length - 1.
        if (base_train && ctrl.random_placement_value == 1 && start_points.Length > 0) start = start_points[Random.Range(0, start_points.Length)];
        if (ft.train_id == 0) ft.train_id = FreeTrain.new_id();
        if (train_id == 0) train_id = ft.train_id;
        // The consist is set back to the own wagons only, before placing it at the start point.
        ft.set_wagons(ft.own, ft.own.Length);
        ft.place(start, start_increment);
        if (base_train) ft.texture_version = texture_version;
        ft.set_texture(base_train ? ObjectsGenerator.OG.Main_train_name : ft.sourceName);
        freetrain = ft;
        // A restart clears the coupling and the reversal.
        connect_status = reversed = false;
        set_disconnect_index();
        SetParamsAtStart();
        if (!listening)
        {
            listening = true;
            // The check this && enabled makes a destroyed train (false through Unity's ==
            // operator) or one running free ignore the event.
            ctrl.TurnOnOffHeadLightsEvent.AddListener(() => { if (this && enabled) { if (ctrl.IsTimeToLight()) TurnOnLights(); else TurnOffLights(); } });
            // TurnOnOffInsideLights toggles the light, so it is called only when the current state
            // differs from the one the time of day asks for.
            ctrl.TurnOnOffInsideLightsEvent.AddListener(() => { if (this && enabled && allow_door_open && insidelight_status != ctrl.IsTimeToInsideLight()) TurnOnOffInsideLights(); });
        }
    }

    public void SetParamsAtStart()
    {
        fuel = fuel_start;
        engine_force_cur = engine_force;
        engine_force_mult = engine_force_ext = 0f;
        brake_mult = 1f;
        train_collided = doors_status = doors_moving = all_power_status = track_measure_status = grinder_status = false;
        shock_type = 0;
        speed_limit_in_block_cur = station_number_last = -1;
        TurnOffLights();
        insidelight_status = false;
        ft.set_lights("inside", false);
        set_average();
    }

    void FixedUpdate()
    {
        // This also keeps Real_wagon_count from being 0 in the division below and in the wagon
        // index used by set_average.
        if (train_collided || ft.Real_wagon_count == 0) return;
        float dt = Time.deltaTime, v = ft.speed;
        // Example: engine_force_cur 10, engine_force_mult 0.5, a diesel with fuel and shock_type 0
        // give 5. An electric train multiplies by the electricity at the current point, and a
        // diesel with no fuel gets 0.
        float power = engine_force_cur * engine_force_mult * (is_electric ? GetElectricPowerMult() : (fuel > 0f ? 1f : 0f)) * (1f + 0.5f * shock_type);
        // With power 5, fuel_rate 0.01 and a step of 0.02 s, fuel falls by 0.001.
        if (!is_electric) fuel = Mathf.Max(0f, fuel - power * fuel_rate * dt);
        // Power fades linearly to 0 at max_speed and is split over the wagons. Example: power 5, v
        // 25, max_speed 50 gives 2.5, and with 2 wagons 1.25, from which brakes and friction are
        // taken.
        float a = (power * Mathf.Clamp01(1f - v / max_speed) + engine_force_ext) / ft.Real_wagon_count
                  - brake_mult * (brake_force + (all_power_status ? ctrl.CalculateAllBrakePower() : 0f)) - FreeTrain.friction(v);
        // Speed never goes below 0, so braking stops the train but cannot push it back; direction
        // changes only through reverse.
        v = Mathf.Max(0f, v + a * dt);
        ft.move(v, crash_speed);
        TrainCollisionMain o = ft.touch;
        // A runaway (crazy) train that is touched, has not crashed, and meets at a closing speed
        // of at most crash_speed is stopped together with this one instead of crashing.
        if (o != null && o.dt != null && o.dt.crazy && !o.dt.train_collided && ft.closing(o, v) <= crash_speed)
        {
            o.dt.enabled = false;  // the runaway is caught: both stop
            ft.speed = ft.calc_speed = 0f;
        }
        set_average();
    }

    void set_average()
    {
        averagePos = (ft.pos + ft.pos_for_reverse) * 0.5f;
        // Uses the middle wagon: Real_wagon_count >> 1 is index 2 for both 4 and 5 wagons.
        averageQuat = ft.wagon[ft.Real_wagon_count >> 1].transform.rotation;
    }

    // the head passed point p: speed limit of the block behind a semaphore; a turned switch taken too fast derails the train
    public void passed(int p)
    {
        PathAnalizer pa = PathAnalizer.PA;
        // At a semaphore point, load_path gives speed_limit_in_block[p] one element; the limit
        // display is refreshed only when the limit changes.
        if (pa.semaphore[p] != -1 && speed_limit_in_block_cur != pa.speed_limit_in_block[p][0])
        {
            speed_limit_in_block_cur = pa.speed_limit_in_block[p][0];
            ctrl.StartStopShowSpeedLimit();
        }
        int s = pa.is_switch[p];
        // A limit of 0 or less turns derailing off.
        float limit = ObjectsGenerator.OG.Yellow_speed_limit * ObjectsGenerator.OG.derail_mult;
        if (s > -1 && pa.switch_state[s] == 1 && limit > 0f && ft.speed > limit) ft.wagon_tc[0].ForceCollide();
    }

    public void go()
    {
        brake_mult = 0f;
        engine_force_mult = 1f;
    }

    public void stop()
    {
        engine_force_mult = 0f;
        brake_mult = 1f;
    }

    public bool reverse()
    {
        // Reversing is allowed only when the train is standing (0.01 or less) and has not crashed;
        // otherwise it returns false and nothing changes.
        if (train_collided || ft.speed > 0.01f) return false;
        ft.reverse_consist();
        reversed = !reversed;
        set_disconnect_index();
        if (headlight_status) TurnOnLights();
        return true;
    }

    public bool doors()
    {
        // The doors refuse to move on a non-passenger train, while already moving, after a crash,
        // or while the train is rolling.
        if (!allow_door_open || doors_moving || train_collided || ft.speed > 0.01f) return false;
        StartCoroutine(move_doors(!doors_status));
        return true;
    }

    IEnumerator move_doors(bool open)
    {
        doors_moving = true;
        // During the door_time wait, doors_status is false in both directions, so the doors count
        // as open only after they have finished opening.
        doors_status = false;
        yield return new WaitForSeconds(door_time);
        doors_status = open;
        doors_moving = false;
    }

    // takes the free train the head stands against: its wagons lead, the head moves to its far end
    public bool connect()
    {
        TrainCollisionMain o = ft.touch;
        // Only a wagon contact (collision_type 1) counts, at a speed of at most 0.5.
        if (train_collided || o == null || o.collision_type != 1 || ft.speed > 0.5f) return false;
        FreeTrain t = o.ftcur;
        int k = t.Real_wagon_count, n = ft.Real_wagon_count;
        if (n + k > GetMaxWagonCount()) return false;
        TrainCollisionMain[] list = new TrainCollisionMain[n + k];
        for (int i = 0; i < k; i++)
        {
            // When the touched wagon is t's first wagon, t's order is reversed. Example: k = 3
            // gives t[2], t[1], t[0], so the touched wagon sits at index k - 1, next to ft's old
            // wagons.
            list[i] = t.wagon_tc[o == t.wagon_tc[0] ? k - 1 - i : i];
        }
        System.Array.Copy(ft.wagon_tc, 0, list, k, n);
        // Moves the head forward by this train's first axle offset + gap + t.length - the first
        // axle offset of the new first wagon. Example: 2 + 1 + 30 - 3 = 30.
        float add = ft.wagon_tc[0].first_axis + FreeTrain.gap + t.length - list[0].first_axis;
        // t is emptied and switched off so that it no longer moves the wagons it gave away.
        t.Real_wagon_count = 0;
        t.speed = t.calc_speed = 0f;
        t.enabled = false;
        if (t.own.Length == 0) Destroy(t.gameObject);  // a cut made by a disconnect
        ft.set_wagons(list, n + k);
        ft.advance(add);
        ft.setpos();
        freetrain = list[0].ft;
        connect_status = true;
        // The changed consist gets a fresh id.
        ft.train_id = FreeTrain.new_id();
        set_disconnect_index();
        if (headlight_status) TurnOnLights();
        return true;
    }

    // uncouples behind wagon disconnect_index: the part without this locomotive stays or rolls on as a free train
    public bool disconnect()
    {
        int n = ft.Real_wagon_count, d = disconnect_index;
        // d must be a coupling between two wagons, 0 <= d <= n - 2, and the speed must be within
        // the decouple limit.
        if (train_collided || d < 0 || d >= n - 1 || ft.speed > ctrl.decouple_speed_limit) return false;
        // Example: n 5, d 1, locomotive's first wagon at 3 gives front true, k 2, cut = wagons
        // 0..1 and stay = wagons 2..4.
        bool front = GetFirstMainTrainWagon() > d;
        int k = front ? d + 1 : n - d - 1;
        TrainCollisionMain[] cut = new TrainCollisionMain[k], stay = new TrainCollisionMain[n - k];
        System.Array.Copy(ft.wagon_tc, front ? 0 : d + 1, cut, 0, k);
        System.Array.Copy(ft.wagon_tc, front ? k : 0, stay, 0, n - k);
        FreeTrain nf = cut[0].ft;
        // Reuses the FreeTrain of the cut's first wagon only if it is another one, off and empty.
        // Otherwise it makes a holder with no own wagons, which connect destroys once it is taken
        // again.
        if (nf == ft || nf.enabled || nf.Real_wagon_count > 0) nf = new GameObject("FreeTrain_" + FreeTrain.new_id()).AddComponent<FreeTrain>();
        nf.train_id = FreeTrain.new_id();
        // The cut's path is taken from wagon index 0 or d + 1 of this consist before its wagons
        // are set.
        nf.take_path(ft, front ? 0 : d + 1);
        nf.set_wagons(cut, k);
        nf.enabled = true;
        // The cut rolls on at the current speed.
        nf.speed = nf.calc_speed = ft.speed;
        nf.setpos();
        nf.update_station();
        // When the front is cut off, this train's path restarts at wagon d + 1.
        if (front) ft.take_path(ft, d + 1);
        ft.set_wagons(stay, n - k);
        ft.setpos();
        ft.update_station();
        ft.train_id = FreeTrain.new_id();
        connect_status = false;
        // connect_status stays true while any remaining wagon belongs to another FreeTrain.
        for (int i = 0; i < n - k; i++) connect_status |= stay[i].ft != ft;
        if (!connect_status) freetrain = ft;
        set_disconnect_index();
        if (headlight_status) TurnOnLights();
        return true;
    }

    // the coupling next to the own wagons on the side of the taken ones
    void set_disconnect_index()
    {
        int first_own = -1, last_own = 0;
        for (int i = 0; i < ft.Real_wagon_count; i++)
        {
            if (ft.wagon_tc[i].ft == ft) { if (first_own < 0) first_own = i; last_own = i; }
        }
        // Examples: [taken, taken, own, own] gives 1, the coupling before the own wagons; [own,
        // own, taken] gives 1, the one after them. With only own wagons it is n - 1, which
        // disconnect refuses.
        disconnect_index = first_own > 0 ? first_own - 1 : last_own;
    }

    // the consist its FreeTrain got back from a save
    public void set_after_load(bool was_reversed)
    {
        reversed = was_reversed;
        connect_status = false;
        for (int i = 0; i < ft.Real_wagon_count; i++) connect_status |= ft.wagon_tc[i].ft != ft;
        // When wagons were taken, freetrain is the holder of the first wagon.
        freetrain = connect_status ? ft.wagon_tc[0].ft : ft;
        set_disconnect_index();
        set_average();
    }

    public int GetFirstMainTrainWagon()
    {
        for (int i = 0; i < ft.Real_wagon_count; i++)
        {
            // Finds the first wagon of this locomotive in the consist, or -1.
            if (ft.wagon_tc[i].mt_this_train == this) return i;
        }
        return -1;
    }

    public int GetBrokenWheelsWagon()
    {
        for (int i = 0; i < ft.Real_wagon_count; i++)
        {
            if (ft.wagon_tc[i].broken_wheels) return i;
        }
        return -1;
    }

    public int GetTrackMeasureWagon()
    {
        for (int i = 0; i < ft.Real_wagon_count; i++)
        {
            if (ft.wagon_tc[i].track_measure) return i;
        }
        return -1;
    }

    public bool GetTrackMeasureWagonStatus()
    {
        return track_measure_status;
    }

    public bool GetGrinderStatus()
    {
        return grinder_status;
    }

    public int GetMaxWagonCount()
    {
        return controls.CTRL.Max_wagon_count;
    }

    // the engine fails: no power, the brakes go on
    public void BrakedownTrain()
    {
        engine_force_cur = 0f;
        brake_mult = 1f;
    }

    public float GetElectricPowerMult()
    {
        // The electricity value at the train's current point, used as the power multiplier of an
        // electric train.
        return PathAnalizer.PA.electricity[ft.cur];
    }

    // the force of this locomotive pulling in the train of another one (all power); a diesel burns its own fuel
    public float Force_Calculate_Ext(float v, float mult, float voltage)
    {
        if (!is_electric)
        {
            // A diesel ignores the voltage argument: it pulls only while it has fuel and burns it
            // at the same rate as in FixedUpdate.
            voltage = fuel > 0f ? 1f : 0f;
            fuel = Mathf.Max(0f, fuel - engine_force_cur * mult * voltage * fuel_rate * Time.deltaTime);
        }
        return engine_force_cur * mult * voltage * Mathf.Clamp01(1f - v / max_speed);
    }

    // a locomotive that pulls in the train of another one takes no orders of its own
    public void SetParamsForExternalPower()
    {
        // Headlight and inside light flags are cleared without calling set_lights.
        engine_force_mult = engine_force_ext = 0f;
        headlight_status = insidelight_status = false;
    }

    public void SmokeEnableDisable(bool enable)
    {
        // The true argument includes inactive children, so hidden smoke can be shown again.
        foreach (SmokeDiesel smoke in GetComponentsInChildren<SmokeDiesel>(true)) smoke.gameObject.SetActive(enable);
    }

    public void TurnOnLights()
    {
        headlight_status = true;
        ft.set_lights("headlight", true);
    }

    public void TurnOffLights()
    {
        headlight_status = false;
        ft.set_lights("headlight", false);
    }

    public void TurnOnOffInsideLights()
    {
        insidelight_status = !insidelight_status;
        ft.set_lights("inside", insidelight_status);
    }

    // a shock from the contact wire: more (type 1) or less (-1) power for a while, shown on the shock slider
    public void start_train_shock(int type)
    {
        // The coroutine is started by name so that StopCoroutine by name can end a running shock;
        // a new shock restarts the slider at full.
        StopCoroutine("train_shock");
        StartCoroutine("train_shock", type);
    }

    IEnumerator train_shock(int type)
    {
        shock_type = type;
        // t falls from 1 to 0 over shock_time seconds; with 5 s the slider drops by 0.2 each
        // second.
        for (float t = 1f; t > 0f; t -= Time.deltaTime / shock_time)
        {
            ctrl.set_shock_info(t);
            yield return null;
        }
        shock_type = 0;
        ctrl.set_shock_info(0f);
    }
}
