/*
 * Builds a railway level's scene from text data. Object placements are read from coordinate files
 * in StreamingAssets, and prefabs loaded from Resources are parented under per-cell tile objects
 * beneath the "objects" root. In play mode Awake pauses time, spawns the main train and starts
 * CreateObjs. CreateObjs places objects, then terrain and water, drives the progress slider, and
 * finally chains into CreateSemaphores, which unpauses and hides the progress panel. Every stage
 * shares tiles through the "<x>x<z>" name of a grid cell of size unit. In the editor, two
 * inspector flags checked in Update either run a synchronous variant or clear the root.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

/// <summary>
/// ExecuteInEditMode makes Awake and Update run in the editor too, which is what lets the two
/// inspector flags work without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class ObjectsGenerator : MonoBehaviour
{
    /// <summary>
    /// Points at the instance that ran Awake most recently. It is set in Awake and cleared in
    /// OnDestroy only if it still points at this instance.
    /// </summary>
    public static ObjectsGenerator OG;
   public string Main_train_name;
   public int Main_train_color_version;
    /// <summary>
    /// Handed as-is to MainTrain.start_points in Awake, together with the single start point and
    /// increment below.
    /// </summary>
    public int[] Main_train_start_points = new int[1];
    public int Main_train_start_point;
    public int Main_train_start_increment;
    /// <summary>
    /// Awake overwrites this with -1 when realistic mode is off, so the default only survives in
    /// realistic mode.
    /// </summary>
    public float Yellow_speed_limit = 33;
    public float derail_mult = 1;
    public string Level_name;
    /// <summary>
    /// Season suffix appended to material names. If it is empty, the tree material swap is skipped,
    /// and after the object loop it is replaced by "_summer" for the terrain.
    /// </summary>
    public string Material_sufix;
    /// <summary>
    /// Either "" or "_simple". It chooses between the four-layer and single-texture terrain
    /// materials and is set only inside CreateObjs.
    /// </summary>
    string Material_sufix_simple;
    /// <summary>
    /// The "objects" root. Every tile parent is a direct child of it and is found by name, so tile
    /// names must be unique beneath it.
    /// </summary>
    GameObject mainparent;
    float progress = 0;
    /// <summary>
    /// slider and panel are looked up only in play mode, so the coroutines that use them must not
    /// run in edit mode.
    /// </summary>
    Slider slider;
    GameObject panel;

    /// <summary>
    /// Edit-mode one-shot trigger. Update resets it to false before running CreateObjsEditor, so
    /// ticking it places objects exactly once.
    /// </summary>
    public bool generate_objects_in_editor;
    /// <summary>
    /// Edit-mode one-shot trigger that destroys every child of the "objects" root.
    /// </summary>
    public bool delete_objects_in_editor;

    public MainTrain maintrain;
    AudioListener audiolistener;
    private void OnDestroy()
    {
        // The comparison keeps an older instance being destroyed from clearing a reference that a
        // newer instance has already taken.
        if (OG == this)
        {
            OG = null;
        }
    }

    /// <summary>
    /// Last loading stage, started only by CreateObjs. Each line of the semaphore file goes under
    /// an existing tile parent, and the loop yields every 100 lines. In play mode it then ends
    /// loading and hands control to the player.
    /// </summary>
    IEnumerator CreateSemaphores()
    {
        
        string flename = Level_name + "_coords_semaphores.txt";
        

        string filepath = Path.Combine(Application.streamingAssetsPath, flename);
        using StreamReader reader = new StreamReader(filepath);
       // The first line holds the object count used only for the progress bar. Objects start on
       // the second line, and the loop ends at end of file, not at that count.
       string stroka = reader.ReadLine();
        int obj_count = int.Parse(stroka);
        int count = 0;
        stroka = reader.ReadLine();
        // A name of "*" in the file means the previous line's name, so this has to carry over
        // between iterations.
        string last_name = "";
        char[] razd = { ':' };
        GameObject path_object = GameObject.Find("path");
        
        

        GameObject o = null;
        // Cell size of the tile grid. It must match the value CreateObjs used, or lookups here
        // would target cells that were never created.
        float unit = mainparent.GetComponent<DisableFarObjects>().unit;

        Vector3 position = Vector3.zero;
        Vector3 forward = Vector3.zero;
        Vector3 up = Vector3.zero;
        Vector3 scalevect = Vector3.zero;
        Quaternion q=Quaternion.identity;

        while (stroka != null)
        {
            count++;
            slider.value = 0.8f + count / (float)obj_count * 0.2f;

             // Fields are split on ':': name, position xyz, forward xyz, up xyz, scale xyz. For
             // semaphore lights, block, path, point and increment follow in fields 13 to 16.
             string[] data = stroka.Split(razd);

            string name = data[0];
            if (name == "*")
            {
                name = last_name;
            }

            last_name = name;

            // X is negated for position, forward and up, but not for scale. This mirrors the
            // file's coordinates across the YZ plane, the same way in every loader here.
            position.Set(-float.Parse(data[1], CultureInfo.InvariantCulture), float.Parse(data[2], CultureInfo.InvariantCulture), float.Parse(data[3], CultureInfo.InvariantCulture));
            forward.Set(
                -float.Parse(data[4], CultureInfo.InvariantCulture),
                float.Parse(data[5], CultureInfo.InvariantCulture),
                float.Parse(data[6], CultureInfo.InvariantCulture));
       up.Set(-float.Parse(data[7], CultureInfo.InvariantCulture),
                 float.Parse(data[8], CultureInfo.InvariantCulture),
                 float.Parse(data[9], CultureInfo.InvariantCulture));
            scalevect.Set(float.Parse(data[10], CultureInfo.InvariantCulture),
                            float.Parse(data[11], CultureInfo.InvariantCulture),
                            float.Parse(data[12], CultureInfo.InvariantCulture));
             // The rotation is rebuilt from the two stored axes instead of angles. Forward must be
             // non-zero for LookRotation to give a meaningful result.
             q = Quaternion.LookRotation(forward, up);

            bool is_semaphore = false;
            // Any name containing "semaphore_lights" is treated as a signal. Realistic mode swaps
            // in the "_r" prefab, and the "_k" variant is raised 1.2 units before the swap.
            // Otherwise every variant collapses to plain "semaphore_lights".
            if (name.Contains("semaphore_lights"))
            {
                if (controls.CTRL.realistic_mode_value)
                {
                    if (name == "semaphore_lights_k")
                    {
                        position.y = position.y + 1.2f;
                    }
                    name = "semaphore_lights_r";
                }
                else
                {
                    name = "semaphore_lights";
                }

                is_semaphore = true;
            }
            // Poles get a realistic-mode prefab too, so pole and light styles stay paired.
            if (name == "semaphore_stolb" && controls.CTRL.realistic_mode_value)
            {
                name = "semaphore_stolb_r";
            }



           
            // Cell name from world X and Z, floored so negatives round down. With unit 100,
            // position (-250, 0, 130) gives Floor(-2.5) = -3 and Floor(1.3) = 1, so the name is
            // "-3x1".
            string tile_name = Mathf.Floor(position.x / unit).ToString() + "x" + Mathf.Floor(position.z / unit).ToString();
            // Unlike CreateObjs, this lookup never creates a tile. The cell must already exist
            // from an object or a terrain tile, or .gameObject on the null result throws.
            GameObject tile = mainparent.transform.Find(tile_name).gameObject;

            
            o = Instantiate(Resources.Load(name), position, q, tile.transform) as GameObject;
            o.name = name;
            o.transform.localScale = scalevect;

            if (is_semaphore)
            {
                // The semaphore component may sit on a child of the prefab, so a child search is
                // used.
                semaphore script = o.GetComponentInChildren<semaphore>();
                script.block = int.Parse(data[13]);
                script.path = int.Parse(data[14]);
                script.point = int.Parse(data[15]);
                script.increment = int.Parse(data[16]);
                // Every semaphore shares the one scene object named "path", looked up once before
                // the loop.
                script.path_object = path_object;
            }

            o.transform.SetParent(tile.transform);

            stroka = reader.ReadLine();

            // Yielding every 100 lines spreads the work over frames so the progress slider keeps
            // redrawing.
            if (count % 100 == 0) yield return null;
        }
    
        reader.Close();

        // Edit mode has no UI references, and the finishing steps are meant for play mode only.
        if (Application.isPlaying)
        {
            // Distance culling is enabled only now, once every tile and its children exist. Each
            // of the yields that follow lets the previous step settle for a frame.
            GetComponent<DisableFarObjects>().enabled = true; yield return null;
            // Saved state is applied after all scene objects exist, because loading presumably
            // targets objects created above. PreLoad runs first with a frame between it and Load.
            if (controls.CTRL.loadedFromSave)
            {
                DataPersistenceManager.DPM.PreLoad(); yield return null;
                DataPersistenceManager.DPM.Load(); yield return null; yield return null;
            }


            // Undoes the pause set in Awake. This must come before WaitForSeconds, which counts
            // scaled time and would never finish at a time scale of 0.
            Time.timeScale = 1;

            yield return new WaitForSeconds(0.1f);
            if (Advertisment.AD) Advertisment.AD.HideBanner();
            panel.SetActive(false);
            
            // The audio listener is unpaused only when the interface camera's effects volume is
            // above 0.05. Otherwise it stays as it was.
            if (GameObject.Find("Interface Camera").GetComponent<controls>().fxvolume_value > 0.05f)
            {
               AudioListener.pause = false;
            }
            GameObject.Find("Interface Camera").GetComponent<controls>().keyboard_input_enabled = true;

        }
      

    }

    /// <summary>
    /// Main loading coroutine. It places every object line, configures terrain materials for the
    /// season and level, builds terrain tiles and water, then starts CreateSemaphores. The progress
    /// bar covers 0 to 0.68 for objects and 0.68 to 0.80 for terrain.
    /// </summary>
    IEnumerator CreateObjs()
    {
        string flename = Level_name + "_coords.txt";

        string filepath = Path.Combine(Application.streamingAssetsPath, flename);

        using StreamReader reader = new StreamReader( filepath );

        string stroka = reader.ReadLine();
        // obj_data holds the '|'-separated parts of an "obj!" name. Index 0 is the prefab name,
        // and index 1 is an extra value read by roads, brakers and shadow names.
        string[] obj_data = new string[2];
        int obj_count = int.Parse(stroka);
        int count = 0;
        stroka = reader.ReadLine();
        string last_name = "";
    
        char[] razd = { ':' };
        char[] obj_razd = { '|' };
        string[] data;
        GameObject o = null;


        float unit = mainparent.GetComponent<DisableFarObjects>().unit;
        Material treesmat;
        Vector3 position = Vector3.zero;
        Vector3 forward = Vector3.zero;
        Vector3 up = Vector3.zero;
        Vector3 scalevect = Vector3.zero;
        Quaternion q = Quaternion.identity;
       
        GameObject parenttile; 
        Transform ps;
        string tile_name; string name;
        Renderer rend;
        Texture tex;
        // The seasonal tree material falls back to the plain one when no material exists for the
        // suffix.
        treesmat = Resources.Load("material/trees" + Material_sufix, typeof(Material)) as Material;
        if(treesmat == null) treesmat = Resources.Load("material/trees", typeof(Material)) as Material;
        // Four materials chosen by two flags on "obj!" entries: transparent or not, and "2UV!" or
        // not. The fifth is applied only at night when z-depth quality is 0.
        Material mat = Resources.Load("material/objects_tex_per_object", typeof(Material)) as Material;
        Material mat_trans = Resources.Load("material/objects_tex_per_object_transparent", typeof(Material)) as Material;
        Material mat_2uv = Resources.Load("material/objects_tex_per_object_2UV", typeof(Material)) as Material;
        Material mat_trans_2uv = Resources.Load("material/objects_tex_per_object_transparent_2UV", typeof(Material)) as Material;
        Material mat_obj_skipped_by_z = Resources.Load("material/objects_skipped_by_depth", typeof(Material)) as Material;


        // One property block is reused for all roads. Per-renderer texture overrides go through it
        // so the shared road material is never modified.
        MaterialPropertyBlock propBlock = new MaterialPropertyBlock();

        bool dirrectshadows = true;
        int pereezd_count = 0;
        bool need2to2UVproccess;
        while (stroka != null) 
        {


            count++;
            slider.value = count / (float)obj_count * 0.68f;

            data = stroka.Split(razd);



            name = data[0];
            if (name == "*")
            {
                name = last_name;
            }

            last_name = name;

            position.Set(-float.Parse(data[1], CultureInfo.InvariantCulture), float.Parse(data[2], CultureInfo.InvariantCulture), float.Parse(data[3], CultureInfo.InvariantCulture));
            forward.Set(
                -float.Parse(data[4], CultureInfo.InvariantCulture),
                float.Parse(data[5], CultureInfo.InvariantCulture),
                float.Parse(data[6], CultureInfo.InvariantCulture));
            up.Set(-float.Parse(data[7], CultureInfo.InvariantCulture),
                    float.Parse(data[8], CultureInfo.InvariantCulture),
                    float.Parse(data[9], CultureInfo.InvariantCulture));
            scalevect.Set(float.Parse(data[10], CultureInfo.InvariantCulture),
                            float.Parse(data[11], CultureInfo.InvariantCulture),
                            float.Parse(data[12], CultureInfo.InvariantCulture));
             q = Quaternion.LookRotation(forward, up);
            tile_name = Mathf.Floor(position.x / unit).ToString() + "x" + Mathf.Floor(position.z / unit).ToString();

            // Tile parents are created on demand the first time an object lands in a cell.
            // CreateSemaphores later depends on them existing.
            ps = mainparent.transform.Find(tile_name);
            if (ps)
            {
                parenttile = ps.gameObject;
            }
            else
            {
                parenttile = new GameObject(tile_name);
                parenttile.transform.SetParent(mainparent.transform);
            }
            dirrectshadows = true;
            // A "tree!" prefix marks trees. At ShadowQuality 0, trees on even-numbered lines of
            // the file keep dirrectshadows false, and that makes the block below skip them
            // entirely, halving the tree count.
            if (name.Contains("tree!"))
            {
                if (PlayerPrefs.GetInt("ShadowQuality") == 0 && count % 2 == 0)
                {
                    dirrectshadows = false;
                }


                name = name.Replace("tree!", "");

            }
           

            need2to2UVproccess = false;

            bool giveobjdata = false;
            // An "obj!" prefix marks objects that get per-object textures. The "2UV!" marker is
            // removed wherever it appears, and the remainder is split on '|'. For example,
            // "obj!2UV!shed_trans|3" becomes name "shed_trans" with obj_data[1] "3" and the two-UV
            // materials selected.
            if (name.Contains("obj!"))
            {
                if (name.Contains("2UV!"))
                {
                    name = name.Replace("2UV!", "");
                    need2to2UVproccess = true;


                }
                name = name.Replace("obj!", "");

                obj_data = name.Split(obj_razd);

                 giveobjdata = true;
                name = obj_data[0];
            }

           

                // Anything not flagged as a skipped tree is placed. That includes every non-tree
                // line, because dirrectshadows is reset to true before each line.
                if (dirrectshadows)
                {
               
                // The prefab is loaded with the full name, suffixes included. The "_trans", "_dop"
                // and "_one_side" strippings below change only the texture name, not which prefab
                // is used.
                o = Instantiate(Resources.Load(name), position, q, parenttile.transform) as GameObject;

                o.name = name;
                o.transform.localScale = scalevect;


                // Only the first renderer found, itself or a child, receives the material, shadow
                // and property-block changes below.
                rend = o.GetComponentInChildren<Renderer>();
                
                // The tree material is swapped only on renderers still using the asset named
                // "trees", and only when a season suffix was set.
                if (rend.sharedMaterial.name == "trees" && Material_sufix != "")
                {
                    rend.sharedMaterial = treesmat;
                }


                if (name == "pereezd_2_paths")
                {
                    // Crossings read their controlled block from field 13. A running counter makes
                    // the names unique: pereezd_2_paths_0, pereezd_2_paths_1, and so on.
                    o.GetComponent<Pereezd>().controlled_block = int.Parse(data[13]);
                    o.name = o.name + "_" + pereezd_count;
                    pereezd_count++;


                }

                // A night mode of 0 turns off the "Light" child of lamps, masts and crossings.
                // These prefabs are expected to have such a child, because Find is not
                // null-checked for them, while depot prefabs are checked first.
                if (controls.CTRL.night_mode_value == 0)
                {
                    if (name.Contains("Fonar") || name == "machta" || name == "perehod")
                    {
                        o.transform.Find("Light").gameObject.SetActive(false);
                    }
                    if (name.Contains("depo") && o.transform.Find("Light"))
                    {
                        o.transform.Find("Light").gameObject.SetActive(false);
                    }
                }
                else
                {
                    // Night mode with z-depth quality 0 gives wires and girders a material that is
                    // skipped by depth. The check uses o.name, which equals name except for
                    // crossings.
                    if (controls.CTRL.z_depth_quality_value == 0)
                    {
                        if (o.name.Contains("provod") || o.name.Contains("elekto_rigel"))
                        {
                            rend.sharedMaterial = mat_obj_skipped_by_z;
                        }
                    }
                }

                if (giveobjdata)
                {
                    // Roads pick their texture by version from obj_data[1]. "road|2" loads
                    // "textures/road_v2", and if that texture is missing the prefab keeps its own.
                    if (name.Contains("road"))
                    {
                        tex = Resources.Load("textures/road_v" + obj_data[1]) as Texture;
                        if (tex != null)
                        {
                            // Reading the block first keeps any overrides the renderer already has
                            // before _MainTex is set.
                            rend.GetPropertyBlock(propBlock);
                            propBlock.SetTexture("_MainTex", tex);
                            rend.SetPropertyBlock(propBlock);
                        }
                    }
                    else
                    {



                        // The order of stripping matters. "_trans" is removed before "_dop", so
                        // "shed_trans_dop" ends up as texture name "shed", using a transparent
                        // material and casting shadows. TransparentObjectOpacity receives the
                        // placement position.
                        if (name.Contains("_trans"))
                        {
                            name = name.Replace("_trans", "");
                            if (need2to2UVproccess)
                            {
                                rend.sharedMaterial = mat_trans_2uv;
                            }
                            else
                            {
                                rend.sharedMaterial = mat_trans;
                            }
                            o.AddComponent<TransparentObjectOpacity>();
                            o.GetComponent<TransparentObjectOpacity>().pos = position;
                        }
                        else
                        {
                            if (need2to2UVproccess)
                            {
                                rend.sharedMaterial = mat_2uv;
                            }
                            else
                            {
                                rend.sharedMaterial = mat;
                            }

                       
                        }
                        // Per-object textured objects cast no shadow by default. Only "_dop" and
                        // braker objects turn casting back on.
                        rend.shadowCastingMode = ShadowCastingMode.Off;
                        bool dir_cast_shades_on = false;
                        if (name.Contains("_dop"))
                        {
                            name = name.Replace("_dop", "");
                            rend.shadowCastingMode = ShadowCastingMode.On;
                             dir_cast_shades_on = true;
                        }
                        // Brakers also cast shadows. Left, right and one-sided variants collapse
                        // to "braker" so they share one texture name, and the near point comes
                        // from obj_data[1], so such entries need a '|' part.
                        if (name.Contains("braker"))
                        {
                            if (name.Contains("_one_side"))
                            {
                                name = name.Replace("_one_side", "");
                            }
                            rend.shadowCastingMode = ShadowCastingMode.On;
                             dir_cast_shades_on = true;

                            if (name == "braker" || name == "braker_left" || name == "braker_right")
                            {
                                o.GetComponent<braker>().nearpoint = int.Parse(obj_data[1]);
                                name = "braker";
                            }
               }

                        // TexturePerObject is given the cleaned name, with the "_trans", "_dop",
                        // "_one_side" and side parts already removed.
                        o.AddComponent<TexturePerObject>();
                        o.GetComponent<TexturePerObject>().texture_name = name;
                        // A baked shadow name is set only when shadows are enabled and the object
                        // doesn't cast its own. "shed|2" gives "shed_2direct_shadow", which
                        // requires obj_data[1].
                        if (PlayerPrefs.GetInt("ShadowQuality") != 0 && ! dir_cast_shades_on)
                        {
                            o.GetComponent<TexturePerObject>().shadow_name = name + "_" + obj_data[1] + "direct_shadow";
                        }

                    }
        }
            }


            


            stroka = reader.ReadLine();
           if (count%100 == 0) yield return null;
         }

         // Reads per-level terrain texture settings from the "Levels" TextAsset in Resources. This
         // runs only after the object loop.
         Levels_textures level_textures = JsonUtility.FromJson<Levels_textures>(((TextAsset)Resources.Load("Levels")).text);
       
        // Level number to array index: "level_3" gives 2. Level_name must be "level_" followed by
        // an integer of at least 1 that is present in the JSON array.
        int n = int.Parse(Level_name.Replace("level_",""))-1;
       
        // The default season applies only to terrain from here on. Trees were already handled with
        // the empty suffix, so they were not swapped.
        if(Material_sufix == "") Material_sufix = "_summer";

        Material_sufix_simple = "";
        if (controls.CTRL.simple_terrain_shader_value) Material_sufix_simple = "_simple";

        // The terrain materials come in full and "_simple" forms. mats is ordered opaque,
        // transparent, no-z-write to match the three material slots of multi-material tiles.
        mat = Resources.Load("material/MobileTerrain" + Material_sufix_simple, typeof(Material)) as Material;
        mat_trans = Resources.Load("material/MobileTerrainTransparent" + Material_sufix_simple, typeof(Material)) as Material;

        Material mat_no_zwrite = Resources.Load("material/MobileTerrainNoZWrite" + Material_sufix_simple, typeof(Material)) as Material;

        Material[] mats = new Material[3] { mat, mat_trans, mat_no_zwrite };

        // The camera control is handed the transparent terrain material as its first entry.
        controls.CTRL.cameracontrol.transparentMaterial[0] = mats[1];
        controls.CTRL.cameracontrol.transparentMaterialSet = 1;

        mat_trans.SetFloat("_DistanceMultiplier", 20);

        if (Material_sufix_simple == "")
        {


            // The full shader blends four layers. Season array indices 0 to 3 map to _MainTex,
            // _MainTexG, _MainTexB and _MainTexA, and each tile value sets a uniform X and Y
            // scale. A suffix other than the four seasons matches no case, and the materials keep
            // their asset textures.
            switch (Material_sufix)
            {
                case "_summer":
                    mat.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].summer_texture[0]));
                    Vector2 tile = new Vector2();
                    tile.x = level_textures.level_textures[n].summer_texture_tile[0];
                    tile.y = level_textures.level_textures[n].summer_texture_tile[0];
                    mat.SetTextureScale("_MainTex", tile);

                    mat.SetTexture("_MainTexG", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].summer_texture[1]));
                    tile.x = level_textures.level_textures[n].summer_texture_tile[1];
                    tile.y = level_textures.level_textures[n].summer_texture_tile[1];
                    mat.SetTextureScale("_MainTexG", tile);

                    mat.SetTexture("_MainTexB", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].summer_texture[2]));
                    tile.x = level_textures.level_textures[n].summer_texture_tile[2];
                    tile.y = level_textures.level_textures[n].summer_texture_tile[2];
                    mat.SetTextureScale("_MainTexB", tile);

                    mat.SetTexture("_MainTexA", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].summer_texture[3]));
                    tile.x = level_textures.level_textures[n].summer_texture_tile[3];
                    tile.y = level_textures.level_textures[n].summer_texture_tile[3];
                    mat.SetTextureScale("_MainTexA", tile);
                    break;
                case "_autumn":
                    mat.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].autumn_texture[0]));
                    tile = new Vector2();
                    tile.x = level_textures.level_textures[n].autumn_texture_tile[0];
                    tile.y = level_textures.level_textures[n].autumn_texture_tile[0];
                    mat.SetTextureScale("_MainTex", tile);

                    mat.SetTexture("_MainTexG", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].autumn_texture[1]));
                    tile.x = level_textures.level_textures[n].autumn_texture_tile[1];
                    tile.y = level_textures.level_textures[n].autumn_texture_tile[1];
                    mat.SetTextureScale("_MainTexG", tile);

                    mat.SetTexture("_MainTexB", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].autumn_texture[2]));
                    tile.x = level_textures.level_textures[n].autumn_texture_tile[2];
                    tile.y = level_textures.level_textures[n].autumn_texture_tile[2];
                    mat.SetTextureScale("_MainTexB", tile);

                    mat.SetTexture("_MainTexA", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].autumn_texture[3]));
                    tile.x = level_textures.level_textures[n].autumn_texture_tile[3];
                    tile.y = level_textures.level_textures[n].autumn_texture_tile[3];
                    mat.SetTextureScale("_MainTexA", tile);
                    break;
                case "_winter":
                    mat.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].winter_texture[0]));
                    tile = new Vector2();
                    tile.x = level_textures.level_textures[n].winter_texture_tile[0];
                    tile.y = level_textures.level_textures[n].winter_texture_tile[0];
                    mat.SetTextureScale("_MainTex", tile);

                    mat.SetTexture("_MainTexG", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].winter_texture[1]));
                    tile.x = level_textures.level_textures[n].winter_texture_tile[1];
                    tile.y = level_textures.level_textures[n].winter_texture_tile[1];
                    mat.SetTextureScale("_MainTexG", tile);

                    mat.SetTexture("_MainTexB", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].winter_texture[2]));
                    tile.x = level_textures.level_textures[n].winter_texture_tile[2];
                    tile.y = level_textures.level_textures[n].winter_texture_tile[2];
                    mat.SetTextureScale("_MainTexB", tile);

                    mat.SetTexture("_MainTexA", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].winter_texture[3]));
                    tile.x = level_textures.level_textures[n].winter_texture_tile[3];
                    tile.y = level_textures.level_textures[n].winter_texture_tile[3];
                    mat.SetTextureScale("_MainTexA", tile);
                    break;
                case "_spring":
                    mat.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].spring_texture[0]));
                    tile = new Vector2();
                    tile.x = level_textures.level_textures[n].spring_texture_tile[0];
                    tile.y = level_textures.level_textures[n].spring_texture_tile[0];
                    mat.SetTextureScale("_MainTex", tile);

                    mat.SetTexture("_MainTexG", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].spring_texture[1]));
                    tile.x = level_textures.level_textures[n].spring_texture_tile[1];
                    tile.y = level_textures.level_textures[n].spring_texture_tile[1];
                    mat.SetTextureScale("_MainTexG", tile);

                    mat.SetTexture("_MainTexB", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].spring_texture[2]));
                    tile.x = level_textures.level_textures[n].spring_texture_tile[2];
                    tile.y = level_textures.level_textures[n].spring_texture_tile[2];
                    mat.SetTextureScale("_MainTexB", tile);

                    mat.SetTexture("_MainTexA", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].spring_texture[3]));
                    tile.x = level_textures.level_textures[n].spring_texture_tile[3];
                    tile.y = level_textures.level_textures[n].spring_texture_tile[3];
                    mat.SetTextureScale("_MainTexA", tile);
                    break;

            }

            // The transparent and no-z-write materials copy every layer and scale from the opaque
            // one, so all three terrain materials look the same.
            mat_trans.SetTexture("_MainTex", mat.GetTexture("_MainTex"));
            mat_trans.SetTextureScale("_MainTex", mat.GetTextureScale("_MainTex"));

            mat_trans.SetTexture("_MainTexG", mat.GetTexture("_MainTexG"));
            mat_trans.SetTextureScale("_MainTexG", mat.GetTextureScale("_MainTexG"));

            mat_trans.SetTexture("_MainTexB", mat.GetTexture("_MainTexB"));
            mat_trans.SetTextureScale("_MainTexB", mat.GetTextureScale("_MainTexB"));

            mat_trans.SetTexture("_MainTexA", mat.GetTexture("_MainTexA"));
            mat_trans.SetTextureScale("_MainTexA", mat.GetTextureScale("_MainTexA"));

            mat_no_zwrite.SetTexture("_MainTex", mat.GetTexture("_MainTex"));
            mat_no_zwrite.SetTextureScale("_MainTex", mat.GetTextureScale("_MainTex"));

            mat_no_zwrite.SetTexture("_MainTexG", mat.GetTexture("_MainTexG"));
            mat_no_zwrite.SetTextureScale("_MainTexG", mat.GetTextureScale("_MainTexG"));

            mat_no_zwrite.SetTexture("_MainTexB", mat.GetTexture("_MainTexB"));
            mat_no_zwrite.SetTextureScale("_MainTexB", mat.GetTextureScale("_MainTexB"));

            mat_no_zwrite.SetTexture("_MainTexA", mat.GetTexture("_MainTexA"));
            mat_no_zwrite.SetTextureScale("_MainTexA", mat.GetTextureScale("_MainTexA"));




        }
        else
        {

            // The simple shader uses only the first layer of the season, so only _MainTex is set
            // and copied.
            switch (Material_sufix)
            {
                case "_summer":
                    mat.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].summer_texture[0]));
                    Vector2 tile = new Vector2();
                    tile.x = level_textures.level_textures[n].summer_texture_tile[0];
                    tile.y = level_textures.level_textures[n].summer_texture_tile[0];
                    mat.SetTextureScale("_MainTex", tile);

                    break;
                case "_autumn":
                    mat.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].autumn_texture[0]));
                    tile = new Vector2();
                    tile.x = level_textures.level_textures[n].autumn_texture_tile[0];
                    tile.y = level_textures.level_textures[n].autumn_texture_tile[0];
                    mat.SetTextureScale("_MainTex", tile);

                    break;
                case "_winter":
                    mat.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].winter_texture[0]));
                    tile = new Vector2();
                    tile.x = level_textures.level_textures[n].winter_texture_tile[0];
                    tile.y = level_textures.level_textures[n].winter_texture_tile[0];
                    mat.SetTextureScale("_MainTex", tile);
                    break;
                case "_spring":
                    mat.SetTexture("_MainTex", (Texture)Resources.Load("textures/" + level_textures.level_textures[n].spring_texture[0]));
                    tile = new Vector2();
                    tile.x = level_textures.level_textures[n].spring_texture_tile[0];
                    tile.y = level_textures.level_textures[n].spring_texture_tile[0];
                    mat.SetTextureScale("_MainTex", tile);
                    break;

            }

            mat_trans.SetTexture("_MainTex", mat.GetTexture("_MainTex"));
            mat_trans.SetTextureScale("_MainTex", mat.GetTextureScale("_MainTex"));

            mat_no_zwrite.SetTexture("_MainTex", mat.GetTexture("_MainTex"));
            mat_no_zwrite.SetTextureScale("_MainTex", mat.GetTextureScale("_MainTex"));
        }
        int xmin; int xmax; int ymin; int ymax;
         // The terrain bounds file holds "xmin:xmax:ymin:ymax", an inclusive grid of cell indices.
         // For example, "0:2:0:1" visits 3 * 2 = 6 cells.
         stroka = Resources.Load<TextAsset>("terrain/" + Level_name + "_terrain").text;
        data = stroka.Split(razd);
        xmin = int.Parse(data[0]);
        xmax = int.Parse(data[1]);
        ymin = int.Parse(data[2]);
        ymax = int.Parse(data[3]);

        stroka = "";
        // The water file is optional. Without it stroka stays empty, so every IndexOf below
        // returns -1 and no water is placed, and no Water component is added.
        TextAsset water_file = Resources.Load<TextAsset>("terrain/" + Level_name + "_water");
        GameObject water_obj = Resources.Load("water") as GameObject;
        if (water_file != null)
        {
            stroka = water_file.text;
            mainparent.AddComponent<Water>();
            mainparent.GetComponent<Water>().mat = water_obj.GetComponent<Renderer>().sharedMaterial;
        }

        count = 0;
        for (int x = xmin; x <= xmax; x++)
        {
            for (int y = ymin; y <= ymax; y++)
            {
                
              // Each cell tries "terrain<x>x<y>" first and then the same name with "trnt"
              // appended. Only the "trnt" form may carry several material slots.
              name = "terrain/" + Level_name + "/terrain" + x.ToString() + "x" + y.ToString();

                bool multifile = false;
                o = Resources.Load(name) as GameObject;



                if (o == null)
                {

                     o = Resources.Load(name + "trnt") as GameObject;
                    multifile = true;
                }
                

                if (o != null)
                {
                    
                    GameObject tile = Instantiate(o);
                    // "terrain3x4trnt(Clone)" loses its clone, "trnt" and "terrain" parts to
                    // become "3x4". That matches the floor(position / unit) naming used for
                    // objects, so terrain joins the same tile parent.
                    tile.name = tile.name.Replace("(Clone)",string.Empty);
                    tile.name = tile.name.Replace("trnt", string.Empty);
                    name = tile.name.Replace("terrain",string.Empty);
                   
                    ps = mainparent.transform.Find(name);

                     

                    if (ps)
                    {
                        parenttile = ps.gameObject;
                    }
                    else
                    {
                        parenttile = new GameObject(name);
                        parenttile.transform.SetParent(mainparent.transform);
                    }

                    // The "terrain" tag is presumably matched by other scripts.
                    tile.tag = "terrain";
                    tile.transform.SetParent(parenttile.transform);

                    rend = tile.GetComponentInChildren<Renderer>();
                    // Multi-slot tiles get all three terrain materials in order. Single-slot
                    // tiles, and every non-"trnt" tile, get the opaque one.
                    if (multifile)
                    {
                        if(rend.sharedMaterials.Length > 1)
                        {
                            rend.sharedMaterials = mats;
                        }
                        else
                        {
                            rend.sharedMaterial = mat;
                        }
                    }
                    else
                    {
                        rend.sharedMaterial = mat;
                    }
                    
                    rend.shadowCastingMode = ShadowCastingMode.Off;
                    // Terrain is forced to be the first child of its tile and water the second.
                    // Objects placed earlier are pushed after them.
                    tile.transform.SetSiblingIndex(0);


                    // A TileEnable component is added to each tile parent that receives a terrain
                    // tile.
                    parenttile.AddComponent<TileEnable>();
                        
                       

                    //-------------Вода-------------
                    name = "!" + x + "x" + y + ":";

                    // The key "!x" + "x" + y + ":" is bounded by '!' and ':', so "!3x4:" cannot
                    // match inside "!13x4:" or "!-3x4:". The matching line runs to the next
                    // newline or the end of the text.
                    int h = stroka.IndexOf(name);
                    if (h != -1)
                    {

                        int l = stroka.IndexOf("\n", h);
                        if (l == -1) l = stroka.Length;

                        // In a line such as "!3x4:12.5", field 1 is the water height.
                        data = stroka.Substring(h, l - h).Split(razd);
                        o = Instantiate(water_obj);
                        // Water is centred on its cell. With unit 100, cell 3x4 at height 12.5
                        // lands at (350, 12.5, 450).
                        position = new Vector3(unit * x + unit * 0.5f, float.Parse(data[1], CultureInfo.InvariantCulture), unit * y + unit * 0.5f);


                        o.name = "water_" + name;
                        o.transform.position = position;
                        o.transform.SetParent(parenttile.transform);
                        o.transform.SetSiblingIndex(1);
                    }
                    //----------конец------воды--------



                }

              count++;
            // Terrain fills 0.68 to 0.80 of the bar, counting every cell visited, whether or not a
            // tile existed.
            slider.value = 0.68f + count / (float)((ymax - ymin + 1) * (xmax - xmin + 1)) * 0.12f;
            
            // Yields whenever y is a multiple of 20, including 0 and negatives, so the work is
            // split into chunks of about 20 cells.
            if (y % 20 == 0) yield return null;
            }

        }

        reader.Close();

        // Semaphores are started only now, because their loader requires tile parents that the
        // objects and terrain have just created.
        StartCoroutine(CreateSemaphores());

       
        }





        /// <summary>
        /// Synchronous edit-mode version, with no progress bar, yields or play-mode settings. It
        /// places only plain entries, leaving out trees, "obj!" entries and anything containing
        /// "elekto". It then places semaphores using the names from the file as they are, without
        /// realistic-mode swaps or repeated-line handling beyond "*".
        /// </summary>
        private void CreateObjsEditor()
        {
        string flename = Level_name + "_coords.txt";


        StreamReader reader = new StreamReader(Application.streamingAssetsPath + "/" + flename);

        string stroka = reader.ReadLine();
        int obj_count = int.Parse(stroka);
        int count;
        char[] razd = { ':' };
        char[] obj_razd = { '|' };
        string[] data;
        count = 0;
        stroka = reader.ReadLine();
        string last_name = "";
        GameObject o = null;
        Transform ps;
        float unit = mainparent.GetComponent<DisableFarObjects>().unit;
        string tile_name;
        string name;
        Vector3 position = Vector3.zero;
        Vector3 forward = Vector3.zero;
        Vector3 up = Vector3.zero;
        Vector3 scalevect = Vector3.zero;
        Quaternion q = Quaternion.identity;

        string[] obj_data = new string[2];
        GameObject parenttile;
        bool delete;

        while (stroka != null)
        {
            count++;
            delete = false;

            data = stroka.Split(razd);

            name = data[0];
            if (name == "*")
            {
                name = last_name;
            }

            last_name = name;

            position.Set(-float.Parse(data[1], CultureInfo.InvariantCulture), float.Parse(data[2], CultureInfo.InvariantCulture), float.Parse(data[3], CultureInfo.InvariantCulture));
            forward.Set(
                -float.Parse(data[4], CultureInfo.InvariantCulture),
                float.Parse(data[5], CultureInfo.InvariantCulture),
                float.Parse(data[6], CultureInfo.InvariantCulture));
            up.Set(-float.Parse(data[7], CultureInfo.InvariantCulture),
                    float.Parse(data[8], CultureInfo.InvariantCulture),
                    float.Parse(data[9], CultureInfo.InvariantCulture));
            scalevect.Set(float.Parse(data[10], CultureInfo.InvariantCulture),
                            float.Parse(data[11], CultureInfo.InvariantCulture),
                            float.Parse(data[12], CultureInfo.InvariantCulture));
            q = Quaternion.LookRotation(forward, up);
            tile_name = Mathf.Floor(position.x / unit).ToString() + "x" + Mathf.Floor(position.z / unit).ToString();

            ps = mainparent.transform.Find(tile_name);
            if (ps)
            {
                parenttile = ps.gameObject;
            }
            else
            {
                parenttile = new GameObject(tile_name);
                parenttile.transform.SetParent(mainparent.transform);
            }

            // delete marks lines to leave out in the editor. The prefixes are still stripped so
            // the parsing stays the same as in CreateObjs.
            if (name.Contains("tree!"))
            {
                name = name.Replace("tree!", "");
                delete = true;
            }
            if (name.Contains("obj!"))
            {
                name = name.Replace("obj!", "");

                obj_data = name.Split(obj_razd);

                name = obj_data[0];
                delete = true;
            }

           
            if (name.Contains("elekto"))
            {
                delete = true;
            }



            if (!delete)
            {
                o = Instantiate(Resources.Load(name), position, q, parenttile.transform) as GameObject;
                o.name = name;
                o.transform.localScale = scalevect;
            }
            
               


            stroka = reader.ReadLine();
        }

        reader.Close();
        //---------semaphors ----------------------------

        flename = Level_name + "_coords_semaphores.txt";


        // The same reader variable is reused for the second file, after the first one was closed
        // above.
        reader = new StreamReader(Application.streamingAssetsPath + "/" + flename);

        stroka = reader.ReadLine();
        obj_count = int.Parse(stroka);

        count = 0;
        stroka = reader.ReadLine();
        
         GameObject path_object = GameObject.Find("path");
        last_name = "";
        o = null;
        unit = mainparent.GetComponent<DisableFarObjects>().unit;

        while (stroka != null)
        {
            count++;

            data = stroka.Split(razd);

            name = data[0];
            if (name == "*")
            {
                name = last_name;
            }

            last_name = name;

            position.Set(-float.Parse(data[1], CultureInfo.InvariantCulture), float.Parse(data[2], CultureInfo.InvariantCulture), float.Parse(data[3], CultureInfo.InvariantCulture));
            forward.Set(
                -float.Parse(data[4], CultureInfo.InvariantCulture),
                float.Parse(data[5], CultureInfo.InvariantCulture),
                float.Parse(data[6], CultureInfo.InvariantCulture));
            up.Set(-float.Parse(data[7], CultureInfo.InvariantCulture),
                    float.Parse(data[8], CultureInfo.InvariantCulture),
                    float.Parse(data[9], CultureInfo.InvariantCulture));
            scalevect.Set(float.Parse(data[10], CultureInfo.InvariantCulture),
                            float.Parse(data[11], CultureInfo.InvariantCulture),
                            float.Parse(data[12], CultureInfo.InvariantCulture));
             q = Quaternion.LookRotation(forward, up);

            tile_name = Mathf.Floor(position.x / unit).ToString() + "x" + Mathf.Floor(position.z / unit).ToString();
            // As in CreateSemaphores, the tile must already exist. Here it can come only from
            // plain objects placed above, because the editor pass builds no terrain.
            GameObject tile = mainparent.transform.Find(tile_name).gameObject;



            o = Instantiate(Resources.Load(name), position, q, tile.transform) as GameObject;
            
            o.name = name;
            o.transform.localScale = scalevect;

            if (name.Contains("semaphore_lights"))
            {
                semaphore script = o.GetComponentInChildren<semaphore>();
                script.block = int.Parse(data[13]);
                script.path = int.Parse(data[14]);
                script.point = int.Parse(data[15]);
                script.increment =  int.Parse(data[16]);
                script.path_object = path_object;
            }

            o.transform.SetParent(tile.transform);

            stroka = reader.ReadLine();
        }
        
        reader.Close();



    }

    void Awake()
    {
        // A leftover instance is destroyed before this one registers itself.
        if (OG != null)
            GameObject.Destroy(OG);
        OG = this;

        // Turns off the default Unity logger for the whole application.
        Debug.unityLogger.logEnabled = false;
        // The frame rate is capped at the display's refresh rate, cast to an integer, so 59.94
        // becomes 59.
        Application.targetFrameRate = (int)Screen.currentResolution.refreshRateRatio.value;
        mainparent = GameObject.Find("objects");
        // In the editor only mainparent is needed, by the Update flags. Everything below needs the
        // UI, controls.CTRL and play-mode coroutines.
        if (!Application.isPlaying) return;  // in the editor the objects are placed by the generate flag

        panel = GameObject.Find("Panel_Progress");
        slider = GameObject.Find("Slider_Progress").GetComponent<Slider>();
        slider.value = 0;

        // The game stays paused for the whole load. CreateSemaphores sets the time scale back to
        // 1, and the loading coroutines advance on yield return null regardless of time scale.
        Time.timeScale = 0;


        if (!controls.CTRL.realistic_mode_value)
        {
            Yellow_speed_limit = -1;
        }
        


        GameObject train_object;

        // The main train prefab is loaded by name from Resources and renamed "train". Both its
        // MainTrain and FreeTrain components are marked as the base train.
        train_object = Instantiate(Resources.Load(Main_train_name)) as GameObject;
        train_object.name = "train";
        maintrain = train_object.GetComponent<MainTrain>();
        maintrain.texture_version = Main_train_color_version;
        maintrain.base_train = true;
        train_object.GetComponent<FreeTrain>().base_train = true;

        maintrain.start_cur = Main_train_start_point;
        maintrain.start_points = Main_train_start_points;

        maintrain.start_increment = Main_train_start_increment;


            // Starts the loading chain: CreateObjs places objects, terrain and water and then
            // starts CreateSemaphores.
            StartCoroutine(CreateObjs());
    }

    // Update is called once per frame
    void Update()
    {

        // Each flag is reset before its action, so an exception can't make it run again every
        // editor update.
        if (!Application.isPlaying && generate_objects_in_editor) { generate_objects_in_editor = false; CreateObjsEditor(); }
        // DestroyImmediate is required in edit mode, where Destroy is not allowed. Without it
        // childCount would never drop and the loop would not end.
        if (!Application.isPlaying && delete_objects_in_editor) { delete_objects_in_editor = false; while (mainparent.transform.childCount > 0) DestroyImmediate(mainparent.transform.GetChild(0).gameObject); }
    }

    /// <summary>
    /// Terrain settings for one level, per season. Each texture array holds four resource names
    /// under "textures/" for the layers _MainTex, G, B and A, and the matching tile array gives
    /// each layer's uniform scale.
    /// </summary>
    [System.Serializable]
    public class Level_textures
    {
        public string[] summer_texture;
        public int[] summer_texture_tile;

        public string[] autumn_texture;
        public int[] autumn_texture_tile;

        public string[] winter_texture;
        public int[] winter_texture_tile;

        public string[] spring_texture;
        public int[] spring_texture_tile;
    }

    /// <summary>
    /// Root object for the "Levels" JSON. JsonUtility cannot parse a top-level array, so the list
    /// is wrapped in this class. Entry n is level n + 1.
    /// </summary>
    [System.Serializable]
    public class Levels_textures
    {
        public Level_textures[] level_textures;
    }
}
