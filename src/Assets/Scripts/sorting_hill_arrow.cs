using UnityEngine;

// The arrow over the sorting hill; PathAnalizer fades it with the other interface objects.
public class sorting_hill_arrow : MonoBehaviour
{
    public void Set_Opacity(float value)
    {
        foreach (Renderer rend in GetComponentsInChildren<Renderer>(true))
        {
            Color color = rend.material.color;
            color.a = value;
            rend.material.color = color;
            rend.enabled = value > 0f;
        }
    }
}
