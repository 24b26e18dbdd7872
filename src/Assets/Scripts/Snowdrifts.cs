using UnityEngine;

// Snowdrifts on the track (the children of this object, in order). The main train clears a drift by driving
// through it. One minimap icon (the child "icon" of this object) marks a drift; selected drifts are the task's.
public class Snowdrifts : MonoBehaviour
{
    public static Snowdrifts SD;
    public float clear_distance = 6f;
    public bool[] clear;
    public bool[] selected;

    Transform[] drifts;
    GameObject icon;

    void Awake()
    {
        SD = this;
        icon = transform.Find("icon").gameObject;
        drifts = new Transform[transform.childCount - 1];
        int n = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).gameObject != icon) drifts[n++] = transform.GetChild(i);
        }
        clear = new bool[drifts.Length];
        selected = new bool[drifts.Length];
        Restart();
    }

    void OnDestroy()
    {
        if (SD == this) SD = null;
    }

    void FixedUpdate()
    {
        MainTrain train = controls.CTRL.train;
        if (train == null) return;
        for (int i = 0; i < drifts.Length; i++)
        {
            if (!clear[i] && Vector3.Distance(train.wagon_pos[0], drifts[i].position) < clear_distance)
            {
                clear[i] = true;
                selected[i] = false;
                drifts[i].gameObject.SetActive(false);
            }
        }
    }

    // the first drift not cleared after the drift "after" (-1: from the first), other than "except" (-1: none)
    public int GetFirstSnowdriftNotClear(int after, int except)
    {
        for (int i = after + 1; i < drifts.Length; i++)
        {
            if (!clear[i] && i != except) return i;
        }
        return -1;
    }

    public void SetDriftsToSelected(int after, int except)
    {
        for (int i = 0; i < drifts.Length; i++)
        {
            selected[i] = !clear[i] && i > after && i != except;
        }
    }

    public Vector3 GetSnowdriftPosition(int num)
    {
        return drifts[num].position;
    }

    public void ShowMinimapIcon(bool show, int num)
    {
        icon.SetActive(show);
        if (show)
        {
            Vector3 pos = drifts[num].position;
            pos.y = icon.transform.position.y;
            icon.transform.position = pos;
        }
    }

    public void Restart()
    {
        for (int i = 0; i < drifts.Length; i++)
        {
            clear[i] = false;
            selected[i] = false;
            drifts[i].gameObject.SetActive(true);
        }
        icon.SetActive(false);
    }
}
