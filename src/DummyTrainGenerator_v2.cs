/*
 * Places the background trains so that electric trains land on powered path points and the others
 * mostly on unpowered ones. First it grows the slot count until the evenly spaced slots sample
 * enough of each kind of point. It then assigns classes to slots with a fixed seed and forward
 * probing, optionally over a set of allowed point ranges. At spawn it applies the difficulty
 * chance, the blacklists and random or fixed-point service trains. With born ranges, it also
 * pushes each start point forward until its track blocks are free and it is far enough from the
 * previous train. Saved trains replace all of this when a save is loaded. In the editor, flags
 * checked in Update preview or clear the slots.
 */
using System.Collections.Generic;
using UnityEngine;
[ExecuteInEditMode]
public class DummyTrainGenerator_v2 : MonoBehaviour
{
    /// <summary>
    /// station_type_override of -1 keeps the prefab's own station type; any other value is written
    /// to the spawned train's station_type_to_use.
    /// </summary>
    [System.Serializable]
    public class TrainToGen
    {
        public GameObject obj;
        public int quantity;
        public int station_type_override = -1;
        public int mission_complete = -1;
    }

    [System.Serializable]
    public class Range
    {
        public int start;
        public int end;
    }

    /// <summary>
    /// Share of the non-electric trains counted against powered points when sizing the slots. The
    /// powered target is electric + non-electric × this value. The unpowered target is non-electric
    /// × (1 − this value).
    /// </summary>
    public float not_electric_on_electric_path = 0.3f;
    /// <summary>
    /// Scales the target when slots are added, so values above 1 add more spare slots per pass.
    /// </summary>
    public float quantity_mult = 1f;
    public TrainToGen[] trains;
    public TrainToGen[] service_trains;
    GameObject newobj;
    PathAnalizer pathanalizer;
    int quantity;
    int quantity_of_electric = 0;
    int quantity_of_not_electric = 0;
    int quantity_of_electric_on_path = 0;
    int quantity_of_not_electric_on_path = 0;
    public int seed;
    public int points_in_main_line;
    int step;
    public float propability = 1.0f;
    public bool generate_objects_in_editor = false;
    public bool delete_objects_in_editor = false;
    public int[] ids_black_list = new int[0];
    /// <summary>
    /// Point ranges, inclusive at both ends, whose slots spawn no train. A null array blocks
    /// nothing.
    /// </summary>
    public Range[] black_points_range;
    /// <summary>
    /// Colon-separated start:end pairs. When this is non-empty, slots are spread over these ranges
    /// instead of over the whole main line.
    /// </summary>
    public string bornRangeString = "";
    public Range[] born_points_range;
    

    bool check_if_in_black_range(int point)
    {
        bool ret = false;
        if(black_points_range == null) { return ret; }
        for (int i = 0; i < black_points_range.Length; i++)
        {
            if(point >= black_points_range[i].start && point <= black_points_range[i].end)
            {
                ret = true; break;
            }
        }
        return ret;
    }

    /// <summary>
    /// Returns true when currentBlock appears among the first currentIndex entries. Callers pass
    /// i*2, which covers both blocks recorded by every earlier slot.
    /// </summary>
    bool check_block_occupation(ref int[] blocksUsed, int currentBlock, int currentIndex)
    {
        bool ret = false;
        for (int i = 0; i < currentIndex; i++)
        {
            if(blocksUsed[i] == currentBlock) { ret = true; break; }
        }
        return ret;
    }

    /// <summary>
    /// Maps an offset into the joined born ranges to a path point by subtracting each range's width
    /// until the offset fits. With ranges 100:300 and 500:600, offset 240 skips the first range
    /// (width 200) and gives 540, while offset 200 gives 300. An offset past all ranges returns 0.
    /// </summary>
    int get_point_from_born_range(int offset)
    {
        int ret = 0;
        for (int i = 0; i < born_points_range.Length; i++)
        {
            int range = born_points_range[i].end - born_points_range[i].start;
            if (offset <= range) { ret = born_points_range[i].start + offset; break; }
            else { offset -= range; }
        }
        return ret;
    }

    /// <summary>
    /// Fixed start points for service trains. When this has entries, service trains are no longer
    /// mixed in randomly. Instead, one is placed at each listed point after the main loop, read in
    /// order, so it needs an entry for every service train counted.
    /// </summary>
    public int[] points_to_born_service_trains;
    bool dont_create_by_id(int train_id)
    {
        for (int i = 0; i < ids_black_list.Length; i++)
        {
            if (train_id == ids_black_list[i])
            {
                return true;
            }
        }
        return false;
    }

