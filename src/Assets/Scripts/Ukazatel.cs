using UnityEngine;

// Repair sign of the wagon tc (one of controls.ukazatel_pool): the sign (child "sign") stands over the wagon while it is
// on the rails and is left off for a collided wagon; its minimap icon is shown by controls. It keeps over its wagon while active.
public class Ukazatel : MonoBehaviour
{
    public TrainCollisionMain tc;
    public float height = 7f;

    GameObject sign;

    void Awake()
    {
        sign = transform.Find("sign").gameObject;
    }

    public void ShowSignOnTrain(bool show)
    {
        sign.SetActive(show);
    }

    void LateUpdate()
    {
        if (tc == null) return;
        Vector3 pos = tc.transform.TransformPoint(new Vector3(0f, 0f, tc.second_axis * 0.5f));
        transform.position = pos + Vector3.up * height;
        transform.rotation = Quaternion.Euler(0f, tc.transform.eulerAngles.y, 0f);
    }
}
