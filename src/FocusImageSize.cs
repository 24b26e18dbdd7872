/*
 * Sizes this Image as a square twice the canvas's larger pixel side, converted to canvas units by
 * the scale factor. A 1920×1080 canvas at scale 2 gives 1920 units.
 */
using UnityEngine;
using UnityEngine.UI;

public class FocusImageSize : MonoBehaviour
{
    void Start()
    {
        float size = Mathf.Max(GameObject.Find("Canvas").GetComponent<Canvas>().pixelRect.width, GameObject.Find("Canvas").GetComponent<Canvas>().pixelRect.height) / GameObject.Find("Canvas").GetComponent<Canvas>().scaleFactor * 2f;
        GetComponent<Image>().rectTransform.sizeDelta = new Vector2(size, size);
    }

}
