/*
 * Places the background trains along the main line when play starts. First it adds up the
 * per-class counts and spaces that many slots evenly by point index. It then assigns a class to
 * each slot using a fixed seed and forward probing. Next it either rebuilds the trains from a save
 * or spawns one per slot, based on a difficulty-dependent chance and an occasional service-train
 * substitute. In the editor, two inspector flags checked in Update either place preview cubes at
 * the slot points or delete them.
 */
using System.Collections.Generic;
using UnityEngine;
[ExecuteInEditMode]
public class DummyTrainGenerator : MonoBehaviour
{
    /// <summary>
    /// Service train entry. obj is the prefab, and quantity is how many more may still be spawned;
    /// it is decremented on each use. mission_complete is the lowest stored MissionComplete value
    /// that unlocks it, so the default -1 lets any non-negative progress pass.
    /// </summary>
    [System.Serializable]
    public class TrainToGen
    {
        public GameObject obj;
        public int quantity;
        public int mission_complete = -1;
    }
    /// <summary>
    /// Train prefabs indexed by class. quantitys[i] is the number of slots given to class i, so the
    /// two arrays must stay aligned.
    /// </summary>
    public GameObject[] objs;
    public TrainToGen[] service_trains;
    GameObject newobj;
    public int[] quantitys;
    int quantity;
    public int seed;
    public int points_in_main_line;
    int step;
    /// <summary>
    /// Chance that a slot actually spawns a train. Awake overwrites it from the difficulty when
    /// that is 0, 1 or 2.
    /// </summary>
    public float propability = 1.0f;
    public bool generate_objects_in_editor = false;
    public bool delete_objects_in_editor = false;
    /// <summary>
    /// One-based train ids that must not be spawned. An id equals the slot index plus one.
    /// </summary>
    public int[] ids_black_list = new int[0];

    /// <summary>
    /// Linear scan that returns true when train_id appears anywhere in ids_black_list.
    /// </summary>
    bool dont_create_by_id(int train_id)
    {
        for (int i = 0; i < ids_black_list.Length; i++)
        {
            if(train_id == ids_black_list[i])
            {
                return true;
            }
        }
        return false;
    }

    void Awake()
    {
        if (!Application.isPlaying) return;  // in the editor the trains are placed by the generate flag
        quantity = 0;
        for (int i = 0; i < quantitys.Length; i++)
        {
            quantity += quantitys[i];
        }
        // The fixed seed makes the class-to-slot layout identical on every run. The later
        // InitState reseeds the generator before the spawn decisions.
        Random.seed = seed;

        // Slots are evenly spaced by point index. For example, 1000 points and 8 trains give a
        // step of 125, so slot 3 starts at point 375. The class counts must sum to more than zero.
        step = points_in_main_line / quantity;

        int[] classes = new int[quantity];
        for (int i = 0; i < quantity; i++)
        {
            classes[i] = -1;
        }
        for (int i = 0; i < quantitys.Length; i++)
        {
            for (int k = 0; k < quantitys[i]; k++)
            {
                // Random.Range with ints excludes its upper bound, so the first pick lies in 0 to
                // quantity-2. A taken slot is probed forward with wraparound. There are exactly as
                // many slots as trains, so a free slot always exists and the probe ends.
                int slot = Random.Range(0, (quantity - 1));
                if (classes[slot] == -1)
                {
                    classes[slot] = i;
                }
                else
                {
                    int jump = slot;
                    while (classes[jump] != -1)
                    {
                        jump += 1; if(jump > (quantity - 1)) { jump = 0; }
                    }
                    classes[jump] = i;
                }
            }
        }

        // A save being loaded replaces the whole random spawn below.
        if(LoadTrainsFromSave())
        {
            return;
        }

        float d = 0.1f;
        float m = 0.5f;
        float t = 1f;

        int difficulty = 2;

        // A Freeplay_link object in the scene takes priority over the stored mission difficulty.
        if (GameObject.Find("Freeplay_link")) { difficulty = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().difficulty; }
        else { difficulty = PlayerPrefs.GetInt("Mission_Difficulty"); }

        // Difficulty 0 gives a 10% chance, 1 gives 50%, and 2 spawns every slot. Any other value
        // keeps the inspector probability.
        switch (difficulty)
        {
            case 0: propability = d; break;
            case 1: propability = m; break;
            case 2: propability = t; break;
        }

        int missionComplete = PlayerPrefs.GetInt("MissionComplete");

        // Reseeded from the clock, so which slots spawn and which service trains appear differ
        // between runs.
        Random.InitState(System.Environment.TickCount);

        for (int i = 0; i < quantity; i++)
        {
            // Ids are the slot index plus one, so a skipped or blacklisted slot leaves a gap in
            // the id sequence.
            if (Random.value <= propability && !dont_create_by_id(i + 1))
            {
                bool createDefault = true;

                // About a 15% chance per spawning slot to try a service train. If the picked entry
                // is used up or not yet unlocked, the slot falls back to its class prefab.
                if (service_trains != null && service_trains.Length > 0 && Random.Range(0f, 100f) < 15f)
                {
                    int rnd_service_train = Random.Range(0, service_trains.Length);

                    if(service_trains[rnd_service_train].quantity > 0 && missionComplete >= service_trains[rnd_service_train].mission_complete)
                    {
                        newobj = Instantiate(service_trains[rnd_service_train].obj, new Vector3(0f, 0f, 0f), Quaternion.identity);
                        // sourceName holds the prefab name, which LoadTrainsFromSave uses to
                        // reload the prefab from Resources/prefab.
                        newobj.GetComponent<DummyTrain>().sourceName = service_trains[rnd_service_train].obj.name;
                        service_trains[rnd_service_train].quantity--;
                        createDefault = false;
                    }
                }
                if (createDefault)
                {
                    newobj = Instantiate(objs[classes[i]], new Vector3(0f, 0f, 0f), Quaternion.identity);
                    newobj.GetComponent<DummyTrain>().sourceName = objs[classes[i]].name;
                }
                newobj.GetComponent<DummyTrain>().start_cur = i * step;
                newobj.GetComponent<DummyTrain>().train_id = i + 1;
                newobj.name += "_" + (i + 1).ToString();
            }
        }
    }

