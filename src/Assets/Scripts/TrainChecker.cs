using System.Collections.Generic;
using UnityEngine;

// A checkpoint on the line (a trigger): it keeps which trains have passed it since the level began.
public class TrainChecker : MonoBehaviour
{
    public static TrainChecker TC;
    public List<GameObject> passed_trains = new List<GameObject>();

    void Awake()
    {
        TC = this;
    }

    void OnDestroy()
    {
        if (TC == this) TC = null;
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("wagon")) return;
        GameObject train = other.transform.parent.gameObject;  // wagons are children of their train
        if (!passed_trains.Contains(train))
        {
            passed_trains.Add(train);
        }
    }

    public void restart()
    {
        passed_trains.Clear();
    }
}
