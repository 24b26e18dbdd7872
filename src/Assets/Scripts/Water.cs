using UnityEngine;

// The water of the level's tiles shares one material; its texture drifts slowly.
public class Water : MonoBehaviour
{
    public Material mat;
    public Vector2 speed = new Vector2(0.01f, 0.006f);

    Vector2 offset;

    void Update()
    {
        offset.x = (offset.x + speed.x * Time.deltaTime) % 1f;
        offset.y = (offset.y + speed.y * Time.deltaTime) % 1f;
        mat.SetTextureOffset("_MainTex", offset);
    }
}
