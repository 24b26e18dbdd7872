/*
 * Drives a Unity camera that follows a train in one of three modes chosen by set_camera, which
 * swaps the Camera_Update and SetCamParams delegates that FixedUpdate and setcamparams then call.
 * Each mode picks a follow point from camerapointcur and smooths the camera position and look
 * target toward it. Once train.train_collided is set, the poses of the middle, first and last
 * wagons are copied into three helper transforms, and the camera follows those frozen poses
 * instead. The shared smoothtime is raised and lowered by two coroutines. The snapshot and helper
 * transforms are stored in GameData and restored from it.
 */
using UnityEngine;
using System.Collections;

public class CameraControl : MonoBehaviour, IDataPersistence
{
    /// <summary>
    /// Found by the object name "train" in Start; every follow point and offset is read from it.
    /// </summary>
    public MainTrain train;
    /// <summary>
    /// Orbit offset built by setcamparams_1: x and z lie on a circle of radius 112 at angle alpha,
    /// and y is the height.
    /// </summary>
    public Vector3 defPos;
    /// <summary>
    /// Camera 1 uses defPosStatic + defPosDynamic * speed_mult * 0.5 as its offset, so the dynamic
    /// part stretches the orbit as the train speeds up.
    /// </summary>
    private Vector3 defPosStatic;
    private Vector3 defPosDynamic;
    private float height;
    private float radius;
    /// <summary>
    /// Field of view in degrees; clamped to 20–40 for camera 1.
    /// </summary>
    private float zoom;
    private float last_height_value;
    private float last_zoom_value;
    /// <summary>
    /// Orbit angle in radians.
    /// </summary>
    private float alpha;
    private float last_minHeight;
    private float last_maxHeight;
    /// <summary>
    /// Height above the look point, recorded every step the trigger did not fire; used as a floor
    /// while the camera overlaps something.
    /// </summary>
    private float last_uncollided_height;
    public float last_angle_value;
    /// <summary>
    /// Only z is written: camera 1 pulls both the camera and its target back along the train as
    /// speed grows.
    /// </summary>
    public Vector3 shiftPos = Vector3.zero;
    private Vector3 toPos;
    public Vector3 curpos;
    private float speed;
    private float speed_mult;
    /// <summary>
    /// SmoothDamp time for the normal (uncollided) updates; 0 snaps to the target, and the
    /// coroutines ramp it between 0 and 2.
    /// </summary>
    private float smoothtime;
    private float lastlength;
    private float lastaspect;
    private Vector3 multPos;
    private Vector3 lookPos;
    private Vector3 lastPos;
    private Vector3 cam_velocity;
    /// <summary>
    /// Field of view kept between calls for camera 2; clamped to 28–33.
    /// </summary>
    private float last_zoom_value_2 = 33f;
    /// <summary>
    /// Field of view kept between calls for camera 3; clamped to 20–60.
    /// </summary>
    private float last_zoom_value_3 = 40f;

    private Vector3 velocity = Vector3.zero;
    private Vector3 velocity2 = Vector3.zero;
    /// <summary>
    /// Resting smoothing value that both coroutines settle on.
    /// </summary>
    private float smoothtime_start = 0.3f;
    private float smoothtime_collided = 0.9f;
    private float smoothtime_cameracontrol = 0.15f;
    /// <summary>
    /// Fraction of the remaining turn applied per step by the Slerp in camera 3.
    /// </summary>
    private float smooth_quat_koef = 0.05f;
    private float smoothtime_disconnect = 2f;

    private Vector3 train_averagePos_save;
    private Vector3 shiftPos_collided;                //shiftPos в колижне
    private Vector3 train_last_wagon_pos_save;
    public Vector3 train_first_wagon_pos_save;
    private Quaternion train_averageQuat_save;
    private Quaternion camera_3_quat_save;

    /// <summary>
    /// When true, the next collided update snapshots the wagon poses once and clears it.
    /// </summary>
    public bool collided_just_now = true;
    private bool first_start = true;

    private Camera camera;
    private int cameracur;                  //Текущая камера
    /// <summary>
    /// Follow point: 0 middle wagon, 1 first wagon, 2 last wagon, 3 the wagon at
    /// train.disconnect_index, 4 wagon_to_show; any other value falls back to defaults.
    /// </summary>
    private int camerapointcur;
    /// <summary>
    /// Last follow point below 3; restored once the train moves again after points 3 or 4.
    /// </summary>
    private int camerapoint_mem;
    private bool setsmoothrunning;
    private bool setsmoothafterwagonclickrunning;