    void Awake()
    {
        // Looked up before the play-mode check, so CreateObjsEditor also has the path in edit
        // mode.
        pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();
        if (!Application.isPlaying) return;  // in the editor the trains are placed by the generate flag

        quantity = 0;
        for (int i = 0; i < trains.Length; i++)
        {
            quantity += trains[i].quantity;
            if(trains[i].obj.GetComponent<DummyTrain>().is_electric) { quantity_of_electric += trains[i].quantity; }
            else { quantity_of_not_electric += trains[i].quantity; }
        }
        Random.seed = seed;

        bool reSpaceRequired = true;

        // Grows the slot count until the sampled points offer enough powered and unpowered spots.
        // Example with 4 electric and 6 non-electric trains, share 0.3 and mult 1: the targets are
        // 5.8 powered and 4.2 unpowered. If 10 slots hit 5 powered points, quantity becomes 10 +
        // (int)(5.8 − 5) + 1 = 11, and the points are sampled again.
        while(reSpaceRequired)
        {
            step = points_in_main_line / quantity;

            quantity_of_electric_on_path = 0;
            quantity_of_not_electric_on_path = 0;


            for (int i = 0; i < quantity; i++)
            {
                if (pathanalizer.electricity[i * step] > 0.5f) { quantity_of_electric_on_path++; }
                else { quantity_of_not_electric_on_path++; }
            }


            reSpaceRequired = false;

            if (quantity_of_electric_on_path < quantity_of_electric + quantity_of_not_electric * not_electric_on_electric_path)
            {
                quantity += (int)(((quantity_of_electric + quantity_of_not_electric * not_electric_on_electric_path) * quantity_mult - (float)quantity_of_electric_on_path)) + 1;
                reSpaceRequired = true;
            }

            if (quantity_of_not_electric_on_path < quantity_of_not_electric * (1.0f - not_electric_on_electric_path))
            {
                quantity += (int)(((float)quantity_of_not_electric * (1.0f - not_electric_on_electric_path) * quantity_mult - (float)quantity_of_not_electric_on_path)) + 1;
                reSpaceRequired = true;
            }

        }

        bool bornRange = false;

        if(bornRangeString != "")
        {
            bornRange = true;
            int FullRange = 0;

            char[] splitter = { ':' };

            string[] spString = bornRangeString.Split(splitter);

            // Pairs are read in order, and an odd trailing value is dropped by the integer
            // division.
            born_points_range = new Range[spString.Length / 2];

            for (int i = 0; i < born_points_range.Length; i++)
            {
                born_points_range[i] = new Range();
                born_points_range[i].start = int.Parse(spString[i * 2]);
                born_points_range[i].end = int.Parse(spString[i * 2 + 1]);
                FullRange += (born_points_range[i].end - born_points_range[i].start);
            }

            // The step now spaces slots over the summed range widths rather than the main line. A
            // total width of 300 with 11 slots gives a step of 27.
            step = FullRange / quantity;
        }


        // -1 marks an empty slot. After respacing there are more slots than trains, so some slots
        // stay empty and are skipped at spawn.
        int[] classes = new int[quantity];
        for (int i = 0; i < quantity; i++)
        {
            classes[i] = -1;
        }

        bool jumpOut = false;

        for (int i = 0; i < trains.Length; i++)
        {
            bool needElectrify = trains[i].obj.GetComponent<DummyTrain>().is_electric;
            for (int k = 0; k < trains[i].quantity; k++)
            {
                int slot = Random.Range(0, (quantity - 1));
                if (needElectrify)
                {
                    int counter = 0;
                    // Electric trains probe past taken slots and past points with electricity
                    // below 0.5. The counter only grows on free unpowered slots, so after more
                    // than quantity of those the train takes any free slot. There are at least as
                    // many slots as trains, so a free slot always exists.
                    while (classes[slot] != -1 || (pathanalizer.electricity[bornRange ? get_point_from_born_range(slot * step) : slot * step] < 0.5f && ++counter <= quantity))
                    {
                        slot += 1;
                        if (slot > (quantity - 1)) { slot = 0; }
                    }
                    classes[slot] = i;
                }
                else
                {
                    int counter = 0;
                    // Once jumpOut is set it stays set, and every later non-electric train takes
                    // the next free slot without checking electricity.
                    if (jumpOut)
                    {
                        while (classes[slot] != -1)
                        {
                            slot += 1;
                            if (slot > (quantity - 1)) { slot = 0; }
                        }
                        classes[slot] = i;
                        continue;
                    }

                    // Non-electric trains avoid taken slots and powered points. Every probe is
                    // counted, and more than quantity probes raises jumpOut.
                    while (classes[slot] != -1 || pathanalizer.electricity[bornRange ? get_point_from_born_range(slot * step) : slot * step] > 0.5f)
                    {
                        counter++;
                        if(counter > quantity) { jumpOut = true; break; }
                        slot += 1;
                        if (slot > (quantity - 1)) { slot = 0; }
                    }
                    if (jumpOut)
                    {
                        while (classes[slot] != -1)
                        {
                            slot += 1;
                            if (slot > (quantity - 1)) { slot = 0; }
                        }
                        classes[slot] = i;
                        continue;
                    }
                    classes[slot] = i;
                }
            }
        }

        // A loaded save skips both the random spawn and the fixed service points below.
        if (LoadTrainsFromSave())
        {
            return;
        }

        float d = 0.1f;
        float m = 0.5f;
        float t = 1f;

        int difficulty = 2;

        if (GameObject.Find("Freeplay_link")) { difficulty = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>().difficulty; }
        else { difficulty = PlayerPrefs.GetInt("Mission_Difficulty"); }

        switch (difficulty)
        {
            case 0: propability = d; break;
            case 1: propability = m; break;
            case 2: propability = t; break;
        }

        int missionComplete = PlayerPrefs.GetInt("MissionComplete");

        // Reseeded from the clock, so only the slot layout repeats between runs and the spawn
        // rolls do not.
        Random.InitState(System.Environment.TickCount);

        int idCount = 0;
        int trainType = -1;

        bool bornServicesByRandom = false;

        if (points_to_born_service_trains == null) { bornServicesByRandom = true; }
        else { bornServicesByRandom = points_to_born_service_trains.Length == 0; }

        // Two entries per slot. Slot i writes the block at its start point to i*2 and the block
        // from get_next_block_point(point, -1) to i*2+1.
        int[] blocksUsed = new int[quantity * 2];
        System.Array.Fill(blocksUsed, -1);  // a skipped slot holds no block

        // Starts far away, so the 400-unit spacing check passes for the first train placed.
        Vector3 trainPosition = new Vector3(0f, 100000f, 0f);

        for (int i = 0; i < quantity; i++)
        {
            // idCount advances only on filled slots, so empty slots take no id. A slot lost to
            // probability, the blacklist or a black range still uses up its id.
            if(classes[i] != -1)
            {
                idCount++;
                trainType = -1;

                // The black range is tested against the plain slot offset i*step, not the
                // born-range point.
                if (Random.value <= propability && !dont_create_by_id(idCount) && !check_if_in_black_range(i*step))
                {
                    bool createDefault = true;

                    // A 20% roll per spawning slot, made only when no fixed service points are
                    // set.
                    if (service_trains != null & bornServicesByRandom && service_trains.Length > 0 && Random.Range(0f, 100f) < 20f)
                    {
                        int rnd_service_train = Random.Range(0, service_trains.Length);

                        if (service_trains[rnd_service_train].quantity > 0 && missionComplete >= service_trains[rnd_service_train].mission_complete)
                        {
                            newobj = Instantiate(service_trains[rnd_service_train].obj, new Vector3(0f, 0f, 0f), Quaternion.identity);
                            newobj.GetComponent<DummyTrain>().sourceName = service_trains[rnd_service_train].obj.name;
                            service_trains[rnd_service_train].quantity--;
                            trainType = service_trains[rnd_service_train].station_type_override;
                            createDefault = false;
                        }
                    }
                    if (createDefault)
                    {
                        newobj = Instantiate(trains[classes[i]].obj, new Vector3(0f, 0f, 0f), Quaternion.identity);
                        newobj.GetComponent<DummyTrain>().sourceName = trains[classes[i]].obj.name;
                        trainType = trains[classes[i]].station_type_override;
                    }

                    // Moves the start point forward along the path while any of these holds: its
                    // block or the block from get_next_block_point(point, -1) is used by an
                    // earlier slot, the point has no block (-1), or it is closer than 400 units to
                    // the last placed train. The distance starts as a straight line to that train
                    // and then adds each path segment walked.
                    if (bornRange)
                    {
                        int preCurrentPoint = get_point_from_born_range(i * step);

                        float distanceFromLastTrain = Vector3.Distance(pathanalizer.points[preCurrentPoint], trainPosition);

                        while (check_block_occupation(ref blocksUsed, pathanalizer.points_block[preCurrentPoint], i * 2) || check_block_occupation(ref blocksUsed, pathanalizer.points_block[pathanalizer.get_next_block_point(preCurrentPoint, -1)], i * 2) || pathanalizer.points_block[preCurrentPoint] == -1 || distanceFromLastTrain < 400f)
                        {
                            int oldPoint = preCurrentPoint;

                            preCurrentPoint = pathanalizer.get_next_point(preCurrentPoint, 1);

                            distanceFromLastTrain += Vector3.Distance(pathanalizer.points[preCurrentPoint], pathanalizer.points[oldPoint]);

                        }

                        blocksUsed[i * 2] = pathanalizer.points_block[preCurrentPoint];
                        blocksUsed[i * 2 + 1] = pathanalizer.points_block[pathanalizer.get_next_block_point(preCurrentPoint, -1)];
                        trainPosition = pathanalizer.points[preCurrentPoint];

                        newobj.GetComponent<DummyTrain>().start_cur = preCurrentPoint;
                    }
                    else { newobj.GetComponent<DummyTrain>().start_cur = i * step; }

                    newobj.GetComponent<DummyTrain>().train_id = idCount;
                    newobj.name += "_" + idCount.ToString();

                    // -1 keeps the prefab's own station type.
                    if(trainType != -1)
                    {
                        newobj.GetComponent<DummyTrain>().station_type_to_use = trainType;
                    }
                }
            }
        }

        int loopCount = 0;

        // Fixed-point service trains ignore probability, the blacklist and the black ranges. Their
        // ids continue after the last main-line id.
        if(!bornServicesByRandom)
        {
            for (int k = 0; k < service_trains.Length; k++)
            {
                for (int j = 0; j < service_trains[k].quantity; j++)
                {
                    idCount++;
                    newobj = Instantiate(service_trains[k].obj, new Vector3(0f, 0f, 0f), Quaternion.identity);
                    newobj.GetComponent<DummyTrain>().sourceName = service_trains[k].obj.name;
                    trainType = service_trains[k].station_type_override;
                    newobj.GetComponent<DummyTrain>().start_cur = points_to_born_service_trains[loopCount];
                    newobj.GetComponent<DummyTrain>().train_id = idCount;
                    newobj.name += "_" + idCount.ToString();

                    if (trainType != -1)
                    {
                        newobj.GetComponent<DummyTrain>().station_type_to_use = trainType;
                    }
                    loopCount++;
                }
            }
        }
    }

