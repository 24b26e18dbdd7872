using UnityEngine;

// The main camera's image pass (colour grading); the level switches it off when post-processing is off in the settings.
public class CameraPostProcess : MonoBehaviour
{
}