    //Camera 2
    public Vector3 camera_2_pos = new Vector3(0f, 40f, 80f);
    /// <summary>
    /// Awake moves the y values of camera_2_pos and camera_2_target_pos into camera_2_Y_pos and
    /// camera_2_Y_pos_dif and then zeroes them.
    /// </summary>
    public Vector3 camera_2_target_pos = new Vector3(0f, 9f, 0f);
    //Camera 3
    public Vector3 camera_3_pos = new Vector3(0f, 200f, 0f);

    private DisableFarObjects disablefarobjects;

    /// <summary>
    /// Empty helper objects whose transforms hold the wagon poses copied at collision; index
    /// matches camerapointcur 0–2.
    /// </summary>
    private GameObject[] goForTransformSave = new GameObject[3];
    private Transform[] transform_save = new Transform[3];

    private float minzoom = 20f;
    private float maxzoom = 40f;
    /// <summary>
    /// Only the first transparentMaterialSet entries get their "_DistanceMultiplier" set on each
    /// camera switch.
    /// </summary>
    public Material[] transparentMaterial = new Material[4];

    private bool needToSetRightHeight;

    private Vector3 tempPos;

    /// <summary>
    /// Set by the trigger callbacks while in camera 1, read and cleared by Camera_1_Update on the
    /// next step.
    /// </summary>
    private bool collided;

    private BoxCollider collider;
    private Vector3 down = new Vector3(0f, -1f, 0f);
    /// <summary>
    /// Only z is set, to a speed-proportional offset along the wagon's local z axis.
    /// </summary>
    private Vector3 train_velocity_koef = Vector3.zero;
    public Vector3 camera_2_toPos_save;
    public Vector3 camera_2_lookPos_save;
    public Vector3 camera_3_toPos_save;

    /// <summary>
    /// Height of camera 2, added in world space after the wagon transform so wagon tilt does not
    /// change it.
    /// </summary>
    private float camera_2_Y_pos;
    /// <summary>
    /// Vertical drop from camera 2 to its target; with the defaults 9 − 40 gives −31.
    /// </summary>
    private float camera_2_Y_pos_dif;

    public Transform wagon_to_show;

    private readonly WaitForSeconds smooth_return_delay = new WaitForSeconds(2);

    public int transparentMaterialSet;

    #region //Сохранение и загрузка данных игры

    /// <summary>
    /// Needs the helper transforms made in Awake and saved arrays with at least three entries.
    /// </summary>
    public void LoadData(ref GameData data)             //Загрузка данных
    {
        train_averagePos_save = data.train_averagePos_save;
        train_averageQuat_save = data.train_averageQuat_save;
        train_first_wagon_pos_save = data.train_first_wagon_pos_save;
        train_last_wagon_pos_save = data.train_last_wagon_pos_save;

        for (int i = 0; i < transform_save.Length; i++)
        {
            transform_save[i].transform.position = data.camera_transform_save_position[i];
            transform_save[i].transform.rotation = data.camera_transform_save_rotation[i];
            transform_save[i].transform.localScale = data.camera_transform_save_scale[i];
        }
    }

    public void SaveData(ref GameData data)             //Сохранение данных
    {
        data.train_averagePos_save = train_averagePos_save;
        data.train_averageQuat_save = train_averageQuat_save;
        data.train_first_wagon_pos_save = train_first_wagon_pos_save;
        data.train_last_wagon_pos_save = train_last_wagon_pos_save;

        data.camera_transform_save_position = new Vector3[transform_save.Length];
        data.camera_transform_save_rotation = new Quaternion[transform_save.Length];
        data.camera_transform_save_scale = new Vector3[transform_save.Length];
        for (int i = 0; i < transform_save.Length; i++)
        {
            data.camera_transform_save_position[i] = transform_save[i].transform.position;
            data.camera_transform_save_rotation[i] = transform_save[i].transform.rotation;
            data.camera_transform_save_scale[i] = transform_save[i].transform.localScale;
        }
    }

