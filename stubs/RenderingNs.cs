// Stand-in for Unity's UnityEngine.Rendering: the shadow casting mode a Renderer keeps.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
