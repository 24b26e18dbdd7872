/*
 * Keeps only the child tiles near the camera and the train active, where each child's name gives
 * its grid cell. Start parses the cells and sets the first visibility. If shadows are enabled, it
 * also gives terrain renderers channel-keyed materials and packed shadow textures. FixedUpdate
 * runs whichever update delegate is current, and each one walks the children round-robin through
 * the shared cur_obj cursor, a few per tick. The hard modes toggle tiles directly and the smooth
 * modes go through TileEnable. restart_hard, restart_smooth and set_update_during_camera_change
 * swap that delegate.
 */
using UnityEngine;

public class DisableFarObjects : MonoBehaviour {
	/// <summary>
	/// Size of one grid cell in world units; positions are divided by this and floored, e.g. x =
	/// 1250 gives cell 2.
	/// </summary>
	public float unit = 500;
	/// <summary>
	/// Distances are whole-number Manhattan cell counts, so 1.5 keeps a cell and its four edge
	/// neighbours (distance 0 or 1) and drops diagonal ones (distance 2).
	/// </summary>
	public float dist = 1.5f;
	public int steps = 10;
	/// <summary>
	/// Start lowers these to the smallest parsed cell coordinates so that objNum indices start at
	/// zero.
	/// </summary>
	int xOffset = 1000;
	int zOffset = 1000;
	delegate void delegate_update();
	public delegate void delegate_restart();
	/// <summary>
	/// Seconds of accumulated fixed time that a camera-change mode runs before it falls back to its
	/// normal update.
	/// </summary>
	private static float update_during_camera_change_time = 1.0f;

	string Level_name;
	float time_cur;
	int[] xPos;
	int[] zPos;
	/// <summary>
	/// Maps a cell, shifted by xOffset and zOffset, to its child index; a later child with the same
	/// cell overwrites an earlier one.
	/// </summary>
	int[,] objNum;
	Transform main_train_trans;
	CameraControl cc;
	GameObject[] child;
	TileEnable[] childTileEnable;
	int xCur;
	int xCur1;
	int xCur2;
	int xCur3;
	int xStart;
	int xEnd;
	int zCur;
	int zCur1;
	int zCur2;
	int zCur3;
	int zStart;
	int zEnd;
	GameObject[] terrain;
	MaterialPropertyBlock propBlock;
	Renderer renderer;
	string name;
	float calc_dist;
	/// <summary>
	/// Round-robin cursor shared by all update modes, so switching modes continues the sweep where
	/// it stopped.
	/// </summary>
	int cur_obj;
	delegate_update update_cur;
	public delegate_restart restart;
	void Awake () {
		// The shared settings value replaces any inspector value for steps.
		steps = DataSettings.DS.steps_to_refresh_objects;
	}
	/// <summary>
	/// Switches to direct SetActive mode and at once activates the cells near the train; far cells
	/// that are still active are left for update_hard to turn off.
	/// </summary>
	public void restart_hard() {
		update_cur = update_hard;
		for (int i=0;i<child.Length;i++) {
			calc_dist =  Mathf.Floor(Mathf.Abs(xPos[i]-Mathf.Floor(main_train_trans.position.x/unit))+Mathf.Abs(zPos[i]-Mathf.Floor(main_train_trans.position.z/unit)));
			if (calc_dist<=dist) {
				child[i].SetActive (true);
			}
		}
	}

	/// <summary>
	/// Switches to TileEnable mode and enables the cells near the train immediately rather than
	/// through the delayed calls.
	/// </summary>
	public void restart_smooth() {
		update_cur = update_smooth;
		for (int i=0;i<child.Length;i++) {
			calc_dist =  Mathf.Floor(Mathf.Abs(xPos[i]-Mathf.Floor(main_train_trans.position.x/unit))+Mathf.Abs(zPos[i]-Mathf.Floor(main_train_trans.position.z/unit)));
			if (calc_dist<=dist) {
				childTileEnable[i].enable();
			}
		}
	}

