/*
 * Draws a smoothed frame rate beside the stored Version value in the top-left corner, unless the
 * Advertisment instance marks a distribution build.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    float deltaTime = 0.0f;

    Rect rect;
    GUIStyle style;
    string text;
    int fps;
    float version;
    string[] cacheString;

    void Awake()
    {
        if (Advertisment.AD != null && Advertisment.AD.For_Distribution)
        {
            enabled = false;
            return;
        }


        float i = 0f;
        version = PlayerPrefs.GetFloat("Version");
        int w = Screen.width, h = Screen.height;

        // The label height and font size are 2% of the screen height, and the label starts at one
        // forty-second of the width.
        rect = new Rect(w / (42f - i), 0, w, h * 2 / 100);
        style = new GUIStyle();

        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * 2 / 100;
        style.normal.textColor = new Color(1f, 0.5f, 0.5f, 1f);
    }

    void Start() 
    {
        // Labels for 0–254 fps are built once, so OnGUI only picks one. Higher rates show the last
        // label.
        cacheString = new string[255];

        for (int i = 0; i < cacheString.Length; i++)
        {
            cacheString[i] = version.ToString("0.000") + "   " + (i).ToString("00");
        }
    }

    void Update()
    {
        // Moves 10% toward each new frame time. From 0.020 s, a 0.030 s frame gives 0.021 s.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
        fps = (int)((1.0f / deltaTime) + 0.5f);

        if (fps < 0) { fps = 0; }

        if (fps < cacheString.Length)
        {
            text = cacheString[fps];
        }
        else { text = cacheString[cacheString.Length - 1]; }

        GUI.Label(rect, text, style);
    }
}
