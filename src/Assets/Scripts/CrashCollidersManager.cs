using UnityEngine;

// The colliders that wagons leave on the track after a crash (the children of this object, off until a crash).
// A restart takes them all off the track and back under this object.
public class CrashCollidersManager : MonoBehaviour
{
    public static CrashCollidersManager CCM;

    Transform[] colliders;

    void Awake()
    {
        CCM = this;
        colliders = new Transform[transform.childCount];
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i] = transform.GetChild(i);
        }
    }

    void OnDestroy()
    {
        if (CCM == this) CCM = null;
    }

    public void Restart()
    {
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].SetParent(transform);
            colliders[i].localPosition = Vector3.zero;
            colliders[i].localRotation = Quaternion.identity;
            colliders[i].gameObject.SetActive(false);
        }
    }
}
