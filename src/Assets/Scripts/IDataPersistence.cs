/// <summary>
/// Scripts with state to save; DataPersistenceManager calls these on every active one with the
/// shared GameData.
/// </summary>
public interface IDataPersistence
{
    void LoadData(ref GameData data);
    void SaveData(ref GameData data);
}
