using UnityEngine;

// Damaged spots of the track (the children of this object; each has a child "icon" for the minimap).
// A spot made the target keeps its repair state (0: not repaired yet) until the level restarts.
public class TrackDamage : MonoBehaviour
{
    public static TrackDamage TD;
    public int target = -1;
    public int[] state;

    GameObject[] icons;

    void Awake()
    {
        TD = this;
        icons = new GameObject[transform.childCount];
        state = new int[transform.childCount];
        for (int i = 0; i < icons.Length; i++)
        {
            icons[i] = transform.GetChild(i).Find("icon").gameObject;
        }
        Restart();
    }

    void OnDestroy()
    {
        if (TD == this) TD = null;
    }

    public void SetAsTarget(int num, int repair_state)
    {
        target = num;
        state[num] = repair_state;
    }

    // -1: all spots, else only that one
    public void ShowIcons(int num)
    {
        for (int i = 0; i < icons.Length; i++)
        {
            icons[i].SetActive(num == -1 || num == i);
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
        target = -1;
        for (int i = 0; i < state.Length; i++)
        {
            state[i] = 0;
        }
        HideIcons();
    }
}
