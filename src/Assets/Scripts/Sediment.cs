using System.Collections;
using UnityEngine;

// Rain (or snow in winter) around the main camera. The weather code (controls.SedimentControl) sets opacityMult
// from the clouds and switches it on and off; lightning and thunder are the weather code's part.
// The effect is the prefab Resources "rain" or "snow" (an object with a Renderer).
public class Sediment : MonoBehaviour
{
    public bool isWinter;
    public float opacityMult;
    public bool sedimentEnabled;
    public float substractOpacity;

    GameObject effect;
    Renderer rend;
    int _Opacity;

    void create_effect()
    {
        effect = Instantiate(Resources.Load<GameObject>(isWinter ? "snow" : "rain"));
        effect.transform.SetParent(controls.CTRL.cameracontrol.transform);
        effect.transform.localPosition = Vector3.zero;
        rend = effect.GetComponentInChildren<Renderer>();
        _Opacity = Shader.PropertyToID("_Opacity");
    }

    public void enableSediment()
    {
        if (effect == null)
        {
            create_effect();
        }
        effect.SetActive(true);
        sedimentEnabled = true;
        Update();
    }

    public void disableSediment()
    {
        effect.SetActive(false);
        sedimentEnabled = false;
    }

    void Update()
    {
        if (sedimentEnabled)
        {
            rend.material.SetFloat(_Opacity, opacityMult * (1f - substractOpacity));
        }
    }

    // the camera jumps to another point along a long train: the drops would streak, so they vanish and come back
    public IEnumerator SetMaximumSubstractOpacityDuringFastMove()
    {
        substractOpacity = 1f;
        yield return new WaitForSeconds(1f);
        while (substractOpacity > 0f)
        {
            substractOpacity = Mathf.Max(0f, substractOpacity - Time.deltaTime);
            yield return null;
        }
    }
}
