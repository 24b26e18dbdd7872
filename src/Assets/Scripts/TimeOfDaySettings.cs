using UnityEngine;

// Light, ambient and fog of one time of day (0 day, 1 evening, 2 night, 3 morning).
[System.Serializable]
public class TimeOfDaySettings
{
    public float lightIntensity;
    public Color lightColor;
    public Color environmentColor;
    public Color fogColor;
    public float materialOpacityMultiplier;

    public TimeOfDaySettings(float lightIntensity, Color lightColor, Color environmentColor, Color fogColor, float materialOpacityMultiplier)
    {
        this.lightIntensity = lightIntensity;
        this.lightColor = lightColor;
        this.environmentColor = environmentColor;
        this.fogColor = fogColor;
        this.materialOpacityMultiplier = materialOpacityMultiplier;
    }
}
