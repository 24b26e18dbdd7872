using UnityEngine;

// A stretch of highlighted track (PathAnalizer places and stretches it); its texture keeps one tile a metre and runs along it.
public class path_highlight : MonoBehaviour
{
    public float scroll_speed = 0.5f;

    Renderer rend;
    float offset;

    void Awake()
    {
        rend = GetComponentInChildren<Renderer>();
    }

    void Update()
    {
        offset = (offset + scroll_speed * Time.deltaTime) % 1f;
        rend.material.SetTextureScale("_MainTex", new Vector2(1f, transform.localScale.z));
        rend.material.SetTextureOffset("_MainTex", new Vector2(0f, -offset));
    }
}
