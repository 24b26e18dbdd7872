/*
 * Gives the level its sound outputs. Awake takes any clip left empty in the inspector from
 * Resources "sounds/<name>". It adds two interface sources on this object, one looping secondary
 * engine source and a fixed ring of fully 3D positional sources, each on a new child object. Start
 * then applies the FXVolume preference to the interface and secondary sources, while positional
 * sources take it at each play. The play methods need the sources Awake made, so other scripts
 * must call them after this Awake.
 */
using UnityEngine;

// The level's sounds: interface sounds, sounds placed in the world (thunder), the second engine sound of an all-power consist.
public class AudioManager : MonoBehaviour
{
    public AudioClip menu_click, alert_opendoor, objective_complete, mission_fail, mission_complete, speed_limit, thunder, thunder_long;
    /// <summary>
    /// Read only once, in Awake, to size the ring, so later changes have no effect. It must be at
    /// least 1, or the modulo in Play_Positional_Sound divides by zero.
    /// </summary>
    public int positional_sources_count = 4;

    AudioSource ui_source, ui_source_unpaused, main_train_sound_secondary;
    AudioSource[] positional_sources;
    int positional_cur;
    /// <summary>
    /// Stays 1 until Start reads the preference, so a positional sound played earlier ignores the
    /// setting.
    /// </summary>
    float fx_volume = 1f;

    void Awake()
    {
        menu_click = Load(menu_click, "menu_click");
        alert_opendoor = Load(alert_opendoor, "alert_opendoor");
        objective_complete = Load(objective_complete, "objective_complete");
        mission_fail = Load(mission_fail, "mission_fail");
        mission_complete = Load(mission_complete, "mission_complete");
        speed_limit = Load(speed_limit, "speed_limit");
        thunder = Load(thunder, "thunder");
        thunder_long = Load(thunder_long, "thunder_long");

        ui_source = gameObject.AddComponent<AudioSource>();
        ui_source_unpaused = gameObject.AddComponent<AudioSource>();
        ui_source_unpaused.ignoreListenerPause = true;  // menu clicks sound while the game is paused
        GameObject secondary = new GameObject("main_train_sound_secondary");
        secondary.transform.SetParent(transform);
        main_train_sound_secondary = secondary.AddComponent<AudioSource>();
        main_train_sound_secondary.loop = true;
        positional_sources = new AudioSource[positional_sources_count];
        for (int i = 0; i < positional_sources.Length; i++)
        {
            GameObject positional = new GameObject("positional_sound_" + i);
            positional.transform.SetParent(transform);
            positional_sources[i] = positional.AddComponent<AudioSource>();
            // A spatialBlend of 1 makes the sound fully 3D, so it fades with distance up to the
            // maxDistance set at each play.
            positional_sources[i].spatialBlend = 1f;
        }
    }

    AudioClip Load(AudioClip clip, string clip_name)
    {
        // A clip set in the inspector wins, and Resources.Load gives null when no clip has that
        // name.
        return clip != null ? clip : Resources.Load<AudioClip>("sounds/" + clip_name);
    }

    void Start()
    {
        // Read only here, so a changed preference reaches these sources only in the next scene
        // that runs Start.
        fx_volume = PlayerPrefs.GetFloat("FXVolume", 1f);
        ui_source.volume = fx_volume;
        ui_source_unpaused.volume = fx_volume;
        main_train_sound_secondary.volume = fx_volume;
    }

    public void Play_UI_Sound(AudioClip clip)
    {
        ui_source.PlayOneShot(clip);
    }

    public void Play_UI_Sound_Unpaused(AudioClip clip)
    {
        ui_source_unpaused.PlayOneShot(clip);
    }

    public void Play_Positional_Sound(AudioClip clip, Vector3 position, float maxDistance, float volume)
    {
        AudioSource source = positional_sources[positional_cur];
        // The ring is reused round-robin, for example 0, 1, 2, 3, 0 with four sources, so a fifth
        // sound cuts off the first if it is still playing.
        positional_cur = (positional_cur + 1) % positional_sources.Length;
        source.transform.position = position;
        source.maxDistance = maxDistance;
        // The caller's volume is scaled by the setting, for example 0.8 × 0.5 gives 0.4.
        source.volume = volume * fx_volume;
        source.clip = clip;
        source.Play();
    }

    // engine sound of the other powered train of the consist, when it differs from the main train's
    public void Switch_Main_Train_Sound_Secondary(AudioClip engine)
    {
        // The same clip already playing is left alone so the loop does not jump back to its start.
        // The same clip stopped is played again.
        if (main_train_sound_secondary.clip == engine && main_train_sound_secondary.isPlaying) return;
        main_train_sound_secondary.clip = engine;
        main_train_sound_secondary.Play();
    }

    public void Stop_Main_Train_Sound_Secondary()
    {
        main_train_sound_secondary.Stop();
    }

    // a locomotive added at a cargo station sounds at the level's effects volume like the others
    public void SetAddedMaintrainSounds(MainTrain mt)
    {
        AudioSource[] sources = mt.GetComponentsInChildren<AudioSource>(true);
        for (int i = 0; i < sources.Length; i++)
        {
            // The volume is set, not scaled, and inactive children are included, so sources
            // switched on later also use the setting.
            sources[i].volume = fx_volume;
        }
    }

    // on restart the sound carriers leave the wagons they were attached to
    public void SourcesParentToWorld()
    {
        Main_train_sound_position[] carriers = FindObjectsOfType<Main_train_sound_position>();
        for (int i = 0; i < carriers.Length; i++)
        {
            carriers[i].ParentToWorld();
        }
    }
}
