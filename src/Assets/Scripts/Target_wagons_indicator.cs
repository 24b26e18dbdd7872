using UnityEngine;

// The marker over the wagons of a free train offered for a task; hidden once a task is chosen and at a restart.
public class Target_wagons_indicator : MonoBehaviour
{
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
