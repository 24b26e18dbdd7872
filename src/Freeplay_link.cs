/*
 * Scene data object that the train generators find by name to read the difficulty. When
 * loadFromFile is non-empty, they restore trains from the save instead.
 */
using UnityEngine;

public class Freeplay_link : MonoBehaviour
{
    public string task;
    public string train;
    public int train_color_version;
    public int train_power_type;
    public int difficulty;
    public int season;
    public int time_of_day;
    public int sediment;
    public string loadFromFile = "";
}