    /// <summary>
    /// Zeroes smoothtime_collided and runs one update at once, so a collided camera jumps straight
    /// to its restored place; the value is restored after the next fixed step.
    /// </summary>
    public IEnumerator SetPositionAfterLoad()
    {
        float smoothtime_collided_save = smoothtime_collided;

        smoothtime_collided = 0;

        FixedUpdate();

        yield return new WaitForFixedUpdate();

        smoothtime_collided = smoothtime_collided_save;
    }
    #endregion
    #region //Смена точки привязки камеры
    /// <summary>
    /// Points below 3 are remembered for later restore; point 4 slows smoothing to
    /// smoothtime_collided (only if it is not 0) and starts the coroutine that eases it back.
    /// </summary>
    public void set_camera_point(int setcamerapoint)
    {
        if (setcamerapoint < 3)
        { camerapoint_mem = setcamerapoint; }

        if (setcamerapoint == 4)
        {
            if (smoothtime > 0)
            {
                smoothtime = smoothtime_collided;
            }
            if (!setsmoothafterwagonclickrunning)
            {
                StartCoroutine("SetSmoothAfterWagonClick");
            }
        }
        camerapointcur = setcamerapoint;
    }
    /// <summary>
    /// Leaves point 4 only; any other current point stays.
    /// </summary>
    public void set_camera_point_after_disconnect(int setcamerapoint)
    {
        if (camerapointcur == 4)
            camerapointcur = setcamerapoint;
    }
    /// <summary>
    /// Acts only while on point 3 or higher; goes back to the remembered point with the slower
    /// smoothtime_collided so the move is gradual.
    /// </summary>
    public void set_camera_point_from_mem()
    {
        if (camerapointcur < 3) return;

        camerapointcur = camerapoint_mem;
        smoothtime = smoothtime_collided;

        if (!setsmoothafterwagonclickrunning)
        {
            StartCoroutine("SetSmoothAfterWagonClick");
        }
    }
    #endregion
    #region //Смена камер
    /// <summary>
    /// Saves the smoothing values, switches delegates, runs one update with zero smoothing for an
    /// instant cut, then restores them; a value outside 0–2 only changes cameracur.
    /// </summary>
    public void set_camera(int setcamera)
    {
        float smoothtime_save = smoothtime;
        float smoothtime_collided_save = smoothtime_collided;
        float smooth_quat_koef_save = smooth_quat_koef;

        cameracur = setcamera;

        switch (cameracur)
        {
            case 0:
                {
                    // Draw distance for DisableFarObjects and the far clip plane are set per mode.
                    disablefarobjects.dist = 3;
                    camera.farClipPlane = 600;
                    Camera_Update = Camera_1_Update;
                    SetCamParams = setcamparams_1;

                    // Recomputes camera 1 parameters from the last values, with zero offsets.
                    setcamparams(0, 0, 0, true, false);
                    // Clears leftover collision offset and velocity so the orbit view starts
                    // clean.
                    shiftPos_collided *= 0;
                    cam_velocity *= 0;
                    smoothtime = 0;
                    smoothtime_collided = 0;

                    Camera_Update();
                    smoothtime = smoothtime_save;
                    smoothtime_collided = smoothtime_collided_save;

                    for (int i = 0; i < transparentMaterialSet; i++)
                    {
                        transparentMaterial[i].SetFloat("_DistanceMultiplier", 20f);
                    }
                    break;
                }

            case 1:
                {
                    disablefarobjects.dist = 4;
                    camera.farClipPlane = 1000;
                    Camera_Update = Camera_2_Update;
                    SetCamParams = setcamparams_2;

                    setcamparams(0, 0, 0, true, false);
                    smoothtime = 0;
                    smoothtime_collided = 0;

                    Camera_Update();
                    smoothtime = smoothtime_save;
                    smoothtime_collided = smoothtime_collided_save;

                    for (int i = 0; i < transparentMaterialSet; i++)
                    {
                        transparentMaterial[i].SetFloat("_DistanceMultiplier", 9f);
                    }
                    break;
                }

            case 2:
                {
                    disablefarobjects.dist = 3;
                    camera.farClipPlane = 600;

                    Camera_Update = Camera_3_Update;
                    SetCamParams = setcamparams_3;

                    setcamparams(0, 0, 0, true, false);
                    smoothtime = 0;
                    smoothtime_collided = 0;

                    // A factor of 1 makes the Slerp reach the target rotation in this single call.
                    smooth_quat_koef = 1f;
                    Camera_Update();
                    smoothtime = smoothtime_save;
                    smoothtime_collided = smoothtime_collided_save;
                    smooth_quat_koef = smooth_quat_koef_save;

                    for (int i = 0; i < transparentMaterialSet; i++)
                    {
                        transparentMaterial[i].SetFloat("_DistanceMultiplier", 20f);
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Top-down camera. The target is camera_3_pos in the followed wagon's local space, moved back
    /// along local z by speed × 0.6; for example, speed 10 gives z −6.
    /// </summary>
    private void Camera_3_Update()
    {
        if (!train.train_collided)
        {
            train_velocity_koef.z = -train.speed * 0.6f;
            // The view points straight down, with its up axis on the followed wagon's right axis;
            // the Slerp turns 5% of the way each step.
            toPos = get_position_shifted(camera_3_pos + train_velocity_koef);

            transform.position = Vector3.SmoothDamp(transform.position, toPos, ref velocity, smoothtime * 0.5f);
            cam_velocity = toPos - transform.position;

            transform.rotation = Quaternion.Slerp(transform.rotation,
                Quaternion.LookRotation(down, get_transform_right()),
                smooth_quat_koef);
            curpos = get_position();
        }
        else
        {
            if (collided_just_now)
            {
                // First collided step copies the wagon poses before they are used below.
                save_positions_after_collision();
            }

            // Follows the frozen helper transform, so the view holds still while the wagons move
            // after the collision.
            toPos = get_position_shifted_collided(camera_3_pos);

            transform.position = Vector3.SmoothDamp(transform.position, toPos, ref velocity, smoothtime_collided * 0.5f);

            transform.rotation = Quaternion.Slerp(transform.rotation,
                Quaternion.LookRotation(down, transform_save[camerapointcur].right),
                smooth_quat_koef);

            curpos = get_position_collided();
        }
    }
    /// <summary>
    /// Chase camera. The position and the target are both placed in wagon space, with speed × 0.2
    /// pushed along local z; their heights are then set in world space.
    /// </summary>
    private void Camera_2_Update()
    {
        if (!train.train_collided)
        {
            train_velocity_koef.z = -train.speed * 0.2f;
            toPos = get_position_shifted(camera_2_pos + train_velocity_koef);
            // Adds the height after TransformPoint, because camera_2_pos.y was zeroed in Awake.
            toPos.y += camera_2_Y_pos;
            cam_velocity = toPos - transform.position;
            transform.position = Vector3.SmoothDamp(transform.position, toPos, ref velocity, smoothtime * 0.5f);

            lookPos = get_position_shifted(camera_2_target_pos + train_velocity_koef);
            // Forcing the target height relative to the camera keeps the pitch fixed on slopes.
            lookPos.y = toPos.y + camera_2_Y_pos_dif;
            // The look point is smoothed from the previous step's value, not the camera's actual
            // aim.
            lookPos = Vector3.SmoothDamp(lastPos, lookPos, ref velocity2, smoothtime * 0.5f);
            transform.LookAt(lookPos);
            lastPos = lookPos;
            curpos = get_position();
        }
        else
        {
            if (collided_just_now)
            {
                save_positions_after_collision();
            }

            toPos = get_position_shifted_collided(camera_2_pos);
            toPos.y += camera_2_Y_pos;
            transform.position = Vector3.SmoothDamp(transform.position, toPos, ref velocity, smoothtime_collided * 0.5f);

            lookPos = get_position_shifted_collided(camera_2_target_pos);
            lookPos.y = toPos.y + camera_2_Y_pos_dif;
            lookPos = Vector3.SmoothDamp(lastPos, lookPos, ref velocity2, smoothtime_collided * 0.5f);
            transform.LookAt(lookPos);
            lastPos = lookPos;
            curpos = get_position_collided();
        }
    }
    /// <summary>
    /// Orbit camera around the followed point, using defPos from setcamparams_1 rotated by the
    /// train's orientation.
    /// </summary>
    private void Camera_1_Update()
    {
        // A trigger hit in the last step is consumed here, and the height is not recorded for that
        // step.
        if (collided)
        {
            collided = false;
        }
        else
        {
            // Removes the speed stretch from the recorded height; for example, at full speed
            // (speed_mult 1) it divides by 1.5.
            last_uncollided_height = (transform.position.y - lookPos.y)/(1+speed_mult*0.5f);
        }
        if (!train.train_collided)
        {
            // A change in train length or screen aspect rescales defPosStatic and defPosDynamic.
            if (lastlength != train.length || lastaspect != camera.aspect)
            {
                setcamparams(0, 0, 0, true, false);
            }

            speed_mult = train.speed / train.max_speed;
            // Pull-back grows with speed and zoom: at speed_mult 0.5 it is −42.5 at zoom 40
            // (factor 1), and about −28.3 at zoom 20 (factor 40/60).
            shiftPos.z = -speed_mult * 85f * Mathf.InverseLerp(-20, maxzoom, last_zoom_value);

            curpos = get_position();
            multPos = defPosStatic + defPosDynamic * speed_mult * 0.5f;
            toPos = curpos + get_quaternion() * (multPos + shiftPos);

            cam_velocity = toPos - transform.position;

            // The look point gets the same shift, so the camera and its target slide back
            // together.
            lookPos = Vector3.SmoothDamp(lastPos, curpos + get_quaternion() * shiftPos, ref velocity2, smoothtime);
            transform.position = Vector3.SmoothDamp(transform.position, toPos, ref velocity, smoothtime);

            transform.LookAt(lookPos);
            lastPos = lookPos;
        }
        else
        {
            if (collided_just_now)
            {
                save_positions_after_collision();
            }

            multPos = defPosStatic + defPosDynamic * speed_mult * 0.5f;
            // Uses the rotation saved at collision, so the orbit stops turning with the train.
            toPos = get_position_collided() + train_averageQuat_save * (multPos + shiftPos_collided);

            transform.position = Vector3.SmoothDamp(transform.position, toPos, ref velocity, smoothtime_collided);

            lookPos = Vector3.SmoothDamp(lastPos, get_position_collided() + train_averageQuat_save * shiftPos_collided,
                ref velocity2, smoothtime_collided);
            transform.LookAt(lookPos);
            lastPos = lookPos;

            // The saved shift and velocity decay each step, easing the view toward the followed
            // point.
            shiftPos_collided *= 0.99f;
            cam_velocity *= 0.6f;
            curpos = get_position_collided();
        }
    }
    /// <summary>
    /// Called after a zoom change: it keeps x and z and sets the camera's y to the average of its
    /// old and new target heights, then re-aims at the last look point.
    /// </summary>
    private void Camera_1_Set_Y_Pos()
    {
        if (!train.train_collided)
        {
            speed_mult = train.speed / train.max_speed;
            // This pull-back has no zoom factor, unlike Camera_1_Update.
            shiftPos.z = -speed_mult * 85f;

            curpos = get_position();
            multPos = defPosStatic + defPosDynamic * speed_mult * 0.5f;
            toPos = curpos + get_quaternion() * (multPos + shiftPos);

            cam_velocity = toPos - transform.position;

            tempPos = transform.position;
            tempPos.y = toPos.y;
            transform.position = Vector3.Lerp(tempPos, transform.position, 0.5f);
            transform.LookAt(lastPos);
        }
        else
        {
            multPos = defPosStatic + defPosDynamic * speed_mult * 0.5f;
            toPos = get_position_collided() + train_averageQuat_save * (multPos + shiftPos_collided);

            tempPos = transform.position;
            tempPos.y = toPos.y;
            transform.position = Vector3.Lerp(tempPos, transform.position, 0.5f);
            transform.LookAt(lastPos);
        }
    }
    #endregion
    #region //Функции для выборки вектора кватерниона слежения и позиции слежения
    /// <summary>
    /// Gives the up axis for camera 3. Points 3 and 4 switch back to the remembered point once
    /// speed exceeds 0.15, but still return this call's value from the shown wagon.
    /// </summary>
    private Vector3 get_transform_right()
    {
        switch (camerapointcur)
        {
            case (0):
                {
                    // Real_wagon_count >> 1 picks the middle wagon; for example, 7 wagons give
                    // index 3.
                    return train.wagon[train.Real_wagon_count >> 1].transform.right;
                }

            case (1):
                {
                    return train.wagon[0].transform.right;
                }

            case (2):
                {
                    return train.wagon[train.Real_wagon_count - 1].transform.right;
                }
            case (3):
                {
                    if (train.speed > 0.15f)
                    { set_camera_point_from_mem(); }
                    return train.wagon[train.disconnect_index].transform.right;
                }
            case (4):
                {
                    if (train.speed > 0.15f)
                    { set_camera_point_from_mem(); }
                    return wagon_to_show.transform.right;
                }
            default:
                {
                    return train.wagon[0].transform.right;
                }
        }
    }
    /// <summary>
    /// Point 3 follows the disconnected wagon's rotation; every other point, including 4, uses
    /// train.averageQuat.
    /// </summary>
    private Quaternion get_quaternion()
    {
        if (camerapointcur == 3)
            return train.wagon[train.disconnect_index].transform.rotation;
        else return train.averageQuat;
    }

    /// <summary>
    /// TransformPoint turns a local offset into world space, so the offset turns and scales with
    /// the chosen wagon.
    /// </summary>
    private Vector3 get_position_shifted(Vector3 pos)
    {
        switch (camerapointcur)
        {
            case 0:
                {
                    return train.wagon[train.Real_wagon_count >> 1].transform.TransformPoint(pos);
                }

            case 1:
                {
                    return train.wagon[0].transform.TransformPoint(pos);
                }

            case 2:
                {
                    return train.wagon[train.Real_wagon_count - 1].transform.TransformPoint(pos);
                }
            case (3):
                {
                    if (train.speed > 0.15f)
                    { set_camera_point_from_mem(); }
                    return train.wagon[train.disconnect_index].transform.TransformPoint(pos);
                }
            case (4):
                {
                    if (train.speed > 0.15f)
                    { set_camera_point_from_mem(); }
                    return wagon_to_show.transform.TransformPoint(pos);
                }
            default:
                {
                    return train.wagon[0].transform.TransformPoint(pos);
                }
        }
    }
    /// <summary>
    /// camerapointcur must be 0–2 here, since only three helper transforms exist.
    /// </summary>
    private Vector3 get_position_shifted_collided(Vector3 pos)
    {
        return transform_save[camerapointcur].TransformPoint(pos);
    }
    /// <summary>
    /// Public entry that takes the snapshot only if it has not been taken yet.
    /// </summary>
    public void save_positions_after_collision_run()
    {
        if (collided_just_now)
        {
            save_positions_after_collision();
        }
    }
    /// <summary>
    /// Clears the flag first, so the snapshot is taken once until collided_just_now is set true
    /// again.
    /// </summary>
    private void save_positions_after_collision()
    {
        collided_just_now = false;
        // Restores the remembered point before snapshotting, so the saved quaternion and the
        // helper index refer to it.
        set_camera_point_from_mem();

        shiftPos_collided = shiftPos;
        train_averagePos_save = train.wagon_pos[train.Real_wagon_count >> 1];
        train_averageQuat_save = get_quaternion();
        train_first_wagon_pos_save = train.wagon_pos[0];
        train_last_wagon_pos_save = train.wagon_pos[train.Real_wagon_count - 1];


        // The helper order middle, first, last matches follow points 0, 1, 2.
        transform_save[0].position = train.wagon[train.Real_wagon_count >> 1].transform.position;
        transform_save[0].rotation = train.wagon[train.Real_wagon_count >> 1].transform.rotation;
        transform_save[0].transform.localScale = train.wagon[train.Real_wagon_count >> 1].transform.localScale;
        transform_save[1].position = train.wagon[0].transform.position;
        transform_save[1].rotation = train.wagon[0].transform.rotation;
        transform_save[1].transform.localScale = train.wagon[0].transform.localScale;
        transform_save[2].position = train.wagon[train.Real_wagon_count - 1].transform.position;
        transform_save[2].rotation = train.wagon[train.Real_wagon_count - 1].transform.rotation;
        transform_save[2].transform.localScale = train.wagon[train.Real_wagon_count - 1].transform.localScale;
    }
    /// <summary>
    /// Point 0 still reads the live middle-wagon position; points 1 and 2 use the frozen saved
    /// positions.
    /// </summary>
    private Vector3 get_position_collided()
    {
        switch (camerapointcur)
        {
            case 0:
                {
                    return train.wagon_pos[train.Real_wagon_count >> 1];
                }

            case 1:
                {
                    return train_first_wagon_pos_save;
                }

            case 2:
                {
                    return train_last_wagon_pos_save;
                }
            default:
                {
                    return train.averagePos;
                }
        }
    }
    /// <summary>
    /// Live follow position for the uncollided updates; points 3 and 4 may switch back to the
    /// remembered point as a side effect.
    /// </summary>
    private Vector3 get_position()
    {
        switch (camerapointcur)
        {
            case 0:
                {
                    return train.wagon_pos[train.Real_wagon_count >> 1];
                }

            case 1:
                {
                    return train.wagon_pos[0];
                }

            case 2:
                {
                    return train.wagon_pos[train.Real_wagon_count - 1];
                }
            case (3):
                {
                    if (train.speed > 0.15f)
                    { set_camera_point_from_mem(); }
                    return train.wagon_pos[train.disconnect_index];
                }
            case (4):
                {
                    if (train.speed > 0.15f)
                    { set_camera_point_from_mem(); }
                    return wagon_to_show.position;
                }
            default:
                {
                    return train.averagePos;
                }
        }
    }
    #endregion
    #region///Колижен
    /// <summary>
    /// Splits the camera 2 heights out of its vectors and creates the collision helper objects.
    /// </summary>
    private void Awake()
    {
        camera_2_Y_pos = camera_2_pos.y;
        camera_2_Y_pos_dif = camera_2_target_pos.y - camera_2_pos.y;

        camera_2_pos.y = 0;
        camera_2_target_pos.y = 0;

        goForTransformSave[0] = new GameObject();
        goForTransformSave[0].name = "Cam_collision_helper_1";
        goForTransformSave[1] = new GameObject();
        goForTransformSave[1].name = "Cam_collision_helper_2";
        goForTransformSave[2] = new GameObject();
        goForTransformSave[2].name = "Cam_collision_helper_3";

        transform_save[0] = goForTransformSave[0].transform;
        transform_save[1] = goForTransformSave[1].transform;
        transform_save[2] = goForTransformSave[2].transform;

        // A kinematic rigidbody with a 30-unit trigger box lets the camera receive trigger
        // callbacks without physics pushing it; the Ignore Raycast layer keeps it out of raycasts.
        Rigidbody rigidbody = gameObject.AddComponent<Rigidbody>();
        rigidbody.useGravity = false;
        rigidbody.isKinematic = true;
        collider = gameObject.AddComponent<BoxCollider>();
        collider.size = new Vector3(30, 30, 30);
        collider.isTrigger = true;

        gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");

    }

    /// <summary>
    /// In camera 1, an overlap flags collided and recomputes parameters with zero offsets, so
    /// setcamparams_1 lifts the camera.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (cameracur == 0)
        {
            collided = true;
            setcamparams(0, 0, 0, true, false);
        }
        else collided = false;
    }

    /// <summary>
    /// Runs on every physics step of the overlap; each call raises the height by fixedDeltaTime ×
    /// 4, which is 0.08 at a 0.02 s step.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (cameracur == 0)
        {
            collided = true;
            setcamparams(0, 0, 0, true, false);
        }
        else collided = false;
    }
    #endregion
    #region //Инициализация камеры
    /// <summary>
    /// Finds the train, the far-object controller and the interface controls by object name.
    /// set_camera must run first, because it assigns both delegates that later calls use.
    /// </summary>
    public void Start()
    {
        train = GameObject.Find("train").GetComponent<MainTrain>();
        disablefarobjects = GameObject.Find("objects").GetComponent<DisableFarObjects>();
        camera = GetComponent<Camera>();
        ctrl = GameObject.Find("Interface Camera").GetComponent<controls>();

        camerapoint_mem = camerapointcur;

        set_camera(cameracur);

        smoothtime = 0;
        collided_just_now = true;
        setsmoothrunning = false;
        setsmoothafterwagonclickrunning = false;
        // Stops any running ramps, whose flags were just reset, before applying the first
        // parameters.
        StopAllCoroutines();
        if (first_start)
        {
            // First start uses absolute values: angle 145 degrees, height 94, zoom 40.
            setcamparams(145, 94, 40, false, false);
            first_start = false;
        }
        collided = false;

        // Smoothing starts at 0 (snap) and SetSmooth ramps it up.
        StartCoroutine("SetSmooth");
    }

    private delegate void Delegate_SetCamParams(float angle_value, float height_value, float zoom_value, bool offsetparams, bool reset_to_default_params);
    private Delegate_SetCamParams SetCamParams;
    /// <summary>
    /// Forwards to the current mode's parameter method; this throws until set_camera has assigned
    /// it.
    /// </summary>
    public void setcamparams(float angle_value, float height_value, float zoom_value, bool offsetparams, bool reset_to_default_params)
    {
        SetCamParams(angle_value, height_value, zoom_value, offsetparams, reset_to_default_params);
    }
    /// <summary>
    /// In offset mode the inputs are added to the last values, and the angle is in radians. In
    /// absolute mode the angle is in degrees.
    /// </summary>
    public void setcamparams_1(float angle_value, float height_value, float zoom_value, bool offsetparams, bool reset_to_default_params)
    {
        if (!train) { return; }

        // Maps screen aspect to 1 at 4:3 and 0 at 16:9; for example, 1.6 gives 0.6, then 0.4.
        float aspect_koef = Mathf.Clamp(camera.aspect, 1.333333f, 1.777778f);
        aspect_koef = (aspect_koef - 1.333333f) / 0.444445f;
        aspect_koef = 1 - aspect_koef;

        // Maps train length to 0 at 100 and 1 at 150 or more.
        float length_koef = Mathf.Clamp(train.length, 100f, 150f);
        length_koef = (length_koef - 100f) / 50f;

        radius = 112;
        if (offsetparams)
        {
            height = last_height_value + height_value;
            alpha = last_angle_value + angle_value;
            zoom = last_zoom_value + zoom_value;

        }
        else
        {
            alpha = angle_value * Mathf.Deg2Rad;
            height = height_value;
            zoom = zoom_value;
            defPos.y = height;
        }

        zoom = Mathf.Clamp(zoom, minzoom, maxzoom);

        float maxHeight = 145f;
        float minHeight = 40f;
        float push = 85;

        // Lowest height rises with zoom: 40 at zoom 20, 62.5 at zoom 30, 85 at zoom 40.
        float minHeightStatic = Mathf.Lerp(minHeight, push, Mathf.InverseLerp(minzoom, maxzoom, zoom));

        needToSetRightHeight = false;
        // After a zoom change the height keeps its relative place in the new range; for example,
        // 103.75 in 62.5–145 (t 0.5) becomes 115 in 85–145. The height passed in is not used.
        if (last_zoom_value != zoom)
        {
            height = Mathf.Lerp(minHeightStatic, maxHeight, Mathf.InverseLerp(last_minHeight, last_maxHeight, last_height_value));
            needToSetRightHeight = true;
        }
        else
        {
            height = Mathf.Clamp(height, minHeightStatic, maxHeight);
        }

        // While overlapping, the height is not allowed below the last free height, and otherwise
        // creeps upward; these lifts can exceed maxHeight.
        if (collided)
        {
            if (height < last_uncollided_height)
            {
                height = last_uncollided_height;
            }
            else
            {
                height += Time.fixedDeltaTime * 4f;
            }
        }

        defPos.x = radius * Mathf.Cos(alpha);
        defPos.z = radius * Mathf.Sin(alpha);
        defPos.y = height;

        camera.fieldOfView = zoom;

        // Factor is the average of both coefficients; at 1 (long train, 4:3), static is 1.4 ×
        // defPos and dynamic is defPos / 1.4.
        defPosStatic = Vector3.Lerp(defPos, defPos * 1.4f, (length_koef + aspect_koef) * 0.5f);
        defPosDynamic = Vector3.Lerp(defPos, defPos / 1.4f, (length_koef + aspect_koef) * 0.5f);

        lastlength = train.length;
        lastaspect = camera.aspect;

        // Angle kept within one turn (2π).
        last_angle_value = alpha % 6.2831855f;
        last_height_value = height;
        last_minHeight = minHeightStatic;
        last_maxHeight = maxHeight;
        last_zoom_value = zoom;

        if (needToSetRightHeight)
        {
            Camera_1_Set_Y_Pos();
        }
    }
    /// <summary>
    /// Camera 2 only applies the zoom offset; the other arguments are ignored.
    /// </summary>
    public void setcamparams_2(float angle_value, float height_value, float zoom_value, bool offsetparams, bool reset_to_default_params)
    {
        zoom = last_zoom_value_2 + zoom_value;
        zoom = Mathf.Clamp(zoom, 28f, 33f);
        camera.fieldOfView = zoom;
        last_zoom_value_2 = zoom;
    }
    /// <summary>
    /// Camera 3 only applies the zoom offset; the other arguments are ignored.
    /// </summary>
    public void setcamparams_3(float angle_value, float height_value, float zoom_value, bool offsetparams, bool reset_to_default_params)
    {
        zoom = last_zoom_value_3 + zoom_value;
        zoom = Mathf.Clamp(zoom, 20f, 60f);
        camera.fieldOfView = zoom;
        last_zoom_value_3 = zoom;
    }
    #endregion
    #region //Плавность камеры
    /// <summary>
    /// Only when following the first wagon: smoothing goes to 2 (unless it is 0), then eases back.
    /// </summary>
    public void RunSetSmoothAfterWagonClick()
    {
        if (camerapointcur == 1)
        {
            if (smoothtime > 0)
            {
                smoothtime = smoothtime_disconnect;
            }
            if (!setsmoothafterwagonclickrunning) { StartCoroutine("SetSmoothAfterWagonClick"); }
        }
    }
    /// <summary>
    /// Waits 2 s, then lowers smoothtime by 0.05 each unpaused frame and pins it at 0.3; from 2
    /// this takes about 34 frames.
    /// </summary>
    private IEnumerator SetSmoothAfterWagonClick()
    {
        setsmoothafterwagonclickrunning = true;

        yield return smooth_return_delay;

        while (smoothtime > smoothtime_start)
        {
            yield return null;
            if (Time.timeScale != 0)
            {
                smoothtime -= 0.05f;
            }
        }

        smoothtime = smoothtime_start;
        setsmoothafterwagonclickrunning = false;
    }
    /// <summary>
    /// Snaps the camera at once, then ramps smoothing back up.
    /// </summary>
    public void SetSmoothZero()
    {
        smoothtime = 0;

        if (!setsmoothrunning)
        {
            StartCoroutine("SetSmooth");
        }
    }
    /// <summary>
    /// Raises smoothtime by 0.01 each unpaused frame; from 0 it takes about 30 frames to reach 0.3,
    /// and it may end slightly above it.
    /// </summary>
    private IEnumerator SetSmooth()
    {
        setsmoothrunning = true;

        yield return null;

        while (smoothtime < smoothtime_start)
        {
            yield return null;
            if (Time.timeScale != 0)
            {
                smoothtime += 0.01f;
            }
        }

        setsmoothrunning = false;
    }
    #endregion
    #region//Обновление камеры в FixedUpdate

    private delegate void delegate_Camera_Update();
    private delegate_Camera_Update Camera_Update;

    private controls ctrl;
    /// <summary>
    /// Runs at the physics rate, where SmoothDamp's default delta time is the fixed step.
    /// </summary>
    private void FixedUpdate()
    {
        Camera_Update();
    }
    #endregion
}
