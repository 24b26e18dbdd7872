using UnityEngine;

// A wagon (an object with its Rigidbody and a collider tagged "wagon"): its axles, its type and the train it runs in now.
public class TrainCollisionMain : MonoBehaviour
{
    public byte collision_type;     // 0 - in the main train, 1 - in a free train, 2 - in an AI train
    public int index, wagon_id;     // its place in the train it runs in; its key in controls.wagon_tc_dictionary
    public float first_axis = 3f, second_axis = 17f, third_axis = 3f;  // front overhang, distance between the axles, rear overhang
    public byte type, userType;     // the wagon type; the destination the player gave it for sorting
    public bool is_mt_train, collided, broken_wheels, track_measure;
    public MainTrain mtcur, mt_this_train;  // the main train it runs in; the MainTrain of its own object
    public FreeTrain ftcur, ft;             // the train that holds it now; the FreeTrain of its own object
    public DummyTrain dt;
    public Color selected_color = new Color(1f, 0.6f, 0.1f);
    bool broken_wheels_by_level;    // a wagon the level gives broken wheels keeps them after a restart

    void Awake()
    {
        broken_wheels_by_level = broken_wheels;
    }

    public void restart()
    {
        collided = false;
        broken_wheels = broken_wheels_by_level;
    }

    public void ForceCollide()
    {
        bool crashed_now = !collided;
        collided = true;
        if (collision_type == 0) mtcur.train_collided = true;
        if (collision_type == 2) dt.train_collided = true;
        ftcur.speed = ftcur.calc_speed = 0f;
        if (!crashed_now) return;
        int sign = System.Array.FindIndex(controls.CTRL.ukazatel_pool, u => !u.gameObject.activeSelf);  // a free repair sign goes on the wagon
        if (sign >= 0) controls.CTRL.SetRepairSignToWagon(sign, this);
        Messages.MES.add_message(new Message_with_actions(LocalDictionary.dictionary["message_crash"], 1, ftcur.train_id, this));
    }

    public void set_free_to_selectedcolor()
    {
        set_color(selected_color);
    }

    public void set_free_to_defaultcolor()
    {
        set_color(Color.white);
    }

    void set_color(Color color)
    {
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        foreach (Renderer rend in GetComponentsInChildren<Renderer>())
        {
            rend.GetPropertyBlock(block);
            block.SetColor("_Color", color);
            rend.SetPropertyBlock(block);
        }
    }
}
