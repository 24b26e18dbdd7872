using UnityEngine;

// Exhaust smoke of a diesel engine: its child puffs leave the exhaust one after another, rise, grow and fade, then start again.
public class SmokeDiesel : MonoBehaviour
{
    public float lifetime = 2f;
    public float rise_speed = 2f;
    public float grow = 1.5f;

    Transform[] puffs = new Transform[0];
    Renderer[] puff_renderers = new Renderer[0];
    float[] age = new float[0];

    void Awake()
    {
        puffs = new Transform[transform.childCount];
        puff_renderers = new Renderer[puffs.Length];
        age = new float[puffs.Length];
        for (int i = 0; i < puffs.Length; i++)
        {
            puffs[i] = transform.GetChild(i);
            puff_renderers[i] = puffs[i].GetComponentInChildren<Renderer>();
        }
        restart();
    }

    // all puffs back at the exhaust, waiting their turn as at the start
    public void restart()
    {
        for (int i = 0; i < puffs.Length; i++)
        {
            age[i] = -lifetime * i / puffs.Length;
            Set_Puff(i);
        }
    }

    void Update()
    {
        for (int i = 0; i < puffs.Length; i++)
        {
            age[i] += Time.deltaTime;
            if (age[i] >= lifetime)
            {
                age[i] -= lifetime;
            }
            Set_Puff(i);
        }
    }

    void Set_Puff(int i)
    {
        float t = Mathf.Clamp01(age[i] / lifetime);
        puffs[i].localPosition = Vector3.up * (rise_speed * Mathf.Max(age[i], 0f));
        puffs[i].localScale = new Vector3(1f, 1f, 1f) * (1f + grow * t);
        Color color = puff_renderers[i].material.color;
        color.a = 1f - t;
        puff_renderers[i].material.color = color;
        puff_renderers[i].enabled = age[i] >= 0f;
    }
}
