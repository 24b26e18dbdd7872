/*
 * Spreads a fixed number of shock hazards over the path's switch points, unless realistic mode is
 * on. Each hazard sits at a random switch point within its own band and is hidden where the path
 * is unpowered. restart moves the same objects to new points. With Is_Chinese set, each hazard is
 * also turned toward the next path point.
 */
using UnityEngine;

public class ElectricShockGenerator : MonoBehaviour
{
    public static ElectricShockGenerator instance;
    public GameObject obj;
    private GameObject[] ElectricShocks;
    public int quantity;
    int switch_points;

    int step;

    Vector3[] points;
    int[] switch_point_number;

    int rnd_step;
    float[] electricity;

    void OnDestroy()
    {
        if (instance != null) { instance = null; }
    }
    void Start()
    {
        if (GameObject.Find("Interface Camera").GetComponent<controls>().realistic_mode_value)
        {
            return;
        }

        if (instance == null) { instance = this; }
        else if (instance == this) { Destroy(gameObject); }


        ElectricShocks = new GameObject[quantity];

        points = GameObject.Find("path").GetComponent<PathAnalizer>().points;
        electricity = GameObject.Find("path").GetComponent<PathAnalizer>().electricity;
        switch_point_number = GameObject.Find("path").GetComponent<PathAnalizer>().switch_point_number;
        // The switch points are split into quantity+1 bands, so base index plus offset stays
        // inside the array. With 50 switch points and 4 shocks, the step is 10 and shock 2 lands
        // on an index from 20 to 29.
        step = switch_point_number.Length / (quantity + 1);
        for (int i = 0; i < quantity; i++)
        {
            rnd_step = Random.Range(0, Mathf.Min(10, switch_point_number.Length - i * step));
            ElectricShocks[i] = Instantiate(obj, new Vector3(0f, 0f, 0f), Quaternion.identity);
            ElectricShocks[i].transform.position = points[switch_point_number[i * step + rnd_step]];
            if(Advertisment.AD != null && Advertisment.AD.Is_Chinese) 
            {
                int nextpoint = PathAnalizer.PA.get_next_point(switch_point_number[i * step + rnd_step], 1);
                ElectricShocks[i].transform.LookAt(points[nextpoint]);
            }
            ElectricShocks[i].name += i;
            // Shocks on unpowered switch points are hidden rather than moved.
            if (electricity[switch_point_number[i * step + rnd_step]] < 0.5f)
            {
                ElectricShocks[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Re-places the existing shocks with a wider random offset of up to 30 switch points. Each is
    /// switched on or off by the electricity at its new point. Reactivating one calls
    /// ElectricShock.OnEnable, which restarts its color cycle.
    /// </summary>
    public void restart()
    {
        if (GameObject.Find("Interface Camera").GetComponent<controls>().realistic_mode_value)
        {
            return;
        }

        for (int i = 0; i < quantity; i++)
        {
            rnd_step = Random.Range(0, Mathf.Min(30, switch_point_number.Length - i * step));
            ElectricShocks[i].transform.position = points[switch_point_number[i * step + rnd_step]];
            if (Advertisment.AD != null && Advertisment.AD.Is_Chinese)
            {
                int nextpoint = PathAnalizer.PA.get_next_point(switch_point_number[i * step + rnd_step], 1);
                ElectricShocks[i].transform.LookAt(points[nextpoint]);
            }
            if (electricity[switch_point_number[i * step + rnd_step]] < 0.5f)
            {
                ElectricShocks[i].SetActive(false);
            }
            else
            {
                ElectricShocks[i].SetActive(true);
            }
        }
    }
}
