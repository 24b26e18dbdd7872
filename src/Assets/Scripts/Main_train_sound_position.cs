/*
 * Keeps this object parented at the first main-train wagon, re-attaching it whenever the train's
 * reversed flag or mirrored train id changes; a wagon index of -1 leaves it as is until a later
 * frame.
 */
using UnityEngine;

public class Main_train_sound_position : MonoBehaviour
{

	void Start()
	{
		objgen = GameObject.Find("objects").GetComponent<ObjectsGenerator>();
	}

	public void ForceUpdate()
    {
		Update();
    }

	public void ParentToWorld()
	{
		transform.parent = null;
		// Resetting the id makes the next Update re-attach, unless train_id is itself -1.
		ID = -1;
	}

	void Update()
	{
		if (reversed != objgen.maintrain.reversed || ID != objgen.maintrain.freetrainMirror.train_id)
		{
			int FirstMainWagon = objgen.maintrain.GetFirstMainTrainWagon();
			if (FirstMainWagon != -1)
			{
				transform.position = objgen.maintrain.wagon[FirstMainWagon].position;
				transform.parent = objgen.maintrain.wagon[FirstMainWagon].transform;
				reversed = objgen.maintrain.reversed;
				ID = objgen.maintrain.freetrainMirror.train_id;
			}
		}
	}

	private int ID = -1;
	private ObjectsGenerator objgen;
	private bool reversed;
}
