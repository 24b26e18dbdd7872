using UnityEngine;

// Wagons standing in a dead end (a child of "tupiki"): at each start they are taken away with the chance
// propability (percent, set by difficulty), else they stand and show an icon on the minimap.
// Prefab: child "blocker" (the wagons) and child "icon" (the minimap icon).
public class Blocker : MonoBehaviour
{
    public float propability = 100f;
    public bool blocked;

    GameObject blocker_object;
    GameObject map_icon;

    void Awake()
    {
        blocker_object = transform.Find("blocker").gameObject;
        map_icon = transform.Find("icon").gameObject;
        map_icon.SetActive(false);
        blocked = blocker_object.activeSelf && enabled;
        blocker_object.SetActive(blocked);
    }

    void Start()
    {
        Restart();
    }

    // a blocker switched off (free play loaded from a save) leaves its dead end free
    void OnDisable()
    {
        RemoveFromMap();
    }

    public void Restart()
    {
        blocked = enabled && Random.Range(0f, 100f) >= propability;
        blocker_object.SetActive(blocked);
        map_icon.SetActive(false);
    }

    public void RemoveFromMap()
    {
        blocked = false;
        blocker_object.SetActive(false);
        map_icon.SetActive(false);
    }

    public void ShowIconOnMap(bool show)
    {
        map_icon.SetActive(show && blocked);
    }
}
