using UnityEngine;

// Objects share one material; each gets its own texture (textures/<texture_name>) and, with shadows on,
// its baked shadow (textures/shadows/<shadow_name>) through a property block.
public class TexturePerObject : MonoBehaviour
{
    public string texture_name;
    public string shadow_name;

    void Start()
    {
        Renderer rend = GetComponentInChildren<Renderer>();
        MaterialPropertyBlock propBlock = new MaterialPropertyBlock();
        rend.GetPropertyBlock(propBlock);
        Texture tex = Resources.Load<Texture>("textures/" + texture_name);
        if (tex != null)
        {
            propBlock.SetTexture("_MainTex", tex);
        }
        if (!string.IsNullOrEmpty(shadow_name))
        {
            Texture shadow = Resources.Load<Texture>("textures/shadows/" + shadow_name);
            if (shadow != null)
            {
                propBlock.SetTexture("_ShadowTex", shadow);
            }
        }
        rend.SetPropertyBlock(propBlock);
    }
}
