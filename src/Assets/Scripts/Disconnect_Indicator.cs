/*
 * Places a tinted marker at the coupling of the wagon chosen by disconnect_index, facing that
 * wagon, and hides it with zero alpha once the train has collided.
 */
using UnityEngine;

public class Disconnect_Indicator : MonoBehaviour {
	Vector3 shift_pos = new Vector3 (0f, 0f, 0f);
	float max_alpha = 100 / 255f;
	private controls ctrl;
	private Color color = new Color (255 / 255F, 90 / 255f, 0 / 255F, 1);
	private Renderer rend;
	private int color_id;
	void Start () {
		ctrl = GameObject.Find ("Interface Camera").GetComponent<controls> ();
		rend = GetComponentInChildren<Renderer> ();
		color_id = Shader.PropertyToID ("_TintColor");
		color.a = 0;
		rend.sharedMaterial.SetColor (color_id, color);
	}
	
	// Update is called once per frame
	void Update () {
		if (!ctrl.train.train_collided) {
			shift_pos.z = -ctrl.train.wagon_tc [ctrl.train.disconnect_index].first_axis - 0.2f;
			transform.position = ctrl.train.wagon [ctrl.train.disconnect_index].transform.TransformPoint (shift_pos);
			transform.LookAt (ctrl.train.wagon [ctrl.train.disconnect_index].transform.position);
			// Lerp clamps its factor, so alpha is full (max_alpha times the interface alpha) at or
			// below decouple_speed_limit and reaches zero 2 speed units above it.
			color.a = Mathf.Lerp(max_alpha*ctrl.top_interface.alpha,0,(ctrl.train.speed-ctrl.decouple_speed_limit)*0.5f);
			rend.sharedMaterial.SetColor (color_id, color);
		}
		else {
			color.a = 0 ;
			rend.sharedMaterial.SetColor (color_id, color);
		}
	}
}
