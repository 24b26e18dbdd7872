/*
 * Each LateUpdate calls whichever positioning method is in the minimap_camera_position delegate;
 * by default that is following the main train's first wagon at the camera's own height. Update
 * zooms with the mouse wheel by changing the orthographic size within min_zoom and max_zoom. Other
 * code can swap the delegate for the free-drag method, or drive the animation helpers frame by
 * frame with t going from 0 to 1.
 */
using UnityEngine;

// The top-down minimap camera: follows the main train or stays free (dragged), zoomed with the mouse wheel.
public class CameraMinimap : MonoBehaviour
{
    public delegate void minimap_position();
    public minimap_position minimap_camera_position;
    public float min_zoom = 150f;
    public float max_zoom = 2000f;
    public float zoom_speed = 500f;

    Camera cam;
    Vector3 last_mouse_pos;
    float zoom_from;

    void Awake()
    {
        cam = GetComponent<Camera>();
        // A delegate assigned before Awake is kept; otherwise the camera follows the main train.
        if (minimap_camera_position == null)
        {
            minimap_camera_position = minimap_camera_position_to_follow_main_train;
        }
    }

    void Update()
    {
        float wheel = Input.GetAxis("Mouse ScrollWheel");
        if (wheel != 0f)
        {
            // Example: size 500, wheel 0.1 and speed 500 give 450. The result is then clamped to
            // the 150 to 2000 range.
            cam.orthographicSize = Mathf.Clamp(cam.orthographicSize - wheel * zoom_speed, min_zoom, max_zoom);
            controls.CTRL.map_zoom_was_used = true;
        }
    }

    void LateUpdate()
    {
        minimap_camera_position();
    }

    Vector3 main_train_pos()
    {
        Vector3 pos = controls.CTRL.train.wagon_pos[0];
        pos.y = transform.position.y;
        return pos;
    }

    public void minimap_camera_position_to_follow_main_train()
    {
        transform.position = main_train_pos();
    }

    public void minimap_camera_position_to_free()
    {
        // The press stores the start point, so the first drag frame does not jump.
        if (Input.GetMouseButtonDown(0))
        {
            last_mouse_pos = Input.mousePosition;
        }
        if (Input.GetMouseButton(0))
        {
            // The orthographic size is half the view height, so 2 × size / Screen.height converts
            // pixels to world units; size 500 at 1000 pixels gives 1 unit per pixel. Subtracting
            // the delta moves the map along with the cursor.
            Vector3 delta = (Input.mousePosition - last_mouse_pos) * (GetComponent<Camera>().orthographicSize * 2f / Screen.height);
            last_mouse_pos = Input.mousePosition;
            transform.position -= new Vector3(delta.x, 0f, delta.y);
        }
    }

    public void minimap_reset_pos()
    {
        transform.position = main_train_pos();
    }

    public void minimap_set_camera_to_pos(Vector3 pos)
    {
        pos.y = transform.position.y;
        transform.position = pos;
    }

    public void anim_minimap_camera_position_to_follow_main_train(Vector3 from_pos, float t)
    {
        transform.position = Vector3.Lerp(from_pos, main_train_pos(), t);
    }

    public float GetMinZoom()
    {
        return min_zoom;
    }

    public void anim_minimap_camera_pos_and_zoom(Vector3 from_pos, Vector3 to_pos, float zoom, float t)
    {
        Camera c = GetComponent<Camera>();
        // The starting zoom is captured only when t is 0 or below, so each animation must begin at
        // t ≤ 0, or it lerps from an old size.
        if (t <= 0f)
        {
            zoom_from = c.orthographicSize;
        }
        to_pos.y = from_pos.y;
        transform.position = Vector3.Lerp(from_pos, to_pos, t);
        c.orthographicSize = Mathf.Lerp(zoom_from, zoom, t);
    }

    // the free train markers grow with the zoom so that they stay visible, but not below the given scale
    public void SetFreetrainTargetMimimalScale(float scale)
    {
        // Example: size 500 gives 10, so a minimum scale of 5 becomes 10.
        float s = Mathf.Max(scale, GetComponent<Camera>().orthographicSize * 0.02f);
        GameObject[] markers = controls.CTRL.minimapFreetrainDisplayTarget;
        for (int i = 0; i < markers.Length; i++)
        {
            markers[i].transform.localScale = new Vector3(s, s, s);
        }
    }
}