    /// <summary>
    /// Restores trains only when a Freeplay_link names a file to load. Each saved entry is
    /// instantiated from Resources/prefab/&lt;sourceName&gt; and gets back its start point, id and
    /// seed, and it is named by its dictionary key. Otherwise it returns false, so Awake generates
    /// trains randomly.
    /// </summary>
    bool LoadTrainsFromSave()
    {
        if (GameObject.Find("Freeplay_link") && GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().loadFromFile != "")
        {
            Dictionary<string, DummyTrainData> trainsData = DataPersistenceManager.DPM.GetData().DummyTrains;

            foreach (var data in trainsData)
            {
                newobj = Instantiate(Resources.Load("prefab/" + data.Value.sourceName) as GameObject, new Vector3(0f, 0f, 0f), Quaternion.identity);
                newobj.GetComponent<DummyTrain>().start_cur = data.Value.start_cur;
                newobj.GetComponent<DummyTrain>().train_id = data.Value.train_id;
                newobj.GetComponent<DummyTrain>().seed = data.Value.seed;
                newobj.GetComponent<DummyTrain>().sourceName = data.Value.sourceName;
                newobj.name = data.Key;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Editor preview that puts a 5-unit cube, parented to this object, at the path point of every
    /// slot. It uses the same step as Awake, so the spacing can be checked.
    /// </summary>
    void CreateObjsEditor()
    {
        quantity = 0;
        for (int i = 0; i < quantitys.Length; i++)
        {
            quantity += quantitys[i];
        }
        Random.seed = seed;

        step = points_in_main_line / quantity;

        for (int i = 0; i < quantity; i++)
        {
            GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.transform.SetParent(transform);
            cube.transform.position = GameObject.Find("path").GetComponent<PathAnalizer>().points[i * step];
            cube.transform.localScale = new Vector3(5, 5, 5);
        }
    }

    /// <summary>
    /// ExecuteInEditMode makes this run in the editor, so the two inspector flags act as buttons.
    /// Each flag is cleared at once so its action runs a single time. DestroyImmediate is needed
    /// because Destroy cannot be used in edit mode. The childCount loop ends because each call
    /// removes the child immediately.
    /// </summary>
    void Update()
    {
        
        if (!Application.isPlaying && generate_objects_in_editor) { generate_objects_in_editor = false; CreateObjsEditor(); }
        if (!Application.isPlaying && delete_objects_in_editor) { delete_objects_in_editor = false; while (transform.childCount > 0) DestroyImmediate(transform.GetChild(0).gameObject); }
    }
}
