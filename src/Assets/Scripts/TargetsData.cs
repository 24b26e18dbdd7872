// What a save keeps of a task made in game (GameData.targets, the free-hunt slots): its values, its train and wagons by name.
[System.Serializable]
public class TargetsData
{
    public int type, station, path;
    public float start, end;
    public string gameobject;
    public string[] wagons_tc, wagons_tc_full;  // FreeTrain.wagon_keys
}
