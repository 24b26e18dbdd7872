using UnityEngine;

// The train model shown in the free-play menu: only its colour (texture) is set.
public class FreeTrainForMenu : MonoBehaviour
{
	public void set_texture(int texture_version)
	{
		Texture tex = Resources.Load<Texture>("textures/" + gameObject.name.Replace("(Clone)", "") + "_" + texture_version.ToString());
		foreach (Renderer rend in GetComponentsInChildren<Renderer>())
		{
			rend.material.SetTexture("_MainTex", tex);
		}
	}
}
