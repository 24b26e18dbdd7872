/*
 * Holds everything a free-play save keeps: the free-play settings and level name, the controls
 * state, the AI and free trains keyed by object name, and the camera transforms. Arrays and
 * dictionaries start empty instead of null.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GameData
{
    //Freeplay_link settings and the level scene to load
    public string levelName;
    public string task;
    public string train;
    public int train_color_version;
    public int train_power_type;
    public int difficulty;
    public int season;
    public int time_of_day;
    public int sediment;

    //controls
    public bool realistic_mode_value;
    public int currentTarget;
    public TargetsData[] targets = new TargetsData[0];
    public float timeOfDay;
    public float offsetX;
    public float offsetY;
    public float offsetXRain;
    public float offsetYRain;
    public string[] addedTrains = new string[0];
    /// <summary>
    /// Looked up by name; DataPersistenceManager gives -1 for a name that is not here.
    /// </summary>
    public Dictionary<string, int> FreetrainBornCount = new Dictionary<string, int>();

    //trains
    public Dictionary<string, DummyTrainData> DummyTrains = new Dictionary<string, DummyTrainData>();
    public Dictionary<string, FreeTrainData> FreeTrains = new Dictionary<string, FreeTrainData>();

    //CameraControl
    public Vector3 train_averagePos_save;
    public Quaternion train_averageQuat_save;
    public Vector3 train_first_wagon_pos_save;
    public Vector3 train_last_wagon_pos_save;
    public Vector3[] camera_transform_save_position;
    public Quaternion[] camera_transform_save_rotation;
    public Vector3[] camera_transform_save_scale;
}