	void Start () {
		Level_name = GameObject.Find("objects").GetComponent<ObjectsGenerator>().Level_name;
		terrain = GameObject.FindGameObjectsWithTag ("terrain");
		cc = GameObject.Find ("Main Camera").GetComponent<CameraControl> ();
		// Each texture in RGBshadows is named by up to three cell names joined by '_'. The terrain
		// for the first name gets the red-keyword material, the second green and the third blue,
		// and all of them get that texture as _ShadowTex, so one texture serves several tiles
		// through its colour channels.
		if (PlayerPrefs.GetInt ("ShadowQuality") != 0) {
			propBlock = new MaterialPropertyBlock ();
			Texture[] textures = Resources.LoadAll<Texture> ("terrain/" + Level_name + "/RGBshadows/");
			// One copy of the first terrain's material per channel, shared by every
			// single-material terrain of that channel.
			Material new_mat_R = new Material (terrain [0].GetComponent<Renderer> ().material);
			Material new_mat_G = new Material (terrain [0].GetComponent<Renderer> ().material);
			Material new_mat_B = new Material (terrain [0].GetComponent<Renderer> ().material);

			Material new_mat_R2 = null;
			Material new_mat_R3 = null;
			Material new_mat_G2 = null;
			Material new_mat_G3 = null;
			Material new_mat_B2 = null;
			Material new_mat_B3 = null;
			Material[] new_material_arr_R = new Material[3];
			Material[] new_material_arr_G = new Material[3];
			Material[] new_material_arr_B = new Material[3];
			for (int j = 0; j < textures.Length; j++) {
				string[] tile_names = textures [j].name.Split ('_');
				for (int j2 = 0; j2 < tile_names.Length; j2++) {
					for (int j3 = 0; j3 < terrain.Length; j3++) {
						if (terrain [j3].name == "terrain" + tile_names [j2]) {
							renderer = terrain [j3].GetComponent<Renderer> ();
							if (renderer.materials.Length == 1) {
								if (j2 == 0) {
									renderer.sharedMaterial = new_mat_R;
									renderer.sharedMaterial.EnableKeyword ("_COLOR_RED");
								}
								if (j2 == 1) {
									renderer.sharedMaterial = new_mat_G;
									renderer.sharedMaterial.EnableKeyword ("_COLOR_GREEN");
								}
								if (j2 == 2) {
									renderer.sharedMaterial = new_mat_B;
									renderer.sharedMaterial.EnableKeyword ("_COLOR_BLUE");
								}

							} else {
								// Built once, from the first multi-material terrain found; later
								// multi-material terrains reuse these arrays, and the
								// second-material copies are handed to CameraControl.
								if (new_mat_R2 == null) {
									new_mat_R2 = new Material (terrain [j3].GetComponent<Renderer> ().materials [1]);
									new_mat_G2 = new Material (terrain [j3].GetComponent<Renderer> ().materials [1]);
									new_mat_B2 = new Material (terrain [j3].GetComponent<Renderer> ().materials [1]);
									new_mat_R3 = new Material (terrain [j3].GetComponent<Renderer> ().materials [2]);
									new_mat_G3 = new Material (terrain [j3].GetComponent<Renderer> ().materials [2]);
									new_mat_B3 = new Material (terrain [j3].GetComponent<Renderer> ().materials [2]);
									new_material_arr_R [0] = new_mat_R;
									new_material_arr_R [0].EnableKeyword ("_COLOR_RED");
									new_material_arr_R [1] = new_mat_R2;
									new_material_arr_R [1].EnableKeyword ("_COLOR_RED");
									new_material_arr_R [2] = new_mat_R3;
									new_material_arr_R [2].EnableKeyword ("_COLOR_RED");
									new_material_arr_G [0] = new_mat_G;
									new_material_arr_G [0].EnableKeyword ("_COLOR_GREEN");
									new_material_arr_G [1] = new_mat_G2;
									new_material_arr_G [1].EnableKeyword ("_COLOR_GREEN");
									new_material_arr_G [2] = new_mat_G3;
									new_material_arr_G [2].EnableKeyword ("_COLOR_GREEN");
									new_material_arr_B [0] = new_mat_B;
									new_material_arr_B [0].EnableKeyword ("_COLOR_BLUE");
									new_material_arr_B [1] = new_mat_B2;
									new_material_arr_B [1].EnableKeyword ("_COLOR_BLUE");
									new_material_arr_B [2] = new_mat_B3;
									new_material_arr_B [2].EnableKeyword ("_COLOR_BLUE");
									cc.transparentMaterial [1] = new_mat_R2;
									cc.transparentMaterial [2] = new_mat_G2;
									cc.transparentMaterial [3] = new_mat_B2;
									cc.transparentMaterialSet = 4;
								}
								if (j2 == 0) {
									renderer.sharedMaterials = new_material_arr_R;
								}
								if (j2 == 1) {
									renderer.sharedMaterials = new_material_arr_G;
								}
								if (j2 == 2) {
									renderer.sharedMaterials = new_material_arr_B;
								}
							}
							// Reading the renderer's current block first keeps its other
							// per-renderer properties while the shadow texture is added.
							renderer.GetPropertyBlock (propBlock);
							propBlock.SetTexture ("_ShadowTex", textures [j]);
							renderer.SetPropertyBlock (propBlock);
							// Stops at the first terrain object whose name matches this cell.
							break;
						}
					}

				}
			}
		}

		// Initial visibility and the restart methods measure distance from the first child of the
		// train object, not from the camera.
		main_train_trans = GameObject.Find("train").transform.GetChild(0).GetComponent<Transform>();
		child = new GameObject[gameObject.transform.childCount];
		childTileEnable = new TileEnable[gameObject.transform.childCount];
		xPos = new int[gameObject.transform.childCount];
		zPos = new int[gameObject.transform.childCount];
		int iMax = -1000;
		int jMax = -1000;
		for (int i=0;i<gameObject.transform.childCount;i++) {
			child[i]=gameObject.transform.GetChild(i).gameObject;
			childTileEnable[i]=child[i].GetComponent<TileEnable>();
			// Each child must be named as two integers joined by 'x', e.g. "3x-2" gives cell (3,
			// -2); any other name makes the parsing throw.
			string[] cut = child[i].name.Split('x');
			xPos[i]=int.Parse(cut[0]);
			zPos[i]=int.Parse(cut[1]);
			if (xPos[i]<xOffset) xOffset=xPos[i];
			if (zPos[i]<zOffset) zOffset=zPos[i];
			if (xPos[i]>iMax) iMax=xPos[i];
			if (zPos[i]>jMax) jMax=zPos[i];
			calc_dist =  Mathf.Floor(Mathf.Abs(xPos[i]-Mathf.Floor(main_train_trans.position.x/unit))+Mathf.Abs(zPos[i]-Mathf.Floor(main_train_trans.position.z/unit)));
			if (calc_dist>dist) {
				child[i].SetActive (false);
			} 
			else {
				child[i].SetActive (true);
			}
		}
		// Turns the maxima into spans: cells 2 to 5 in x give 5 - 2 + 1 = 4 columns.
		iMax = iMax-xOffset+1;
		jMax = jMax-zOffset+1;
		objNum = new int[iMax,jMax];
		for (int i=0;i<gameObject.transform.childCount;i++) {
			objNum[xPos[i]-xOffset,zPos[i]-zOffset] = i;
		}
		restart = restart_hard;
		update_cur = update_hard;
	}

