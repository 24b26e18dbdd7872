using UnityEngine;

// Progress of the running mission: mission_complete is set by controls.mission_complete_window, so that the time limit
// no longer fails a mission already done; a restart of the level starts the mission again.
public class MissionProgress : MonoBehaviour
{
    public bool mission_complete;

    public void Start()
    {
        mission_complete = false;
    }
}
