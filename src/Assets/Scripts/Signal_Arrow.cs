using UnityEngine;

// The arrow in the world that hangs over the target train (a train to follow) and bobs; its opacity fades it in and out.
public class Signal_Arrow : MonoBehaviour
{
    public float opacity;
    public float height = 12f;
    public float bob_height = 1f;
    public float bob_speed = 3f;

    Transform target;
    Renderer rend;
    float opacity_set = -1f;

    void Awake()
    {
        rend = GetComponentInChildren<Renderer>();
    }

    public void SetOpacity(float value)
    {
        opacity = value;
        apply_opacity();
    }

    public void ParentToWorld()
    {
        transform.parent = null;
    }

    // a train is followed by its first wagon, the train object itself stays where it was made
    public void Set_Train_to_Display(GameObject train)
    {
        target = train == null ? null : (train.transform.childCount > 0 ? train.transform.GetChild(0) : train.transform);
    }

    void apply_opacity()
    {
        Color color = rend.material.color;
        color.a = opacity;
        rend.material.color = color;
        rend.enabled = opacity > 0f;
        opacity_set = opacity;
    }

    void LateUpdate()
    {
        if (opacity != opacity_set)
        {
            apply_opacity();
        }
        if (target != null)
        {
            transform.position = target.position + Vector3.up * (height + Mathf.Sin(Time.time * bob_speed) * bob_height);
        }
    }
}
