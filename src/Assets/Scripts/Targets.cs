using UnityEngine;

// One task of the level: a line "type:station:path:object[:start:end][:time|..|..|.. or sort|..]" of the targets file,
// or a task made in game (free hunt). type -100 is an empty free-hunt slot.
public class Targets
{
    public int type;
    public int station;
    public int path;
    public float start;                     // part of the station path, in percent
    public float end;
    public float start_checked;             // start/end put in order and kept within 0..100
    public float end_checked;
    public GameObject gameobject;
    public TrainCollisionMain[] wagons_tc;
    public TrainCollisionMain[] wagons_tc_full;
    public float timeLimit;                 // departure time (-100 when none)
    public float timeLimit2;                // arrival time
    public float timeLimit_fluctuation;
    public int[] extIntArray;               // sorting: destination per wagon, -1 = by wagon type
    public float completeTime = -100f;
    public int wagonForFreetrainReference = -1;

    public Targets(int type, int station, int path, float start, float end, GameObject gameobject, string name,
                   float randompropagationtime_2, float staticpropagationtime, float randompropagationtime,
                   float differencepropagationtime = 0f, bool pd_mode = false, int[] sortDecouplingSeq = null)
    {
        this.type = type;
        this.station = station;
        this.path = path;
        this.start = start;
        this.end = end;
        this.start_checked = Mathf.Clamp(Mathf.Min(start, end), 0f, 100f);
        this.end_checked = Mathf.Clamp(Mathf.Max(start, end), 0f, 100f);
        this.gameobject = gameobject;
        this.timeLimit = staticpropagationtime;
        this.timeLimit2 = randompropagationtime;
        this.timeLimit_fluctuation = differencepropagationtime;
        this.extIntArray = sortDecouplingSeq;
    }
}
