using System.Collections;
using UnityEngine;

// A road car that drives round and round its road: the points of the road path are the children of road, in order.
public class Car : MonoBehaviour
{
    public Transform road;
    public int start_point;
    public float speed = 10f;

    // the run starts again from the car's first point (the level start and quick_restart)
    public void Start()
    {
        transform.position = road.GetChild(start_point).position;
        StartCoroutine(Drive());
    }

    IEnumerator Drive()
    {
        int point = start_point;
        while (true)
        {
            point = (point + 1) % road.childCount;
            Vector3 from = transform.position;
            Vector3 to = road.GetChild(point).position;
            float length = Vector3.Distance(from, to);
            if (length > 0f)
            {
                transform.rotation = Quaternion.LookRotation(to - from);
            }
            float passed = 0f;
            while (passed < length)
            {
                passed += speed * Time.deltaTime;
                transform.position = Vector3.Lerp(from, to, passed / length);
                yield return null;
            }
            transform.position = to;
        }
    }
}
