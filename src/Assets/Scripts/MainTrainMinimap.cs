/*
 * Each frame, keeps this object 40 units above the main train's first wagon and copies that
 * wagon's rotation.
 */
using UnityEngine;

public class MainTrainMinimap : MonoBehaviour {
	ObjectsGenerator objgen;
	Vector3 tempPos;
	void Start () {
		// Needs a scene object named "objects" with an ObjectsGenerator, or Update will throw.
		objgen=GameObject.Find ("objects").GetComponent<ObjectsGenerator> ();
		Update ();
	}
	void Update () {
		tempPos = objgen.maintrain.wagon [0].position;
		tempPos.y += 40;
		this.transform.position = tempPos;
		this.transform.rotation = objgen.maintrain.wagon [0].rotation;
	}
}