    /// <summary>
    /// Works like the first generator's loader, but also restores station_type_to_use when the save
    /// holds a value other than -1.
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
                if (data.Value.station_type_to_use != -1)
                {
                    newobj.GetComponent<DummyTrain>().station_type_to_use = data.Value.station_type_to_use;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Editor preview that sizes the slots with the same respacing loop as Awake. It then places
    /// cubes at i*step along the whole main line, without born ranges or class placement.
    /// </summary>
    void CreateObjsEditor()
    {
        quantity = 0; quantity_of_electric = 0; quantity_of_not_electric = 0;
        for (int i = 0; i < trains.Length; i++)
        {
            quantity += trains[i].quantity;
            if (trains[i].obj.GetComponent<DummyTrain>().is_electric) { quantity_of_electric += trains[i].quantity; }
            else { quantity_of_not_electric += trains[i].quantity; }
        }

        bool reSpaceRequired = true;

        while (reSpaceRequired)
        {
            step = points_in_main_line / quantity;

            quantity_of_electric_on_path = 0;
            quantity_of_not_electric_on_path = 0;


            for (int i = 0; i < quantity; i++)
            {
                if (pathanalizer.electricity[i * step] > 0.5f) { quantity_of_electric_on_path++; }
                else { quantity_of_not_electric_on_path++; }
            }


            reSpaceRequired = false;

            if (quantity_of_electric_on_path < quantity_of_electric + quantity_of_not_electric * not_electric_on_electric_path)
            {
                quantity += (int)(((quantity_of_electric + quantity_of_not_electric * not_electric_on_electric_path) * quantity_mult - (float)quantity_of_electric_on_path)) + 1;
                reSpaceRequired = true;
            }

            if (quantity_of_not_electric_on_path < quantity_of_not_electric * (1.0f - not_electric_on_electric_path))
            {
                quantity += (int)(((float)quantity_of_not_electric * (1.0f - not_electric_on_electric_path) * quantity_mult - (float)quantity_of_not_electric_on_path)) + 1;
                reSpaceRequired = true;
            }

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
    /// The same inspector buttons as the first generator, run only in edit mode.
    /// </summary>
    void Update()
    {

        if (!Application.isPlaying && generate_objects_in_editor) { generate_objects_in_editor = false; CreateObjsEditor(); }
        if (!Application.isPlaying && delete_objects_in_editor) { delete_objects_in_editor = false; while (transform.childCount > 0) DestroyImmediate(transform.GetChild(0).gameObject); }
    }
}
