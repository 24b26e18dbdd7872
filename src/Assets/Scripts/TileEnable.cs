using UnityEngine;

// A tile of the level (terrain, water and objects under one parent). DisableFarObjects switches it at once
// or smoothly: the smooth way turns one child a frame, so that a tile does not come or go in a single frame.
public class TileEnable : MonoBehaviour
{
    public bool target_active = true;

    public void enable()
    {
        target_active = true;
        gameObject.SetActive(true);
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }
    }

    public void enable_delayed()
    {
        if (!gameObject.activeSelf)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
            gameObject.SetActive(true);
        }
        target_active = true;
    }

    public void disable_delayed()
    {
        if (gameObject.activeSelf)
        {
            target_active = false;
        }
    }

    void Update()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject child = transform.GetChild(i).gameObject;
            if (child.activeSelf != target_active)
            {
                child.SetActive(target_active);
                return;
            }
        }
        if (!target_active)
        {
            gameObject.SetActive(false);
        }
    }
}
