// What a save keeps of an AI train (GameData.DummyTrains, by the train's object name); the generators make it again from this.
[System.Serializable]
public class DummyTrainData
{
    public int start_cur, train_id, seed, station_type_to_use = -1;
    public string sourceName;
}
