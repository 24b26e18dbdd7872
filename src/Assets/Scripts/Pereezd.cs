/*
 * On every physics step it checks whether PathAnalizer marks controlled_block as held, meaning any
 * value but -1. It starts or stops the bell only when that state flips. It turns each barrier
 * about its local z axis toward 0 when closed or open_angle when open, at barrier_speed degrees
 * per second.
 */
using UnityEngine;

// A level crossing: closes (barriers down, bell) while a train is in the block it watches, opens when the block is free.
public class Pereezd : MonoBehaviour
{
    public int controlled_block;
    public bool closed;
    public Transform[] barriers = new Transform[0];
    public float open_angle = 85f;
    public float barrier_speed = 60f;

    PathAnalizer pathanalizer;
    AudioSource bell;
    float angle;

    void Start()
    {
        // PathAnalizer.PA must already be set when this Start runs.
        pathanalizer = PathAnalizer.PA;
        bell = GetComponentInChildren<AudioSource>();
        // The barriers start open, so nothing moves until a train enters the block.
        angle = open_angle;
    }

    void FixedUpdate()
    {
        bool occupied = pathanalizer.blocks[controlled_block] != -1;
        if (occupied != closed)
        {
            closed = occupied;
            if (bell != null)
            {
                if (closed) bell.Play();
                else bell.Stop();
            }
        }
        float to = closed ? 0f : open_angle;
        // Example: 60 degrees per second at a 0.02 s fixed step gives 1.2 degrees per step, so 85
        // degrees takes 71 steps.
        if (angle != to)
        {
            angle = Mathf.MoveTowards(angle, to, barrier_speed * Time.fixedDeltaTime);
            for (int i = 0; i < barriers.Length; i++)
            {
                barriers[i].localRotation = Quaternion.Euler(0f, 0f, angle);
            }
        }
    }
}
