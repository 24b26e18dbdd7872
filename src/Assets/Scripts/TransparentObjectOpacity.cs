using UnityEngine;

// An object that could hide the train (on a transparent material) fades out as the camera comes near it.
public class TransparentObjectOpacity : MonoBehaviour
{
    public Vector3 pos;
    public float near_distance = 20f;
    public float fade_distance = 40f;

    Renderer rend;
    MaterialPropertyBlock propBlock;
    int _Opacity;
    float opacity = -1f;

    void Start()
    {
        rend = GetComponentInChildren<Renderer>();
        propBlock = new MaterialPropertyBlock();
        _Opacity = Shader.PropertyToID("_Opacity");
    }

    void Update()
    {
        float o = Mathf.Clamp01((Vector3.Distance(controls.CTRL.cameracontrol.transform.position, pos) - near_distance) / fade_distance);
        if (Mathf.Abs(o - opacity) > 0.01f)
        {
            opacity = o;
            rend.GetPropertyBlock(propBlock);
            propBlock.SetFloat(_Opacity, opacity);
            rend.SetPropertyBlock(propBlock);
        }
    }
}
