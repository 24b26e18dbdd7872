using UnityEngine;

// Rough spots of the track (the children of this object; each has a child "icon" for the minimap). The main train
// finds a spot when it passes it with the track measuring wagon on, and grinds a found spot away with the grinder on.
public class TrackRoughness : MonoBehaviour
{
    public static TrackRoughness TR;
    public float pass_distance = 6f;
    public bool[] found;
    public bool[] ground;

    Transform[] spots;
    GameObject[] icons;

    void Awake()
    {
        TR = this;
        spots = new Transform[transform.childCount];
        icons = new GameObject[spots.Length];
        found = new bool[spots.Length];
        ground = new bool[spots.Length];
        for (int i = 0; i < spots.Length; i++)
        {
            spots[i] = transform.GetChild(i);
            icons[i] = spots[i].Find("icon").gameObject;
        }
        Restart();
    }

    void OnDestroy()
    {
        if (TR == this) TR = null;
    }

    void FixedUpdate()
    {
        MainTrain train = controls.CTRL.train;
        if (train == null) return;
        bool measure = train.GetTrackMeasureWagonStatus();
        bool grind = train.GetGrinderStatus();
        if (!measure && !grind) return;
        for (int i = 0; i < spots.Length; i++)
        {
            if (ground[i] || Vector3.Distance(train.wagon_pos[0], spots[i].position) > pass_distance) continue;
            if (measure) found[i] = true;
            if (grind && found[i])
            {
                ground[i] = true;
                spots[i].gameObject.SetActive(false);
            }
        }
    }

    public int CheckFoundTrackRoughnessCount()
    {
        int count = 0;
        for (int i = 0; i < found.Length; i++)
        {
            if (found[i]) count++;
        }
        return count;
    }

    // -1: all found spots, else only that one
    public void ShowIcons(int num)
    {
        for (int i = 0; i < icons.Length; i++)
        {
            icons[i].SetActive(found[i] && !ground[i] && (num == -1 || num == i));
        }
    }

    public void HideIcons()
    {
        for (int i = 0; i < icons.Length; i++)
        {
            icons[i].SetActive(false);
        }
    }

    public void Restart()
    {
        for (int i = 0; i < spots.Length; i++)
        {
            found[i] = false;
            ground[i] = false;
            spots[i].gameObject.SetActive(true);
        }
        HideIcons();
    }
}
