using UnityEngine;

// One material whose _Opacity (paramToChangeType 0) or _Emission (1) follows the time of day; set in the inspector.
[System.Serializable]
public class MaterialChangedByTimeofDay
{
    public Material material;
    public bool usesDepth;
    public bool needToSwitchOnOff;
    public int timeCheckType;
    public int paramToChangeType;
    /// <summary>
    /// Defaults apply only to new inspector entries; values saved in the inspector replace them.
    /// </summary>
    public float Opacity = 1f;
    public Color Emission = new Color(1f, 1f, 1f);
}
