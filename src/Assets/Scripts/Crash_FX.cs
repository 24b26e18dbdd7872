using UnityEngine;

// The crash effects (sparks, smoke, fire; the children of this object), placed on wagons when they crash.
// A restart stops them: all go off and come back under this object.
public class Crash_FX : MonoBehaviour
{
    public static Crash_FX FX;

    Transform[] effects;

    void Awake()
    {
        FX = this;
        effects = new Transform[transform.childCount];
        for (int i = 0; i < effects.Length; i++)
        {
            effects[i] = transform.GetChild(i);
        }
    }

    void OnDestroy()
    {
        if (FX == this) FX = null;
    }

    public void restart()
    {
        for (int i = 0; i < effects.Length; i++)
        {
            effects[i].gameObject.SetActive(false);
            effects[i].SetParent(transform);
            effects[i].localPosition = Vector3.zero;
            AudioSource sound = effects[i].GetComponent<AudioSource>();
            if (sound != null) sound.Stop();
        }
    }
}
