using UnityEngine;

// Markers over every wagon of a target; each marker is a child of this object until it is put on a wagon.
public class Target_wagons_indicator_full : MonoBehaviour
{
    Transform[] markers = new Transform[0];

    public void Hide_wagons_indicator_full_at_Start()
    {
        markers = new Transform[transform.childCount];
        for (int i = 0; i < markers.Length; i++)
        {
            markers[i] = transform.GetChild(i);
        }
        Hide_wagons_indicator_full();
    }

    public void Hide_wagons_indicator_full()
    {
        for (int i = 0; i < markers.Length; i++)
        {
            markers[i].gameObject.SetActive(false);
        }
    }

    // markers left on wagons come back, so that they do not go with wagons that are removed or moved
    public void ReParent()
    {
        for (int i = 0; i < markers.Length; i++)
        {
            markers[i].SetParent(transform);
            markers[i].localPosition = Vector3.zero;
        }
    }
}
