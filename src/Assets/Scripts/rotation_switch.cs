using UnityEngine;

// The turntable of the level: its bridge (the first child) turns the track toward one of the exits.
// A restart turns it back to the exit it had when the level began.
public class rotation_switch : MonoBehaviour
{
    public static rotation_switch RS;

    Transform bridge;
    Quaternion start_rotation;

    void Awake()
    {
        RS = this;
        bridge = transform.GetChild(0);
        start_rotation = bridge.localRotation;
    }

    void OnDestroy()
    {
        if (RS == this) RS = null;
    }

    public void restart()
    {
        bridge.localRotation = start_rotation;
    }
}