	/// <summary>
	/// Checks only the camera cell, examines twice as many children per tick and only switches
	/// tiles on. It stops after the first activation, so at most one tile changes per tick. The
	/// timer is tested before the scan, so the tick that passes the limit still scans.
	/// </summary>
	void update_hard_during_camera_change(){
		time_cur += Time.fixedDeltaTime;
		if (time_cur > update_during_camera_change_time) {
			update_cur = update_hard;
		}
		int _i = 0;
		xCur = (int)Mathf.Floor(cc.curpos.x/unit);
		zCur = (int)Mathf.Floor(cc.curpos.z/unit);
		for (;_i<steps*2;_i++) {
			calc_dist =  Mathf.Floor(Mathf.Abs(xPos[cur_obj]-xCur)+Mathf.Abs(zPos[cur_obj]-zCur));
			if (calc_dist<=dist) {
				if (!child[cur_obj].activeSelf) {
					child[cur_obj].SetActive (true);
					return;
				} 
			} 
			cur_obj++;
			if (cur_obj>(xPos.Length-1)) {
				cur_obj = 0;
			}
		}
	}

	void update_smooth_during_camera_change(){
		time_cur += Time.fixedDeltaTime;
		if (time_cur > update_during_camera_change_time) {
			update_cur = update_smooth;
		}
		int _i = 0;
		xCur = (int)Mathf.Floor(cc.curpos.x/unit);
		zCur = (int)Mathf.Floor(cc.curpos.z/unit);
		for (;_i<steps*2;_i++) {
			calc_dist =  Mathf.Floor(Mathf.Abs(xPos[cur_obj]-xCur)+Mathf.Abs(zPos[cur_obj]-zCur));
			if (calc_dist<=dist) {
				childTileEnable[cur_obj].enable_delayed();
			} 
			cur_obj++;
			if (cur_obj>(xPos.Length-1)) {
				cur_obj = 0;
			}
		}
	}

