using UnityEngine;

// An AI train: runs from start_cur, stops on station paths of station_type_to_use, waits behind trains, turns back at track ends.
// Its wagons run in a FreeTrain it adds to itself; a crazy one (a runaway) stops for nothing until the player catches it.
public class DummyTrain : MonoBehaviour, IDataPersistence
{
    public bool is_electric, crazy, train_collided;
    public string sourceName = "";
    public int start_cur, start_increment = 1, train_id, seed, station_type_to_use = -1, station_stops_count;
    public float max_speed = 25f, acceleration = 0.5f, deceleration = 1f, stop_time = 20f;

    public Rigidbody[] wagon => mover.wagon;

    FreeTrain mover;
    System.Random rnd;
    int stop_point = -1;
    float wait;
    bool listening;

    void Awake()
    {
        mover = gameObject.AddComponent<FreeTrain>();
        mover.enabled = false;
    }

    void OnDisable()
    {
        if (mover) mover.speed = mover.calc_speed = 0f;
    }

    public void Start()
    {
        if (seed == 0) seed = Random.Range(1, int.MaxValue);
        rnd = new System.Random(seed);
        train_collided = false;
        station_stops_count = 0;
        stop_point = -1;
        wait = 0f;
        mover.train_id = train_id;
        mover.set_wagons(mover.own, mover.own.Length);
        mover.place(start_cur, start_increment);
        lights();
        if (!listening)
        {
            listening = true;
            controls.CTRL.TurnOnOffHeadLightsEvent.AddListener(() => { if (this) lights(); });
            controls.CTRL.TurnOnOffInsideLightsEvent.AddListener(() => { if (this) lights(); });
        }
    }

    void lights()
    {
        mover.set_lights("headlight", controls.CTRL.IsTimeToLight());
        mover.set_lights("inside", controls.CTRL.IsTimeToInsideLight());
    }

    float brake_speed(float distance)
    {
        return Mathf.Sqrt(2f * deceleration * Mathf.Max(0f, distance));
    }

    void FixedUpdate()
    {
        if (train_collided) return;
        float dt = Time.deltaTime, v = mover.speed, target = max_speed;
        if (wait > 0f)
        {
            wait -= dt;
            return;
        }
        TrainCollisionMain o;
        float g = mover.gap_ahead(out o);
        if (!crazy && o != null) target = Mathf.Min(target, brake_speed(g - 10f));
        if (stop_point >= 0)
        {
            float s = Vector3.Distance(mover.pos, PathAnalizer.PA.points[stop_point]) - 5f;
            if (s < 1f && v < 0.5f)
            {
                station_stops_count++;
                PathAnalizer.PA.dereserve_station_path(mover.station_number_cur, mover.station_path_number_cur, train_id);
                stop_point = -1;
                wait = stop_time * (0.5f + (float)rnd.NextDouble());
                mover.move(0f, 5f);
                return;
            }
            target = Mathf.Min(target, brake_speed(s));
        }
        mover.move(v < target ? Mathf.Min(target, v + acceleration * dt) : Mathf.Max(target, v - 2f * deceleration * dt), 5f);
        if (mover.at_end && crazy) mover.wagon_tc[0].ForceCollide();  // a runaway runs into the buffer stop
        else if (mover.at_end)
        {
            mover.reverse_consist();
            lights();
            wait = stop_time;
        }
    }

    // the head passed point p: on coming onto a station path of its type it will stop at the far end,
    // unless the path is reserved for or held by another train
    public void passed(int p)
    {
        int s = mover.station_number_cur - 1, j = (mover.station_path_number_cur - 1) * 2;
        if (crazy || stop_point >= 0 || s < 0 || mover.station_type_cur != station_type_to_use) return;
        int p1 = PathAnalizer.PA.stations[s][j], p2 = PathAnalizer.PA.stations[s][j + 1];
        if ((p == p1 || p == p2) && PathAnalizer.PA.reserve_station_path(s + 1, j / 2 + 1, train_id)) stop_point = p == p1 ? p2 : p1;
    }

    // the player horns at it: it leaves sooner the nearer it is, and goes back when it stands against the horning train
    public void horn_action(int point, int id, float dist)
    {
        if (train_collided || crazy) return;
        wait = Mathf.Min(wait, Mathf.Sqrt(dist) * 0.05f);
        TrainCollisionMain o;
        mover.gap_ahead(out o);
        if (mover.speed < 0.01f && o != null && o.mtcur != null && o.mtcur.train_id == id)
        {
            mover.reverse_consist();
            lights();
        }
    }

    public void SaveData(ref GameData data)
    {
        data.DummyTrains[name] = new DummyTrainData { start_cur = mover.points_passed[mover.points_passed_cur], train_id = train_id, seed = seed,
                                                      sourceName = sourceName, station_type_to_use = station_type_to_use };
    }

    public void LoadData(ref GameData data)
    {
        // the generators make the AI trains from the save before the level starts (LoadTrainsFromSave)
    }
}
