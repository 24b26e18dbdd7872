/*
 * Saves and restores free-play games as one JSON file in the persistent data folder, using
 * Newtonsoft with a resolver that writes only public instance fields. NewGame builds a fresh
 * GameData from the Freeplay_link settings. LoadGame reads the file, copies its settings back onto
 * Freeplay_link, keeps both objects across the scene change and loads the saved level. In the
 * level, PreLoad hands the added train names to controls, and Load passes gameData to every active
 * IDataPersistence script and then restores the camera. SaveGame collects from the same scripts
 * and writes the file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DataPersistenceManager : MonoBehaviour
{
    public static DataPersistenceManager DPM;

    /// <summary>
    /// Starts as an empty GameData, so GetData never returns null before a game is created or
    /// loaded.
    /// </summary>
    private GameData gameData = new GameData();
    private const string fileName = "freeplay_save.json";
    private readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

    private class FieldsOnly : DefaultContractResolver // public fields only, as Unity's JsonUtility (no Vector3.normalized, Quaternion.eulerAngles)
    {
        protected override List<MemberInfo> GetSerializableMembers(System.Type type) { return type.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>().ToList(); }
    }

    private void Awake()
    {
        DPM = this;
    }

    public void NewGame(string levelName)
    {
        Freeplay_link link = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>();
        gameData = new GameData { levelName = levelName, task = link.task, train = link.train, train_color_version = link.train_color_version, train_power_type = link.train_power_type,
                                  difficulty = link.difficulty, season = link.season, time_of_day = link.time_of_day, sediment = link.sediment };
        // Keeps the manager through the level load, so the level can call SaveGame and Load on it.
        DontDestroyOnLoad(gameObject);
    }

    public void LoadGame()
    {
        string path = Path.Combine(Application.persistentDataPath, fileName);
        // With no save file nothing changes and no scene is loaded.
        if (!File.Exists(path)) return;
        gameData = JsonConvert.DeserializeObject<GameData>(File.ReadAllText(path), settings);
        Freeplay_link link = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>();
        link.task = gameData.task; link.train = gameData.train; link.train_color_version = gameData.train_color_version; link.train_power_type = gameData.train_power_type;
        link.difficulty = gameData.difficulty; link.season = gameData.season; link.time_of_day = gameData.time_of_day; link.sediment = gameData.sediment;
        link.loadFromFile = fileName;
        DontDestroyOnLoad(link.gameObject);
        DontDestroyOnLoad(gameObject);
        SceneManager.LoadScene(gameData.levelName);
    }

    public void SaveGame()
    {
        // FindObjectsOfType returns only active objects, so scripts on inactive objects add
        // nothing to the save.
        foreach (IDataPersistence dataPersistence in FindObjectsOfType<MonoBehaviour>().OfType<IDataPersistence>())
        {
            dataPersistence.SaveData(ref gameData);
        }
        // Each save overwrites the whole file.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, fileName), JsonConvert.SerializeObject(gameData, settings));
    }

    public void PreLoad()
    {
        controls.CTRL.Add_Train_Before_Load(gameData.addedTrains);
    }

    public void Load()
    {
        foreach (IDataPersistence dataPersistence in FindObjectsOfType<MonoBehaviour>().OfType<IDataPersistence>())
        {
            dataPersistence.LoadData(ref gameData);
        }
        StartCoroutine(FindObjectOfType<CameraControl>().SetPositionAfterLoad());
    }

    public GameData GetData()
    {
        return gameData;
    }

    public bool GetRealisticModeValue()
    {
        return gameData.realistic_mode_value;
    }

    public int GetFreetrainBornCountByName(string name)
    {
        // Returns -1 when the name is absent, so it can be told apart from a stored count of 0.
        return gameData.FreetrainBornCount.TryGetValue(name, out int count) ? count : -1;
    }
}
