// What a save keeps of a free train or of the wagon holder of a main train (GameData.FreeTrains, by the object name):
// its head on the path (the last passed point, its increment and the way on from it), its wagons and which of them crashed.
[System.Serializable]
public class FreeTrainData
{
    public int start_cur, start_increment;
    public float advance;
    public bool reversed;
    public string[] wagons;     // FreeTrain.wagon_keys
    public bool[] collided;
}
