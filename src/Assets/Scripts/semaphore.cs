using UnityEngine;

// A signal at a track point: red while the block it guards holds a train, green when the block is free.
public class semaphore : MonoBehaviour
{
    public int block;
    public int path;
    public int point;
    public int increment;
    public GameObject path_object;
    public bool red;
    public Color red_color = new Color(1f, 0.1f, 0.05f);
    public Color green_color = new Color(0.1f, 1f, 0.3f);

    PathAnalizer pathanalizer;
    Renderer rend;

    void Start()
    {
        pathanalizer = path_object.GetComponent<PathAnalizer>();
        rend = GetComponentInChildren<Renderer>();
        red = pathanalizer.blocks[block] != -1;
        set_light();
    }

    void FixedUpdate()
    {
        bool occupied = pathanalizer.blocks[block] != -1;
        if (occupied != red)
        {
            red = occupied;
            set_light();
        }
    }

    void set_light()
    {
        rend.material.color = red ? red_color : green_color;
    }
}
