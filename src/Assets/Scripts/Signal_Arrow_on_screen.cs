using UnityEngine;
using UnityEngine.UI;

// The interface arrow that turns toward the target train or wagon; hidden when there is no target.
public class Signal_Arrow_on_screen : MonoBehaviour
{
    public Transform target;

    Image image;
    RectTransform rect;

    void Awake()
    {
        image = GetComponent<Image>();
        rect = GetComponent<RectTransform>();
        image.enabled = target != null;
    }

    // a train is followed by its first wagon, the train object itself stays where it was made
    public void Set_Train_to_Display(GameObject train)
    {
        target = train == null ? null : (train.transform.childCount > 0 ? train.transform.GetChild(0) : train.transform);
        image.enabled = target != null;
    }

    public void Set_Wagon_to_Display(GameObject wagon)
    {
        target = wagon == null ? null : wagon.transform;
        image.enabled = target != null;
    }

    void LateUpdate()
    {
        if (target == null)
        {
            image.enabled = false;
            return;
        }
        Camera cam = Camera.main;
        Vector3 local = cam.transform.InverseTransformPoint(target.position);
        rect.localRotation = Quaternion.Euler(0f, 0f, -Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg);
    }
}
