using UnityEngine;

// A retarder of the sorting hill. The first one (BR) holds the hill read from terrain/<level>_brakers
// (written by PathAnalizeSave.BrakersProcessing) and sets the switch behind each retarder for the wagons
// rolling down, so that each cut reaches the sorting path of its wagon type (sortType 0) or destination (1),
// where the retarders stop it.
// File: count of retarders; "point:switch:order:state for path 1:...:state for path n" (state 2: path not behind it);
// wagon type of each sorting path "t1:...:tn"; "station:path 1:...:path n"; destination of each path "d1:...:dn".
public class braker : MonoBehaviour
{
    public static braker BR;
    public int nearpoint;
    public int station = -1;
    public int[] station_paths = new int[0];
    public int[] path_types = new int[0];
    public int[] path_destinations = new int[0];
    public float retarding = 2f;    // how fast the retarders of the sorting paths slow a rolling cut

    int[] brake_point = new int[0];
    int[] brake_switch = new int[0];
    int[][] brake_border = new int[0][];
    int[] last_routed_train;
    FreeTrain[] freetrains = new FreeTrain[0];
    int freetrains_refresh;

    void Awake()
    {
        if (BR == null)
        {
            BR = this;
            load(Resources.Load<TextAsset>("terrain/" + GameObject.Find("objects").GetComponent<ObjectsGenerator>().Level_name + "_brakers").text);
        }
    }

    void OnDestroy()
    {
        if (BR == this)
        {
            BR = null;
        }
    }

    static int[] parse_ints(string line, int from)
    {
        string[] data = line.Trim().Split(':');
        if (data.Length == 1 && data[0] == "") return new int[0];
        int[] result = new int[data.Length - from];
        for (int i = from; i < data.Length; i++)
        {
            result[i - from] = int.Parse(data[i]);
        }
        return result;
    }

    void load(string text)
    {
        string[] lines = text.Replace("\r", "").Split('\n');
        int count = int.Parse(lines[0]);
        brake_point = new int[count];
        brake_switch = new int[count];
        brake_border = new int[count][];
        for (int i = 0; i < count; i++)
        {
            int[] data = parse_ints(lines[1 + i], 0);
            brake_point[i] = data[0];
            brake_switch[i] = data[1];
            brake_border[i] = new int[data.Length - 3];
            System.Array.Copy(data, 3, brake_border[i], 0, brake_border[i].Length);
        }
        path_types = parse_ints(lines[count + 1], 0);
        int[] station_line = parse_ints(lines[count + 2], 0);
        station = station_line[0];
        station_paths = parse_ints(lines[count + 2], 1);
        path_destinations = lines.Length > count + 3 ? parse_ints(lines[count + 3], 0) : new int[0];
        last_routed_train = new int[count];
        restart();
    }

    int path_index(byte type, byte destination, int sortType)
    {
        int[] keys = sortType == 0 ? path_types : path_destinations;
        int value = sortType == 0 ? type : destination;
        for (int i = 0; i < keys.Length; i++)
        {
            if (keys[i] == value) return i;
        }
        return value % station_paths.Length;  // unlisted values share the paths in turn
    }

    public int get_station_path_by_type(byte type, byte destination, int sortType)
    {
        return station_paths[path_index(type, destination, sortType)];
    }

    public void restart()
    {
        for (int i = 0; i < last_routed_train.Length; i++)
        {
            last_routed_train[i] = -1;
        }
    }

    void FixedUpdate()
    {
        if (BR != this || controls.CTRL.train == null) return;
        if (--freetrains_refresh <= 0)
        {
            freetrains = FindObjectsOfType<FreeTrain>();
            freetrains_refresh = 30;
        }
        PathAnalizer pa = PathAnalizer.PA;
        FreeTrain main = controls.CTRL.train.freetrainMirror;
        for (int j = 0; j < freetrains.Length; j++)
        {
            FreeTrain ft = freetrains[j];
            if (ft == null || !ft.enabled || ft == main || ft.speed < 0.01f) continue;
            if (ft.station_number_cur == station && pa.check_train_point_is_on_station(ft.points_passed[ft.sec_point], station, ft.station_path_number_cur))  // wholly on the path
                ft.calc_speed = Mathf.Max(0f, ft.calc_speed - retarding * Time.deltaTime);
            for (int i = 0; i < brake_point.Length; i++)
            {
                if (ft.cur != brake_point[i] || last_routed_train[i] == ft.train_id) continue;
                TrainCollisionMain head = ft.wagon_tc[0];
                int state = brake_border[i][path_index(head.type, head.userType, controls.sortType)];
                if (state != 2 && pa.switch_switch_to_state(brake_switch[i], state, ft.train_id))
                {
                    last_routed_train[i] = ft.train_id;
                }
            }
        }
    }
}
