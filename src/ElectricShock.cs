/*
 * A hazard that rerolls its charge type every 7 seconds after a random start delay. Red and blue
 * types tint a child sprite through a property block; the neutral type hides it. Touching a
 * train's pantograph while charged starts a shock on that train. While visible, it animates the
 * sprite as a flipbook and turns it to face the main camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ElectricShock : MonoBehaviour
{
    public float tileX = 4f;
    public float tileY = 4f;
    public float fps = 30f;

    int index;
    int uindex;
    int vindex;
    Vector2 size, offset;

    Transform spritetransform;

    TrainCollisionMain tc;
    public float red_prob = 40f;
    public float blue_prob = 60f;

    int type;
    int lasttype;

    /// <summary>
    /// Random start delay of up to 4 seconds, which spreads the rerolls of separate instances
    /// apart.
    /// </summary>
    WaitForSeconds delay = new WaitForSeconds(7f);
    WaitForSeconds rnddelay;
    Color color_red = new Color(1f, 103f / 255, 0f, 1f);
    Color color_blue = new Color(0f, 103f / 255, 1f, 1f);
    Color curcolor;
    MaterialPropertyBlock propBlock;
    int colorID;
    Renderer rend;

    float time;
    Camera camera;
    /// <summary>
    /// Draws 0–99. Values above blue_prob become blue (type 1), values below red_prob become red
    /// (type -1), and the rest are hidden (type 0). With 40 and 60, 0–39 is red, 40–60 hidden and
    /// 61–99 blue. Red is checked last, so it wins if the thresholds overlap.
    /// </summary>
    public void gettype()
    {
        int rnd = Random.Range(0, 100);
        lasttype = type;
        type = 0;
        curcolor = Color.grey;
        rend.enabled = false;

        if (rnd > blue_prob)
        {
            type = 1;
            curcolor = color_blue;
            rend.enabled = true;
        }
        if (rnd < red_prob)
        {
            type = -1;
            curcolor = color_red;
            rend.enabled = true;
        }

        // The property block is pushed only when the type changes.
        if (lasttype != type)
        {
            propBlock.SetColor(colorID, curcolor);
            rend.SetPropertyBlock(propBlock);
        }
    }
    void Start()
    {
        camera = Camera.main;

        rnddelay = new WaitForSeconds(Random.Range(0f, 4f));


        // When Is_Chinese is set, child 1 is shown and this component is disabled, so the flipbook
        // and billboarding in Update do not run. Otherwise child 0 is the animated sprite.
        if (Advertisment.AD != null)
        {
            if (Advertisment.AD.Is_Chinese)
            {
                rend = transform.GetChild(1).GetComponent<Renderer>();
                transform.GetChild(0).gameObject.SetActive(false);
                enabled = false;
            }
            else
            {
                rend = transform.GetChild(0).GetComponent<Renderer>();
                spritetransform = transform.GetChild(0).GetComponent<Transform>();
                transform.GetChild(1).gameObject.SetActive(false);
            }
        }
        else
        {
            rend = transform.GetChild(0).GetComponent<Renderer>();
            spritetransform = transform.GetChild(0).GetComponent<Transform>();
            transform.GetChild(1).gameObject.SetActive(false);
        }


        propBlock = new MaterialPropertyBlock();
        colorID = Shader.PropertyToID("_TintColor");
        rend.GetPropertyBlock(propBlock);

        gettype();

        propBlock.SetColor(colorID, curcolor);
        rend.SetPropertyBlock(propBlock);


        size = new Vector2(1f / tileX, 1f / tileY);

        StartCoroutine("change_type");
    }
    /// <summary>
    /// propBlock is still null on the first enable, which happens before Start. So only later
    /// re-enables restart the coroutine that deactivation stopped.
    /// </summary>
    void OnEnable() { if (propBlock != null) StartCoroutine("change_type"); }  // shown again by the generator's restart

    void OnTriggerEnter(Collider other)
    {
        // Only a charged type touching a collider named pantograf, whose parent TrainCollisionMain
        // has collision_type 0, starts a shock. The type's sign is passed along.
        if (type != 0 && other.name == "pantograf")
        {
            tc = other.GetComponentInParent<TrainCollisionMain>();
            if (tc != null && tc.collision_type == 0)
            {
                tc.mtcur.start_train_shock(type);
            }
        }
    }

    IEnumerator change_type()
    {
        yield return rnddelay;
        while (true)
        {
            gettype();
            yield return delay;
        }
    }




    void Update()
    {
        if (rend.isVisible)
        {
            time += Time.deltaTime;

            // Flipbook frame from elapsed visible time. With 4×4 tiles at 30 fps, 0.5 s gives
            // frame 15, column 3, row 3 and offset (0.75, 0). Rows count down from the top of the
            // texture. Changing sharedMaterial affects every renderer that uses that material.
            index = (int)(time * fps);
            index = (int)(index % (tileX * tileY));

            uindex = (int)(index % tileX);
            vindex = (int)(index / tileX);

            offset = new Vector2(uindex * size.x, 1f - (size.y + vindex * size.y));

            rend.sharedMaterial.SetTextureOffset("_MainTex", offset);
            rend.sharedMaterial.SetTextureScale("_MainTex", size);

            spritetransform.forward = camera.transform.forward;
        }
    }
}