	/// <summary>
	/// Uses the smallest Manhattan distance from each child to the camera cell and to the cells of
	/// the first, middle (count &gt;&gt; 1) and last wagons, so tiles stay on around the whole
	/// train. It returns right after the first SetActive without advancing cur_obj, which allows
	/// one toggle per tick; the next tick finds that child settled and moves on.
	/// </summary>
	void update_hard() {
		int _i = 0;
		xCur = (int)Mathf.Floor(cc.curpos.x/unit);
		zCur = (int)Mathf.Floor(cc.curpos.z/unit);
		xCur1 = (int)Mathf.Floor(controls.CTRL.train.wagon_pos [0].x/unit);
		zCur1 = (int)Mathf.Floor(controls.CTRL.train.wagon_pos [0].z/unit);
		xCur2 = (int)Mathf.Floor(controls.CTRL.train.wagon_pos [controls.CTRL.train.Real_wagon_count>>1].x/unit);
		zCur2 = (int)Mathf.Floor(controls.CTRL.train.wagon_pos [controls.CTRL.train.Real_wagon_count>>1].z/unit);
		xCur3 = (int)Mathf.Floor(controls.CTRL.train.wagon_pos [controls.CTRL.train.Real_wagon_count - 1].x/unit);
		zCur3 = (int)Mathf.Floor(controls.CTRL.train.wagon_pos [controls.CTRL.train.Real_wagon_count - 1].z/unit);
		for (;_i<steps;_i++) {
			calc_dist = Mathf.Min (
				Mathf.Abs (xPos [cur_obj] - xCur) + Mathf.Abs (zPos [cur_obj] - zCur),
				Mathf.Abs (xPos [cur_obj] - xCur1) + Mathf.Abs (zPos [cur_obj] - zCur1),
				Mathf.Abs (xPos [cur_obj] - xCur2) + Mathf.Abs (zPos [cur_obj] - zCur2),
				Mathf.Abs (xPos [cur_obj] - xCur3) + Mathf.Abs (zPos [cur_obj] - zCur3)
			);	
			if (calc_dist > dist) {
				if (child[cur_obj].activeSelf) {
					child[cur_obj].SetActive (false);
					return;
				}
			} else {
				if (!child[cur_obj].activeSelf) {
					child[cur_obj].SetActive (true);
					return;
				}
			}
			cur_obj++;
			if (cur_obj>(xPos.Length-1)) {
				cur_obj = 0;
			}
		}
	}

	/// <summary>
	/// Uses the same distance rule as update_hard, but passes every examined child to TileEnable's
	/// delayed enable or disable and never stops early.
	/// </summary>
	void update_smooth() {
		int _i = 0;
		xCur = (int)Mathf.Floor(cc.curpos.x/unit);
		zCur = (int)Mathf.Floor(cc.curpos.z/unit);
		xCur1 = (int)Mathf.Floor(controls.CTRL.train.wagon_pos [0].x/unit);
		zCur1 = (int)Mathf.Floor(controls.CTRL.train.wagon_pos [0].z/unit);
		xCur2 = (int)Mathf.Floor(controls.CTRL.train.wagon_pos [controls.CTRL.train.Real_wagon_count>>1].x/unit);
		zCur2 = (int)Mathf.Floor(controls.CTRL.train.wagon_pos [controls.CTRL.train.Real_wagon_count>>1].z/unit);
		xCur3 = (int)Mathf.Floor(controls.CTRL.train.wagon_pos [controls.CTRL.train.Real_wagon_count - 1].x/unit);
		zCur3 = (int)Mathf.Floor(controls.CTRL.train.wagon_pos [controls.CTRL.train.Real_wagon_count - 1].z/unit);

		for (;_i<steps;_i++) {
			calc_dist = Mathf.Min (
				Mathf.Abs (xPos [cur_obj] - xCur) + Mathf.Abs (zPos [cur_obj] - zCur),
				Mathf.Abs (xPos [cur_obj] - xCur1) + Mathf.Abs (zPos [cur_obj] - zCur1),
				Mathf.Abs (xPos [cur_obj] - xCur2) + Mathf.Abs (zPos [cur_obj] - zCur2),
				Mathf.Abs (xPos [cur_obj] - xCur3) + Mathf.Abs (zPos [cur_obj] - zCur3)
			);	
			if (calc_dist>dist) {
				childTileEnable[cur_obj].disable_delayed();
			} else {
				childTileEnable[cur_obj].enable_delayed();
			}
			cur_obj++;
			if (cur_obj>(xPos.Length-1)) {
				cur_obj = 0;
			}
		}
	}
	void FixedUpdate () {
			update_cur ();
	}

	/// <summary>
	/// Always enters the hard camera-change mode and restarts its timer; when the timer runs out it
	/// falls back to update_hard, even if smooth mode was active before.
	/// </summary>
	public void set_update_during_camera_change () {
		time_cur = 0;
		update_cur = update_hard_during_camera_change;
	}
	/// <summary>
	/// Scans every child in one call and activates those near pos, without turning any off.
	/// </summary>
	public void fast_enable_near_pos(Vector3 pos) {
		xCur = (int)Mathf.Floor(pos.x/unit);
		zCur = (int)Mathf.Floor(pos.z/unit);
		for (int i=0;i<xPos.Length;i++) {
			calc_dist =  Mathf.Floor(Mathf.Abs(xPos[i]-xCur)+Mathf.Abs(zPos[i]-zCur));
			if (calc_dist<=dist) {
				if (!child[i].activeSelf) {
					child[i].SetActive (true);
				} 
			}
		}
	}
}
