using UnityEngine;

// The road traffic of the level: the cars' paths and the cars on them are the children of this object.
// A restart puts every child back where the level began (the cars then start their runs again).
public class RoadPaths : MonoBehaviour
{
    public static RoadPaths RP;

    Transform[] children;
    Vector3[] start_positions;
    Quaternion[] start_rotations;
    bool[] start_active;

    void Awake()
    {
        RP = this;
        children = GetComponentsInChildren<Transform>(true);
        start_positions = new Vector3[children.Length];
        start_rotations = new Quaternion[children.Length];
        start_active = new bool[children.Length];
        for (int i = 0; i < children.Length; i++)
        {
            start_positions[i] = children[i].localPosition;
            start_rotations[i] = children[i].localRotation;
            start_active[i] = children[i].gameObject.activeSelf;
        }
    }

    void OnDestroy()
    {
        if (RP == this) RP = null;
    }

    public void restart()
    {
        for (int i = 1; i < children.Length; i++)
        {
            children[i].localPosition = start_positions[i];
            children[i].localRotation = start_rotations[i];
            children[i].gameObject.SetActive(start_active[i]);
        }
    }
}
